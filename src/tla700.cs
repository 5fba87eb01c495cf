using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

#region DataSourcePlugIn
/// <summary>
/// Wrapper for the DataSourcePlugInImpl class
/// </summary>
[Synchronization]
internal partial class DataSourcePlugIn : PlugIn, Zalrotor.LogicAnalyzer.Common.IDataSource
{	

#region C# Delegates
	/// <summary>
	///  Delegate called when the dataSourcePlugIn UserName property changes.
	///</summary> 
	public EventHandler m_pUserNameChangedEventDelegate = null;
#endregion C# Delegates

#region Events
	/// <summary>
	/// Delegate called when the dataSourcePlugIn UserName property changes. 
	/// </summary>
	public virtual event System.EventHandler UserNameChanged;
	/// <summary>
	/// The handler list is copied to a local first, so a subscriber removed on another thread
	/// between the null test and the call cannot cause a NullReferenceException.
	/// </summary>
	protected virtual void raise_UserNameChanged(object pSender, EventArgs e)
	{
		EventHandler ev = this.UserNameChanged;
		if ( null != ev )
			ev(pSender, e);
	}
#endregion Events

#region Construction
	/// <summary>
	/// Constructs the dataSourcePlugIn wrapper.
	/// </summary>
	public unsafe DataSourcePlugIn(Object pPlugInInstance) : base(pPlugInInstance)
	{
		// If the instance does not implement IDataSourcePlugIn, nothing is subscribed or mapped,
		// and the wrapper is marked as garbage rather than throwing.
		m_pUserNameChangedEventDelegate = null;

		bool bOK = false;
		// bOK stays false only when a step below throws. The finally block then disposes the base
		// part before the exception leaves the constructor, because the caller never gets an
		// object it could dispose.
		try
		{
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIDataSourcePlugIn = this.GetIDataSourcePlugIn();
			if ( null != pIDataSourcePlugIn ) 
			{
				// Setup event handler for dataSourcePlugIn UserNameChanged events.
				m_pUserNameChangedEventDelegate = new EventHandler(this.OnUserNameChanged);			
				// The delegate is kept in a field so CleanUp can remove it, and a null field marks
				// it as already removed.
				pIDataSourcePlugIn.UserNameChanged += m_pUserNameChangedEventDelegate;	
				
				// Get existing proxy cell and mark it as unmapped
				CnetmPlugInProxyCell* pPlugInCell = (CnetmPlugInProxyCell*)this.GetAfcPlugIn();
				// Any cell already mapped for this instance is unmapped first, so the data-source
				// cell created below takes its place.
				if ( null != pPlugInCell )
					UnmapPlugInProxyCell(pPlugInCell);

				// Create a proxy cell, for AFC to use as a return value,
				CnetmDataSourcePlugIn* pAfcDataSourcePlugInCell = Module1.NativeNew<CnetmDataSourcePlugIn>();

				// Map the proxy cell.
				MapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcDataSourcePlugInCell);
			}

			// Null here means no data-source cell was mapped, which happens when the plug-in lacks
			// IDataSourcePlugIn.
			if ( null == this.GetAfcDataSourcePlugIn() )
				this.SetIsGarbage(true);
			
			bOK = true;
		}
		finally
		{
			if( bOK == false )
			   base.Dispose(true);
		}
	}
#endregion Construction

#region Properties

	/// <summary>
	/// System windowing control. 
	/// </summary>
	public System.Windows.Forms.UserControl SystemWindowControl
	{
		 get
		{
  			// Every accessor in this class returns a fixed default when the plug-in interface is
  			// missing: null, an empty string or false.
  			CaughtException(false);
			System.Windows.Forms.UserControl pVal = null;
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject )
			{
				pVal = pIManagedObject.SystemWindowControl;
			}
			return pVal;
		}
	}

	/// <summary>
	/// The user assigned name for the PlugIn instance.
	/// </summary>
	public virtual System.String UserName
	{
		 get
		{
  			CaughtException(false);
			
			System.String pVal = "";
  
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.UserName;
			}
			
			return pVal;
		}
 		 set
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				// ArgumentNullException is caught before ArgumentException because it derives from
				// it; the reverse order does not compile. Both are logged and not rethrown, so the
				// caller learns of a rejected name only through the log.
				try 
				{
					pIManagedObject.UserName = value;
				}
				catch(ArgumentNullException e)
				{
					LogException(e);
				}
				catch(ArgumentException e)
				{
					LogException(e);
				}
			}
		}
	}

	/// <summary>
	/// The path for the Current setup.
	/// </summary>
	///
	public virtual System.String FilePath
	{
		 get
		{
  			CaughtException(false);
			
			System.String pVal = "";
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.FilePath;
			}
			
			return pVal;
		}
	}

	/// <summary>
	/// The name of the Current setup.
	/// </summary>
	public virtual System.String FileName
	{
		 get
		{
  			CaughtException(false);
			
			System.String pVal = "";
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.FileName;
			}
			
			return pVal;
		}
	}

	/// <summary>
	/// The status of setup as reference.
	/// </summary>
	public virtual System.Boolean IsReference
	{
		 // U1 marshals the bool to native callers as one byte instead of the four-byte Win32 BOOL
		 // default.
		 [return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.IsReference;
			}
			
			return pVal;
		}
	}

	/// <summary>
	/// The status of setup as read only.
	/// </summary>
	public virtual System.Boolean IsReadOnlySetup
	{
		 [return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.IsReadOnlySetup;
			}
			
			return pVal;
		}
	}

	/// <summary>
	/// The status of DataAvailable
	/// </summary>
	public virtual System.Boolean IsDataAvailable
	{
		 [return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIDataSourcePlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.IsDataAvailable;
			}
			
			return pVal;
		}
	}

#endregion Properties

#region Methods

	/// <summary>
	/// The method called on completion, to cleanup after itself.
	/// </summary>
	public void CleanUp()
	{
		// The handler is removed only while the plug-in still implements IDataSourcePlugIn.
		// Clearing the field makes a second call do nothing, so CleanUp may run more than once.
		Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn pIManagedObject = this.GetIDataSourcePlugIn();
		if ( null != pIManagedObject )
		{
			EventHandler ev;
			ev = m_pUserNameChangedEventDelegate;
			// Remove the event handler delegate
			if ( null != ev )
			{
				pIManagedObject.UserNameChanged -= ev;	
				m_pUserNameChangedEventDelegate = null;
			}
		}
	}

	/// <summary>
	/// Returns a string representation of the Data Source Plug In.
	/// </summary>
	public override System.String ToString()
	{
		// UserName is empty when there is no plug-in, so the text then ends in "UserName: ".
		return base.ToString() + " UserName: " + this.UserName;
	}


	/// <summary>
	/// Disposes this wrapper
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// The try/finally makes sure the base class is disposed even if removing the handler
		// throws.
		if(disposing)
		{
			// If disposing equals true, dispose all managed
			// and unmanaged resources.

			// Dispose managed resources.
			try
			{
				this.CleanUp();
			}
			finally
			{
				// Call base class Dispose with true
				base.Dispose(true);
			}
		}
		else
		{
			// Call base class Dispose with false
			base.Dispose(false); 
		}
	}
#endregion Methods
};

#endregion DataSourcePlugIn

#region AcquisitionPlugIn
/// <summary>
/// Wrapper for the AcquisitionPlugInImpl class
/// </summary>
[Synchronization]
internal partial class AcquisitionPlugIn : DataSourcePlugIn, Zalrotor.LogicAnalyzer.Common.IModuleRunStatus
{
#region C# Delegates
	/// <summary>
	///  Delegate called when the AcquisitionPlugIn RunState property changes.
	///</summary> 
	public RunStateChangedHandler m_pRunStateChangedEventDelegate = null;
#endregion C# Delegates

#region Events
	/// <summary>
	/// Delegate called when the AcquisitionPlugIn RunState property changes. 
	/// Sender: AcquisitionPlugIn 
	/// </summary>
	public virtual event RunStateChangedHandler RunStateChanged;
	protected virtual void raise_RunStateChanged(object pSender, RunStateEventArgs e)
	{
		// Copied to a local for the same reason as in raise_UserNameChanged.
		RunStateChangedHandler ev = this.RunStateChanged;
		if ( null != ev )
			ev(pSender, e);
	}
#endregion Events

#region Construction
	/// <summary>
	/// Constructs the acquisitionPlugIn wrapper.
	/// </summary>
	public unsafe AcquisitionPlugIn(Object pPlugInInstance) : base(pPlugInInstance)
	{
		// The base constructor has already run at this point. UserNameChanged may be subscribed,
		// and any cell it mapped is unmapped below and replaced by an acquisition cell.
		m_pRunStateChangedEventDelegate = null;

		bool bOK = false;
		try
		{
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIAcquisitionPlugIn = this.GetIAcquisitionPlugIn();
			if ( null != pIAcquisitionPlugIn ) 
			{
				// Setup event handler for acquisitionPlugIn RunStateChanged events.
				m_pRunStateChangedEventDelegate = new RunStateChangedHandler(this.OnRunStateChanged);			
				pIAcquisitionPlugIn.RunStateChanged += m_pRunStateChangedEventDelegate;	
				
				// Get existing proxy cell and mark it as unmapped
				CnetmPlugInProxyCell* pPlugInCell = (CnetmPlugInProxyCell*)this.GetAfcPlugIn();
				if ( null != pPlugInCell )
					UnmapPlugInProxyCell(pPlugInCell);

				// Create a proxy cell, for AFC to use as a return value,
				CnetmAcquisitionPlugIn* pAfcAcquisitionPlugInCell = Module1.NativeNew<CnetmAcquisitionPlugIn>();

				// Map the proxy cell.
				MapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcAcquisitionPlugInCell);
			}

			// The wrapper is marked as garbage when the plug-in lacks IAcquisitionPlugIn, even if
			// the data-source part succeeded.
			if ( null == this.GetAfcAcquisitionPlugIn() )
				this.SetIsGarbage(true);
			
			bOK = true;
		}
		finally
		{
			// base.Dispose(true) reaches DataSourcePlugIn.Dispose, so a failed construction still
			// removes the UserNameChanged handler.
			if( bOK == false )
			   base.Dispose(true);
		}
	}
#endregion Construction

#region Properties

	/// <summary>
	/// Call to determine if this instance needs to be started before the Mainframe.
	/// </summary>
	public bool StartBeforeMainframe
	{
		[return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.StartBeforeMainframe;
			}
			
			return pVal;
		}
	}



	/// <summary>
	/// Call to determine if this instance can Trigger Start the system.
	/// </summary>
	public bool CanTriggerSystem
	{
		[return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.CanTriggerSystem;
			}
			
			return pVal;
		}
	}



	/// <summary>
	/// Call to determine if this instance can be Armed by the Trigger event.
	/// </summary>
	public bool CanBeTriggered
	{
		[return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.CanBeTriggered;
			}
			
			return pVal;
		}
	}




	/// <summary>
	/// How the instance should behave when a Trigger event arrives.
	/// </summary>
	public Zalrotor.LogicAnalyzer.PlugIn.PlugInTriggerMode TriggerMode
	{
		 get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
 			// Wait is reported when there is no acquisition plug-in.
 			Zalrotor.LogicAnalyzer.PlugIn.PlugInTriggerMode pVal = Zalrotor.LogicAnalyzer.PlugIn.PlugInTriggerMode.Wait;
 			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.TriggerMode;
			}
			
			return pVal;
		}
 		 set
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				// Only ArgumentException is caught and logged; any other exception from the
				// plug-in reaches the caller.
				try 
				{
					pIManagedObject.TriggerMode = value;
				}
				catch(System.ArgumentException e)
				{
					LogException(e);
				}
			}
		}
	}


	/// <summary>
	/// The status of module enabled.
	/// </summary>
	public virtual System.Boolean IsEnabled
	{
		 [return: MarshalAs(UnmanagedType.U1)] get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
 			System.Boolean pVal = false;
			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.IsEnabled;
			}
			
			return pVal;
		}
 		 [param: MarshalAs(UnmanagedType.U1)] set
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				// Only NotSupportedException is caught, and it is logged instead of rethrown.
				try 
				{
					pIManagedObject.IsEnabled = value;
				}
				catch(System.NotSupportedException e)
				{
					LogException(e);
				}
			}
		}
	}

	/// <summary>
	/// The running state of the acquisition module.
	/// </summary>
	public virtual Zalrotor.LogicAnalyzer.Common.RunStateValue RunState
	{
		 get
		{
  			CaughtException(false);
			
			Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject;
			// Stopped is reported when there is no acquisition plug-in.
			Zalrotor.LogicAnalyzer.Common.RunStateValue pVal = RunStateValue.Stopped;
			
			pIManagedObject = this.GetIAcquisitionPlugIn();
			if ( null != pIManagedObject ) 
			{
				pVal = pIManagedObject.RunState;
			}
			
			return pVal;
		}
	}

#endregion Properties

#region Methods

	/// <summary>
	/// Call to prepare this instance before it is started.
	/// </summary>
	public void SetupForStart()
	{
  		CaughtException(false);
			
		Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
		if ( null != pIManagedObject ) 
		{
			// A PlugInException is logged, not rethrown, so the caller cannot tell from this call
			// whether setup succeeded.
			try
			{
				pIManagedObject.SetupForStart();
			}
			catch (Zalrotor.LogicAnalyzer.PlugIn.PlugInException e)
			{
				this.LogException(e);
			}
		}
	}

	/// <summary>
	/// Call to start the instance running - means this plugin instance should start acquiring data.
	/// </summary>
	public void Start(DateTime startTime)
	{
  		CaughtException(false);
			
		Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
		if ( null != pIManagedObject ) 
		{
			// As in SetupForStart, a PlugInException is only logged, so a failed start looks like
			// a successful call.
			try
			{
				pIManagedObject.Start(startTime);
			}
			catch (Zalrotor.LogicAnalyzer.PlugIn.PlugInException e)
			{
				this.LogException(e);
			}
		}
	}

	/// <summary>
	/// Call to stop the instance running - means this plugin instance should stop acquiring data.
	/// </summary>
	public void Stop()
	{
		// Stop has no catch, so unlike Start any exception from the plug-in reaches the caller.
		CaughtException(false);
					
		Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
		if ( null != pIManagedObject ) 
		{
			pIManagedObject.Stop();
		}
	}
	/// <summary>
	/// Returns a IDetailedStatus implementation for the Plugin Instance
	/// </summary>
	public virtual Zalrotor.LogicAnalyzer.Common.IDetailedStatus GetDetailedStatus()
	{
		// Null when there is no plug-in or the plug-in itself returns no status.
		CaughtException(false);

		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIDetailedStatus = null;
			
		Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
		if ( null != pIManagedObject )
		{
			pIDetailedStatus = pIManagedObject.GetDetailedStatus();
		}
		return pIDetailedStatus;
	}

	/// <summary>
	/// Returns a PlugInDetailedStatus instance for the Plugin Instance
	/// </summary>
	public PlugInDetailedStatus GetPlugInDetailedStatus()
	{
		// A new wrapper is built on every call. The result is null when there is no status to
		// wrap.
		CaughtException(false);

		PlugInDetailedStatus pDetailedStatus = null;

		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIDetailedStatus = this.GetDetailedStatus();
		if ( null != pIDetailedStatus )
		{
			pDetailedStatus = new PlugInDetailedStatus(pIDetailedStatus);
		}
		return pDetailedStatus;
	}

	/// <summary>
	/// The method called on completion, to cleanup after itself.
	/// </summary>
	public void CleanUp()
	{
		// This CleanUp hides DataSourcePlugIn.CleanUp rather than overriding it. Dispose calls
		// this one, then base.Dispose(true) runs the data-source CleanUp, so both handlers are
		// removed, run state first.
		Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn pIManagedObject = this.GetIAcquisitionPlugIn();
		if ( null != pIManagedObject )
		{
			RunStateChangedHandler ev;
			ev = m_pRunStateChangedEventDelegate;
			// Remove the event handler delegate
			if ( null != ev )
			{
				pIManagedObject.RunStateChanged -= ev;	
				m_pRunStateChangedEventDelegate = null;
			}
		}
	}

	#region Operators
	/// <summary>
	/// Determines if two objects are equal
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	static public bool Equals(Object pObject1, Object pObject2)
	{
		// This hides Object.Equals(Object, Object). The base comparison must succeed first. The
		// instance Equals is then also required, but only when both arguments are
		// AcquisitionPlugIn.
		bool bRetVal = true;
		bRetVal = DataSourcePlugIn.Equals(pObject1, pObject2);
		if (bRetVal == true)
		{
			AcquisitionPlugIn pAcquisitionPlugIn1 = pObject1 as AcquisitionPlugIn;
			if (pAcquisitionPlugIn1 != null)
			{
				if (pObject2 is AcquisitionPlugIn)
				{
					bRetVal = pAcquisitionPlugIn1.Equals(pObject2);
				}
			}
		}
		return bRetVal;
	}

	/// <summary>
	/// Determines if this and another (pObject) object are equal
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public override bool Equals(Object pObject)
	{
		bool bRetVal = true;
		// The base comparison must hold before the acquisition flags are compared.
		bRetVal = base.Equals(pObject);		
		if (bRetVal == true)
		{
			AcquisitionPlugIn pAcquisitionPlugIn = pObject as AcquisitionPlugIn;
			if (pAcquisitionPlugIn != null)
			{
				// The conditional operator binds more loosely than &&, so all four comparisons are
				// combined before ?: applies. The values are read live from the plug-ins, so the
				// result can change between calls. RunState and TriggerMode are not compared.
				bRetVal = this.StartBeforeMainframe == pAcquisitionPlugIn.StartBeforeMainframe &&
					this.CanTriggerSystem == pAcquisitionPlugIn.CanTriggerSystem &&
					this.CanBeTriggered == pAcquisitionPlugIn.CanBeTriggered &&
					this.IsEnabled == pAcquisitionPlugIn.IsEnabled ? true : false;
			}
		}
		return bRetVal;
    }
	#endregion Operators

	/// <summary>
	/// Return ToString value - calls base class.
	/// </summary>
	public override System.String ToString()
	{
		return base.ToString();
  	}

	/// <summary>
	/// Returns the pPlugInInstance member object cast as type IAcquisitionPlugIn.
	/// </summary>
	protected Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn GetIAcquisitionPlugIn()
	{
		// "as" yields null when the instance lacks IAcquisitionPlugIn. Every member treats that
		// null as "no plug-in" and returns its default.
		return this.GetPlugInInstance() as Zalrotor.LogicAnalyzer.PlugIn.IAcquisitionPlugIn;
	}

	/// <summary>
	/// Disposes this wrapper
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if(disposing)
		{
			// If disposing equals true, dispose all managed
			// and unmanaged resources.

			// Dispose managed resources.
			try
			{
				this.CleanUp();
			}
			finally
			{
				// Call base class Dispose with true
				base.Dispose(true);
			}
		}
		else
		{
			// Call base class Dispose with false
			base.Dispose(false); 
		}
	}

#endregion Methods
};
#endregion AcquisitionPlugIn

#region PlugInDetailedStatus
/// <summary>
/// Wrapper for the PlugInDetailedStatus class
/// </summary>
[Synchronization]
internal partial class PlugInDetailedStatus : PlugInProxy, Zalrotor.LogicAnalyzer.Common.IDetailedStatus
{
#region C# Fields
	/// <summary>
	/// Member: Instance of Common.IDetailedStatus. Contains actual state information.
	/// </summary>
	protected Zalrotor.LogicAnalyzer.Common.IDetailedStatus m_pIDetailedStatus;

	/// <summary>
	/// Member: AFC proxy cell for this detailed status.
	/// </summary>
	protected CnetmPlugInDetailedStatus m_pAfcPlugInDetailedStatus;

#endregion C# Fields

	/// <summary>
	/// Constructs the plugInDetailedStatus wrapper.
	/// </summary>
	public unsafe PlugInDetailedStatus(Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIDetailedStatus) : base(null)
	{
		// The status is stored before the check below. The base receives null because this wrapper
		// holds no plug-in instance of its own.
		m_pIDetailedStatus = pIDetailedStatus;
		bool bOK = false;
		try
		{
			// With a null status nothing is connected or mapped, and the wrapper is marked as
			// garbage below.
			if ( null != this.GetIDetailedStatus() )
			{
				// Initialize the event connection pointers

				this.CreateIValidityConnections();

				// Create a proxy cell, for AFC to use as a return value,
				CnetmPlugInDetailedStatus* pAfcPlugInDetailedStatusCell = Module1.NativeNew<CnetmPlugInDetailedStatus>();

				// Map the proxy cell.
				MapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcPlugInDetailedStatusCell);
			}

			if ( null == this.GetAfcPlugInDetailedStatus() )
				this.SetIsGarbage(true);

			bOK = true;
		}
		finally
		{
			if( bOK == false )
			   base.Dispose(true);
		}
	}

#region Methods

	/// <summary>
	/// Call to determine if timebase status is supported for the data set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual Boolean TimebaseStatusSupported(DataSetValue dset)
	{
		// Only InvalidOperationException is caught here. Unlike the other Timebase methods, an
		// ArgumentException for dset reaches the caller.
		CaughtException(false);
		
		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
 		System.Boolean pVal = false;
		
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseStatusSupported(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}
 
	/// <summary>
	/// The current timebase status.
	/// </summary>
	public virtual RunStateValue TimebaseRunState(DataSetValue dset)
	{
		CaughtException(false);

		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
		// Stopped is returned both when there is no status and when a logged exception occurred.
		Zalrotor.LogicAnalyzer.Common.RunStateValue pVal = RunStateValue.Stopped;
		
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseRunState(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
			catch(ArgumentException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}
 
	/// <summary>
	/// The current timebase sample depth per channel.
	/// </summary>
	public virtual Int64 TimebaseSampleDepth(DataSetValue dset)
	{
		CaughtException(false);
		
		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
		// Zero is returned both when there is no status and when the call failed and was logged,
		// so callers cannot tell either case from a real depth of zero.
		Int64 pVal = 0;
		
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseSampleDepth(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
			catch(ArgumentException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}

	/// <summary>
	/// The current timebase trigger position, in percent.
	/// </summary>
	public virtual int TimebaseTriggerPercent(DataSetValue dset)
	{
		CaughtException(false);
		
		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
		// As with the depths, 0 percent also stands for "no status" or a logged failure.
		int pVal = 0;
		
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseTriggerPercent(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
			catch(ArgumentException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}

	/// <summary>
	/// The pre-trigger sample depth, per channel.
	/// </summary>
	public virtual Int64 TimebaseTriggerPrefill(DataSetValue dset)
	{
		CaughtException(false);
			
		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
		Int64 pVal = 0;
			
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseTriggerPrefill(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
			catch(ArgumentException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}

	/// <summary>
	/// The post-trigger sample depth, per channel.
	/// </summary>
	public virtual Int64 TimebaseTriggerPostfill(DataSetValue dset)
	{
		CaughtException(false);
			
		Zalrotor.LogicAnalyzer.Common.IDetailedStatus pIManagedObject;
		Int64 pVal = 0;
			
		pIManagedObject = this.GetIDetailedStatus();
		if ( null != pIManagedObject ) 
		{
			try
			{
				pVal = pIManagedObject.TimebaseTriggerPostfill(dset);
			}
			catch(InvalidOperationException e)
			{
				LogException(e);
			}
			catch(ArgumentException e)
			{
				LogException(e);
			}
		}
		
		return pVal;
	}

	/// <summary>
	/// The method called on completion, to cleanup after itself.
	/// </summary>
	public void CleanUp()
	{
	}

	/// <summary>
	/// Return ToString value - calls base class.
	/// </summary>
	public override System.String ToString()
	{
		return base.ToString();
  	}
	/// <summary>
	/// Returns the m_pIDetailedStatus member object cast as type IDetailedStatus.
	/// </summary>
	protected Zalrotor.LogicAnalyzer.Common.IDetailedStatus GetIDetailedStatus()
	{
		// The field already has this type, so the cast returns it unchanged: null when the
		// constructor was given null.
		return m_pIDetailedStatus as Zalrotor.LogicAnalyzer.Common.IDetailedStatus;
	}
#endregion Methods
	/// <summary>
	/// Disposes this wrapper
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// No status-specific resources are released here; only the base class is disposed.
		if(disposing)
		{
			// If disposing equals true, dispose all managed
			// and unmanaged resources.

			// Dispose managed resources.
			try
			{

			}
			finally
			{
				// Call base class Dispose with true
				base.Dispose(true);
			}
		}
		else
		{
			// Call base class Dispose with false
			base.Dispose(false); 
		}
	}
};

#endregion PlugInDetailedStatus
