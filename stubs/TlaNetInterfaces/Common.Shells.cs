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
        FCC_HIDE,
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
        decimal SystemTriggerTime { get; }
        IRecordAccess CreateRecordAccessObject();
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
        ILAModule CurrentModule { get; }
        event EventHandler Defaulted;
    }

    public interface IBusDeskewServiceService
    {
        long NumberOfServices { get; }
        IBusDeskewService CreateService();
        event EventHandler Defaulted;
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
        PolarityValue Polarity { get; set; }
        bool CompareEnable { get; }
        bool CanGroup { get; }
        bool FromProbe { get; }
        event ObjectEventHandler NameChanged;
        event ObjectEventHandler PolarityChanged;
        event ObjectEventHandler CompareEnableChanged;
    }

    public interface IChannelElement
    {
        IChannelBit Channel { get; }
        bool IsChild { get; }
    }

    public interface IChannelEvent
    {
        IChannelBit Channel { get; }
    }

    public interface IChannelGroupElement
    {
        IChannelGroup ChannelGroup { get; }
        bool IsExpanded { get; }
        event EventHandler RadixChanged;
    }

    public interface IChannelGrouping
    {
        System.Collections.ArrayList Groups { get; }
        System.Collections.ArrayList Bits { get; }
    }

    public interface ICopySetupService
    {
        void CopySettings(Zalrotor.LogicAnalyzer.TpiNet.IModule source, Zalrotor.LogicAnalyzer.TpiNet.IModule destination, CopyOption[] options);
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
        string Label { set; }
        Zalrotor.LogicAnalyzer.TpiNet.LogicOperator EventLogic { set; }
        event ObjectEventHandler LabelChanged;
        event ObjectEventHandler EventLogicChanged;
        int NumberOfEvents { get; }
        IDataSourceTriggerEvent GetEvent(int index);
        bool CanAddEvent(IDataSourceTriggerEvent @event);
        void AddEvent(IDataSourceTriggerEvent @event);
        void InsertEvent(int index, IDataSourceTriggerEvent @event);
        void RemoveEvent(int index);
        event ObjectEventHandler NumberOfEventsChanged;
        int NumberOfActions { get; }
        IDataSourceTriggerAction GetAction(int index);
        bool CanAddAction();
        bool CanAddAction(IDataSourceTriggerAction action);
        void AddAction(IDataSourceTriggerAction action);
        void InsertAction(int index, IDataSourceTriggerAction action);
        void RemoveAction(int index);
        event ObjectEventHandler NumberOfActionsChanged;
        void Default();
        event EventHandler Defaulted;
    }

    public interface IDataSourceTriggerEvent
    {
    }

    public interface IDataWindowExtension
    {
        event CommonCollectionChangedHandler DataSourceReferenceChanged;
    }

    public interface IDataWindowMarkAccess
    {
        decimal MarkPosition(string markName);
        int NumberOfMarks { get; }
        void AddMark(string markName);
        void DeleteMark(string markName);
        bool AllowMarkDelete(string markName);
        void MarkDescription(string markName, string description);
        void MarkColor(string markName, System.Drawing.Color color);
        void MarkPosition(string markName, decimal position);
        event EventHandler NumberOfMarksChanged;
    }

    public interface IDefault
    {
        event EventHandler Defaulted;
        void Default();
    }

    public interface IDisplayElement
    {
        string Name { get; }
        event EventHandler NameChanged;
    }

    public interface IFilters
    {
        System.Collections.ArrayList List { get; }
        event ObjectEventHandler ListChanged;
    }

    public interface IGroupEvent
    {
        IChannelGroup ChannelGroup { get; }
        Zalrotor.LogicAnalyzer.TpiNet.GroupRadix ArgRadix { get; }
        Zalrotor.LogicAnalyzer.TpiNet.ISymbolFile SymbolTable { get; }
        bool MatchCase { get; }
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
        DataSetValue DataSet { get; }
        ILAModule ReferencedModule { get; }
        Zalrotor.LogicAnalyzer.TpiNet.IFilter Filter { get; }
        event EventHandler FilterChanged;
    }

    public interface ILAModule : Zalrotor.LogicAnalyzer.TpiNet.IModule
    {
        Zalrotor.LogicAnalyzer.TpiNet.IMemoryDepth GetMemoryDepthObject();
        Zalrotor.LogicAnalyzer.TpiNet.IClockMode GetClockModeObject();
        ILATrigger GetTriggerObject();
        string GetSupportPackageName();
        Zalrotor.LogicAnalyzer.TpiNet.IAcquireMode GetAcquireModeObject();
        int ImportChannelSetup(string fileName, ChannelImportExportOptions options, ref string logFileName);
        int ExportChannelSetup(string fileName, ChannelImportExportOptions options, ref string logFileName);
        Zalrotor.LogicAnalyzer.TpiNet.IPhysicalLAModule[] PhysicalLAModules { get; }
        void LoadSupportPackage(string name);
        string GetSupportPackageClockOptName(int index);
        string[] GetSupportPackageClockOptSelNames(int index);
        int GetSupportPackageClockOptSel(int index);
        void SetSupportPackageClockOptSel(int index, int select);
        int SupportPackageClockOptCount { get; }
        int ImportChannelSetup(string fileName, ref string logFileName);
        int ExportChannelSetup(string fileName, ref string logFileName);
    }

    public interface ILATrigger
    {
        int NumberOfStates { get; }
        ILATriggerState GetState(int index);
        ILATriggerStorage Storage { get; }
    }

    public interface ILATriggerAction : IDataSourceTriggerAction
    {
        string Definition { set; }
        event ObjectEventHandler DefinitionChanged;
        bool IsExpressionValid(string expression);
        void Default();
        event EventHandler Defaulted;
    }

    public interface ILATriggerClause : IDataSourceTriggerClause
    {
        ILATriggerAction GetLAAction(int index);
    }

    public interface ILATriggerState
    {
        int NumberOfClauses { get; }
        IDataSourceTriggerClause GetClause(int index);
        ILATriggerClause GetLAClause(int index);
        string Label { set; }
        event ObjectEventHandler LabelChanged;
        void AddClause(IDataSourceTriggerClause clause);
        void InsertClause(int index, IDataSourceTriggerClause clause);
        void RemoveClause(int index);
        event ObjectEventHandler NumberOfClausesChanged;
        void Default();
        event EventHandler Defaulted;
    }

    public interface ILATriggerStorage : ILATriggerClause
    {
        Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType GlobalStorage { set; }
        Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType InitialStartStop { set; }
        event ObjectEventHandler GlobalStorageChanged;
        event ObjectEventHandler InitialStartStopChanged;
        bool IsGlobalStorageTypeValid(Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType storeType);
    }

    public interface ILockingWindow
    {
        decimal GetTimestamp(LockingWindowItem screenItem);
        void SetTimestamp(LockingWindowItem screenItem, decimal value);
        event LockedItemChangedHandler ItemChanged;
        LockingWindowItem ActiveCursor { set; }
    }

    public interface ILockingWindow2 : ILockingWindow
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
        int ActiveCursorIndex { set; }
        int ActiveScreenIndex { get; set; }
    }

    public interface ILog
    {
        void CloseLog();
    }

    public interface IMeasurableWindow
    {
        IDisplayElement[] GetDisplayElements();
        event CommonCollectionChangedHandler DisplayElementsChanged;
        event EventHandler WindowBoundsChanged;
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
        ISearchClause[] SearchClauses { get; }
        Zalrotor.LogicAnalyzer.TpiNet.IModule TpiNetModule { get; }
        ISearchClause CreateSearchClause(SearchClauseTestCondition p_eTestcondition, decimal p_nArg1, decimal p_nArg2);
        ISearchClause CreateSearchClause(SearchClauseTestCondition p_eTestcondition, decimal p_nArg1);
        ISearchClause CreateSearchClause();
    }

    public interface IPhysicalInternalModule
    {
        int Slot { get; }
        int MainframeNumber { get; }
        bool CanMergeLeft { get; }
        bool CanMergeRight { get; }
    }

    public interface IPhysicalModule
    {
        string ModelName { get; }
        Zalrotor.LogicAnalyzer.TpiNet.IModule LogicalModule { get; }
        string FirmwareVersion { get; }
        string SerialNumber { get; }
        int NumChannels { get; }
        long MemoryDepth { get; }
        DiagnosticStatus DiagnosticStatus { get; }
    }

    public interface IProtocolSupport
    {
        string Protocol { get; }
    }

    public interface IRecordAccess
    {
        long NumberOfRecords(DataSetValue which);
        bool Polarize { get; }
        DataSetValue DataSet { get; set; }
        string StringSeparator { get; set; }
        string TimestampGroupName { get; }
        decimal RawTimestampMultiplier { get; }
        bool IsDataSetSupported(DataSetValue which);
        void FormatRaw();
        void FormatLogical(string[] groupings);
        void FormatObjects(object[] objects);
        byte[,] GetBytes(long start, int count);
        byte[] GetBytes1D(long start, int count);
        string[] GetStrings(long start, int count);
    }

    public interface ISAModule
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup GetSerialSetupObject();
        Zalrotor.LogicAnalyzer.TpiNet.IPhysicalSAModule[] PhysicalSAModules { get; }
        string Protocol { get; }
    }

    public interface ISampleBit
    {
        event ObjectEventHandler NameChanged;
        string Name { get; }
        string HardwareName { get; }
        long Alignment { get; set; }
    }

    public interface ISampleEvent
    {
    }

    public interface IScopeAcquisitionData
    {
        IRecordAccess CreateRecordAccessObject();
    }

    public interface ISearchClause
    {
        ISearchEvent[] SearchEvents { get; }
        IAnythingEvent CreateAnythingEvent();
        IGroupEvent CreateGroupEvent(IChannelGroup channelGroup, GroupEventOperator groupOperator, string value, Zalrotor.LogicAnalyzer.TpiNet.GroupRadix radix, bool matchCase);
        IGroupEvent CreateGroupEvent(IChannelGroup channelGroup, GroupEventOperator groupOperator, string value1, string value2, Zalrotor.LogicAnalyzer.TpiNet.GroupRadix radix);
        IGroupEvent CreateGroupEvent(IChannelGroup channelGroup, GroupEventOperator groupOperator, string value, Zalrotor.LogicAnalyzer.TpiNet.GroupRadix radix);
        IGroupEvent CreateGroupEvent(IChannelGroup channelGroup, GroupEventOperator groupOperator);
        IGroupEvent CreateGroupEvent(IChannelGroup channelGroup);
        IChannelEvent CreateChannelEvent(IChannelBit channelBit, ChannelEventOperator channelOperator);
        IChannelEvent CreateChannelEvent(IChannelBit channelBit);
        ISampleEvent CreateSampleEvent(SampleEventOperator sampleOperator, decimal timeDurationMin, decimal timeDurationMax);
        ISampleEvent CreateSampleEvent(SampleEventOperator sampleOperator, decimal timeDuration);
        ISampleEvent CreateSampleEvent(SampleEventOperator sampleOperator, decimal sampleMin, decimal sampleMax, OffsetTypes offset);
        ISampleEvent CreateSampleEvent(SampleEventOperator sampleOperator, decimal sample, OffsetTypes offset);
        ISampleEvent CreateSampleEvent();
        ITimestampEvent CreateTimestampEvent(TimestampEventOperator timestampOperator, decimal timestampMin, decimal timestampMax, OffsetTypes offset);
        ITimestampEvent CreateTimestampEvent(TimestampEventOperator timestampOperator, decimal timestamp, OffsetTypes offset);
        ITimestampEvent CreateTimestampEvent();
        Zalrotor.LogicAnalyzer.TpiNet.IPacketEvent CreatePacketEvent(int index);
        Zalrotor.LogicAnalyzer.TpiNet.IPacketEvent CreatePacketEvent();
    }

    public interface ISearchEngine
    {
        string Name { get; }
        IModuleSearch[] ModuleSearches { get; }
        IModuleSearch CreateModuleSearch(int l_nIndex, Zalrotor.LogicAnalyzer.TpiNet.IModule p_pModule, Zalrotor.LogicAnalyzer.TpiNet.IFilter p_pFilter, Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet p_eDataSet);
        IModuleSearch CreateModuleSearch(int l_nIndex, Zalrotor.LogicAnalyzer.TpiNet.IModule p_pModule, Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet p_eDataSet);
        IModuleSearch CreateModuleSearch(Zalrotor.LogicAnalyzer.TpiNet.IModule p_pModule, Zalrotor.LogicAnalyzer.TpiNet.IFilter p_pFilter, Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet p_eDataSet);
        IModuleSearch CreateModuleSearch(Zalrotor.LogicAnalyzer.TpiNet.IModule p_pModule, Zalrotor.LogicAnalyzer.TpiNet.SearchDataSet p_eDataSet);
        bool Search(bool p_bDirection, decimal p_nFromTimestamp, ref decimal p_nFoundTmiestamp);
        void Abort();
        bool Search(bool p_bDirection, decimal p_nFromTimestamp, long p_nMaxSamples, ref decimal p_nFoundTimestamp);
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
        string UserName { set; }
        event EventHandler UserNameChanged;
        void StartSearch(string name, bool isForward);
        event SearchCompletedHandler SearchCompleted;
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
        Action = 3,
    }
}
