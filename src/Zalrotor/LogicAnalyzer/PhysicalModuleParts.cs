using System;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class PhysicalModule
    {
        #region Members
        /// <summary>
        /// The logical module this physical module is part of.
        /// </summary>
        protected IModule m_logicalModule = null;
        #endregion Members

        #region PhysicalAfcModule
        /// <summary>
        /// Attaches the native module and reads the model name, firmware version and serial
        /// number it reports.
        /// </summary>
        public virtual unsafe void AfcSystemModule(CsmModule* systemModule)
        {
            m_afcPhysicalModule = systemModule;
            if (systemModule == null)
            {
                m_modelName = null;
                m_firmwareVersion = null;
                m_serialNumber = null;
                return;
            }
            m_modelName = systemModule->stringItemValue(CsmModule.SM_MODULE_NOMENCLATURE);
            m_firmwareVersion = systemModule->stringItemValue(CsmModule.SM_MODULE_SW_VERSION);
            m_serialNumber = systemModule->stringItemValue(CsmModule.SM_MODULE_SERIAL_NO);
        }
        #endregion //PhysicalAfcModule

        #region LogicalModule
        /// <summary>
        /// The logical module this physical module belongs to, or null.
        /// </summary>
        public virtual IModule LogicalModule
        {
            get
            {
                return m_logicalModule;
            }
        }

        public void SetLogicalModule(IModule logicalModule)
        {
            m_logicalModule = logicalModule;
        }
        #endregion //LogicalModule
    }
}
