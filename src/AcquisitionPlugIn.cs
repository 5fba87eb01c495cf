using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;

using Zalrotor.LogicAnalyzer.Common;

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
