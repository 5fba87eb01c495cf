using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using System.Diagnostics.CodeAnalysis;

namespace Zalrotor.LogicAnalyzer
{
    //////////////////////////////////////////////////////////////////////////////////
    ///
    /// <summary>
    /// This class provides the managed interface for the sampler thumbnail
    /// in the Logic Analyzer application.
    /// </summary>
    ///
    //////////////////////////////////////////////////////////////////////////////////
    internal partial class SamplerThumbnailCell : GridCell, ISamplerThumbnailCell
    {
        #region Member Data

        // Align bridge cell for sampler mode
        protected unsafe CnetmAfcBridgeCell* m_pSamplerDiagramTypeBridge;

        // Events
        protected EventHandler _SamplerDiagramChanged;

        #endregion

        #region ISamplerThumbnailCell Members

        /// <summary>
        /// Event called when the ISamplerThumbnailCellDiagramType changes.
        /// </summary>
        public virtual event EventHandler SamplerDiagramChanged
        {
            add { _SamplerDiagramChanged += value; }
            remove { _SamplerDiagramChanged -= value; }
        }
        /// <summary>
        /// This method raises the event SamplerDiagramChanged.
        /// </summary>
        public virtual void raise_SamplerDiagramChanged(Object sender, EventArgs ea)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            EventHandler ev = _SamplerDiagramChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }
        #endregion

        /// <summary>
        /// This routine performs cleanup for SamplerThumbnailCell.
        /// </summary>
        public new unsafe void CleanUp()
        {
            // Release bridge cells
            CnetmAfcBridgeCell* pBridgeCell = m_pSamplerDiagramTypeBridge;
            // The field is nulled after removal, so a repeated CleanUp skips the release.
            if (pBridgeCell != null)
            {
                RemoveBridgeCell(pBridgeCell);
                m_pSamplerDiagramTypeBridge = null;
            }
        }

        /// <summary>
        /// This routine updates the class' state.
        /// </summary>
        /// <param name="bridgeCell">bridge cell to update</param>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Only the diagram type cell raises an event; any other bridge cell is ignored.
            if (bridgeCell == m_pSamplerDiagramTypeBridge) //sampler diagram type
            {
                raise_SamplerDiagramChanged(this, null);
            }
        }

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying whether this object is being 
        /// being disposed or finalized</param>
        [SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // CleanUp runs only on an explicit dispose, and the finally block makes sure the base
            // Dispose(true) runs even if CleanUp throws.
            if (disposing)
            {
                try
                {
                    // CleanUp here hides the GridCell version rather than overriding it, so this
                    // call reaches only this class's bridge cell release.
                    CleanUp();
                }
                finally
                {
                    // then call our base class's Dispose()
                    base.Dispose(true);
                }
            }
            else
            {
                // then call our base class's Dispose()
                base.Dispose(false);
            }
        }
    }
}
