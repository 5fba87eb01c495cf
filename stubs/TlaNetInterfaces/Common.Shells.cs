// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.Common that the bridge names.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    public class AcquisitionSummary
    {
        public AcquisitionSummary(long numberOfSamples)
        {
            NumberOfSamples = numberOfSamples;
        }

        public long NumberOfSamples { get; }
    }

    public class AnalysisStoppedEventArgs : EventArgs
    {
        public AnalysisStoppedEventArgs(AnalysisStopReason reason)
        {
            Reason = reason;
        }

        public AnalysisStopReason Reason { get; }
    }

    public delegate void AnalysisStoppedHandler(object sender, AnalysisStoppedEventArgs e);

    public class BusServiceException : Exception
    {
        public BusServiceException(string message, BusServiceExceptionReason reason)
            : base(message)
        {
            Reason = reason;
        }

        public BusServiceExceptionReason Reason { get; }
    }

    public enum BusServiceExceptionReason
    {
        Internal,
        NoAcqColData,
        NoAcqData,
        NoAcqRowData,
        Unknown,
    }

    public enum FieldDelimiter
    {
        Comma,
        Tab,
        Semicolon,
        Space,
    }

    /// <summary>What a channel setup import or export carries, and how it logs.</summary>
    public class ChannelImportExportOptions
    {
        public ChannelImportExportOptions(FieldDelimiter delimiter, bool channelNames, bool groupNames, bool polarity, bool compareEnable, bool writeLog, bool overwriteLog)
        {
            Delimiter = delimiter;
            ChannelNames = channelNames;
            GroupNames = groupNames;
            Polarity = polarity;
            CompareEnable = compareEnable;
            WriteLog = writeLog;
            OverwriteLog = overwriteLog;
        }

        public FieldDelimiter Delimiter { get; private set; }
        public bool ChannelNames { get; private set; }
        public bool GroupNames { get; private set; }
        public bool Polarity { get; private set; }
        public bool CompareEnable { get; private set; }
        public bool WriteLog { get; private set; }
        public bool OverwriteLog { get; private set; }
    }

    public class CommonCollectionChangedEventArgs : EventArgs
    {
        public CommonCollectionChangedEventArgs(object item, bool added, bool reset)
        {
            Item = item;
            Added = added;
            Reset = reset;
        }

        public object Item { get; }

        public bool Added { get; }

        public bool Reset { get; }
    }

    public enum CompatabilityRule
    {
        ClockMode,
        Grouping,
        MemoryDepth,
        ModuleType,
        SupportPackage,
    }

    public enum CopyOption
    {
        MemoryDepth,
        SetupMemorySettings,
        TriggerPosition,
        TriggerProgram,
    }

    public class CorrelatorPoint
    {
        /// <summary>The point that stands for no sample (nothing correlates there).</summary>
        public static readonly CorrelatorPoint NoCorrelatorPoint = new CorrelatorPoint(-1, -1, 0m);

        public CorrelatorPoint(int item, long sampleNumber, decimal timestamp)
        {
            Item = item;
            SampleNumber = sampleNumber;
            Timestamp = timestamp;
        }

        /// <summary>The index of the source (in the correlator's order) the sample is from; -1 for none.</summary>
        public int Item { get; }

        public long SampleNumber { get; }

        public decimal Timestamp { get; }
    }

    public enum FilterClauseType
    {
        FCC_CLEAR,
        FCC_SHOW,
    }

    /// <summary>A support package's rule for which other firmware IDs its setups can be used with.</summary>
    public abstract class FirmwareCompatibility
    {
        public abstract bool IsHardwareCompatible(string firmwareID);

        public abstract bool IsSavedSetupCompatible(string firmwareID);
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class FirmwareIdentityAttribute : Attribute
    {
        public FirmwareIdentityAttribute(string firmwareID)
        {
            FirmwareID = firmwareID;
        }

        public string FirmwareID { get; }

        /// <summary>Firmware IDs whose saved setups this package can load.</summary>
        public string[] LoadCompatibility { get; set; }

        /// <summary>A FirmwareCompatibility type of the package; null when it has none.</summary>
        public Type CompatibilityType { get; set; }

        public FirmwareCompatibility Compatibility
        {
            get { return CompatibilityType != null ? (FirmwareCompatibility)Activator.CreateInstance(CompatibilityType) : null; }
        }
    }

    public interface IAcquisitionData : IValidity
    {
        decimal TimeOffset { get; set; }
        decimal CorrelationTimeOffset { get; }
        bool IsDataSetSupported(DataSetValue which);
        AcquisitionSummary TimebaseSummary();
        AcquisitionSummary TimebaseSummary(DataSetValue dset);
        decimal GetTimestamp(long sampleNumber, DataSetValue dset);
        long GetSampleOnOrAfter(decimal timestamp, DataSetValue dset, ref decimal sampleTimestamp);
        long GetSampleOnOrBefore(decimal timestamp, DataSetValue dset, ref decimal sampleTimestamp);
        event ObjectEventHandler TimeOffsetChanged;
    }

    public interface IAnythingEvent
    {
    }

    public interface IBusDeskewDVWSelectStategy
    {
    }

    public interface IBusDeskewService
    {
        object BDSHandle { get; }
        bool IsDebugMode { get; set; }
        void StartDVWA(bool isInfiniteRun);
        void StopDVWA();
        void StopSHVA();
        event AnalysisStoppedHandler DVWStopped;
        event AnalysisStoppedHandler SHVStopped;
    }

    public interface IBusDeskewServiceService
    {
        long NumberOfServices { get; }
        IBusDeskewService CreateService();
    }

    public interface IBusy
    {
        bool IsBusy { get; }
        event EventHandler IsBusyChanged;
    }

    public interface IChannelBit
    {
        string Name { get; set; }
        string HardwareName { get; }
    }

    public interface IChannelElement
    {
    }

    public interface IChannelEvent
    {
    }

    public interface IChannelGroupElement
    {
    }

    public interface IChannelGrouping
    {
        System.Collections.ArrayList Groups { get; }
        System.Collections.ArrayList Bits { get; }
    }

    public interface ICopySetupService
    {
    }

    public interface IDataSourceSearchEngine
    {
    }

    public interface IDataSourceTrigger
    {
        int Position { get; set; }
    }

    public interface IDataSourceTriggerAction
    {
    }

    public interface IDataSourceTriggerClause
    {
    }

    public interface IDataSourceTriggerEvent
    {
    }

    public interface IDataWindowExtension
    {
    }

    public interface IDataWindowMarkAccess
    {
        decimal MarkPosition(string markName);
    }

    public interface IDefault
    {
        event EventHandler Defaulted;
        void Default();
    }

    public interface IDisplayElement
    {
    }

    public interface IFilters
    {
    }

    public interface IGroupEvent
    {
    }

    public interface IHWSampleDef
    {
        bool NOT { get; set; }
        System.Collections.Generic.List<IHWSearchGroup> SearchGroups { get; }
        /// <summary>A search group over the channel group of that name; null when the hardware has no such group.</summary>
        IHWSearchGroup CreateSearchGroup(string groupName);
    }

    public interface IHWSampleSearch
    {
        System.Collections.Generic.List<IHWSampleDef> SampleDefs { get; }
        int MaxNumSampleDefs { get; }
        IHWSampleDef CreateSampleDef();
        /// <summary>
        /// Searches numSamples samples from startSample in the direction for the sample definitions;
        /// null when the acquisition holds no samples there.
        /// </summary>
        SampleSearchEventArgs Search(long startSample, bool searchForward, long numSamples);
    }

    public interface IHWSampleSearchEngine : IDataSourceSearchEngine
    {
        IHWSampleSearch CreateSampleSearch();
    }

    public interface IHWSearchGroup
    {
        IChannelGroup Group { get; }
        /// <summary>The value bits, one per channel, bit 0 the low bit of the last byte.</summary>
        byte[] Content { get; }
        /// <summary>The bits that take part in the match, laid out as Content.</summary>
        byte[] Mask { get; }
    }

    public interface ILAElement
    {
    }

    public interface ILAModule
    {
        Zalrotor.LogicAnalyzer.TpiNet.IMemoryDepth GetMemoryDepthObject();
        Zalrotor.LogicAnalyzer.TpiNet.IClockMode GetClockModeObject();
        ILATrigger GetTriggerObject();
        string GetSupportPackageName();
    }

    public interface ILATrigger
    {
    }

    public interface ILATriggerAction : IDataSourceTriggerAction
    {
    }

    public interface ILATriggerClause : IDataSourceTriggerClause
    {
    }

    public interface ILATriggerState
    {
    }

    public interface ILATriggerStorage : ILATriggerClause
    {
    }

    public interface ILockingWindow
    {
        decimal GetTimestamp(LockingWindowItem screenItem);
        void SetTimestamp(LockingWindowItem screenItem, decimal value);
        event LockedItemChangedHandler ItemChanged;
    }

    public interface ILockingWindow2
    {
        int NumberOfCursors { get; }
        int NumberOfScreens { get; }
        decimal GetCursorTimestamp(int cursorIndex);
        void SetCursorTimestamp(int cursorIndex, decimal value);
        decimal GetCenterScreenTimestamp(int screenIndex);
        void SetCenterScreenTimestamp(int screenIndex, decimal value);
        event EventHandler ActiveCursorIndexChanged;
        event EventHandler ActiveScreenIndexChanged;
        event LockedItemChangedHandler2 CursorTimestampChanged;
        event LockedItemChangedHandler2 CenterScreenTimestampChanged;
        event EventHandler NumberOfCursorsChanged;
        event EventHandler NumberOfScreensChanged;
    }

    public interface ILog
    {
    }

    public interface IMeasurableWindow
    {
    }

    public interface IModuleConfigPlugIn : IDisposable
    {
        System.Windows.Forms.Form SetupWindow { get; }
        System.Windows.Forms.Form TriggerWindow { get; }
        IDataSource DataSource { get; }
        bool InitializeDataSource(IDataSource dataSource);
        bool ActivateSetupPage(string pagename);
    }

    public interface IModuleSearch
    {
    }

    public interface IPhysicalInternalModule
    {
    }

    public interface IPhysicalModule
    {
        string ModelName { get; }
    }

    public interface IProtocolSupport
    {
        string Protocol { get; }
    }

    public interface IRecordAccess
    {
    }

    public interface ISAModule
    {
    }

    public interface ISampleBit
    {
    }

    public interface ISampleEvent
    {
    }

    public interface IScopeAcquisitionData
    {
    }

    public interface ISearchClause
    {
    }

    public interface ISearchEngine
    {
    }

    public interface ISearchEngineProvider
    {
        IDataSourceSearchEngine[] SearchEngines { get; }
    }

    public interface ISearchEvent
    {
    }

    public interface ISearchPacket
    {
        IStandardDataSource DataSource { get; }
        IChannelGroup[] SymbolGroups { get; }
        int BitsPerSymbol { get; }
        byte[] Content { get; }
        byte[] Mask { get; }
        event EventHandler ContentChanged;
        event EventHandler SymbolGroupsChanged;
        void SetContent(byte[] content, byte[] mask);
        void SetSymbolGroups(IChannelGroup[] groups, int bitsPerSymbol);
    }

    public interface ISearchableWindow
    {
    }

    public interface IStandardDataSource
    {
        IAcquisitionData GetAcquisitionDataObject();
        IChannelGrouping GetChannelGroupingObject();
    }

    public interface ITimestampEvent
    {
    }

    public interface ITriggerPlugIn
    {
        bool CreateTriggerProgram(Zalrotor.LogicAnalyzer.TpiNet.IDragDropTriggerProgram dragDropTriggerProgram);
    }

    public class LockingWindowEventArgs : EventArgs
    {
        public LockingWindowEventArgs(LockingWindowItem item)
        {
            Item = item;
        }

        public LockingWindowItem Item { get; }
    }

    public class LockingWindowEventArgs2 : EventArgs
    {
        public LockingWindowEventArgs2(int lockedItem)
        {
            LockedItem = lockedItem;
        }

        public int LockedItem { get; }
    }

    public delegate void LockedItemChangedHandler(object sender, LockingWindowEventArgs args);

    public delegate void LockedItemChangedHandler2(object sender, LockingWindowEventArgs2 args);

    public enum LockingWindowItem
    {
        Cursor0,
        Cursor1,
        DisplayCenter,
        LockingWindowCursor0,
        LockingWindowCursor1,
        LockingWindowScreen0TimeRef,
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(object obj)
        {
            Object = obj;
        }

        public object Object { get; }

        /// <summary>The object the event is about (the same as Object).</summary>
        public object Source
        {
            get { return Object; }
        }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public enum OffsetTypes
    {
    }

    public class PacketSidebandDef
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class PlugInInstantiationAttribute : Attribute
    {
        public PlugInInstantiationAttribute(bool isSingleInstance)
        {
            IsSingleInstance = isSingleInstance;
        }

        public bool IsSingleInstance { get; }
    }

    public class PlugInSavedInfo
    {
    }

    public enum PolarityValue
    {
        Inverted,
        Noninverted,
        Normal = Noninverted,
    }

    public enum SampleEventOperator
    {
        SAMPLEOP_AUTO,
    }

    public class SampleSearchEventArgs : EventArgs
    {
        /// <summary>The matches found for one sample definition.</summary>
        public class Result
        {
            public Result(IHWSampleDef sampleDef, long[] samples, long numMatches)
            {
                SampleDef = sampleDef;
                Samples = samples;
                NumMatches = numMatches;
            }

            public IHWSampleDef SampleDef { get; }

            public long[] Samples { get; }

            public long NumMatches { get; }
        }

        public SampleSearchEventArgs(Result[] results)
        {
            Results = results;
        }

        public Result[] Results { get; }
    }

    public class SearchResult
    {
        public decimal Timestamp { get; set; }

        public bool[] ClauseBitPattern { get; set; }
    }

    public enum SidebandDefLocation
    {
        SIDEBAND_DEF_LOCATION_AFTER_PACKET,
        SIDEBAND_DEF_LOCATION_BEFORE_PACKET,
    }

    public class TabbedWindowID
    {
    }

    public enum TriggerResource
    {
        State = 0,
        Clause = 1,
        Action = 3,
    }
}
