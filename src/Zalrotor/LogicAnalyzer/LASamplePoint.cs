using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    ///////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This class provides the managed interface for the sample point 
    /// in the Logic Analyzer application.
    /// </summary>
    ///////////////////////////////////////////////////////////////////////////
    internal partial class LASamplePoint : TpiProxyCell, ISamplePoint
    {
        #region Member Data

        // Align unmanaged Sample Point pointer
        protected unsafe CjmUISamplePoint* m_pAFCSamplePoint;

        // Mode bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pStateBridgeCell;

        // Setup & Hold Time Enable bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pSetupHoldBridgeCell;

        // Edge Polarity bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pClockEdgeBridgeCell;

        // PQ/PQV Edge Position bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pClockEdgePositionBridgeCell;

        // PQV Bustype bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pBusformTypeBridgeCell;

        // Align managed reference to accessory class
        protected LASetup m_pLASetup;

        // Align unmanaged undo context
        protected unsafe CafcUndoContext* m_pAFCUndoContext;

        // Align events
        protected EventHandler _StateChanged;
        protected EventHandler _SetupHoldTimeChanged;
        protected EventHandler _BusformTypeChanged;
        protected EventHandler _ClockEdgeChanged;
        protected EventHandler _ClockEdgePositionChanged;

        #endregion

        #region ISamplePoint Members

        /// <summary>
        /// Event called when sample point state changes.
        /// </summary>
        public virtual event EventHandler StateChanged
        {
            add { _StateChanged += value; }
            remove { _StateChanged -= value; }
        }
        /// <summary>
        /// This method raises the event StateChanged.
        /// </summary>
        public virtual void raise_StateChanged(Object sender, EventArgs ea)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            EventHandler ev = _StateChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        /// <summary>
        /// Event to notify when setup & hold time has changed.
        /// </summary>
        public virtual event EventHandler SetupHoldTimeChanged
        {
            add { _SetupHoldTimeChanged += value; }
            remove { _SetupHoldTimeChanged -= value; }
        }
        /// <summary>
        /// This method raises the event SetupHoldTimeChanged.
        /// </summary>
        public virtual void raise_SetupHoldTimeChanged(Object sender, EventArgs ea)
        {
            EventHandler ev = _SetupHoldTimeChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        /// <summary>
        /// Event called when PQV bus format changes.
        /// </summary>
        public virtual event EventHandler BusformTypeChanged
        {
            add { _BusformTypeChanged += value; }
            remove { _BusformTypeChanged -= value; }
        }
        /// <summary>
        /// This method raises the event BusformTypeChanged.
        /// </summary>
        public virtual void raise_BusformTypeChanged(Object sender, EventArgs ea)
        {
            EventHandler ev =  _BusformTypeChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        /// <summary>
        /// This event is fired when ClockEdgePosition has changed.
        /// </summary>
        public virtual event EventHandler ClockEdgePositionChanged
        {
            add { _ClockEdgePositionChanged += value; }
            remove { _ClockEdgePositionChanged -= value; }
        }
        /// <summary>
        /// This method raises the event ClockEdgePositionChanged.
        /// </summary>
        public virtual void raise_ClockEdgePositionChanged(Object sender, EventArgs ea)
        {
            EventHandler ev = _ClockEdgePositionChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        /// <summary>
        /// This event is fired when ClockEdge has changed.
        /// </summary>
        public virtual event EventHandler ClockEdgeChanged
        {
            add { _ClockEdgeChanged += value; }
            remove { _ClockEdgeChanged -= value; }
        }
        /// <summary>
        /// This method raises the event ClockEdgeChanged.
        /// </summary>
        public virtual void raise_ClockEdgeChanged(Object sender, EventArgs ea)
        {
            EventHandler ev = _ClockEdgeChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }
        #endregion
        /// <summary>
        /// This routine performs cleanup for LASamplePoint.
        /// </summary>
        public virtual unsafe void CleanUp()
        {
            // Remove bridge cells for UI listeners
            if (this.m_pStateBridgeCell != null)
            {
                // Each bridge cell is released once and its field nulled, so a second CleanUp call
                // skips cells that are already gone.
                RemoveBridgeCell(m_pStateBridgeCell);
                m_pStateBridgeCell = null;
            }
            if (this.m_pSetupHoldBridgeCell != null)
            {
                RemoveBridgeCell(m_pSetupHoldBridgeCell);
                m_pSetupHoldBridgeCell = null;
            }
            if (this.m_pClockEdgeBridgeCell != null)
            {
                RemoveBridgeCell(m_pClockEdgeBridgeCell);
                m_pClockEdgeBridgeCell = null;
            }
            if (this.m_pClockEdgePositionBridgeCell != null)
            {
                RemoveBridgeCell(m_pClockEdgePositionBridgeCell);
                m_pClockEdgePositionBridgeCell = null;
            }
            if (this.m_pBusformTypeBridgeCell != null)
            {
                RemoveBridgeCell(m_pBusformTypeBridgeCell);
                m_pBusformTypeBridgeCell = null;
            }

            // The native sample point and undo context are only dropped here, never released, so
            // this object does not own them.
            m_pAFCSamplePoint = null;
            m_pAFCUndoContext = null;            
        }

        /// <summary>
        /// This routine updates the class' state.
        /// </summary>
        /// <param name="bridgeCell">bridge cell to update</param>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Native changes arrive through one Update call; the pointer identity of the bridge
            // cell picks the event, and a cell matching none of the fields is ignored.
            if (bridgeCell == this.m_pStateBridgeCell)
            {
                // Every change event passes null as its EventArgs, so handlers must not read the
                // argument.
                raise_StateChanged(this, null);
            }
            else if (bridgeCell == this.m_pSetupHoldBridgeCell)
            {
                // Only bit 0 of the setup and hold cell state raises the event; a change with that
                // bit clear is dropped.
                if ((AFCAPICLR.GetBridgeCellState(bridgeCell) & 1u) != 0u)
                {
                    raise_SetupHoldTimeChanged(this, null);
                }
            }
            else if (bridgeCell == this.m_pClockEdgeBridgeCell)
            {
                raise_ClockEdgeChanged(this, null);
            }
            else if (bridgeCell == this.m_pClockEdgePositionBridgeCell)
            {
                raise_ClockEdgePositionChanged(this, null);
            }
            else if (bridgeCell == this.m_pBusformTypeBridgeCell)
            {
                raise_BusformTypeChanged(this, null);
            }
        }

        /// <summary>
        /// This function returns a pointer to the unmanaged AFC sample point.
        /// </summary>
        /// <returns>pointer to the unmanaged AFC sample point.</returns>
        public unsafe CjmUISamplePoint* GetUnmanagedSamplePoint() 
        {  
            return m_pAFCSamplePoint; 
        }

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying wheter this object is being 
        /// being disposed or finalized</param>
        [SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // CleanUp runs only on an explicit dispose; on finalization the bridge cells are left
            // for the base class, and the finally block makes sure the base Dispose(true) runs
            // even if CleanUp throws.
            if (disposing == true)
            {
                try
                {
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
