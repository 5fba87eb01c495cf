using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Tpi = Zalrotor.LogicAnalyzer.Serial;

    /// <summary>
    /// This class is responsible for determining what
    /// serial support packages are installed with the
    /// application and also provides proxy functionality
    /// for creating interface objects based on what support
    /// objects are installed.
    /// </summary>
    internal partial class SerialManager : IDisposable
    {
        #region Data Members

        /// <summary>
        /// Name of shared assembly, used to find the version of an interface
        /// referenced by the shared plugin itself
        /// </summary>
        protected string m_sharedAssemblyName;

        /// <summary>
        /// Name of shared assembly, used to find the version of an interface
        /// referenced by the aux plugin
        /// </summary>
        protected string m_auxAssemblyName;

        /// <summary>
        /// Required version of interface code built into application
        /// </summary>
        protected Version m_interfacesVersion;

        /// <summary>
        /// Minimum aux plugin version, a version greater or equal to conveys
        /// that the aux plugin support a specific version of the interfaces's shared plugin.
        /// </summary>
        protected Version m_minAuxVersion;

        /// <summary>
        /// Hastable of installed ModuleConfigPlugIn classes
        ///  mapped by firmwareID provided by the FirmwareIDAttribute
        /// Key = FirmwareID, Value = ModuleConfigPlugIn based class
        /// </summary>
        protected Hashtable m_moduleConfigHashtable;

        /// <summary>
        /// Hastable of installed IHWSetup based classes keyed on Type of HwSetupType property 
        /// Key = FirmwareID, Value = Type of ModuleConfigPlugIn based class 
        /// </summary>
        
        protected Hashtable m_hwSetupCompatibility;

        /// <summary>
        /// Hashtable of installed serial support objects.
        /// Key = FirmwareID string
        /// Value = SerialManager.SerialSupportInfo
        /// </summary>
        protected Dictionary<string, SerialSupportInfo> m_serialSupports;

        /// <summary>
        /// Hashtable of registry "desc" parameters (description of support installed)
        /// mapped by firmwareID provided by the FirmwareIDAttribute
        /// Key = FirmwareID, Value = Desc string
        /// </summary>
        protected Hashtable m_registryDescriptions;

        /// <summary>
        /// String containing the firmwareIDs of the currently
        /// installed support, used for error/information purposes
        /// </summary>
        protected string m_firmwareIDs;

        /// <summary>
        /// List of instantiated serial ModuleConfigPlugIn based proxy objects
        /// </summary>
        protected ArrayList m_plugInProxys;

        /// <summary>
        /// List of instantiated serial support HWSetup based proxy objects
        /// </summary>
        protected ArrayList m_hwSetupProxys;

        /// <summary>
        /// Data structure used to hold onto support type info.
        /// </summary>
        protected class SerialSupportInfo
        {
            #region Data Members

            private FirmwareIdentityAttribute m_fwIdAttribute;
            private Type m_hwSetupType;
            private Type m_moduleConfigType;

            #endregion

            #region Constructors

            /// <summary>
            /// SerialSupportInfo constructor
            /// </summary>
            /// <param name="fwIdAttribute"></param>
            /// <param name="hwSetupType"></param>
            /// <param name="moduleConfigType"></param>
            public SerialSupportInfo(
                    FirmwareIdentityAttribute fwIdAttribute,
                    Type hwSetupType,
                    Type moduleConfigType)
            {
                // All three parts are required, so code reading a stored SerialSupportInfo never
                // has to check these properties for null.
                if (fwIdAttribute == null)
                    throw new ArgumentNullException("fwIdAttribute");
                if (hwSetupType == null)
                    throw new ArgumentNullException("hwSetupType");
                if (moduleConfigType == null)
                    throw new ArgumentNullException("moduleConfigType");

                m_fwIdAttribute = fwIdAttribute;
                m_hwSetupType = hwSetupType;
                m_moduleConfigType = moduleConfigType;
            }

            #endregion

            #region Properties

            public FirmwareIdentityAttribute FwIdentityAttribute
            {
                get
                {
                    return m_fwIdAttribute;
                }
            }

            public Type HwSetupType
            {
                get
                {
                    return m_hwSetupType;
                }
            }

            public Type ModuleConfigType
            {
                get
                {
                    return m_moduleConfigType;
                }
            }

            #endregion
        }

        #endregion

        #region Constructors

        /// <summary>
        /// SerialManager constructor
        /// </summary>
        public SerialManager()
        {
            m_sharedAssemblyName = null;
            m_interfacesVersion = null;
            m_serialSupports = null;
            m_firmwareIDs = null;

            m_plugInProxys = null;
            m_hwSetupProxys = null;
        }

        #endregion

        #region Interface

        /// <summary>
        /// CreateHWSetupObjects
        /// </summary>
        /// <param name="firmwareID">firmware id string</param>
        /// <param name="config">system instrument</param>
        /// <returns>HWSetup proxy object</returns>
        public unsafe HWSetup CreateHWSetupObjects(
            string firmwareID,
            CsmInstrument* systemInst,
            CcymConfig* config)
        {
            HWAccess registerAccess = null;
            HWSetup hwSetupProxy = null;
            bool noGroup = false;

            // The support table is built lazily by the first public call that needs it.
            if (m_serialSupports == null)
            {
                Initialize();
            }

            // A configuration pointer takes precedence over the system instrument. Setups built
            // from a configuration are created with noGroup set.
            if (config != null)
            {
                 registerAccess = CreateHWAccess(config);
                 noGroup = true;
            }
            else
            {
                registerAccess = CreateHWAccess(systemInst);
            }

            if (registerAccess == null)
            {
                return null;
            }

            // Pass the systemInst to the CreateHWSetup object (i.e., LA instance to set up)....
            var hwSetup = CreateHWSetup(firmwareID, registerAccess, noGroup);
            if (hwSetup == null)
            {
                // The register access is owned here until a proxy wraps the setup, so every
                // failure path must dispose it.
                registerAccess.Dispose();
                DisplayHWSetupError(firmwareID, systemInst, config);
                return null;
            }

            hwSetupProxy = CreateHWSetupProxy(hwSetup);
            if (hwSetupProxy == null)
            {
                registerAccess.Dispose();
            }

            return hwSetupProxy;
        }

        /// <summary>
        /// CreateModuleConfigObjects
        /// </summary>
        /// <param name="firmwareID">firmware id string</param>
        /// <param name="systemInst">systemInst object</param>
        /// <param name="hwSetup">HWSetup proxy object</param>
        /// <returns>ModuleConfigPlugIn proxy object</returns>
        public unsafe PlugIn CreateModuleConfigObjects(
            string firmwareID,
            CsmInstrument* systemInst,
            HWSetup hwSetup)
        {
            if (m_serialSupports == null)
            {
                Initialize();
            }

            SAModule saModule = CreateSAModule(systemInst, hwSetup);
            if (saModule == null)
            {
                return null;
            }

            IModuleConfigPlugIn modConfigPlugIn = CreateModuleConfigPlugIn(
                    firmwareID,
                    saModule);
            if (modConfigPlugIn == null)
            {
                // Objects are disposed in reverse order of creation on each failure, so nothing
                // half-built is left behind.
                saModule.Dispose();
                return null;
            }

            ModuleConfigPlugIn modConfigProxy = CreateModuleConfigProxy(
                    modConfigPlugIn,
                    systemInst);
            if (modConfigProxy == null)
            {
                modConfigPlugIn.Dispose();
                saModule.Dispose();
                return null;
            }

            return modConfigProxy;
        }

        /// <summary>
        /// Deletes all objects (and their subordinate objects) created by the
        /// serial ModuleConfigPlugIn
        /// </summary>
        public void DeleteAllSerialObjects()
        {
            // Module configs are deleted before the hardware setups they were created on.
            DeleteAllModuleConfigs();
            DeleteAllHWSetups();
        }

        /// <summary>
        /// Cleans up all internal resources of the serial ModuleConfigPlugIn
        /// and any dependent objects
        /// </summary>
        public void CleanUp()
        {
            DeleteAllSerialObjects();
        }

        /// <summary>
        /// GetSerialSupportInventory
        /// </summary>
        /// <returns></returns>
        public List<string> GetSerialSupportInventory()
        {
            Type serialTypeInQuestion;
            SerialSupportInfo theSupportInfo;

            List<string> theSupportInfoList = new List<string>();

            if (m_serialSupports == null)
            {
                Initialize();
            }

            // First build descriptions for each serial support type we wish to support.

            // First extract the inventory from the installed plugins
            if (m_serialSupports != null)
            {
                foreach (var pair in m_serialSupports)
                {
                    theSupportInfo = pair.Value;

                    if (theSupportInfo != null)
                    {
                        serialTypeInQuestion = theSupportInfo.ModuleConfigType;
                    }
                    else
                    {
                        serialTypeInQuestion = null;
                    }

                    if (serialTypeInQuestion != null)
                    {
                        // Each entry is tab-separated as "name, version, description" for callers
                        // that split on tabs.
                        string name = SupportName(serialTypeInQuestion);
                        string version = SupportVersion(serialTypeInQuestion);
                        string desc = SupportDescription(serialTypeInQuestion);

                        string theFullString = string.Format("{0}\t{1}\t{2}", name, version, desc);

                        theSupportInfoList.Add(theFullString);
                    }
                }
            }

            return theSupportInfoList;
        }

        /// <summary>
        /// Returns true if the two modules provided are compatiable with each other
        /// Serial support modules must match channel width and firmware Ids
        /// </summary>
        /// <param name="module1"></param>
        /// <param name="module2"></param>
        /// <returns></returns>
        public unsafe bool CompatibleModules(
                CsmModule* module1,
                CsmModule* module2)
        {
            bool moduleCompatible = false;

            if ((module1 != null) &&
                (module2 != null))
            {
                // The module's software version field is used as its firmware ID.
                string firmwareID1 = new string(Module1.fax((ATL.bb*)Module1.fdo((CafcCompositeCell*)module1, Module1.SM_MODULE_SW_VERSION)));
                string firmwareID2 = new string(Module1.fax((ATL.bb*)Module1.fdo((CafcCompositeCell*)module2, Module1.SM_MODULE_SW_VERSION)));

                // Both conditions must hold: equal channel width and firmware IDs that resolve to
                // the same hardware setup type.
                if ((Module1.fdy((CafcCompositeCell*)module1, Module1.SM_MODULE_CHAN_WIDTH) ==
                    Module1.fdy((CafcCompositeCell*)module2, Module1.SM_MODULE_CHAN_WIDTH)) &&
                    IsLoadCompatibleFwID(firmwareID1, firmwareID2))
                {
                    moduleCompatible = true;
                }
            }

            return moduleCompatible;
        }

        /// <summary>
        /// IsLoadCompatibleFwID
        /// </summary>
        /// <param name="firmwareID1">firmwareID string 1</param>
        /// <param name="firmwareID2">firmwareID string 2</param>
        /// <returns>if they are load compatible</returns>
        public bool IsLoadCompatibleFwID(string firmwareID1, string firmwareID2)
        {
            Type moduleConfig1;
            Type moduleConfig2;
            bool isCompatible = false;

            // Saved-setup compatibility is used here (false), not hardware compatibility.
            moduleConfig1 = GetCompatibleHwSetup(firmwareID1, false);
            moduleConfig2 = GetCompatibleHwSetup(firmwareID2, false);

            // An ID with no matching support is never compatible, even with an identical ID.
            if (moduleConfig1 != null && moduleConfig2 != null)
            {
                isCompatible = (moduleConfig1 == moduleConfig2);
            }

            return isCompatible;
        }

        /// <summary>
        /// GetFirmwareCompatibility
        /// </summary>
        /// <param name="HwSetupType">HwSetup Type</param>
        /// <returns>support compatibility object</returns>
        public static FirmwareCompatibility GetFirmwareCompatibility(Type HwSetupType)
        {
            FirmwareIdentityAttribute fwIdAttr = null;
            FirmwareCompatibility compatibility = null;

            if (HwSetupType != null)
            {
                // Returns null when the type is null or has no FirmwareIdentityAttribute.
                fwIdAttr = Attribute.GetCustomAttribute(HwSetupType, typeof(FirmwareIdentityAttribute))
                        as FirmwareIdentityAttribute;
            }

            if (fwIdAttr != null)
            {
                compatibility = fwIdAttr.Compatibility;
            }

            return compatibility;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// DiscoverSerialSupports
        /// </summary>
        protected void DiscoverSerialSupports()
        {
            // Initialize the serial support info container
            m_serialSupports.Clear();

            // Initialize the supported FirmwareIDs string, 
            // so it can be set in the for loop below.
            m_firmwareIDs = null;

            // Start at the basedir of the NET plugIns.
            string basedir = GetSerialSupportsDir();

            // Search all the plugins and their subdirectories for ones that implement
            // the IModuleConfigManager interface.
            SearchDirectory(basedir);
        }

        /// <summary>
        /// SearchDirectory
        /// </summary>
        /// <param name="path">path string</param>
        protected void SearchDirectory(string path)
        {
            // Look for shared and aux plugins in the given directory
            if (Directory.Exists(path))
            {
                // Every directory in the tree is checked, not only leaf directories.
                CheckValidSupportPackage(path);

                // Recurse into subdirectories of this plugin looking for more
                // aux plugins
                string[] subdirs = null;
                try
                {
                    // If the directory cannot be listed, only the recursion below it is skipped;
                    // this directory was already checked.
                    subdirs = Directory.GetDirectories(path);
                }
                catch (SystemException)
                {
                    // Just catch the exception and try to get the dlls anyways
                }

                int subdirsLength = (subdirs != null) ? subdirs.Length : 0;
                for (int i = 0; i < subdirsLength; ++i)
                {
                    SearchDirectory(subdirs[i]);
                }
            }
        }

        /// <summary>
        /// Searches the given dlls for classes
        /// </summary>
        /// <param name="path">full path of the dll</param>
        /// <returns></returns>
        protected Type SearchForDLL(Type interfaceType, string path)
        {
            string[] dllFiles = null;
            try
            {
                dllFiles = Directory.GetFiles(path, "*.dll");
            }
            catch (Exception)
            {
                // no reason to log this error here, because we know
                // the dlls in the directories we are searching
                // will be valid
                return null;
            }

            // The first DLL in the listing that implements the interface wins; later ones are not
            // examined.
            for (int i = 0; i < dllFiles.Length; ++i)
            {
                Type findType = DllImplementsInterface(interfaceType, dllFiles[i]);
                if (findType != null)
                {
                    return findType;
                }
            }

            return null;
        }

        /// <summary>
        /// Check that dlls loaded come from interface versions greater
        /// than or compatible with the available interfaces
        /// </summary>
        /// <param name="assembly">implementation assembly of the interface</param>
        /// <returns>if version is valid or not</returns>
        protected bool CheckTpiNetInterfacesVersion(Assembly assembly)
        {
            if (assembly != null)
            {
                bool retVal = true;

                // The versions come from the package's references to the interface assemblies, not
                // from the package's own version.
                Version tpiNetSharedVersion = GetInterfacesVersion(assembly, m_sharedAssemblyName);
                Version tpiNetAuxVersion = GetInterfacesVersion(assembly, m_auxAssemblyName);

                if (tpiNetSharedVersion != null)
                {
                    retVal = true;

                    Version tempVersion = m_interfacesVersion;

                    if (tempVersion != null)
                    {
                        // The application's interfaces must be the same as or newer than those the
                        // package was built against. Example: 2.1 application, 2.0 package passes;
                        // 2.0 application, 2.1 package fails.
                        retVal = (tempVersion >= tpiNetSharedVersion);
                    }

                    if (tpiNetAuxVersion != null)
                    {
                        // The aux check applies only when the package references the aux assembly.
                        retVal = retVal && (tpiNetAuxVersion >= m_minAuxVersion);
                    }
                    return retVal;
                }
            }
            // A package that does not reference the shared interface assembly is rejected.
            return false;
        }

        /// <summary>
        /// Returns the version of the referenced inferace assembly
        /// </summary>
        /// <returns>0 if no reference found otherwise it will
        /// return a valid version object</returns>
        protected Version GetInterfacesVersion(Assembly assembly, string iFaceAssemblyName)
        {
            if ((assembly != null) && (iFaceAssemblyName != null))
            {
                AssemblyName[] refAssemblies = assembly.GetReferencedAssemblies();

                for (int i = 0; i < refAssemblies.Length; ++i)
                {
                    // Names are compared case-insensitively, and the first match is used.
                    if (0 == String.Compare(iFaceAssemblyName, refAssemblies[i].Name, true))
                    {
                        return refAssemblies[i].Version;
                    }
                }
            }

            return null;
        }

        #region Create helpers

        /// <summary>
        /// CreateHWSetupProxy 
        /// </summary>
        /// <returns>HWSetup</returns>
        /// <remarks>Creates an HWSetup proxy object</remarks>
        protected HWSetup CreateHWSetupProxy(Tpi.IHWSetup hwSetup)
        {
            HWSetup hwSetupProxy = new HWSetup(hwSetup);
            // Each proxy is recorded so that DeleteAllHWSetups can dispose it.
            m_hwSetupProxys.Add(hwSetupProxy);
            return hwSetupProxy;
        }

        /// <summary>
        /// CreateSAModule
        /// </summary>
        /// <param name="systemInst">systemInst object</param>
        /// <param name="hwSetup">HWSetup proxy object</param>
        /// <returns>SAModule</returns>
        /// <remarks> Creates a SAModule object</remarks>
        protected unsafe SAModule CreateSAModule(
                CsmInstrument* systemInst, HWSetup hwSetup)
        {
            if (hwSetup == null)
            {
                return null;
            }

            SAModule saModule;
            // Returns null when the plug-in support system is not a TlaSystem.
            TlaSystem tlaSystem = NetRoot.TlaPlugInSupportObject.System as TlaSystem;

            if (tlaSystem == null) {
                return null;
            }

            saModule = new SAModule(tlaSystem);
            saModule.AfcSystemModule(systemInst);

            return saModule;
        }

        /// <summary>
        /// CreateModuleConfigProxy
        /// </summary>
        /// <param name="plugIn">interface plugin obj</param>
        /// <param name="systemInst">system instrument object</param>
        /// <returns>ModuleConfigPlugIn</returns>
        /// <remarks>Creates a ModuleConfigPlugIn proxy</remarks>
        protected unsafe ModuleConfigPlugIn CreateModuleConfigProxy(
            IModuleConfigPlugIn plugIn, CsmInstrument* systemInst)
        {
            ModuleConfigPlugIn modConfigProxy = new ModuleConfigPlugIn(plugIn, systemInst);
            m_plugInProxys.Add(modConfigProxy);
            return modConfigProxy;
        }

        #endregion

        /// <summary>
        /// GetCompatibleHwSetup
        /// </summary>
        /// <param name="fwID">is a hwSetupType existing for fwID string param</param>
        /// <param name="checkHwCompatible"></param>
        /// <returns>the HwSetupType of the fwID string param</returns>
        /// <remarks> checkHwCompatible = true</remarks>
        protected Type GetCompatibleHwSetup(string fwID, bool checkHwCompatible)
        {
            Type hwSetupType = null;

            SerialSupportInfo theSupportInfo = GetCompatibleSupport(fwID, checkHwCompatible);
            if (theSupportInfo != null)
            {
                hwSetupType = theSupportInfo.HwSetupType;
            }

            return hwSetupType;
        }

        /// <summary>
        /// DeleteAllModuleConfigs
        /// </summary>
        /// <remarks>
        /// Deletes all the instantiated serial ModuleConfigPlugIn based proxy objects
        /// </remarks>
        protected void DeleteAllModuleConfigs()
        {
            ModuleConfigPlugIn modConfigProxy;
            IModuleConfigPlugIn modConfigPlugIn;

            // Entries are removed from the front one at a time, so the loop ends even when an
            // entry is not the expected type.
            while (m_plugInProxys != null && m_plugInProxys.Count > 0)
            {
                modConfigProxy = m_plugInProxys[0] as ModuleConfigPlugIn;

                if (modConfigProxy != null)
                {
                    // The wrapped plug-in is fetched before the proxy is disposed, and then
                    // disposed after it.
                    modConfigPlugIn = modConfigProxy.GetIModuleConfigPlugIn();
                    modConfigProxy.Dispose();
                    if (modConfigPlugIn != null)
                    {
                        modConfigPlugIn.Dispose();
                    }
                }
                m_plugInProxys.RemoveAt(0);
            }
        }

        /// <summary>
        /// DeleteAllHWSetups
        /// </summary>
        /// <remarks>
        /// Deletes all the instantiated serial support HWSetup based proxy objects
        /// </remarks>
        protected void DeleteAllHWSetups()
        {
            HWAccess hwAccess;
            HWSetup hwSetup;
            Tpi.IAppComm appComm;

            while (m_hwSetupProxys != null && m_hwSetupProxys.Count > 0)
            {
                hwSetup = m_hwSetupProxys[0] as HWSetup;

                if (hwSetup != null)
                {
                    hwAccess = null;
                    appComm = hwSetup.GetIHWSetup() as Tpi.IAppComm;
                    if (appComm != null)
                    {
                        // The HWAccess is reached through the setup's IAppComm, because the setup
                        // proxy does not own it.
                        hwAccess = appComm.HWAccess as HWAccess;
                    }

                    hwSetup.Dispose();
                    if (hwAccess != null)
                    {
                        hwAccess.Dispose();
                    }
                }

                m_hwSetupProxys.RemoveAt(0);
            }
        }

        /// <summary>
        /// GetSupportedFirmwareIDs
        /// </summary>
        /// <returns>string ID</returns>
        protected string GetSupportedFirmwareIDs()
        {
            string retVal = m_firmwareIDs;

            if (retVal == null)
            {
                retVal = String.Empty;
            }

            return retVal;
        }

        /// <summary>
        /// GetCompatibleSupport
        /// </summary>
        /// <param name="fwID">fwID string param</param>
        /// <param name="checkHwCompatible">checkHwCompatible bool param</param>
        /// <returns>support object if found</returns>
        protected SerialSupportInfo GetCompatibleSupport(
            string fwID,
            bool checkHwCompatible)
        {
            SerialSupportInfo theSupportInfo = null;

            if (m_serialSupports == null)
            {
                Initialize();
            }

            // Do a straight look up first
            if (!m_serialSupports.TryGetValue(fwID, out theSupportInfo))
            {
                // Searching for a compatible version of a support object
                // where fwID = the firmware ID of the HW that is being loaded.
                Dictionary<string, SerialSupportInfo>.ValueCollection values =
                        m_serialSupports.Values;

                theSupportInfo = null;
                // The scan follows dictionary order, so if several supports accept fwID, the
                // choice among them is not defined.
                foreach (object v in values)
                {
                    SerialSupportInfo support = v as SerialSupportInfo;
                    // Check if we found a match, or if not is the support we are looking at is saveset compatible
                    if (IsCompatibleSupport(support, fwID, checkHwCompatible))
                    {
                        theSupportInfo = support;
                        break;
                    }
                }
            }

            return theSupportInfo;
        }

        /// <summary>
        /// IsCompatibleSupport
        /// </summary>
        /// <param name="support">SerialSupportInfo param</param>
        /// <param name="fwID">fwID string param</param>
        /// <param name="checkHwCompatible">checkHwCompatible bool param</param>
        /// <returns>if support is compatible</returns>
        protected bool IsCompatibleSupport(
            SerialSupportInfo support,
            string fwID,
            bool checkHwCompatible)
        {
            if ((support != null) && (fwID != null))
            {
                FirmwareCompatibility attribCompatibility = support.FwIdentityAttribute.Compatibility;

                // The firmware ID is compared case-insensitively, so an ID that differs from a key
                // only in case still matches here.
                bool isCompatible = (0 == String.Compare(support.FwIdentityAttribute.FirmwareID, fwID, true));

                if (!isCompatible)
                {
                    // Check of Load compatibility (HW or Saveset)
                    if (attribCompatibility != null)
                    {
                        // The hardware check and the saved-setup check are mutually exclusive; the
                        // flag chooses one.
                        isCompatible = checkHwCompatible ? attribCompatibility.IsHardwareCompatible(fwID) : attribCompatibility.IsSavedSetupCompatible(fwID);
                    }

                    // Check if my firmware ID shows up in the load compatibilty string array .
                    if (!isCompatible && !checkHwCompatible)  // Saveset compatibility.
                    {
                        string[] compatibleFwIds = support.FwIdentityAttribute.LoadCompatibility;
                        if (compatibleFwIds != null)
                        {
                            for (int i = 0; i < compatibleFwIds.Length; ++i)
                            {
                                string theCompatibleID = compatibleFwIds[i];

                                if ((theCompatibleID != null) &&
                                        (0 == String.Compare(theCompatibleID, fwID, true)))
                                {
                                    isCompatible = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                return isCompatible;
            }
            else
            {
                return false;
            }
        }

        #endregion  Helpers

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is object disposing?</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                CleanUp();
            }
        }

        /// <summary>
        /// IDispose.Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);        // Do what dispose does.
            GC.SuppressFinalize(this);  // Don't finalize again.
        }

        #endregion
    }
