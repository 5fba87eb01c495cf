using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;

using Zalrotor.LogicAnalyzer.Common;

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
		// Null when the constructor was given null.
		return m_pIDetailedStatus;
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
