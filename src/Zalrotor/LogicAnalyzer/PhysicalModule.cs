using System;
using System.Diagnostics;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    /// <summary>
    /// Base class of all application modules.
    /// </summary>
    internal partial class PhysicalModule : 
        TpiProxyCell,
        IPhysicalModule
    {
        #region Members
        /// <summary>
        /// The model name
        /// </summary>
        protected string m_modelName = null;

        /// <summary>
        /// The firmware version.
        /// </summary>
        protected string m_firmwareVersion = null;

        /// <summary>
        /// The physical module serial number.
        /// </summary>
        protected string m_serialNumber = null;

        /// <summary>
        /// The system the module belongs to.
        /// </summary>
        protected TlaSystem m_system = null;

        /// <summary>
        /// The AFC physical module.
        /// </summary>
        protected unsafe CsmModule* m_afcPhysicalModule;
        #endregion Members

        #region ctor/dtor
        /// <summary>
        /// Starts with no native module, so the channel, depth and diagnostic properties report
        /// their defaults until it is set.
        /// </summary>
        public unsafe PhysicalModule(TlaSystem system)
        {
            m_modelName = null;
            m_firmwareVersion = null;
            m_serialNumber = null;

            m_system = system;

            m_afcPhysicalModule = null;

            try
            {
                // The null check sits inside the try so the base part is disposed before the
                // exception escapes the constructor.
                if (system == null)
                {
                    throw new ArgumentNullException("Null system pointer in PhysicalModule constructor.");
                }
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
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
        #region IDispose
        public unsafe void CleanUp()
        {
            // These fields are managed strings, so clearing the references is all that is needed.
            if (m_modelName != null)
            {
                // NOTE: THIS REALLY IS A MANAGED RESOURCE. DO NOT DELETE.
                m_modelName = null;
            }

            if (m_firmwareVersion != null)
            {
                // NOTE: THIS REALLY IS A MANAGED RESOURCE. DO NOT DELETE.
                m_firmwareVersion = null;
            }

            if (m_serialNumber != null)
            {
                // NOTE: THIS REALLY IS A MANAGED RESOURCE. DO NOT DELETE.
                m_serialNumber = null;
            }
            if (m_afcPhysicalModule != null)
            {
                // The native module is only forgotten, not released, here.
                m_afcPhysicalModule = null;
            }
            if (m_system != null)
            {
                m_system = null;
            }
        }
        #endregion //IDispose
        #region Public
        #region IDefault Members
        #endregion //IDefault Member

        #region Physical Module
        #region ModelName
        /// <summary>
        /// Gets the model name.
        /// </summary>
        public virtual string ModelName
        {
            get
            {
                return m_modelName;
            }
        }
        #endregion //ModelName

        #region FirmwareVersion
        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        public virtual string FirmwareVersion
        {
            get
            {
                return m_firmwareVersion;
            }
        }
        #endregion //FirmwareVersion

        #region SerialNumber
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
        }
        #endregion //SerialNumber

        #region NumChannelsAttribute
        /// <summary>
        /// Retrieves the number of channels
        /// </summary>
        public virtual unsafe int NumChannels
        {
            get
            {
                if (m_afcPhysicalModule == null)
                {
                    // -1 marks that no native module is attached, distinct from any real channel
                    // count.
                    return -1;
                }
                return m_afcPhysicalModule->intItemValue(CsmModule.SM_MODULE_CHAN_WIDTH);
            }
        }
        #endregion //NumChannelsAttribute

        #region MemoryDepth
        /// <summary>
        /// Retrieves the memory depth of the system.
        /// </summary>
        public virtual unsafe long MemoryDepth
        {
            get
            {
                if (m_afcPhysicalModule == null)
                {
                    // -1 means no native module; a real depth is the native integer widened to
                    // long.
                    return -1;
                }
                return (long)
                    m_afcPhysicalModule->intItemValue(CsmModule.SM_MODULE_MAIN_DEPTH);
            }
        }
        #endregion //MemoryDepth

        #region DiagnosticStatus
        /// <summary>
        /// Gets the diagnostic mode of the module.
        /// </summary>
        public virtual unsafe DiagnosticStatus DiagnosticStatus
        {
            get
            {
                CsmModule* module = m_afcPhysicalModule;

                if (module == null)
                    return DiagnosticStatus.NoDiagnostics;

                switch (module->diagResult())
                {
                    case SmDiagResult.sdrPass:
                        return DiagnosticStatus.Passed;
                    case SmDiagResult.sdrFail:
                        return DiagnosticStatus.Failed;
                    case SmDiagResult.sdrCal:
                        return DiagnosticStatus.CalPrompt;
                    case SmDiagResult.sdrErr:
                    // Error and empty results are reported the same way as having no diagnostics.
                    case SmDiagResult.sdrEmpty:
                        return DiagnosticStatus.NoDiagnostics;
                }
                // Reached only for a native result value not listed above; release builds fall
                // back to NoDiagnostics.
                Debug.Fail("The enumeration inexplicably reached a state that should not exist.");
                return DiagnosticStatus.NoDiagnostics;
            }
        }
        #endregion //DiagnosticStatus
        #endregion //Physical Module
        #endregion //Public


        #region Internal
        #region Update
        /// <summary>
        /// The body is deliberately empty, so bridge notifications sent to a module are ignored.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // A module doesn't change it's properties, but the
            // base class requires this function be overridden
            // in order to be derived from this class.
        }
        #endregion // Update

        #region PhysicalAfcModule
        /// <summary>
        /// Gets a pointer to the AfcData module.
        /// </summary>
        /// <returns>AFC phsycial module.</returns>
        public unsafe CsmModule* AfcSystemModule()
        {
            return m_afcPhysicalModule;
        }
        #endregion //PhysicalAfcModule
        #endregion //Internal

        #region Protected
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
        #endregion //Protected
        #endregion //Methods
    }
}
