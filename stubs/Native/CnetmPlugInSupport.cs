// Stands in for the native host application: the plug-in support services (dialogs, help, tabs, saved plug-in data) the managed TlaPlugInSupport forwards to.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// One request the bridge made of the host's user interface: the service name and its arguments.
/// </summary>
internal sealed class HostRequest
{
    public readonly string Service;
    public readonly object[] Arguments;

    public HostRequest(string service, object[] arguments)
    {
        Service = service;
        Arguments = arguments;
    }
}

internal unsafe partial class Module1
{
    /// <summary>The host UI requests made so far, oldest first.</summary>
    internal static readonly List<HostRequest> s_hostRequests = new List<HostRequest>();

    /// <summary>
    /// What the user answers to the host dialogs, per service, in order: a message-box button
    /// (int), a file path (string, null for cancel), a symbol file path. Filled by the host.
    /// </summary>
    internal static readonly Dictionary<string, Queue<object>> s_hostAnswers = new Dictionary<string, Queue<object>>();

    /// <summary>The tabs the host shows, by tab ID, and whether each one is pinned.</summary>
    internal static readonly Dictionary<TabbedWindowID, Control> s_hostTabs = new Dictionary<TabbedWindowID, Control>();
    internal static readonly Dictionary<TabbedWindowID, bool> s_hostTabPinned = new Dictionary<TabbedWindowID, bool>();

    static void RecordHostRequest(string service, params object[] args)
    {
        lock (s_hostRequests)
        {
            s_hostRequests.Add(new HostRequest(service, args));
        }
    }

    static object NextHostAnswer(string service)
    {
        Queue<object> answers;
        if (s_hostAnswers.TryGetValue(service, out answers) && answers.Count > 0)
            return answers.Dequeue();
        return null;
    }

    internal static void CnetmPlugInSupport_TopLevelFormToChild(Form form)
    {
        RecordHostRequest("TopLevelFormToChild", form);
    }

    internal static void CnetmPlugInSupport_ChildFormToTopLevel(Form form)
    {
        RecordHostRequest("ChildFormToTopLevel", form);
    }

    internal static void CnetmPlugInSupport_ShowHelpTopic(int topicID, string file)
    {
        RecordHostRequest("ShowHelpTopic", topicID, file);
    }

    internal static void CnetmPlugInSupport_ShowHelpTopicName(string topicName)
    {
        RecordHostRequest("ShowHelpTopicName", topicName);
    }

    /// <summary>The host's message box: the button the user pressed (IDCANCEL when no answer is given).</summary>
    internal static int CnetmPlugInSupport_ShowMessageBox(string text, string caption, string buttons, string icon)
    {
        RecordHostRequest("ShowMessageBox", text, caption, buttons, icon);
        object answer = NextHostAnswer("ShowMessageBox");
        return answer is int ? (int)answer : 2;
    }

    internal static void CnetmPlugInSupport_ShowAddDataSourceDialog()
    {
        RecordHostRequest("ShowAddDataSourceDialog");
    }

    /// <summary>The saved IDs of the plug-ins of the given type stored in a system file.</summary>
    internal static string[] CnetmPlugInSupport_GetSavedPlugInIDs(string filePath, Type plugInType)
    {
        RecordHostRequest("GetSavedPlugInIDs", filePath, plugInType);
        return CnetmPlugInManager_SavedIDs(filePath, plugInType).ToArray();
    }

    /// <summary>The saved entry of that ID in a system file, or null.</summary>
    internal static PlugInSavedInfo CnetmPlugInSupport_GetSavedDataByID(string filePath, string savedPlugInID)
    {
        RecordHostRequest("GetSavedData", filePath, savedPlugInID);
        return CnetmPlugInManager_SavedIDs(filePath, null).Contains(savedPlugInID) ? new PlugInSavedInfo() : null;
    }

    /// <summary>The first saved entry of the given type in a system file, or null.</summary>
    internal static PlugInSavedInfo CnetmPlugInSupport_GetSavedDataByType(string filePath, Type plugInType)
    {
        RecordHostRequest("GetSavedData", filePath, plugInType);
        return CnetmPlugInManager_SavedIDs(filePath, plugInType).Count > 0 ? new PlugInSavedInfo() : null;
    }

    internal static void CnetmPlugInSupport_AddIndependentTab(Control tabContent, string label, TabbedWindowID tabbedID)
    {
        RecordHostRequest("AddIndependentTab", tabContent, label, tabbedID);
        if (tabbedID != null)
            s_hostTabs[tabbedID] = tabContent;
    }

    internal static void CnetmPlugInSupport_AddTabForWindow(Control tabContent, string label, object window, TabbedWindowID tabbedID)
    {
        RecordHostRequest("AddTabForWindow", tabContent, label, window, tabbedID);
        if (tabbedID != null)
            s_hostTabs[tabbedID] = tabContent;
    }

    internal static void CnetmPlugInSupport_PinUnpinTabbedWindow(TabbedWindowID tabbedID, bool pin)
    {
        RecordHostRequest("PinUnpinTabbedWindow", tabbedID, pin);
        if (tabbedID != null && s_hostTabs.ContainsKey(tabbedID))
            s_hostTabPinned[tabbedID] = pin;
    }

    /// <summary>
    /// The host's file dialog: the path the user picked (from the host's answers) is written back
    /// and true returned; with no answer the dialog counts as cancelled and the path is kept.
    /// </summary>
    internal static bool CnetmPlugInSupport_ShowFileOpenSaveDialog(bool open, string title, string defaultExtn, string initialFileName, string filter, ref string path)
    {
        RecordHostRequest(open ? "ShowFileOpenDialog" : "ShowFileSaveDialog", title, defaultExtn, initialFileName, filter, path);
        string picked = NextHostAnswer(open ? "ShowFileOpenDialog" : "ShowFileSaveDialog") as string;
        if (picked == null)
            return false;
        path = picked;
        return true;
    }

    internal static void CnetmPlugInSupport_ShowModuleDialog(string dialog, IModule module)
    {
        RecordHostRequest(dialog, module);
    }

    /// <summary>The symbol file the user picked in the host's load dialog, or null for cancel.</summary>
    internal static string CnetmPlugInSupport_ShowLoadSymbolFileDialog()
    {
        RecordHostRequest("ShowLoadSymbolFileDialog");
        return NextHostAnswer("ShowLoadSymbolFileDialog") as string;
    }
}
