/*
 * Keeps a window's list of display elements in step with change notices from bridge cells. Update
 * first passes each cell to the base class. It then raises WindowBoundsChanged for the center
 * bridge. For the element set bridge, it reads the change mask and either syncs the list or clears
 * and resyncs it. Update, GetDisplayElements and CleanUp all share the list in
 * m_pAllDisplayElements, and disposing from the application runs CleanUp before the base class
 * disposes.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Controls;

namespace Zalrotor.LogicAnalyzer
{
    /// <summary>
    /// Implementation of a TPAuxIF.Window.
    /// </summary>
    internal partial class MeasurableWindow :
        SearchableWindow,
        IMeasurableWindow
    {
        #region Members
        /// <summary>
        /// A TPAuxIF::Instrument::Window to delegate to.
        /// </summary>
        protected unsafe CcmElementSet* m_elementSet = null;

        /// <summary>
        /// A Scope system.
        /// </summary>
        protected TlaSystem m_system = null;

        /// <summary>
        /// A bridge cell to the AfcDataView.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_elementSetBridge = null;

        /// <summary>
        /// The list of elements in this window.
        /// </summary>
        protected ArrayList m_pAllDisplayElements = null;

        /// <summary>
        /// Element set changes that require a sync to the element set.
        /// </summary>
        private static readonly uint s_elementSetSyncMask =
            (uint)(camValueBits.kElementAdded |
                   camValueBits.kElementRemoved |
                   camValueBits.kElementOrder |
                   camValueBits.kElementChanged);

        /// <summary>
        /// Element set changes that require the display elements to be rebuilt.
        /// </summary>
        private static readonly uint s_elementSetResetMask =
            (uint)camValueBits.kElementSetReset;
        #endregion //Members

        #region ctor/dtor
        #region IDispose
        private void Dispose()
        {
            CleanUp();
        }
        #endregion IDispose
        #endregion //ctor/dtor

        #region Methods
        #region Public

        #region GetDiaplayElements
        public virtual IDisplayElement[] GetDisplayElements()
        {
            // ToArray returns a new IDisplayElement[] copy, so callers cannot change the list
            // itself; the list must exist, and CleanUp sets it to null.
            return m_pAllDisplayElements.ToArray(typeof(IDisplayElement)) as IDisplayElement[];
        }
        #endregion //GetDisplayElements
        #endregion //Public

        #region Internal
        #region Update
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Base handling runs for every bridge cell before either branch below is tested.
            base.Update(bridgeCell);

            if (bridgeCell == m_centerBridge)
            {
                NetRoot.RaiseEvent(WindowBoundsChanged, this, EventArgs.Empty);
            }
            else if (bridgeCell == m_elementSetBridge)
            {
                uint changed = (uint)m_elementSetBridge->auxIFMask();

                // Both tests read the same mask, so both can fire. For example, with kElementAdded
                // and kElementSetReset set, SyncToElementSet(changed) runs first, then the list is
                // cleared and SyncToElementSet(0) runs.
                if ((s_elementSetSyncMask & changed) != 0)
                {
                    SyncToElementSet(changed);
                }

                if ((s_elementSetResetMask & changed) != 0)
                {
                    // A reset drops every current element before syncing with a zero mask, so
                    // nothing from the old list remains.
                    ClearDisplayElementsLists();
                    SyncToElementSet(0);
                }
            }
        }
        #endregion //Update
        #endregion //Internal

        #region Protected
        #region CleanUp
        /// <summary>
        /// Clean up the local members of measurable window.
        /// </summary>
        /// <remarks>This method gets called from derived classes.</remarks>
        public unsafe void CleanUp()
        {
            // Setting the field to null after removal means later Update calls can no longer match
            // this bridge, and a repeated CleanUp skips the removal.
            if (m_elementSetBridge != null)
            {
                RemoveBridgeCell(m_elementSetBridge);
                m_elementSetBridge = null;
            }

            ClearDisplayElementsLists();
            // The null check in ClearDisplayElementsLists lets a second CleanUp pass through
            // without touching the list.
            m_pAllDisplayElements = null;
        }
        #endregion //CleanUp

        #region InitializeDisplayElementsLists
        private void ClearDisplayElementsLists()
        {
            ArrayList arrLst = m_pAllDisplayElements;

            if (arrLst != null)
            {
                // Walks from the last index to the first. Entries that are not a DisplayElement
                // are skipped here but are still dropped by Clear.
                int ind = arrLst.Count - 1;
                while (ind >= 0)
                {
                    DisplayElement pItem = m_pAllDisplayElements[ind] as DisplayElement;

                    if (pItem != null)
                    {
                        ClearDisplayElement(pItem);
                    }
                    ind--;
                }
                m_pAllDisplayElements.Clear();
            }
        }
        #endregion //InitializeDisplayElementsLists

        #region Dispose
        protected override void Dispose(bool fromApp)
        {
            if (fromApp)
            {
                // The finally block makes base disposal happen even if CleanUp throws; when
                // fromApp is false, only the base class is disposed.
                try
                {
                    Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion //Dispose
        #endregion //Protected

        #endregion //Methods

        #region Properties
        #region Public
        #region Events
        public virtual event CommonCollectionChangedHandler DisplayElementsChanged;
        #endregion //Events

        /// <summary>
        /// Event raised when the window bounds (x, y, width, height) change on the tpi.Window.
        /// </summary>
        public virtual event EventHandler WindowBoundsChanged;
        #endregion //Public
        #endregion //Properties
    }
}
