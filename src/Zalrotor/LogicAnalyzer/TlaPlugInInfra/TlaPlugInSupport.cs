using System;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.TpiNet;
using TLAFrameDlg;

using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TlaPlugInInfra
{
	//
	// The .NET representation for the plug-in implementation object  - used as an implementation for
	// ITlaPlugInSupport
	//
	unsafe internal partial class TlaPlugInSupport : TpiProxyCell, ITlaPlugInSupport
	#region private attributes
	{
		System.Collections.ArrayList m_idList = null;

		TlaSystem m_tlaSystem;
		TlaColors m_tlaColors;

		private ArrayList m_runBlockers = null;
		
		// Run blocking cell 
		private CafcCell* m_runBlockerCell;

		// the cell for the On Idle callbacks
		private CnetmAfcBridgeCell* m_onIdleCell;

		// the cell for the active window changed notification
		private CnetmAfcBridgeCell* m_activeWindowChangedBridge;

		// Delegate for handling the On Idle event
		private System.EventHandler m_idleDelegate = null;  // used for windows forms event

	#region cached parameter arrays for the dispatch method
		// Delegate calling arguments (cached to avoid creating them for each call)
		private object[] m_1ArgArray = new object[1];
		/// <summary>
		/// The cached arrays are reused across calls, so a call that dispatches again before its
		/// own dispatch finishes would overwrite the arguments still in use.
		/// </summary>
		private object[] m_2ArgArray = new object[2];
		private object[] m_3ArgArray = new object[3];
		private object[] m_4ArgArray = new object[4];
		private object[] m_6ArgArray = new object[6];
	#endregion

		private System.Collections.Hashtable m_netTabs;
	#endregion
	#region delegate declarations
		// Delegate definitions
		public delegate void NoArgDelegate();
		public delegate void FormArgDelegate(System.Windows.Forms.Form p0);
		public delegate void ModuleParamDelegate(IModule p0);
		public delegate void ShowHelpTopicDelegate(int p0, string p1);
		public delegate void ShowHelpTopicNameDelegate(string p0);
		public delegate int ShowMessageBoxDelegate(string p0, string p1, string p2, string p3);
		public delegate string ShowLoadSymbolFileDialogDelegate();

		public delegate void AddIndependentTabDelegate(System.Windows.Forms.Control tabContent, string label, TabbedWindowID tabbedID);
		public delegate void AddTabForWindowDelegate(System.Windows.Forms.Control tabContent, string label,
			Zalrotor.LogicAnalyzer.Common.IDataWindow window, TabbedWindowID tabbedID);
		public delegate void PinUnpinTabbedWindowDelegate(TabbedWindowID tabbedID, [MarshalAs(UnmanagedType.U1)] bool pin);

		private System.Delegate m_TopLevelFormToChildDelegate = null;
		private System.Delegate m_ChildFormToTopLevelDelegate = null;
		private System.Delegate m_ShowHelpTopicDelegate = null;
		private System.Delegate m_ShowHelpTopicNameDelegate = null;
		private System.Delegate m_MessageBoxDelegate = null;

		private System.Delegate m_ShowAddDataSourceDialogDelegate = null;

		private System.Delegate m_ShowOpenDialogDelegate = null;		// obsolete
		private System.Delegate m_ShowSaveDialogDelegate = null;		// obsolete

		public delegate string[] GetSavedPlugInIDsDelegate(string filePath, Type plugInType);

		public delegate PlugInSavedInfo GetSavedDataDelegate1(string filePath, string savedPlugInID);
		public delegate PlugInSavedInfo GetSavedDataDelegate2(string filePath, Type plugInType);
			
		private System.Delegate m_GetSavedPlugInIDsDelegate = null;

		private System.Delegate m_GetSavedDataDelegate1 = null;
		private System.Delegate m_GetSavedDataDelegate2 = null;

		private System.Delegate m_AddIndependentTabDelegate = null;
		private System.Delegate m_AddTabForWindowDelegate = null;
		private System.Delegate m_PinUnpinTabbedWindowDelegate = null;
		

		private System.Delegate m_ShowFileOpenSaveDialogDelegate = null;
		private System.Delegate m_ShowSaveModuleDialogDelegate = null;
		private System.Delegate m_ShowSaveAsModuleDialogDelegate = null;
		private System.Delegate m_ShowLoadModuleDialogDelegate = null;
		private System.Delegate m_ShowSaveTriggerDialogDelegate = null;
		private System.Delegate m_ShowSaveAsTriggerDialogDelegate = null;
		private System.Delegate m_ShowLoadTriggerDialogDelegate = null;

		private System.Delegate m_ShowLoadSymbolFileDialogDelegate = null;
	#endregion
	#region private declarations section
		
		private void ReleaseResources()
		{
			// Clean up
			CleanUp();
		}
		#region ITlaPlugInSupport Members

		public ITlaSystem System
		{
			get { return m_tlaSystem; }
		}

		public ITlaColors ApplicationColors
		{
			get { return m_tlaColors; }
		}

		/// <summary>
		/// Retrieves a service of the specified type.
		/// </summary>
		/// <remarks>
		/// Support for System.IServiceProvider interface
		/// </remarks>
		/// <param name="serviceType">
		/// The type of requested service.
		/// </param>
		/// <returns>
		/// A service implementing the requested type or null if the service could not be found.
		/// </returns>
		public object GetService(Type serviceType)
		{
			// Stays null when no plug-in manager exists, so callers get null rather than an
			// exception.
			object service = null;

			PlugInManager pim = NetRoot.PlugInManagerObject;

			if (pim != null)
				service = pim.GetService(serviceType);

			return service;
		}

		// This method should be called when a Windows Forms form is displayed.
		// This method makes Windows Forms recognize that the form that was
		// created outside of Windows Forms is now a child of a Windows Forms
		// form.  This method must be called immediately before a Windows
		// Forms form is displayed.
		public void TopLevelFormToChild(Form form)
		{
			m_1ArgArray[0] = form;
			NetRoot.Dispatch(m_TopLevelFormToChildDelegate, m_1ArgArray);
			// The cached array is shared by every one-argument call, so the slot is cleared after
			// dispatch to avoid keeping the form alive through this object.
			m_1ArgArray[0] = null;
		}

		// This method should be called when a Windows Forms form is hidden.
		// This method makes the host recognize that the form that
		// was created as a child of a Windows Forms form is now a top-level
		// form.    This method should not be called when disposing of the form.
		public void ChildFormToTopLevel(Form form)
		{
			m_1ArgArray[0] = form;
			NetRoot.Dispatch(m_ChildFormToTopLevelDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowAddDataSourceDialog()
		{
			NetRoot.Dispatch(m_ShowAddDataSourceDialogDelegate);
		}

		public void ShowHelpTopic(string topicName)
		{
			m_1ArgArray[0] = topicName;
			NetRoot.Dispatch(m_ShowHelpTopicNameDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		/// <summary>
		/// Shows a HTML Help topic using the standard Html Help interface.
		/// </summary>
		public void ShowHelpTopic(int topicID, string file)
		{
			m_2ArgArray[0] = topicID;
			m_2ArgArray[1] = file;
			NetRoot.Dispatch(m_ShowHelpTopicDelegate, m_2ArgArray);
			m_2ArgArray[0] = null;
			m_2ArgArray[1] = null;
		}

		public string[] GetSavedPlugInIDs(string filePath, Type plugInType)
		{
			m_2ArgArray[0] = filePath;
			m_2ArgArray[1] = plugInType;

			object res = NetRoot.Dispatch(m_GetSavedPlugInIDsDelegate, m_2ArgArray);
			m_2ArgArray[0] = null;
			m_2ArgArray[1] = null;

			// Returns null when the host's result is not a string array, including when the
			// dispatch returns null.
			return res as string[];
		}

		public PlugInSavedInfo GetSavedData(string filePath, Type plugInType)
		{
			m_2ArgArray[0] = filePath;
			m_2ArgArray[1] = plugInType;

			object res = NetRoot.Dispatch(m_GetSavedDataDelegate2, m_2ArgArray);
			m_2ArgArray[0] = null;
			m_2ArgArray[1] = null;

			// Returns null when the host's result is not a PlugInSavedInfo.
			return res as PlugInSavedInfo;
		}
		public PlugInSavedInfo GetSavedData(string filePath, string savedPlugInID)
		{
			m_2ArgArray[0] = filePath;
			m_2ArgArray[1] = savedPlugInID;

			// Reuses the two-argument array, with a saved ID string in the second slot instead of
			// a Type.
			object res = NetRoot.Dispatch(m_GetSavedDataDelegate1, m_2ArgArray);
			m_2ArgArray[0] = null;
			m_2ArgArray[1] = null;

			return res as PlugInSavedInfo;
		}

		public void AddIndependentTab(System.Windows.Forms.Control tabContent, string label, TabbedWindowID tabbedID)
		{
			m_3ArgArray[0] = tabContent;
			m_3ArgArray[1] = label;
			m_3ArgArray[2] = tabbedID;

			// These slots are not cleared after dispatch, so the control, label and ID stay
			// referenced until the next three-argument call overwrites them.
			NetRoot.Dispatch(m_AddIndependentTabDelegate, m_3ArgArray);
		}

		public void AddTabForWindow(System.Windows.Forms.Control tabContent, string label, IWaveformWindow window, TabbedWindowID tabbedID)
		{
			m_4ArgArray[0] = tabContent;
			m_4ArgArray[1] = label;
			m_4ArgArray[2] = window;
			m_4ArgArray[3] = tabbedID;

			// Both overloads share one delegate, so a waveform window or a listing window is
			// passed through the same object slot as the window argument.
			NetRoot.Dispatch(m_AddTabForWindowDelegate, m_4ArgArray);
		}

		public void AddTabForWindow(System.Windows.Forms.Control tabContent, string label, IListingWindow window, TabbedWindowID tabbedID)
		{
			m_4ArgArray[0] = tabContent;
			m_4ArgArray[1] = label;
			m_4ArgArray[2] = window;
			m_4ArgArray[3] = tabbedID;

			NetRoot.Dispatch(m_AddTabForWindowDelegate, m_4ArgArray);
		}

		public void PinTabbedWindow(TabbedWindowID tabbedID)
		{
			m_2ArgArray[0] = tabbedID;
			// Pin and unpin share one delegate; the second slot carries the direction, true to pin
			// and false to unpin, and is left set after the call.
			m_2ArgArray[1] = true;

			NetRoot.Dispatch(m_PinUnpinTabbedWindowDelegate, m_2ArgArray);
		}

		public void UnpinTabbedWindow(TabbedWindowID tabbedID)
		{
			m_2ArgArray[0] = tabbedID;
			m_2ArgArray[1] = false;

			NetRoot.Dispatch(m_PinUnpinTabbedWindowDelegate, m_2ArgArray);
		}

		public bool ShowFileOpenDialog(string title, string defaultExtn, string initialFileName, string filter, ref string path)
		{
			// Open and save share one host path; the leading flag is true for open and false for
			// save.
			return ShowFileOpenSaveDialog(true, title, defaultExtn, initialFileName, filter, ref path);
		}

		public bool ShowFileSaveDialog(string title, string defaultExtn, string initialFileName, string filter, ref string path)
		{
			return ShowFileOpenSaveDialog(false, title, defaultExtn, initialFileName, filter, ref path);
		}

		public void ShowSaveModuleDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowSaveModuleDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowSaveAsModuleDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowSaveAsModuleDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowLoadModuleDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowLoadModuleDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowSaveTriggerDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowSaveTriggerDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowSaveAsTriggerDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowSaveAsTriggerDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public void ShowLoadTriggerDialog(IModule p_module)
		{
			m_1ArgArray[0] = p_module;
			NetRoot.Dispatch(m_ShowLoadTriggerDialogDelegate, m_1ArgArray);
			m_1ArgArray[0] = null;
		}

		public string ShowLoadSymbolFileDialog(System.Windows.Forms.Control ctrl)
		{
			// The control argument is not used, so this overload behaves the same as the one with
			// no arguments.
			return NetRoot.Dispatch(m_ShowLoadSymbolFileDialogDelegate) as string;
		}

        public string ShowLoadSymbolFileDialog()
        {
			return NetRoot.Dispatch(m_ShowLoadSymbolFileDialogDelegate) as string;
        }

		#region events - probably not used, but defined for completeness

		public event System.EventHandler ActiveDataWindowChanged;
		public event System.EventHandler SelectedInstrumentChanged;

		#endregion

		#endregion
		#region IStdUiCallback Members

		public event System.EventHandler SystemIdle
		{
			add 
			{
				if(value != null)
				{
					m_idleDelegate = (System.EventHandler)global::System.Delegate.Combine(m_idleDelegate, value);
					// Only the first subscriber attaches the native idle hook; later ones are
					// combined into the existing delegate and get no new attachment, so the hook
					// is never attached twice.
					if(m_idleDelegate != null && 1 == m_idleDelegate.GetInvocationList().Length)
						TekAtl.CltBase.m_AfxNetAttachNotifyMemberFn(TekAtl.CltBase.GetIdleProc(),
							(CafcCell*)m_onIdleCell);
				}
			}
			// Removing a handler does nothing, so once subscribed a handler keeps receiving idle
			// calls for the life of this object.
			remove {}
		}

		// implementation needed for the idle event
		protected  virtual void raise_SystemIdle(object sender, System.EventArgs args)
		{
			// The handler is copied to a local so a concurrent change between the null check and
			// the call cannot make it null.
			System.EventHandler h = this.m_idleDelegate;
			if(h != null)
				h(sender, args);
		}

		#endregion
		#region BaseRunHandler Members

		// Handle the On Idle and active window changed events
		public override void Update(CnetmAfcBridgeCell* bridgeCell)
		{
			// One override serves both bridge cells, so the incoming cell is compared by pointer
			// to decide which event to raise.
			if(bridgeCell == m_onIdleCell)
				raise_SystemIdle(this, new System.EventArgs());


			// active window changed
			if ((bridgeCell == m_activeWindowChangedBridge) && ((bridgeCell->m_eventMask & TlaObjects.EventType.ActiveWindowChanged) != 0))
			{
				RaiseActiveDataWindowsChangedEvent();
			}
			
		}

		#endregion
		#region public methods that don't have a TPI counter part

		public void RaiseActiveDataWindowsChangedEvent()
		{
			// The sender is this object and the event arguments are null, so handlers must not
			// rely on an EventArgs instance.
			NetRoot.RaiseEvent(ActiveDataWindowChanged, this, null);
		}

		public void RaiseSelectedInstrumentChangedEvent()
		{
			NetRoot.RaiseEvent(SelectedInstrumentChanged, this, null);
		}

		#endregion
		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The finally block makes sure base cleanup runs even when releasing resources
				// throws.
				try
				{
					// Clean up
					ReleaseResources();
				}
				finally
				{
					// Base class Dispose method *has* to be called
					base.Dispose(true);
				}
			}
			else
			{
				// Dispose called by destructor - don't cleanup unmanaged resources
				base.Dispose(false);
			}
		}

		#region Class
		private class ReferenceStringArg
		{
			public string strArg;
		}
		#endregion
	}
		#endregion
	#endregion
}
