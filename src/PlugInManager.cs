#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.PlugIn;


// This is the class for managing plug-ins in memory. It is expected to cross an
// unmanaged/managed boundary very frequently.
// Because we are exposing it via unmanaged wapper classes, the lifetime of this
// object must be explicitly managed: even though the managed wrapper is allowed
// to be garbage collected, the Finalize method will not be called automatically.
//
// Important notes on code transition points:
// 1. When an unmanaged object holds a reference to a managed one, the managed object
//    will not be collectible unless Dispose is called.
// 2  When a managed object holds a reference to an unmanaged one, the unmanaged object
//    should be disposed of manually when the managed object goes out of scope.

internal partial class PlugInManager: IDisposable, IValidity
{		
//-----------------------------
// nested classes
//-----------------------------	

	public class SavedDataStreamInfo
	{
	    /// <summary>
	    /// Holds the open archive stream for one saved-data plug-in and the name of the plug-in
	    /// that owns it; CloseSavedDataStreams sets stream to null after closing it.
	    /// </summary>
	    public AfcArchiveStream stream
	    {
		get { return m_stream; }
		set { m_stream = value; }
	    }
		
	    public string afcPlugInName
	    {
		get { return m_afcPlugInName; }
		set { m_afcPlugInName = value; }
	    }
		
	    private AfcArchiveStream m_stream;
	    private string m_afcPlugInName;		
	}
	
//-----------------------------
// construction / destruction
//-----------------------------
	
	// private void CleanUp()
	// Method which does the actual work of Dispose().
	// All unmanaged objects that we own should be cleaned up here.
	// All managed objects that we own should have their Dispose() methods called here.
	// Pattern from Microsoft-- see 'Design Patterns: Implementing Finalize and Dispose to Clean Up Unmanaged Resources'
	// located in http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dndotnet/html/dotnetdisposing.asp
	unsafe private void CleanUp()
	{		
		// cleanup managed objects
		m_plugInRunControl = (PlugInRunControl)CnetmPlugInRunControl.GetManagedInstanceTag(m_nogcManager);
		// The run control is fetched again from the unmanaged manager instead of relying on the
		// cached field, so the handler is detached from the instance currently tagged there;
		// without this the run control would keep this manager reachable through the event.
		m_plugInRunControl.ValidityChanged -= new EventHandler( this.HandleInvalidPlugIn );
		
		if (m_plugInRecords != null)
		{			
			// Records are disposed before the lists are cleared so each plug-in instance is
			// released while it is still reachable; clearing first would leave instances with no
			// owner to dispose them.
			for (int i = 0; i < m_plugInRecords.Count; ++i)
			{
				((PlugInRecord)m_plugInRecords[i]).Dispose();
			}
			
			m_allPlugIns.Clear();
			m_genericPlugIns.Clear();
			m_dataSourcePlugIns.Clear();
			m_standardDataSourcePlugIns.Clear();
			m_acquisitionPlugIns.Clear();
			m_dataWindowPlugIns.Clear();
			m_importExportPlugIns.Clear();
			m_LADataMeasurementPlugIns.Clear();
			m_TriggerPlugIns.Clear();
			m_plugInRecords.Clear();

			// The null check above makes a second CleanUp skip the list work, but the handler
			// detach before it still runs each time.
			m_plugInRecords = null;
			m_typeArray = null;
			m_serviceObjects = null;
		}	
		m_isGarbage = true;
	}
	
	/// <summary>
	/// Both pointers are stored as given and never freed here; the unmanaged side owns them and
	/// must outlive this object.
	/// </summary>
	unsafe public PlugInManager(CapFrame* pApFrame, CnetmPlugInManager *nogcManager)
	{		
		m_apFrame = pApFrame;
		m_nogcManager = nogcManager;
		
		m_typeArray = new ArrayList();
		m_plugInRecords = new ArrayList();
		m_serviceObjects = new ArrayList();
		
		m_allPlugIns                = new ArrayList();
		m_genericPlugIns            = new ArrayList();
		m_dataSourcePlugIns         = new ArrayList();
		m_standardDataSourcePlugIns = new ArrayList();
		m_acquisitionPlugIns        = new ArrayList();
		m_dataWindowPlugIns         = new ArrayList();
		m_importExportPlugIns       = new ArrayList();
		m_LADataMeasurementPlugIns  = new ArrayList();
		m_TriggerPlugIns            = new ArrayList();

		// Subscribing here means a plug-in reported invalid by the run control is deleted through
		// HandleInvalidPlugIn; CleanUp must undo this subscription or this object stays reachable.
		m_plugInRunControl = (PlugInRunControl)CnetmPlugInRunControl.GetManagedInstanceTag(nogcManager);
		m_plugInRunControl.ValidityChanged += new EventHandler(this.HandleInvalidPlugIn);

		m_isGarbage = false;
		//Verification will be done when we are finished loading
		m_isValid = true;

		// Name of the shared interface assembly that GetInterfacesVersion looks for among a
		// plug-in assembly's references.
		m_sharedAssemblyName = "TlaNetInterfaces";
		m_interfacesVersion = null;

		// map of all active data plugins currently using saved data streams
		m_sourceStreamInfo = new System.Collections.Generic.Dictionary<ISaveData, SavedDataStreamInfo>();
	}
	
	// The reason we have to explictly manage this object: it is being referenced by a wrapper
	// object on the unmanaged side, so it will never be garbage collected by the automatic
	// mechanism since the only reference is staying alive forever. The Dispose call should be made
	// by the unmanaged CnetmPlugInManager object.
	
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Only the explicit Dispose path does cleanup; a false flag touches nothing, since managed
		// members may already be finalized then.
		if (disposing)
		{
		    CleanUp();    
		}
	}	
	
	// Microsoft-required routine, See 'Design Patterns: Implementing Finalize and Dispose to Clean Up Unmanaged Resources'
	// located in http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dndotnet/html/dotnetdisposing.asp
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
//-----------------------------
// public methods
//-----------------------------	
		
	public IPlugIn CreatePlugIn(String assemblyQualifiedName, [MarshalAs(UnmanagedType.U1)] bool initFromUI)
	{
		// Matching is by exact assembly-qualified name, so a type that differs only in version or
		// public key token does not match and null is returned.
		for (int i = 0, n = m_typeArray.Count; i < n; ++i)
		{
			Type type = m_typeArray[i] as Type;
			
			if ((type != null) && (assemblyQualifiedName.Equals(type.AssemblyQualifiedName)))
			{
				return CreatePlugIn(type, initFromUI);
			}
		}
		
		return null;
	}

	public void DeleteInstance(IPlugIn plugIn)
	{
		PlugInRecord record = FindRecord(plugIn);
		
		// FindRecord returns null for an unknown instance, and that null is passed on to
		// RemoveAndDisposeInstance as is.
		RemoveAndDisposeInstance(record, true);
	}
	
	public object GetService(Type type)
	{
		if (m_serviceObjects != null)
		{
			for (int i = 0; i < m_serviceObjects.Count; ++i)
			{
				object obj = m_serviceObjects[i];
				
				// The first registered service assignable to the requested type wins, so
				// registration order decides which one is returned when several match; null when
				// none match or after cleanup.
				if (type.IsInstanceOfType(obj))
				{
					return obj;
				}
			}
		}
		
		return null;
	}
	
	public PlugInProxy GetProxy(IPlugIn plugIn)
	{
		PlugInRecord record = FindRecord(plugIn);

		if (record != null)
		{
			return record.Proxy;
		}
		else
		{
			return null;
		}		
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	public bool MayAddInstance(Type plugInType)
	{
		// If this type has a "do not double instantiate" flag, we may not make another instance.
		PlugInInstantiationAttribute instantiationAttribute =
		    System.Attribute.GetCustomAttribute(plugInType, 
		    typeof(PlugInInstantiationAttribute)) as PlugInInstantiationAttribute;
		
		// Without the attribute, or with IsSingleInstance false, any number of instances is
		// allowed.
		if ((instantiationAttribute != null) && 
		    (instantiationAttribute.IsSingleInstance))
		{
			IPlugIn[] allPlugIns = GetAllPlugIns();
			
			for (int i = 0; i < allPlugIns.Length; ++i)
			{
				// Exact type identity is compared, so an instance of a derived type does not block
				// a new instance of its base type.
				if (object.ReferenceEquals(allPlugIns[i].GetType(), plugInType))
				{
					return false;
				}
			}
		}

		return true;
	}
	
	public Type GetTypeFromName(String assemblyQualifiedTypeName)
	{
		Type typeInstance = null;

		for (int i = 0; i < m_typeArray.Count; ++i)
		{
			Type type = m_typeArray[i] as Type;

			// String.Compare here is case-sensitive and culture-aware; the first matching type is
			// returned, null if none.
			if ((type != null) && 
				(0 == String.Compare(assemblyQualifiedTypeName, type.AssemblyQualifiedName)))
			{
				typeInstance = type;
				break;
			}
		}
    
		return typeInstance;
	}
		
	unsafe public Type TypeFromSavedInfo(CnetmPlugInSaveInfo *info)
	{
		Type match = null;
		Type[] types = GetTypes();
		
		for (int i = 0; i < types.Length; ++i)
		{
			// Only serializable types are considered, so a saved entry can never resolve to a
			// non-serializable plug-in type; the first match wins.
			if (types[i].IsSerializable && (SaveInfoMatchesType(info, types[i])))
			{
				match = types[i];
				break;
			}
		}
		return match;
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsUsingSystemFile()
	{
	    return ((m_sourceStreamInfo.Count > 0) ? true : false);
	}
	
	public void CloseSavedDataStreams()
	{
	    SavedDataStreamInfo info = null;
	    // The loop writes to the stream-info values and to the keys, but never adds or removes
	    // dictionary entries, so the enumeration stays valid; entries remain in the map after
	    // closing, so IsUsingSystemFile still reports true.
	    System.Collections.Generic.IEnumerator<ISaveData> iterator = m_sourceStreamInfo.Keys.GetEnumerator();
	    
	    while (iterator.MoveNext())
	    {
		ISaveData key = iterator.Current;
		try
		{
		    info = m_sourceStreamInfo[key];
		}
		catch (ArgumentNullException)
		{
		    continue;
		}
		catch (System.Collections.Generic.KeyNotFoundException)
		{
		    continue;
		}
		
		// A stream already closed on an earlier call is null and is skipped, so repeated calls are
		// harmless.
		if (info.stream != null)
		{
		    info.stream.Close();
		}
		
		info.stream = null;
		// The plug-in's own reference is cleared too so it does not keep using the closed stream.
		key.SavedDataStream = null;
	    }
	}

	public IPlugIn GetPlugIn(PlugInProxy proxy)
	{
		if (proxy == null)
		{
			return null;
		}
		else
		{
			return proxy.GetPlugInInstance() as IPlugIn;		
		}
	}
	
	unsafe public IPlugIn GetPlugIn(CnetmPlugInProxyCell *cell)
	{
		// Returns null when the cell has no associated object or that object is not a PlugInProxy.
		PlugInProxy proxy = CellMapper.GetAssociatedObject((CafcCell*)cell) as PlugInProxy;
		
		if (proxy == null)
		{
			return null;
		}
		else
		{
			return proxy.GetPlugInInstance() as IPlugIn;		
		}
	}

	unsafe public PlugInProxy GetManagedProxy(CnetmPlugInProxyCell *cell)
	{
		return CellMapper.GetAssociatedObject((CafcCell*)cell) as PlugInProxy;		
	}

	public PlugInProxy GetManagedProxy(IPlugIn plugIn)
	{
		PlugInRecord record = FindRecord(plugIn);

		if (record != null)
		{
			return record.Proxy;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Unlike the IPlugIn overload, a null proxy is not checked here.
	/// </summary>
	unsafe public CnetmPlugInProxyCell *GetProxyCell(PlugInProxy proxy)
	{
		return proxy.GetPlugInProxyCell();
	}
	
	unsafe public CnetmPlugInProxyCell *GetProxyCell(IPlugIn plugIn)
	{
		PlugInRecord record = FindRecord(plugIn);

		if (record != null)
		{
			PlugInProxy proxy = record.Proxy;
			
			if (proxy != null)
			{
				return proxy.GetPlugInProxyCell();
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}
	
//-----------------------------
// public properties
//-----------------------------	

	unsafe public CapFrame *MainAppFrame
	{
		get
		{
			return m_apFrame;
		}
	}

	unsafe public CnetmPlugInManager *NoGCManager
	{
		get { return m_nogcManager; }
	}
	
	public PlugInRunControl PlugInRunController		// For Remote because IPlugInRunControl is the wrong datatype.
	{
		get
		{
		    return m_plugInRunControl;
		}
	}	
	
	public Dictionary<ISaveData, SavedDataStreamInfo> SourceStreamInfo
	{
	    get { return m_sourceStreamInfo; }
	}
	
	// alias for unmanaged peers to exploit.
	public virtual bool IsValid
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get { return m_isValid; }
	}

	// alias for unmanaged peers to exploit.
	public virtual bool IsGarbage
	{
	        [return: MarshalAs(UnmanagedType.U1)]
	        get { return m_isGarbage; }
	}
		
	public Type[] GetTypes()
	{
		return m_typeArray.ToArray(typeof(Type)) as Type[];
	}	

	public Type[] GetGenericTypes()
	{
		ArrayList types = new ArrayList();
		// The interface types are resolved by name from the shared interfaces assembly; if it
		// cannot be loaded Type.GetType returns null and the Contains checks never match, so every
		// type counts as generic.
		Type dataWindowType = Type.GetType("Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn, " + "TlaNetInterfaces");
		Type dataSourceType = Type.GetType("Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn, " + "TlaNetInterfaces");

		if ((m_typeArray != null) && (types != null))
		{
			for (int i = 0; i < m_typeArray.Count; ++i)
			{
				Type type = m_typeArray[i] as Type;

				// Generic means implementing neither the data window nor the data source
				// interface; a type implementing both is excluded.
				if ((type != null) && 
					(!new List<Type>(type.GetInterfaces()).Contains(dataWindowType)) &&
					(!new List<Type>(type.GetInterfaces()).Contains(dataSourceType)))
				{
					types.Add(type);
				}
			}
		}
		
		return types.ToArray(typeof(Type)) as Type[];
	}

	public Type[] GetDataWindowTypes()
	{
		ArrayList types = new ArrayList();
		Type dataWindowType = Type.GetType("Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn, " + "TlaNetInterfaces");

		if ((m_typeArray != null) && (types != null))
		{
			for (int i = 0; i < m_typeArray.Count; ++i)
			{
				Type type = m_typeArray[i] as Type;

				if ((type != null) && (new List<Type>(type.GetInterfaces()).Contains(dataWindowType)))
				{
					types.Add(type);
				}
			}
		}
		
		return types.ToArray(typeof(Type)) as Type[];
	}

	public Type[] GetDataSourceTypes()
	{
		ArrayList types = new ArrayList();
		Type dataSourceType = Type.GetType("Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn, " + "TlaNetInterfaces");

		if ((m_typeArray != null) && (types != null))
		{
			for (int i = 0; i < m_typeArray.Count; ++i)
			{
				Type type = m_typeArray[i] as Type;

				if ((type != null) && (new List<Type>(type.GetInterfaces()).Contains(dataSourceType)))
				{
					types.Add(type);
				}
			}
		}
		
		return types.ToArray(typeof(Type)) as Type[];
	}
	
	public IPlugIn[] GetAllPlugIns()
	{
		return m_allPlugIns.ToArray(typeof(IPlugIn)) as IPlugIn[];
	}

	public ArrayList GetServiceObjects()
	{
		return m_serviceObjects;
	}
	
	public IPlugIn[] GetGenericPlugIns()
	{
		return m_genericPlugIns.ToArray(typeof(IPlugIn)) as IPlugIn[];
	}
	
	public IDataSourcePlugIn[] GetDataSourcePlugIns()
	{
		return m_dataSourcePlugIns.ToArray(typeof(IDataSourcePlugIn)) as IDataSourcePlugIn[];
	}
	
	public IDataSourcePlugIn[] GetStandardDataSourcePlugIns()
	{
		return m_standardDataSourcePlugIns.ToArray(typeof(IDataSourcePlugIn)) as IDataSourcePlugIn[];
	}

	public IAcquisitionPlugIn[] GetAcquisitionPlugIns()
	{
		return m_acquisitionPlugIns.ToArray(typeof(IAcquisitionPlugIn)) as IAcquisitionPlugIn[];
	}
	
	public IDataWindowPlugIn[] GetDataWindowPlugIns()
	{
		return m_dataWindowPlugIns.ToArray(typeof(IDataWindowPlugIn)) as IDataWindowPlugIn[];
	}
	
/// <summary>
/// Gets the list of registered LADataMeasurementPlugIn.
/// LADataMeasurementPlugIn provides custom performance analysis capabilities not available 
/// in the TLA 700 Series application.
/// </summary>
/// <returns>The array of registered LADataMeasurementPlugIn.</returns>
	public ILDM[] GetLADataMeasurementPlugIns()
	{
		return m_LADataMeasurementPlugIns.ToArray(typeof(ILDM)) as ILDM[];
	}

	public ITriggerPlugIn[]	GetTriggerPlugIns()
	{
		return m_TriggerPlugIns.ToArray(typeof(ITriggerPlugIn)) as ITriggerPlugIn[];
	}

//-----------------------------
// protected and private methods
//-----------------------------

	private PlugInRecord FindRecord(IPlugIn plugIn)
	{
		if (m_plugInRecords == null)
		{
			return null;
		}
		
		for (int i = 0; i < m_plugInRecords.Count; ++i)
		{
			PlugInRecord record = m_plugInRecords[i] as PlugInRecord;
			
			// Identity comparison, so two equal-but-distinct instances never match each other's
			// record.
			if (object.ReferenceEquals(record.Instance, plugIn))
			{
				return record;
			}
		}
		return null;
	}
	
	private Version GetInterfacesVersion(Assembly assembly)
	{
	        if (assembly == null)
		{
			return null;
		}

		AssemblyName[] a = assembly.GetReferencedAssemblies();
		
		for (int i = 0; i < a.Length; ++ i)
		{
			// Compares only the simple name, so any version of the interfaces assembly matches and
			// its version is returned; null when the assembly does not reference it.
			if (0 == String.Compare(m_sharedAssemblyName, a[i].Name))
			{
				return a[i].Version;
			}
		}
		
		return null;
	}

     	public virtual event CollectionChangedHandler PlugInListChanged;
	
	[SpecialName]
	protected virtual void raise_PlugInListChanged
	(
		object sender,
		SystemCollectionEventArgs e
	)
	{
		// The delegate is copied first so a handler unsubscribing between the check and the call
		// cannot cause a null invocation.
		CollectionChangedHandler eventDelegate = PlugInListChanged;
		if (eventDelegate != null)
		{
			eventDelegate(sender, e);
		}
	}

	public virtual event CollectionChangedHandler DataWindowPlugInsChanged;

	[SpecialName]
	protected virtual void raise_DataWindowPlugInsChanged
	(
		object sender,
		SystemCollectionEventArgs e
	)
	{
		CollectionChangedHandler eventDelegate = DataWindowPlugInsChanged;
		if (eventDelegate != null)
		{
			eventDelegate(sender, e);
		}
	}

	public virtual event CollectionChangedHandler DataSourcePlugInsChanged;
	
	[SpecialName]
	protected virtual void raise_DataSourcePlugInsChanged
	(
		object sender,
		SystemCollectionEventArgs e
	)
	{
		CollectionChangedHandler eventDelegate = DataSourcePlugInsChanged;
		if (eventDelegate != null)
		{
			eventDelegate(sender, e);
		}
	}

	/// <summary>
	/// Event from the interface IValidity which is raised when IsValid changed to notify
	/// that our validity status has changed.
	/// </summary>
	public virtual event EventHandler ValidityChanged;

	/// <summary>
	/// Method which will be called whenever IsValid is set to notify others that our
	/// validity status has changed.
	/// </summary>
	[SpecialName]
	protected virtual void raise_ValidityChanged
	(
		object sender,
		System.EventArgs e
	)
	{
		EventHandler eventDelegate = ValidityChanged;
		if (eventDelegate != null)
		{
			eventDelegate(sender, e);
		}
	}

	// We have a private handler for the invalid plugin event because any
	// time that a plugin becomes invalid, HC doesn't call our HandlePlugInListChange
	// even if the collection changes.
	public void HandleInvalidPlugIn(Object sender, EventArgs e)
	{
	    // The sender must be one of this manager's instances; events from objects it does not hold
	    // are ignored, and a still-valid sender is kept.
	    if ( m_allPlugIns.Contains(sender) && !((IValidity)sender).IsValid)
	    {
		DeleteInstance((IPlugIn)sender);
	    }
	}
	
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsDisposed()
	{
	    return m_isGarbage;
	}
	
//-----------------------------
// data
//-----------------------------	

	
	private unsafe CapFrame *m_apFrame = null;	
	/// <summary>
	/// Never freed by this class; the pointer must not be used after the unmanaged manager deletes
	/// it.
	/// </summary>
	private unsafe CnetmPlugInManager *m_nogcManager = null;		// naked pointer- not GC'ed. Owned and explicilty deleted elsewhere.

	private ArrayList m_typeArray;					// list of Types of plug-ins
	
	private ArrayList m_plugInRecords;				// list of PlugInRecords for plug-in instances
	
	private ArrayList m_serviceObjects;				// list of service objects
	
	private EventHandler m_validityDelegate;
	
	private PlugInRunControl m_plugInRunControl;	// CnetmPlugInRunControl.GetManagedInstance(m_nPlugInRunControl)
	private bool m_isGarbage;
	private bool m_isValid;
	
	private String m_sharedAssemblyName;
	private Version m_interfacesVersion;
	private Dictionary<ISaveData, SavedDataStreamInfo> m_sourceStreamInfo;
	private ArrayList m_allPlugIns;
	private ArrayList m_genericPlugIns;
	private ArrayList m_dataSourcePlugIns;
	private ArrayList m_standardDataSourcePlugIns;
	private ArrayList m_acquisitionPlugIns;
	private ArrayList m_dataWindowPlugIns;
	private ArrayList m_importExportPlugIns;
	private ArrayList m_LADataMeasurementPlugIns;
	private ArrayList m_TriggerPlugIns;
}

#pragma warning restore 1591
