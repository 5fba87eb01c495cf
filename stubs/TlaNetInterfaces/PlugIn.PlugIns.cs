// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.PlugIn namespace (the interfaces plug-ins implement).
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer.PlugIn
{
    public enum PlugInTriggerMode
    {
        Wait,
    }

    public class PlugInException : Exception
    {
    }

    public interface IPlugIn
    {
        Form PrimaryForm { get; }
        bool Initialize(ITlaPlugInSupport support, bool userInit);
    }

    public interface IDataSourcePlugIn : IPlugIn
    {
        UserControl SystemWindowControl { get; }
        string UserName { get; set; }
        string FilePath { get; }
        string FileName { get; }
        bool IsReference { get; }
        bool IsReadOnlySetup { get; }
        bool IsDataAvailable { get; }
        event EventHandler UserNameChanged;
    }

    public interface IAcquisitionPlugIn : IDataSourcePlugIn
    {
        bool StartBeforeMainframe { get; }
        bool CanTriggerSystem { get; }
        bool CanBeTriggered { get; }
        PlugInTriggerMode TriggerMode { get; set; }
        bool IsEnabled { get; set; }
        RunStateValue RunState { get; }
        void SetupForStart();
        void Start(DateTime startTime);
        void Stop();
        IDetailedStatus GetDetailedStatus();
        event RunStateChangedHandler RunStateChanged;
    }

    public interface IDataWindowPlugIn : IPlugIn
    {
        UserControl SystemWindowControl { get; }
        string UserName { get; set; }
        IDataSource[] GetDataSources();
        event EventHandler UserNameChanged;
        bool IsValid { get; }
        event EventHandler ValidityChanged;
    }

    public interface IImportExportPlugIn : IPlugIn
    {
    }
}
