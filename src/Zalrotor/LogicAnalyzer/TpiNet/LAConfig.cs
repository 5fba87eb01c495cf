using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

//======================================================================================================================	
//	CLASS: LAConfig : TpiProxyCell
//======================================================================================================================	
namespace Zalrotor.LogicAnalyzer.TpiNet
{	
	/// <summary>
	/// This class implements the LA stub (proxy) interface ILAConfig which
	/// is used by external VCs and world builders to obtain logic analyzer
	/// interface information (such as LA statuses or LA activation).
	/// </summary>
	[ComVisible(false), SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="Collections are not designed to be disposable")]
	internal partial class LAConfig : TpiProxyCell, ILAConfig
	{
		//==============================================================
		// Member Data
		//==============================================================

		/// <summary>
		/// Pointer to unmanaged instrument
		/// </summary>
		protected unsafe CjmInstrument* m_pInstrument;

		/// <summary>
		/// Pointer to interface for LA Setup operations
		/// </summary>
		protected LASetup m_pSetup;

		/// <summary>
		/// Pointer to interface for LA Status Message operations
		/// </summary>
		protected LAStatusMessageManager m_pStatusMessageManager;

		//==============================================================
		// Construction
		//==============================================================

		/// <summary>
		/// Constructor:
		/// - Store a pointer the unmanaged CjmInstrument.
		/// - Create a LASetup object for the interface ILASetup.
		/// - Create a LAStatusMessageManager object for the interface IStatusMessages.
		/// </summary>
		public unsafe LAConfig(CjmInstrument* pInst)
		{
			// The pointer is stored before the try block. A failed sub-object constructor then
			// leaves this field set, and only the base proxy state is released.
			m_pInstrument = pInst;

			// If construction fails, we need to clean up.
			bool bSuccess = false;

			// bSuccess turns true only after both sub-objects exist. If either constructor throws,
			// the finally block runs and the exception still propagates to the caller.
			try
			{
				// create the LA Setup object
				m_pSetup = new LASetup(m_pInstrument);
				m_pStatusMessageManager = new LAStatusMessageManager(pInst);

				bSuccess = true;
			}
			finally
			{
				if (!bSuccess)
				{
					// The override runs CleanUp, so a setup already created is disposed too.
					Dispose(true);
				}
			}
		}

		//==============================================================
		// Clean Up
		//==============================================================

		/// <summary>
		/// This method nulls pointers (which are automatically released by default garbage
		/// collection) and also disposes of any sub-objects.
		/// </summary>
		public void CleanUp()
		{
			// Explicitly dispose of objects that implement IDisposable.
			LASetup pSetup = m_pSetup;
			// Each field is read into a local, disposed, then nulled. A second CleanUp call (for
			// example, a repeated Dispose) finds null and does nothing.
			if ( pSetup != null)
			{
				pSetup.Dispose();
				m_pSetup = null;
			}

			// The order is setup first, then the status manager. The manager is still disposed if
			// the setup is already gone.
			LAStatusMessageManager pManager = m_pStatusMessageManager;
			if (pManager != null)
			{
				pManager.Dispose();
				m_pStatusMessageManager = null;
			}
			
		}

		/// <summary>
		/// This method is called when disposal is requested.  Only explicit disposal
		/// cleans up the sub-objects.
		/// </summary>
		protected override void Dispose(bool bDestruct)
		{
			if (bDestruct)
			{
				try
				{
					// The try/finally makes sure the TpiProxyCell cleanup runs even when disposing
					// a sub-object throws.
					CleanUp();	// atexit. tell my children to do something before I destroy them.
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// If destructor not called we don't clean up the managed
				// objects, but we make sure to do the stuff in TpiProxyCell
				base.Dispose(false);
			}
		}
    
		//==============================================================
		// Resetting
		//===============================================================

		/// <summary>
		/// Used by the event handler to clear out and rebuild the list.
		/// </summary>
		public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
		{
			// No resetting necessary.	
		}

		//==============================================================
		// Public Managed Properties
		//==============================================================
		
		/// <summary>
		/// A pointer to the LA Setup object
		/// </summary>
		public virtual ILASetup LASetupObject
		{
			[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", 
				MessageId="long", Justification="Implementing the interface would be a breaking change")]
			get 
			{
				// After CleanUp this returns null, so callers must allow for a disposed instance.
				return m_pSetup;
			}
		}

		/// <summary>
		/// A pointer to the LA Status Messages object
		/// </summary>
		public virtual IStatusMessages StatusMessages
		{
			get
			{
				// This is null after CleanUp, like LASetupObject.
				return m_pStatusMessageManager;
			}
		}
	
		//==============================================================
		// Public Managed Methods
		//==============================================================

		/// <summary>
		///Query Instrument to determine if its running.
		/// <para>####Deprecated - Use TlaSystem.RunControl.IsRunning</para>
		/// </summary>
		/// <returns>is the Instrument Running</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsSystemRunning()
		{
			bool bRunning = false;
			ITlaSystem pTlaSystem;

			// Every link in the chain may be null. A missing link reports "not running" rather
			// than throwing.
			var pTlaPlugInSupport = NetRoot.TlaPlugInSupportObject;
			if(pTlaPlugInSupport != null)
			{
				pTlaSystem = pTlaPlugInSupport.System;
				if(pTlaSystem != null)
				{
					ITlaRunControl pRunControl = pTlaSystem.RunControl;
					if (pRunControl != null)
					{
						bRunning = pRunControl.IsRunning;
					}
				}
			}

			return bRunning;
		}

		/// <summary>
		/// This method opens the duplicate module configuration window.
		/// </summary>
		public virtual void OpenDuplicateModuleConfigurationWindow()
		{
			// The check covers the post-CleanUp state, where LASetupObject is null and the window
			// is not opened.
			if (LASetupObject != null)
			{
                NetRoot.DuplicateModuleConfiguration(LASetupObject.UserName, false);
			}
		}
    }
}
