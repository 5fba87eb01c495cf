using System;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// Class for LogicAnalyzer TPI element.
    /// </summary>
    abstract internal partial class LAElement : 
        DisplayElement,
        ILAElement
    {
        #region Members
        /// <summary>
        /// The CInnerIF to delegate to.
        /// </summary>
        protected unsafe CcmDataSource* m_pAfcDataSource = null;

        /// <summary>
        /// The LAModule of the element.
        /// </summary>
        protected LAModule m_pLAModule = null;

        /// <summary>
        /// A reference to the filter.
        /// </summary>
        protected LAFilter m_pLAFilter = null;

        /// <summary>
        /// The bridge cell for filter changes
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pFilterChangeBridge = null;
        #endregion //Members

        #region ctor/dtor
        #region IDispose
        /// <summary>
        /// Dispose local variables.
        /// </summary>
        private void Dispose()
        {
            CleanUp();
        }
        #endregion //IDispose
        #endregion //ctor/dtor

        #region Methods
        #region Internal
        #region Update
        /// <summary>
        /// The filter is resynced before FilterChanged is raised, so handlers already see the new
        /// Filter; the base update runs afterwards.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if ((m_pFilterChangeBridge == bridgeCell) &&
                ((bridgeCell->auxIFMask() & camValueBits.kFilter) != 0))
            {
                SyncToFilter();
                NetRoot.RaiseEvent(FilterChanged, this, EventArgs.Empty);
            }

            base.Update(bridgeCell);
        }
        #endregion //Update

        #region OnFilterChanged
        /// <summary>
        /// Sync to filter changed values.
        /// </summary>
        protected unsafe void SyncToFilter()
        {
            if(m_pLAModule != null)
            {
                // With no module, the previous filter is kept unchanged.
                m_pLAFilter = GetLAFilter(m_pLAModule, m_pAfcDataSource->filter());
            }
        }
        #endregion //OnFilterChanged
        #endregion //Internal
        #region IDispose
        /// <summary>
        /// Handles the clean up of the inherited classes
        /// </summary>
        public unsafe void CleanUp()
        {
            // Clean up Bridge Cells
            if (m_pFilterChangeBridge != null)
            {
                RemoveBridgeCell(m_pFilterChangeBridge);
                m_pFilterChangeBridge = null;
            }
            // Removes this class's bridge first and then the element bridge in DisplayElement.
            base.CleanUp();
        }
        #endregion //IDispose

        #region Dispose
        protected override void Dispose(bool fromApp)
        {
            if (fromApp)
            {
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
        #endregion //Methods

        #region Properties

        #region DataSet
        public virtual unsafe DataSetValue DataSet
        {
            get
            {
                // Dereferences the data source without a null check, so it must be set before this
                // is read.
                return CcmDataSourceFunctions.ToDataSetValue(m_pAfcDataSource->dataSet());
            }
        }
        #endregion //DataSet

        #region ReferencedModule
        public virtual ILAModule ReferencedModule
        {
            get
            {
                return m_pLAModule;
            }
        }
        #endregion //ReferencedModule

        #region Filter
        /// <summary>
        /// Gets the filter class encapsulating the properties of the display element.
        /// </summary>
        public virtual IFilter Filter
        {
            get
            {
                return m_pLAFilter;
            }
        }

        public virtual event EventHandler FilterChanged;
        #endregion //Filter

        #endregion //Properties
    }
}
