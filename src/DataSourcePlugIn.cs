using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;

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
