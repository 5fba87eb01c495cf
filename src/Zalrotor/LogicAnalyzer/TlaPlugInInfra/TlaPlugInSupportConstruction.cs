using System;
using System.Collections;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TlaPlugInInfra
{
	unsafe internal partial class TlaPlugInSupport
	{
	#region delegate declarations
		public delegate void AddTabForAnyWindowDelegate(System.Windows.Forms.Control tabContent, string label,
			object window, TabbedWindowID tabbedID);
		private delegate bool ShowFileOpenSaveDialogDelegate(bool open, string title, string defaultExtn,
			string initialFileName, string filter, ReferenceStringArg path);
	#endregion
	#region construction
		/// <summary>
		/// Created once by NetRoot at start-up. Builds the system object and the colours handed to
		/// plug-ins, the bridge cells for the idle and active-window notifications, and the host
		/// delegates each ITlaPlugInSupport request is dispatched to.
		/// </summary>
		public TlaPlugInSupport()
		{
			m_idList = new System.Collections.ArrayList();
			m_runBlockers = new ArrayList();
			m_netTabs = new System.Collections.Hashtable();

			m_tlaColors = new TlaColors();
			m_tlaSystem = new TlaSystem(Module1.AfxGetModuleState()->m_pCurrentSystemModel);

			// The run-blocker cell and the idle cell are this object's own; the idle bridge is
			// attached to the host's idle procedure when the first SystemIdle handler subscribes.
			m_runBlockerCell = Module1.NewCell(0);
			m_onIdleCell = AddBridgeCell(Module1.NewCell(0));
			m_activeWindowChangedBridge = AddBridgeCell(Module1.GblActiveWindowCell());

			m_TopLevelFormToChildDelegate = new FormArgDelegate(Module1.CnetmPlugInSupport_TopLevelFormToChild);
			m_ChildFormToTopLevelDelegate = new FormArgDelegate(Module1.CnetmPlugInSupport_ChildFormToTopLevel);
			m_ShowHelpTopicDelegate = new ShowHelpTopicDelegate(Module1.CnetmPlugInSupport_ShowHelpTopic);
			m_ShowHelpTopicNameDelegate = new ShowHelpTopicNameDelegate(Module1.CnetmPlugInSupport_ShowHelpTopicName);
			m_MessageBoxDelegate = new ShowMessageBoxDelegate(Module1.CnetmPlugInSupport_ShowMessageBox);

			m_ShowAddDataSourceDialogDelegate = new NoArgDelegate(Module1.CnetmPlugInSupport_ShowAddDataSourceDialog);

			m_GetSavedPlugInIDsDelegate = new GetSavedPlugInIDsDelegate(Module1.CnetmPlugInSupport_GetSavedPlugInIDs);
			m_GetSavedDataDelegate1 = new GetSavedDataDelegate1(Module1.CnetmPlugInSupport_GetSavedDataByID);
			m_GetSavedDataDelegate2 = new GetSavedDataDelegate2(Module1.CnetmPlugInSupport_GetSavedDataByType);

			m_AddIndependentTabDelegate = new AddIndependentTabDelegate(Module1.CnetmPlugInSupport_AddIndependentTab);
			// Waveform and listing windows share the window slot, so the host side takes any window.
			m_AddTabForWindowDelegate = new AddTabForAnyWindowDelegate(Module1.CnetmPlugInSupport_AddTabForWindow);
			m_PinUnpinTabbedWindowDelegate = new PinUnpinTabbedWindowDelegate(Module1.CnetmPlugInSupport_PinUnpinTabbedWindow);

			m_ShowFileOpenSaveDialogDelegate = new ShowFileOpenSaveDialogDelegate(OnShowFileOpenSaveDialog);
			m_ShowSaveModuleDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowSaveModuleDialog", module));
			m_ShowSaveAsModuleDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowSaveAsModuleDialog", module));
			m_ShowLoadModuleDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowLoadModuleDialog", module));
			m_ShowSaveTriggerDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowSaveTriggerDialog", module));
			m_ShowSaveAsTriggerDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowSaveAsTriggerDialog", module));
			m_ShowLoadTriggerDialogDelegate = new ModuleParamDelegate(module => Module1.CnetmPlugInSupport_ShowModuleDialog("ShowLoadTriggerDialog", module));

			m_ShowLoadSymbolFileDialogDelegate = new ShowLoadSymbolFileDialogDelegate(Module1.CnetmPlugInSupport_ShowLoadSymbolFileDialog);
		}
	#endregion
	#region private methods
		/// <summary>
		/// Open and save share one host dialog; the path goes in and comes back through a holder so
		/// the dispatched call can change it.
		/// </summary>
		private bool ShowFileOpenSaveDialog(bool open, string title, string defaultExtn, string initialFileName, string filter, ref string path)
		{
			ReferenceStringArg pathArg = new ReferenceStringArg();
			pathArg.strArg = path;

			m_6ArgArray[0] = open;
			m_6ArgArray[1] = title;
			m_6ArgArray[2] = defaultExtn;
			m_6ArgArray[3] = initialFileName;
			m_6ArgArray[4] = filter;
			m_6ArgArray[5] = pathArg;

			object res = NetRoot.Dispatch(m_ShowFileOpenSaveDialogDelegate, m_6ArgArray);
			for (int i = 0; i < m_6ArgArray.Length; ++i)
				m_6ArgArray[i] = null;

			bool accepted = res is bool && (bool)res;
			if (accepted)
				path = pathArg.strArg;
			return accepted;
		}

		private bool OnShowFileOpenSaveDialog(bool open, string title, string defaultExtn, string initialFileName, string filter, ReferenceStringArg path)
		{
			string value = path.strArg;
			bool accepted = Module1.CnetmPlugInSupport_ShowFileOpenSaveDialog(open, title, defaultExtn, initialFileName, filter, ref value);
			path.strArg = value;
			return accepted;
		}

		/// <summary>
		/// Called when the host resets the system (export dvv): the system object is rebuilt on the
		/// current system model, and the tabs and IDs handed out before are forgotten.
		/// </summary>
		public void ResetPlugInSupportObjects()
		{
			if (m_tlaSystem != null)
			{
				m_tlaSystem.Dispose();
			}
			m_tlaSystem = new TlaSystem(Module1.AfxGetModuleState()->m_pCurrentSystemModel);
			m_idList.Clear();
			m_netTabs.Clear();
		}

		/// <summary>
		/// Releases what the constructor built: the idle and active-window bridges and the system.
		/// </summary>
		protected override void CleanUp()
		{
			if (m_onIdleCell != null)
			{
				TekAtl.CltBase.m_AfxNetDetachNotifyMemberFn(TekAtl.CltBase.GetIdleProc(), (CafcCell*)m_onIdleCell);
				RemoveBridgeCell(m_onIdleCell);
				m_onIdleCell = null;
			}
			if (m_activeWindowChangedBridge != null)
			{
				RemoveBridgeCell(m_activeWindowChangedBridge);
				m_activeWindowChangedBridge = null;
			}
			if (m_tlaSystem != null)
			{
				m_tlaSystem.Dispose();
				m_tlaSystem = null;
			}
			m_idleDelegate = null;
			m_runBlockerCell = null;
			base.CleanUp();
		}
	#endregion
	}
}
