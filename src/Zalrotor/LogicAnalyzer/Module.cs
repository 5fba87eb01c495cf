using System;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    /// <summary>
    /// Base class of the logical modules (LA, SA, DSO and external oscilloscope). A module
    /// tracks one system instrument of the host's object model and the physical modules that
    /// make it up.
    /// </summary>
    internal partial class Module : TpiProxyCell, IModule, IStandardDataSource, IModuleRunStatus
    {
        #region Members
        /// <summary>
        /// The system the module belongs to.
        /// </summary>
        protected TlaSystem m_system = null;

        /// <summary>
        /// The physical modules that make up this module.
        /// </summary>
        protected IPhysicalModule[] m_PhysicalModules = new IPhysicalModule[0];

        /// <summary>
        /// The system instrument this module stands for.
        /// </summary>
        protected unsafe CsmInstrument* m_pSystemInstrument;

        /// <summary>
        /// The common instrument held by the system instrument; refreshed by ResetInstRefs.
        /// </summary>
        protected unsafe CcmInstrument* m_pCommonInstrument;

        /// <summary>
        /// Watches the system instrument, so a load or replacement of the instrument reaches
        /// Update.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pLoadedBridge;

        /// <summary>
        /// Watches the instrument's run state, so a run start or stop raises RunStateChanged.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pRunStateBridge;

        #endregion Members

        #region ctor/dtor
        /// <summary>
        /// Starts without an instrument; AfcSystemModule attaches it.
        /// </summary>
        public unsafe Module(TlaSystem tlaSystem)
            : base(AFC_STATE_PRIORITY)
        {
            bool constructed = false;
            try
            {
                if (tlaSystem == null)
                {
                    throw new ArgumentNullException("tlaSystem", "Null system in Module constructor.");
                }
                m_system = tlaSystem;
                m_pSystemInstrument = null;
                m_pCommonInstrument = null;
                m_pLoadedBridge = null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        protected override unsafe void CleanUp()
        {
            if (IsGarbage)
            {
                return;
            }
            CnetmAfcBridgeCell* bridge = m_pLoadedBridge;
            if (bridge != null)
            {
                RemoveBridgeCell(bridge);
                m_pLoadedBridge = null;
            }
            m_pSystemInstrument = null;
            m_pCommonInstrument = null;
            m_PhysicalModules = new IPhysicalModule[0];
            base.CleanUp();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CleanUp();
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
        #endregion ctor/dtor

        #region Instrument
        /// <summary>
        /// Attaches the module to its system instrument and starts watching it.
        /// </summary>
        public virtual unsafe void AfcSystemModule(CsmInstrument* systemInstrument)
        {
            if (IsGarbage)
            {
                return;
            }
            CnetmAfcBridgeCell* bridge = m_pLoadedBridge;
            if (bridge != null)
            {
                RemoveBridgeCell(bridge);
                m_pLoadedBridge = null;
            }
            m_pSystemInstrument = systemInstrument;
            if (systemInstrument != null)
            {
                m_pLoadedBridge = AddBridgeCell((CafcCell*)systemInstrument, AFC_STATE_PRIORITY);
            }
            ResetInstRefs();
        }

        /// <summary>
        /// Re-reads the common instrument from the system instrument. The module itself stays
        /// valid until it is disposed; without an instrument its objects are simply not built.
        /// </summary>
        protected virtual unsafe void ResetInstRefs()
        {
            CsmInstrument* systemInstrument = m_pSystemInstrument;
            m_pCommonInstrument = systemInstrument != null ? systemInstrument->GetInstrument() : null;
            ResetUserNameBridge();
            if (m_pRunStateBridge != null)
            {
                RemoveBridgeCell(m_pRunStateBridge);
                m_pRunStateBridge = null;
            }
            if (m_pCommonInstrument != null)
            {
                m_pRunStateBridge = AddBridgeCell(Module1.CcmInstrument_GetRunStateCell(m_pCommonInstrument));
            }
        }

        public unsafe CsmInstrument* GetSystemInstrument()
        {
            return m_pSystemInstrument;
        }

        public unsafe CcmInstrument* GetCommonInstrument()
        {
            return m_pCommonInstrument;
        }

        /// <summary>
        /// The hardware setup proxy bound to this module's instrument, or null.
        /// </summary>
        protected unsafe HWSetup GetHWSetup()
        {
            CsmInstrument* instrument = GetSystemInstrument();
            if (instrument == null)
            {
                return null;
            }
            CnetmHWSetup* setup = Module1.CsmInstrument_GetModuleSetup(instrument);
            if (setup == null)
            {
                return null;
            }
            return Module1.epp(setup);
        }

        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (IsGarbage)
            {
                return;
            }
            if (bridgeCell == m_pLoadedBridge)
            {
                ResetInstRefs();
            }
            else if (bridgeCell == m_pUserNameBridge)
            {
                OnUserNameChanged();
            }
            else if (bridgeCell == m_pRunStateBridge)
            {
                RunStateValue state = (RunStateValue)Module1.CafcCell_GetValue(Module1.CcmInstrument_GetRunStateCell(m_pCommonInstrument));
                NetRoot.RaiseEvent(RunStateChanged, this, new RunStateEventArgs(state));
            }
            base.Update(bridgeCell);
        }
        #endregion Instrument

        #region Transactions
        protected static void GblBeginTransaction(int arg1, int arg2)
        {
            Module1.GblBeginTransaction(arg1, arg2);
        }

        protected static void GblEndTransaction()
        {
            Module1.GblEndTransaction();
        }
        #endregion Transactions

        #region IModule
        /// <summary>
        /// A copy of the physical module array, so callers cannot replace the module's entries.
        /// </summary>
        public virtual IPhysicalModule[] PhysicalModuleArray
        {
            get
            {
                IPhysicalModule[] physicalModules = m_PhysicalModules;
                IPhysicalModule[] copy = new IPhysicalModule[physicalModules.Length];
                Array.Copy(physicalModules, copy, physicalModules.Length);
                return copy;
            }
        }

        /// <summary>
        /// Replaces the physical modules that make up this module.
        /// </summary>
        public void SetPhysicalModules(IPhysicalModule[] physicalModules)
        {
            m_PhysicalModules = physicalModules ?? new IPhysicalModule[0];
        }

        public virtual IDetailedStatus GetDetailedStatus()
        {
            throw new NotSupportedException("Detailed status is not supported by this module.");
        }

        public virtual IAcquisitionData GetAcquisitionDataObject()
        {
            throw new NotSupportedException("Acquisition data is not supported by this module.");
        }

        public virtual IChannelGrouping GetChannelGroupingObject()
        {
            throw new NotSupportedException("Channel grouping is not supported by this module.");
        }

        /// <summary>
        /// The run state of the first data set the module's detailed status supports.
        /// </summary>
        public virtual RunStateValue RunState
        {
            get
            {
                IDetailedStatus status = GetDetailedStatus();
                foreach (DataSetValue dataSet in Enum.GetValues(typeof(DataSetValue)))
                {
                    if (status.TimebaseStatusSupported(dataSet))
                    {
                        return status.TimebaseRunState(dataSet);
                    }
                }
                throw new InvalidOperationException("Module has no data set with a run state.");
            }
        }

        /// <summary>
        /// Raised when the run state of the module's instrument changes.
        /// </summary>
        public virtual event RunStateChangedHandler RunStateChanged;
        #endregion IModule
    }
}
