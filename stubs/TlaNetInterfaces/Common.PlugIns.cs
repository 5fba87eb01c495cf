// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.Common types the plug-in wrappers use.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    public enum RunStateValue
    {
        Stopped,
        PreTriggerState,
        PostTriggerState,
    }

    public enum DataSetValue
    {
        Acquired,
        Live,
        PseudoLive,
        Sample,
        State,
        TimeBase,
        Timing,
        // The first pod's data is the module's main time base: one value under two names.
        Pod1 = TimeBase,
    }

    public class RunStateEventArgs : EventArgs
    {
        private RunStateValue m_newState;

        public RunStateEventArgs(RunStateValue newState)
        {
            m_newState = newState;
        }

        public RunStateValue NewState
        {
            get { return m_newState; }
        }
    }

    public delegate void RunStateChangedHandler(object sender, RunStateEventArgs e);

    public class SystemCollectionEventArgs : EventArgs
    {
        private object m_element;
        private bool m_isElementAdded;

        public SystemCollectionEventArgs(object element, bool isElementAdded)
        {
            m_element = element;
            m_isElementAdded = isElementAdded;
        }

        public object Element
        {
            get { return m_element; }
        }

        public bool IsElementAdded
        {
            get { return m_isElementAdded; }
        }
    }

    public interface IDataSource
    {
        string UserName { get; }
        bool IsReadOnlySetup { get; }
        event EventHandler UserNameChanged;
    }

    public interface IDataWindow
    {
        string UserName { get; }
        IDataSource[] GetDataSources();
        event EventHandler UserNameChanged;
    }

    public interface IModuleRunStatus
    {
        RunStateValue RunState { get; }
        event RunStateChangedHandler RunStateChanged;
        IDetailedStatus GetDetailedStatus();
    }

    public interface IDetailedStatus
    {
        bool TimebaseStatusSupported(DataSetValue dset);
        RunStateValue TimebaseRunState(DataSetValue dset);
        long TimebaseSampleDepth(DataSetValue dset);
        int TimebaseTriggerPercent(DataSetValue dset);
        long TimebaseTriggerPrefill(DataSetValue dset);
        long TimebaseTriggerPostfill(DataSetValue dset);
    }

    public interface IDataSourceChangeNotifier
    {
        event EventHandler DataSourceSetChanged;
    }
}
