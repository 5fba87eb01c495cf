#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.PlugIn;

// Discovery, creation and deletion of plug-in instances, and the hand-over of the plug-in types
// and saved-data streams to the host.
internal partial class PlugInManager
{
//-----------------------------
// public methods
//-----------------------------

	/// <summary>
	/// Finds the plug-in types: every public, concrete class with a public default constructor that
	/// implements IPlugIn, in the assemblies of the plug-in directory that were built against a
	/// compatible version of the interfaces assembly. An assembly that cannot be loaded or
	/// inspected is skipped. The system services are registered first, so plug-ins find them.
	/// </summary>
	public void DiscoverPlugIns()
	{
		RegisterSystemServices();

		if (m_interfacesVersion == null)
		{
			m_interfacesVersion = typeof(IPlugIn).Assembly.GetName().Version;
		}

		string directory = PlugInDirectory;
		if (!Directory.Exists(directory))
		{
			return;
		}

		string[] files = Directory.GetFiles(directory, "*.dll", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < files.Length; ++i)
		{
			try
			{
				Assembly assembly = Assembly.LoadFrom(files[i]);
				if (!IsCompatibleInterfacesVersion(GetInterfacesVersion(assembly)))
				{
					continue;
				}
				Type[] types = assembly.GetExportedTypes();
				for (int j = 0; j < types.Length; ++j)
				{
					Type type = types[j];
					if (IsPlugInType(type) && !m_typeArray.Contains(type))
					{
						m_typeArray.Add(type);
					}
				}
			}
			catch (Exception ex)
			{
				// Not an assembly, or one whose references cannot be resolved.
				Trace.WriteLine("Plug-in discovery skipped " + files[i] + ": " + ex.Message);
			}
		}
	}

	/// <summary>
	/// The plug-in directory: "PlugIns" beside the application, unless the host names another
	/// before discovery.
	/// </summary>
	public string PlugInDirectory
	{
		get { return m_plugInDirectory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns"); }
		set { m_plugInDirectory = value; }
	}

	private string m_plugInDirectory;

	/// <summary>
	/// Creates, registers and initializes one instance of a plug-in type. Returns null when the
	/// type may not have another instance, cannot be created, or refuses to initialize.
	/// </summary>
	public IPlugIn CreatePlugIn(Type type, [MarshalAs(UnmanagedType.U1)] bool initFromUI)
	{
		return CreatePlugIn(type, initFromUI, null);
	}

	/// <summary>
	/// Re-creates a plug-in saved in the system file: the type its save info names, made with its
	/// saved state when it has one. The save info takes the new plug-in's cell. Returns null when
	/// no serializable type of that name is found or the plug-in is not created.
	/// </summary>
	unsafe public IPlugIn CreateSavedPlugIn(CnetmPlugInSaveInfo* info, PlugInSerializer state)
	{
		IPlugIn plugIn = CreatePlugIn(TypeFromSavedInfo(info), false, state);
		if (plugIn != null)
		{
			*(int*)((byte*)info + 120) = (int)GetProxyCell(plugIn);
		}
		return plugIn;
	}

	/// <summary>
	/// A saved state goes to the type's deserialization constructor (SerializationInfo,
	/// StreamingContext); without one the default constructor is used.
	/// </summary>
	private IPlugIn CreatePlugIn(Type type, bool initFromUI, PlugInSerializer state)
	{
		if ((type == null) || (m_plugInRecords == null) || !MayAddInstance(type))
		{
			return null;
		}

		IPlugIn plugIn;
		try
		{
			if (state != null)
			{
				plugIn = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
					new object[] { state.InfoObject, state.Context }, null) as IPlugIn;
			}
			else
			{
				plugIn = Activator.CreateInstance(type) as IPlugIn;
			}
		}
		catch (Exception ex)
		{
			Trace.WriteLine("Plug-in " + type.FullName + " could not be created: " + ex.Message);
			return null;
		}
		if (plugIn == null)
		{
			return null;
		}

		PlugInRecord record = new PlugInRecord();
		record.Instance = plugIn;
		record.Proxy = CreateProxy(plugIn);
		AddInstance(record);

		bool initialized = false;
		try
		{
			initialized = plugIn.Initialize(NetRoot.TlaPlugInSupportObject, initFromUI);
		}
		catch (Exception ex)
		{
			Trace.WriteLine("Plug-in " + type.FullName + " failed to initialize: " + ex.Message);
		}
		if (!initialized)
		{
			RemoveAndDisposeInstance(record, false);
			return null;
		}

		RaiseInstanceEvents(plugIn, true);
		return plugIn;
	}

	/// <summary>
	/// Creates the generic plug-ins (those that are neither data windows nor data sources) at
	/// start-up: the user has no window or source to add them with. A type that already has an
	/// instance (re-created from the system file) gets no second one.
	/// </summary>
	public void CreateAutomaticPlugIns()
	{
		Type[] types = GetGenericTypes();
		for (int i = 0; i < types.Length; ++i)
		{
			if (!HasInstanceOf(types[i]))
			{
				CreatePlugIn(types[i], false);
			}
		}
	}

	/// <summary>
	/// After a system file is loaded: the generic plug-ins it did not bring back are created, and
	/// the data streams the loaded plug-ins opened on the file are closed.
	/// </summary>
	public void PostLoadCreatePlugIns()
	{
		CreateAutomaticPlugIns();
		CloseSavedDataStreams();
		m_sourceStreamInfo.Clear();
	}

	/// <summary>
	/// Loads the toolbox image of each plug-in type (ToolboxBitmapAttribute, or the resource named
	/// after the type), for the host's add-window and add-source lists.
	/// </summary>
	public void LoadPlugInIcons()
	{
		m_plugInIcons.Clear();
		for (int i = 0; i < m_typeArray.Count; ++i)
		{
			Type type = m_typeArray[i] as Type;
			if (type == null)
			{
				continue;
			}
			try
			{
				ToolboxBitmapAttribute attribute = Attribute.GetCustomAttribute(type, typeof(ToolboxBitmapAttribute)) as ToolboxBitmapAttribute;
				Image image = null;
				if (attribute != null)
				{
					image = attribute.GetImage(type);
				}
				else
				{
					Stream stream = type.Assembly.GetManifestResourceStream(type.FullName + ".bmp");
					if (stream != null)
					{
						image = Image.FromStream(stream);
					}
				}
				if (image != null)
				{
					m_plugInIcons[type] = image;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Plug-in icon of " + type.FullName + " not loaded: " + ex.Message);
			}
		}
	}

	/// <summary>The toolbox image of a plug-in type, or null.</summary>
	public Image GetPlugInIcon(Type type)
	{
		Image image;
		if ((type != null) && m_plugInIcons.TryGetValue(type, out image))
		{
			return image;
		}
		return null;
	}

	/// <summary>
	/// Hands the plug-in types to the host: the run-time class record of each type, named by its
	/// assembly-qualified name, is added to the host's list.
	/// </summary>
	unsafe public void Convert(Type[] types, CRuntimeClassList* typeList)
	{
		if ((types == null) || (typeList == null))
		{
			return;
		}
		for (int i = 0; i < types.Length; ++i)
		{
			if (types[i] != null)
			{
				Module1.CPtrList_AddTail((CPtrList*)typeList, Module1.RuntimeClassOf(types[i].AssemblyQualifiedName));
			}
		}
	}

	/// <summary>
	/// Deletes every plug-in instance, the newest first, telling the listeners of each.
	/// </summary>
	public void DeleteAllPlugIns()
	{
		if (m_plugInRecords == null)
		{
			return;
		}
		for (int i = m_plugInRecords.Count - 1; i >= 0; --i)
		{
			if (i < m_plugInRecords.Count)
			{
				RemoveAndDisposeInstance((PlugInRecord)m_plugInRecords[i], true);
			}
		}
	}

	/// <summary>
	/// While a system file is loaded, each re-created plug-in that saved data gets a stream over
	/// its data in the archive. The save infos of the native manager name the plug-ins in the
	/// order they were saved; the data of each one saved with data (dzj) follows in the archive,
	/// preceded by its length. The data of a plug-in that did not come back is passed over.
	/// </summary>
	unsafe public void ReconnectSavedDataStreams(CafcArchive* archive)
	{
		if (archive == null || m_nogcManager == null)
		{
			return;
		}
		CafcArrayCell* saveInfos = (CafcArrayCell*)*(int*)((byte*)m_nogcManager + 120);
		if (saveInfos == null)
		{
			return;
		}
		for (int n = 0; n < Module1.fcg(saveInfos); n++)
		{
			CnetmPlugInSaveInfo* saveInfo = (CnetmPlugInSaveInfo*)Module1.fcf(saveInfos, n);
			if (saveInfo == null || Module1.dzj(saveInfo) == 0)
			{
				continue;
			}
			long length = Module1.CafcArchive_ReadLength(archive);
			CnetmPlugInProxyCell* cell = (CnetmPlugInProxyCell*)*(int*)((byte*)saveInfo + 120);
			ISaveData saveData = (cell != null ? GetPlugIn(cell) : null) as ISaveData;
			if (saveData == null)
			{
				Module1.CafcArchive_Seek(archive, Module1.CafcArchive_GetPosition(archive) + length);
				continue;
			}
			SavedDataStreamInfo info = new SavedDataStreamInfo();
			info.stream = new AfcArchiveStream(archive, length);
			info.afcPlugInName = Module1.CnetmPlugInSaveInfo_GetName(saveInfo);
			m_sourceStreamInfo[saveData] = info;
			saveData.SavedDataStream = info.stream;
		}
	}

//-----------------------------
// protected and private methods
//-----------------------------

	/// <summary>
	/// Removes an instance from every list, tells the listeners when asked to, and disposes the
	/// proxy and the instance. A null record does nothing.
	/// </summary>
	private void RemoveAndDisposeInstance(PlugInRecord record, [MarshalAs(UnmanagedType.U1)] bool notify)
	{
		if ((record == null) || (m_plugInRecords == null))
		{
			return;
		}
		IPlugIn plugIn = record.Instance;

		m_plugInRecords.Remove(record);
		m_allPlugIns.Remove(plugIn);
		m_genericPlugIns.Remove(plugIn);
		m_dataSourcePlugIns.Remove(plugIn);
		m_standardDataSourcePlugIns.Remove(plugIn);
		m_acquisitionPlugIns.Remove(plugIn);
		m_dataWindowPlugIns.Remove(plugIn);
		m_importExportPlugIns.Remove(plugIn);
		m_LADataMeasurementPlugIns.Remove(plugIn);
		m_TriggerPlugIns.Remove(plugIn);
		m_serviceObjects.Remove(plugIn);

		IValidity validity = plugIn as IValidity;
		if (validity != null)
		{
			validity.ValidityChanged -= m_validityDelegate;
		}
		IAcquisitionPlugIn acquisition = plugIn as IAcquisitionPlugIn;
		if (acquisition != null && m_plugInRunControl != null)
		{
			m_plugInRunControl.WatchPlugIn(acquisition, false);
		}
		ISaveData saveData = plugIn as ISaveData;
		if (saveData != null && m_sourceStreamInfo.ContainsKey(saveData))
		{
			SavedDataStreamInfo info = m_sourceStreamInfo[saveData];
			if (info.stream != null)
			{
				info.stream.Close();
			}
			m_sourceStreamInfo.Remove(saveData);
		}

		if (notify)
		{
			RaiseInstanceEvents(plugIn, false);
		}

		try
		{
			record.Dispose();
		}
		catch (Exception ex)
		{
			Trace.WriteLine("Plug-in " + plugIn.GetType().FullName + " failed to dispose: " + ex.Message);
		}
	}

	/// <summary>
	/// A saved plug-in entry belongs to a type when the type name it was saved with is the type's
	/// full name (the version of the assembly may have changed since).
	/// </summary>
	unsafe private bool SaveInfoMatchesType(CnetmPlugInSaveInfo* info, Type type)
	{
		if ((info == null) || (type == null))
		{
			return false;
		}
		string savedTypeName = Module1.CnetmPlugInSaveInfo_GetTypeName(info);
		if (savedTypeName == null)
		{
			return false;
		}
		// The saved name may be assembly-qualified; only the type part is compared.
		int comma = savedTypeName.IndexOf(',');
		if (comma >= 0)
		{
			savedTypeName = savedTypeName.Substring(0, comma).Trim();
		}
		return 0 == String.Compare(savedTypeName, type.FullName, StringComparison.Ordinal);
	}

	private static bool IsPlugInType(Type type)
	{
		return type.IsClass && !type.IsAbstract && type.IsPublic &&
			typeof(IPlugIn).IsAssignableFrom(type) &&
			(type.GetConstructor(Type.EmptyTypes) != null);
	}

	/// <summary>
	/// An assembly fits when it references the interfaces assembly with the same major version
	/// as the loaded one and no newer version.
	/// </summary>
	private bool IsCompatibleInterfacesVersion(Version version)
	{
		if ((version == null) || (m_interfacesVersion == null))
		{
			return false;
		}
		return (version.Major == m_interfacesVersion.Major) && (version <= m_interfacesVersion);
	}

	private bool HasInstanceOf(Type type)
	{
		for (int i = 0; i < m_allPlugIns.Count; ++i)
		{
			if (object.ReferenceEquals(m_allPlugIns[i].GetType(), type))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The proxy (with its native cell) that matches the kinds of plug-in the instance is.</summary>
	private static PlugInProxy CreateProxy(IPlugIn plugIn)
	{
		if (plugIn is IAcquisitionPlugIn)
		{
			return new AcquisitionPlugIn(plugIn);
		}
		if (plugIn is IDataSourcePlugIn)
		{
			return new DataSourcePlugIn(plugIn);
		}
		if (plugIn is IDataWindowPlugIn)
		{
			return new Zalrotor.LogicAnalyzer.TpiNet.DataWindowPlugIn(plugIn);
		}
		if (plugIn is ILDM)
		{
			return new Zalrotor.LogicAnalyzer.TpiNet.LADataMeasurementPlugin(plugIn);
		}
		if (plugIn is ITriggerPlugIn)
		{
			return new TriggerPlugIn(plugIn);
		}
		if (plugIn is IImportExportPlugIn)
		{
			return new ImportExportPlugIn(plugIn);
		}
		return new global::PlugIn(plugIn);
	}

	/// <summary>Adds a new instance to the record list and to each list of its kinds.</summary>
	private void AddInstance(PlugInRecord record)
	{
		IPlugIn plugIn = record.Instance;
		m_plugInRecords.Add(record);
		m_allPlugIns.Add(plugIn);

		bool isDataSource = plugIn is IDataSourcePlugIn;
		bool isDataWindow = plugIn is IDataWindowPlugIn;
		if (isDataSource)
		{
			m_dataSourcePlugIns.Add(plugIn);
			if (plugIn is IStandardDataSource)
			{
				m_standardDataSourcePlugIns.Add(plugIn);
			}
		}
		if (plugIn is IAcquisitionPlugIn)
		{
			m_acquisitionPlugIns.Add(plugIn);
			if (m_plugInRunControl != null)
			{
				m_plugInRunControl.WatchPlugIn((IAcquisitionPlugIn)plugIn, true);
			}
		}
		if (isDataWindow)
		{
			m_dataWindowPlugIns.Add(plugIn);
		}
		if (plugIn is ILDM)
		{
			m_LADataMeasurementPlugIns.Add(plugIn);
		}
		if (plugIn is ITriggerPlugIn)
		{
			m_TriggerPlugIns.Add(plugIn);
		}
		if (plugIn is IImportExportPlugIn)
		{
			m_importExportPlugIns.Add(plugIn);
		}
		if (!isDataSource && !isDataWindow)
		{
			// Generic plug-ins are the services other plug-ins look up through GetService.
			m_genericPlugIns.Add(plugIn);
			m_serviceObjects.Add(plugIn);
		}

		IValidity validity = plugIn as IValidity;
		if (validity != null)
		{
			if (m_validityDelegate == null)
			{
				m_validityDelegate = new EventHandler(HandleInvalidPlugIn);
			}
			validity.ValidityChanged += m_validityDelegate;
		}
	}

	private void RaiseInstanceEvents(IPlugIn plugIn, bool isAdded)
	{
		SystemCollectionEventArgs args = new SystemCollectionEventArgs(plugIn, isAdded);
		raise_PlugInListChanged(this, args);
		if (plugIn is IDataWindowPlugIn)
		{
			raise_DataWindowPlugInsChanged(this, args);
		}
		if (plugIn is IDataSourcePlugIn)
		{
			raise_DataSourcePlugInsChanged(this, args);
		}
	}

	/// <summary>
	/// The services of the system itself, found by plug-ins through GetService: copying module
	/// setups, auto-deskew (the default bus deskew service and the service that makes more), the
	/// system options and the bus-scope acquisition. Registered once.
	/// </summary>
	private void RegisterSystemServices()
	{
		if (m_systemServicesRegistered)
		{
			return;
		}
		m_systemServicesRegistered = true;
		m_serviceObjects.Add(new CopySetupService());
		m_serviceObjects.Add(new AutoDeskewService());
		m_serviceObjects.Add(new AutoDeskewServiceService());
		m_serviceObjects.Add(new SystemOptionAccess());
		m_serviceObjects.Add(new BusScopeAcquisitionData());
	}

//-----------------------------
// data
//-----------------------------

	private Dictionary<Type, Image> m_plugInIcons = new Dictionary<Type, Image>();
	private bool m_systemServicesRegistered;
}

#pragma warning restore 1591
