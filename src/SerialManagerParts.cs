using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Tpi = Zalrotor.LogicAnalyzer.Serial;

    /// <summary>
    /// The discovery of the serial support packages and the creation of their objects.
    /// </summary>
    internal partial class SerialManager
    {
        #region Initialization

        /// <summary>
        /// Builds the support table: the interfaces this bridge offers, then every package in the
        /// support directories whose setup and configuration types fit them.
        /// </summary>
        protected void Initialize()
        {
            AssemblyName interfaces = typeof(Tpi.IHWSetup).Assembly.GetName();
            m_sharedAssemblyName = interfaces.Name;
            m_auxAssemblyName = typeof(IModuleConfigPlugIn).Assembly.GetName().Name;
            m_interfacesVersion = interfaces.Version;
            // Packages built against any release of the same major version of the aux interfaces
            // are accepted.
            m_minAuxVersion = new Version(interfaces.Version.Major, 0);

            m_moduleConfigHashtable = new Hashtable();
            m_hwSetupCompatibility = new Hashtable();
            m_registryDescriptions = new Hashtable();
            m_serialSupports = new Dictionary<string, SerialSupportInfo>(StringComparer.OrdinalIgnoreCase);

            if (m_plugInProxys == null)
            {
                m_plugInProxys = new ArrayList();
            }
            if (m_hwSetupProxys == null)
            {
                m_hwSetupProxys = new ArrayList();
            }

            DiscoverSerialSupports();
        }

        /// <summary>The base directory of the .NET plug-ins, where the support packages are installed.</summary>
        protected string GetSerialSupportsDir()
        {
            PlugInManager plugInManager = NetRoot.PlugInManagerObject;
            if (plugInManager != null)
            {
                return plugInManager.PlugInDirectory;
            }
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns");
        }

        /// <summary>
        /// A directory holds a support package when one of its DLLs has a hardware setup type and
        /// one a module configuration type, and the setup type carries a firmware identity. The
        /// first package found for a firmware ID is kept.
        /// </summary>
        protected void CheckValidSupportPackage(string path)
        {
            Type hwSetupType = SearchForDLL(typeof(Tpi.IHWSetup), path);
            if (hwSetupType == null)
            {
                return;
            }
            Type moduleConfigType = SearchForDLL(typeof(IModuleConfigPlugIn), path);
            if (moduleConfigType == null)
            {
                return;
            }

            FirmwareIdentityAttribute fwIdAttr = Attribute.GetCustomAttribute(hwSetupType, typeof(FirmwareIdentityAttribute))
                    as FirmwareIdentityAttribute;
            if (fwIdAttr == null || string.IsNullOrEmpty(fwIdAttr.FirmwareID))
            {
                return;
            }
            if (m_serialSupports.ContainsKey(fwIdAttr.FirmwareID))
            {
                return;
            }

            m_serialSupports.Add(fwIdAttr.FirmwareID,
                    new SerialSupportInfo(fwIdAttr, hwSetupType, moduleConfigType));
            m_moduleConfigHashtable[fwIdAttr.FirmwareID] = moduleConfigType;
            m_hwSetupCompatibility[fwIdAttr.FirmwareID] = fwIdAttr.Compatibility;

            m_firmwareIDs = (m_firmwareIDs == null) ? fwIdAttr.FirmwareID : (m_firmwareIDs + "," + fwIdAttr.FirmwareID);
        }

        /// <summary>
        /// The first public, concrete class of the DLL that implements the interface; null when
        /// the DLL is no assembly, was built against interfaces that do not fit, or has no such
        /// class.
        /// </summary>
        protected Type DllImplementsInterface(Type interfaceType, string dllPath)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllPath);
                if (!CheckTpiNetInterfacesVersion(assembly))
                {
                    return null;
                }
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (type.IsClass && !type.IsAbstract && interfaceType.IsAssignableFrom(type))
                    {
                        return type;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Serial support search skipped " + dllPath + ": " + ex.Message);
            }
            return null;
        }

        #endregion

        #region Create helpers

        /// <summary>Register access for a module set up from an offline configuration.</summary>
        protected unsafe HWAccess CreateHWAccess(CcymConfig* config)
        {
            if (config == null)
            {
                return null;
            }
            HWAccess hwAccess = new HWAccess(Module1.CcymConfig_GetChannelsPerModule(config));
            hwAccess.SetModule(Module1.CcymConfig_GetName(config), false);
            return hwAccess;
        }

        /// <summary>Register access for the modules of a system instrument in the mainframe.</summary>
        protected unsafe HWAccess CreateHWAccess(CsmInstrument* systemInst)
        {
            if (systemInst == null)
            {
                return null;
            }
            int count = Module1.CsmInstrument_GetModuleCount(systemInst);
            int[] channels = new int[count];
            for (int i = 0; i < count; i++)
            {
                channels[i] = Module1.fdy((CafcCompositeCell*)Module1.CsmInstrument_GetModuleAt(systemInst, i),
                        Module1.SM_MODULE_CHAN_WIDTH);
            }
            HWAccess hwAccess = new HWAccess(Module1.NewChannelsPerModule(channels));
            // The module goes by its instrument's name, the name the system's signal routing uses.
            CcmInstrument* instrument = systemInst->GetInstrument();
            hwAccess.SetModule(Module1.CafcCell_GetString(instrument != null ? (CafcCell*)instrument : (CafcCell*)systemInst), true);
            return hwAccess;
        }

        /// <summary>
        /// The package's hardware setup for the firmware ID, made over the register access. The
        /// setup is created with (register access, no group) when it has that constructor, else
        /// with the register access alone, else without arguments; a setup that communicates is
        /// handed the register access.
        /// </summary>
        protected Tpi.IHWSetup CreateHWSetup(string firmwareID, HWAccess registerAccess, bool noGroup)
        {
            Type hwSetupType = GetCompatibleHwSetup(firmwareID, true);
            if (hwSetupType == null)
            {
                return null;
            }

            Tpi.IHWSetup hwSetup = null;
            try
            {
                if (hwSetupType.GetConstructor(new Type[] { typeof(Tpi.IHWAccess), typeof(bool) }) != null)
                {
                    hwSetup = Activator.CreateInstance(hwSetupType, new object[] { registerAccess, noGroup }) as Tpi.IHWSetup;
                }
                else if (hwSetupType.GetConstructor(new Type[] { typeof(Tpi.IHWAccess) }) != null)
                {
                    hwSetup = Activator.CreateInstance(hwSetupType, new object[] { registerAccess }) as Tpi.IHWSetup;
                }
                else
                {
                    hwSetup = Activator.CreateInstance(hwSetupType) as Tpi.IHWSetup;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Hardware setup " + hwSetupType.FullName + " could not be created: " + ex.Message);
                return null;
            }

            Tpi.IAppComm appComm = hwSetup as Tpi.IAppComm;
            if (appComm != null)
            {
                appComm.HWAccess = registerAccess;
            }
            return hwSetup;
        }

        /// <summary>Tells the user that no setup could be made for the module.</summary>
        protected unsafe void DisplayHWSetupError(string firmwareID, CsmInstrument* systemInst, CcymConfig* config)
        {
            string module = (config != null) ? Module1.CcymConfig_GetName(config)
                    : (systemInst != null ? Module1.CafcCell_GetString((CafcCell*)systemInst) : null);
            string message = string.Format(
                    "No support package could set up the module {0} (firmware {1}). Check that its support package is installed.",
                    module ?? string.Empty, firmwareID ?? string.Empty);
            Trace.WriteLine(message);
            sbyte* text = Module1.NativeString(message);
            // MB_OK | MB_ICONERROR
            NetRoot.ShowMessage(text, 0x10);
        }

        /// <summary>
        /// The package's configuration plug-in for the firmware ID, initialized with the system
        /// and given the module as its data source.
        /// </summary>
        protected IModuleConfigPlugIn CreateModuleConfigPlugIn(string firmwareID, SAModule saModule)
        {
            SerialSupportInfo support = GetCompatibleSupport(firmwareID, true);
            if (support == null)
            {
                return null;
            }

            IModuleConfigPlugIn plugIn;
            try
            {
                plugIn = Activator.CreateInstance(support.ModuleConfigType) as IModuleConfigPlugIn;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Module configuration " + support.ModuleConfigType.FullName + " could not be created: " + ex.Message);
                return null;
            }
            if (plugIn == null)
            {
                return null;
            }

            IPlugIn tpiPlugIn = plugIn as IPlugIn;
            if (tpiPlugIn != null && !tpiPlugIn.Initialize(NetRoot.TlaPlugInSupportObject, false))
            {
                plugIn.Dispose();
                return null;
            }
            if (!plugIn.InitializeDataSource(saModule as IDataSource))
            {
                plugIn.Dispose();
                return null;
            }
            return plugIn;
        }

        #endregion

        #region Inventory helpers

        /// <summary>The package's title, else its assembly name.</summary>
        protected string SupportName(Type supportType)
        {
            AssemblyTitleAttribute title = Attribute.GetCustomAttribute(supportType.Assembly, typeof(AssemblyTitleAttribute))
                    as AssemblyTitleAttribute;
            if (title != null && !string.IsNullOrEmpty(title.Title))
            {
                return title.Title;
            }
            return supportType.Assembly.GetName().Name;
        }

        protected string SupportVersion(Type supportType)
        {
            return supportType.Assembly.GetName().Version.ToString();
        }

        /// <summary>The description registered for the package, else its assembly description.</summary>
        protected string SupportDescription(Type supportType)
        {
            string registered = m_registryDescriptions != null ? m_registryDescriptions[supportType.FullName] as string : null;
            if (registered != null)
            {
                return registered;
            }
            AssemblyDescriptionAttribute desc = Attribute.GetCustomAttribute(supportType.Assembly, typeof(AssemblyDescriptionAttribute))
                    as AssemblyDescriptionAttribute;
            return desc != null ? desc.Description : string.Empty;
        }

        #endregion
    }
