/*
 * Adapts a user-supplied data-window plug-in object to IDataWindow and ties it to a native plug-in
 * cell. When the instance offers IDataWindowPlugIn, the constructor subscribes OnUserNameChanged
 * to its UserNameChanged event. It also swaps the existing native proxy cell for a newly allocated
 * and initialized data-window cell. The proxy marks itself garbage if GetAfcDataWindowPlugIn then
 * returns null. Each property and method first clears the caught-exception state, then forwards to
 * the user instance, falling back to null or an empty string when the instance lacks the
 * interface, and CleanUp, run from Dispose(true), unsubscribes the handler.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	using IDataWindowPS = Zalrotor.LogicAnalyzer.Common.IDataWindow;
	using IDataWindowTPI = Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn;
	using IPlugInTPI = Zalrotor.LogicAnalyzer.PlugIn.IPlugIn;
    using IDataSourcePS = Zalrotor.LogicAnalyzer.Common.IDataSource;

    [Synchronization]
    unsafe internal partial class DataWindowPlugIn : global::PlugIn, IDataWindowPS
	{
		/// <summary>
		/// Kept so CleanUp can unsubscribe the same handler; null means nothing is subscribed,
		/// which also makes a repeated CleanUp a no-op.
		/// </summary>
		public EventHandler m_pUserNameChangedEventDelegate = null;

		#region IDataWindow methods
		public virtual event System.EventHandler UserNameChanged;
		#endregion IDataWindow methods

		#region IPlugIn methods
		public void CleanUp()
		{
			//Remove delegates from IDataWindowPlugIn.
			IDataWindowTPI localIDataWindowTPI = this.GetIDataWindowPlugIn();

			// If the instance no longer yields the interface, nothing is removed and the field
			// keeps its value.
			if (localIDataWindowTPI != null)
			{
				EventHandler temp = this.m_pUserNameChangedEventDelegate;
				if (temp != null)
				{
					localIDataWindowTPI.UserNameChanged -= temp;
					this.m_pUserNameChangedEventDelegate = null;
				}
			}
		}
		#endregion IPlugIn methods

		public DataWindowPlugIn(Object pPlugInInstance): base(pPlugInInstance)
		{
			bool initialized = false;
			try
			{
				//Get a IDataWindowPlugIn instance assuming the user has implemented the
				//class designed for this purpose.
				IDataWindowTPI localIDataWindowTPI = GetIDataWindowPlugIn(); 
				// Everything in this block, including the native cell swap, happens only when the
				// user instance implements IDataWindowPlugIn.
				if (localIDataWindowTPI != null)
				{
					//Add event handlers for the TPI PlugIn.
					this.m_pUserNameChangedEventDelegate = new EventHandler(OnUserNameChanged);
					localIDataWindowTPI.UserNameChanged += this.m_pUserNameChangedEventDelegate;

					// Create a PlugIn Proxy Cell which is initially 'garbage'
					CnetmPlugIn* pAfcPlugIn = GetAfcPlugIn(); //Will not return a pointer to garbage.
					// The current native proxy cell is unmapped before the new data-window cell
					// replaces it.
					if (pAfcPlugIn != null)
						UnmapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcPlugIn);

					CnetmDataWindowPlugIn* pAfcLADWPlugIn = (CnetmDataWindowPlugIn*)Module1.@new(384u);
					CnetmDataWindowPlugIn* pAfcDWPlugIn = null;
					// Initialization runs only on a non-null allocation; otherwise pAfcDWPlugIn
					// stays null when it is mapped.
					if (pAfcLADWPlugIn != null)
						pAfcDWPlugIn = Module1.InitDataWindowPlugIn(pAfcLADWPlugIn);

					// now make it not garbage
					MapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcDWPlugIn);
				}

				//There is no checking to see if the delegate has been added.
				if (GetAfcDataWindowPlugIn() == null)
				{
					// Reached whether or not the interface branch ran; the proxy is flagged
					// garbage whenever no native data-window plug-in can be obtained.
					SetIsGarbage(true);
				}
				initialized = true;
			}
			finally
			{
				// Disposes the base only when the try block did not finish, so a half-built proxy
				// is not left behind.
				if (initialized == false)
				{ 
					base.Dispose(true);
				}
			}
		}

        #region IDisposeable
        /// <summary>
        /// With disposing true, CleanUp runs first and base.Dispose(true) still runs in finally if
        /// it throws; with false only the base is told.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	    {
            if (disposing)
            {
                try
                {
                    this.CleanUp();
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
		#endregion IDisposeable
		
		#region IDataWindwPlugIn properties
		public System.Windows.Forms.UserControl SystemWindowControl
		{
			get
			{
				//Clear exceptions.
				this.CaughtException(false);
				
				Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn localIDataWindowTPI = this.GetIDataWindowPlugIn();

				System.Windows.Forms.UserControl localRetVal = null;
				// Returns null when the instance does not implement IDataWindowPlugIn.
				if (localIDataWindowTPI != null)
					localRetVal = localIDataWindowTPI.SystemWindowControl;
		
				return localRetVal;
			}
		}

		public virtual string UserName
		{
			get
			{
				//Clear exceptions.
				this.CaughtException(false);

				Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn localIDataWindowTPI = this.GetIDataWindowPlugIn();
				
				// Empty string, not null, is returned when the instance lacks the interface.
				string localRetVal = "";
				if (localIDataWindowTPI != null)
					localRetVal = localIDataWindowTPI.UserName;

				return localRetVal; 
			}
			set
			{
				//Clear exceptions.
				this.CaughtException(false);

				Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn localIDataWindowTPI = this.GetIDataWindowPlugIn();
				
				if (localIDataWindowTPI != null)
				{
					// ArgumentNullException is also an ArgumentException, so both catches log and
					// swallow argument errors; any other exception reaches the caller.
					try
					{	
						localIDataWindowTPI.UserName = value;
					}
					catch(System.ArgumentNullException e)
					{
						this.LogException(e);
					}
					catch (ArgumentException e)
					{						
						this.LogException(e);
					}
				}
			}
		}
		#endregion IDataWindwPlugIn properties
		
		#region IDataWindowPlugIn methods
		public virtual IDataSourcePS[] GetDataSources()
		{	
			//Clear exceptions.
			this.CaughtException(false);

			Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn localIDataWindowTPI = this.GetIDataWindowPlugIn();
			
            // Stays null, not an empty array, when the instance lacks the interface.
            IDataSourcePS[] localRetVal = null;
			if (localIDataWindowTPI != null)
				localRetVal = localIDataWindowTPI.GetDataSources();
				
			return localRetVal;
		}
		#endregion IDataWindwPlugIn methods		

		#region private DataWindowPlugIn methods
		public override string ToString()
		{
			// Reading UserName here also clears the caught-exception state and calls into the user
			// plug-in.
			return base.ToString() + " UserName: " + UserName;
		}

		#endregion private DataWindowPlugIn methods
	}

}
