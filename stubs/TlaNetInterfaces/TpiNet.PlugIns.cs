// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet namespace.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public interface IBackgroundTask
    {
        void Abort();
    }

    public interface ITlaPlugInSupport : IServiceProvider
    {
        ITlaSystem System { get; }
        ITlaColors ApplicationColors { get; }
        string[] GetSavedPlugInIDs(string filePath, Type plugInType);
        Zalrotor.LogicAnalyzer.Common.PlugInSavedInfo GetSavedData(string filePath, Type plugInType);
        Zalrotor.LogicAnalyzer.Common.PlugInSavedInfo GetSavedData(string filePath, string savedPlugInID);
        void TopLevelFormToChild(System.Windows.Forms.Form form);
        void ChildFormToTopLevel(System.Windows.Forms.Form form);
        void ShowAddDataSourceDialog();
        void ShowHelpTopic(string topicName);
        void ShowHelpTopic(int topicID, string file);
        void AddIndependentTab(System.Windows.Forms.Control tabContent, string label, Zalrotor.LogicAnalyzer.Common.TabbedWindowID tabbedID);
        void AddTabForWindow(System.Windows.Forms.Control tabContent, string label, IWaveformWindow window, Zalrotor.LogicAnalyzer.Common.TabbedWindowID tabbedID);
        void AddTabForWindow(System.Windows.Forms.Control tabContent, string label, IListingWindow window, Zalrotor.LogicAnalyzer.Common.TabbedWindowID tabbedID);
        void PinTabbedWindow(Zalrotor.LogicAnalyzer.Common.TabbedWindowID tabbedID);
        void UnpinTabbedWindow(Zalrotor.LogicAnalyzer.Common.TabbedWindowID tabbedID);
        bool ShowFileOpenDialog(string title, string defaultExtn, string initialFileName, string filter, ref string path);
        bool ShowFileSaveDialog(string title, string defaultExtn, string initialFileName, string filter, ref string path);
        void ShowSaveModuleDialog(IModule module);
        void ShowSaveAsModuleDialog(IModule module);
        void ShowLoadModuleDialog(IModule module);
        void ShowSaveTriggerDialog(IModule module);
        void ShowSaveAsTriggerDialog(IModule module);
        void ShowLoadTriggerDialog(IModule module);
        string ShowLoadSymbolFileDialog();
        string ShowLoadSymbolFileDialog(System.Windows.Forms.Control ctrl);
        event EventHandler ActiveDataWindowChanged;
        event EventHandler SelectedInstrumentChanged;
        event EventHandler SystemIdle;
    }

    public interface ILAMeasurement
    {
    }

    public interface ILDM
    {
        bool AddMeasurement(ILAMeasurement measurement);
        Type[] GetSupportedMeasurements();
        bool RemoveMeasurement(ILAMeasurement measurement);
    }
}
