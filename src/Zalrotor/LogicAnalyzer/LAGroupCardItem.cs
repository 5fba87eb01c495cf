using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This class provides the managed interface for the grouop card list.
    /// </summary>
    //////////////////////////////////////////////////////////////////////////////
    internal partial class LAGroupCardItem : TpiProxyCell, IGroupCardItem
    {
        #region Member Data

        // Align unmanaged grouo card item
        protected unsafe CjmGroupCardItem* m_pAFCItem;

        // Align managed channel cell
        protected IChannelCell m_pChannelCell;

        // Align bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pBridgeCell;

        // Align group card ID
        protected Guid m_groupCardItemID; 

        #endregion

        #region IGroupCardItem Members

        /// <summary>
        /// Get the sub-channel cell for the group card item.
        /// </summary>
        public virtual IChannelCell ChannelCell
        {
            get { return m_pChannelCell; }
        }

        /// <summary>
        /// Get the Selected state for the group card item.
        /// </summary>
        public virtual unsafe bool Selected
        {
            // The U1 marshalling sends the bool to native callers as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {  
                // The pointer is read once into a local so the null check and the native call use
                // the same value; after CleanUp nulls it, Selected reports false.
                CjmGroupCardItem* pAFCItem = m_pAFCItem;
                if (pAFCItem != null)
                {
                    return AFCAPICLR.GetGroupCardItemState(pAFCItem) != 0;  
                } 

                return false;
            }
        }

        /// <summary>
        /// Returns the ID of the GroupCardItem
		/// </summary>
        public ref Guid GetID()
        {
            // Returning by ref gives callers the stored field itself, so writes through the
            // reference change this item's ID.
            return ref m_groupCardItemID;
        }

        #endregion

        /// <summary>
        /// Update the bridge cell.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            
        }
        /// <summary>
        /// Method to get the unmanaged AFC Group Card Item
        /// </summary>
        public unsafe CjmGroupCardItem* GetAFCGroupCardItem() { return m_pAFCItem;}

        /// <summary>
        /// This method performs cleanup for the managed obejct.
        /// </summary>
        protected unsafe void CleanUp()
        {
            // Remove the state change callback
            CnetmAfcBridgeCell* pStateBridgeCell = m_pBridgeCell;
            if (pStateBridgeCell != null)
            {
                // The field is nulled only after removal, so a repeated CleanUp skips the release.
                RemoveBridgeCell(pStateBridgeCell);
                m_pBridgeCell = null;
            }

            // Clear the unmanaged pointer
            m_pAFCItem = null;
        }

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying wheter this object is being 
        /// being disposed or finalized</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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
