// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.TpiNet that the bridge names.
using System;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>A threshold button of the signal sampler.</summary>
    public class ButtonInfo
    {
        public ButtonInfo(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public enum ClockingTypeValue
    {
        ltAsynchronous,
        ltCustom,
        ltSynchronous,
    }

    public delegate void CollectionChangedHandler(object sender, SystemCollectionEventArgs e);

    public enum DataSignalIndicatorType
    {
        Clock,
        Data,
        None,
        Pattern,
        Strobe,
    }

    public enum GroupParticipationType
    {
        A,
        AB,
        B,
        None,
        Unexported,
    }

    public interface IAcquireMode
    {
        AcquireModeValue AcquireMode { get; set; }
    }

    public interface IAsyncClocking
    {
    }

    public interface IAutoDeskew
    {
        IGroupCard GroupCardObject { get; }
        event EventHandler AnalysisStarted;
        event EventHandler AnalysisStopped;
        event EventHandler AnalysisCompleted;
        event EventHandler AnalysisError;
        event EventHandler RangeSetupTicksUndoNotify;
        event EventHandler RangeHoldTicksUndoNotify;
        event EventHandler DVWAQualityUndoNotify;
        event EventHandler CustomConfigNameUndoNotify;
        event EventHandler CustomSetupNameUndoNotify;
    }

    public interface IBusScopeAcquisitionData
    {
        DateTime AcquisitionTime { get; }
        decimal HorizontalResolution { get; }
        decimal HorizontalRange { get; }
        decimal TriggerPosition { get; }
        decimal VerticalResolution { get; }
        VoltsRange VerticalRange { get; }
        int SamplesPerRow { get; }
        int SamplesPerCol { get; }
        IBusScopeChannelRecord[] GetChannelRecords();
    }

    public interface IBusScopeChannelRecord
    {
        IBusScopeAcquisitionData AcquisitionData { get; }
        int Triggers { get; }
        int[] GetRowData(int row, int start, int count);
        int[] GetColData(int col, int start, int count);
        int[,] GetAllData();
    }

    public interface IChannelGrid
    {
        ObservableCollection<IRowInfo> Rows { get; }
        IChannelCell FindChannelByName(string pChanName);
        IChannelCell FindChannelByHwName(string pChanHwName);
    }

    public interface IChannelThresholds
    {
        void GetThresholdMinMax(ref double p_minValue, ref double p_maxValue, ref double p_stepSize);
        event EventHandler ThresholdChanged;
    }

    public interface IClockMode
    {
        ClockModeValue ClockMode { get; set; }
    }

    public interface IClocking
    {
        ICustomClocking CustomClockingObject { get; }
        IAsyncClocking AsyncClockingObject { get; }
        ISyncClocking SyncClockingObject { get; }
        System.Collections.Generic.List<ClockingTypeValue> SupportedClockingTypes { get; }
        bool IsReadOnlyStatusType { get; }
        event EventHandler SupportedClockingTypesChanged;
        event EventHandler ClockingTypeChanged;
    }

    public interface IComplexSyncClocking
    {
    }

    public interface ICorrelator
    {
        int AddItem(IStandardDataSource dataSource, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet, Zalrotor.LogicAnalyzer.Common.IChannelGroup group);
        long NumberOfPoints();
        CorrelatorPoint ItemBeginPoint(int item);
        CorrelatorPoint ItemEndPoint(int item);
        CorrelatorPoint BeginPoint();
        CorrelatorPoint EndPoint();
        CorrelatorPoint ItemSample(int item, long sample);
        CorrelatorPoint ItemAtOrAfterTime(int item, decimal time);
        CorrelatorPoint ItemAtOrBeforeTime(int item, decimal time);
        CorrelatorPoint AtOrAfterTime(decimal time);
        CorrelatorPoint AtOrBeforeTime(decimal time);
        CorrelatorPoint ItemNextSample(int item, long sample);
        CorrelatorPoint ItemPriorSample(int item, long sample);
        CorrelatorPoint NextSample(int item, long sample);
        CorrelatorPoint PriorSample(int item, long sample);
        event ObjectEventHandler SequencingChanged;
    }

    public interface ICustomClocking
    {
        string Name { get; }
        bool IsDataExpansionSupported { get; }
        long DataExpansionOffset { get; }
        bool IsAsyncSupported { get; }
        long AsyncSamplePeriod { get; }
        bool IsStateSpeedSupported { get; }
        string StateSpeed { get; }
        System.Collections.Generic.List<string> CustomOptionStrings { get; }
        System.Collections.Generic.List<string> GetCustomOptionValues(string p_customOption);
        string GetCustomOption(string pCustomOption);
        event EventHandler CustomOptionsChanged;
        event EventHandler DataExpansionChanged;
        event EventHandler DataExpansionOffsetChanged;
        event EventHandler AsyncChanged;
        event EventHandler AsyncSamplePeriodChanged;
        event EventHandler StateSpeedChanged;
        event EventHandler MaxClockRateChanged;
    }

    public interface IDSOModule
    {
    }

    public interface IDragDropTriggerProgram
    {
    }

    public interface IExternalOscilloscopeModule
    {
    }

    public interface IGridCell
    {
        int Row { get; }
        int Column { get; }
    }

    public interface IGroupCard
    {
        ISamplerThumbnailCell SamplerThumbnail { get; }
        ObservableCollection<IGroupCardItem> Items { get; }
        bool Selected { get; }
        void SetItemText(IGroupCardItem item, string newText);
        event EventHandler NameChanged;
        event EventHandler DefinitionChanged;
        event EventHandler PolarityChanged;
        event EventHandler ExistenceChanged;
        bool IsReadOnly { get; }
        string GroupDefinition { get; set; }
        void Remove(System.Collections.Generic.List<IGroupCardItem> items);
    }

    public interface IGroupCardManager
    {
        ObservableCollection<IGroupCard> GroupCards { get; }
        bool CanCreatePrimeGroups(IGroupCard baseGroup);
        System.Collections.Generic.List<IGroupCard> Selected();
        event EventHandler GroupSelectionChanged;
        event EventHandler GroupCollectionUndoRedo;
    }

    public interface IHWSetupDirty
    {
        bool HardwareSetupDirty { get; set; }
    }

    public interface ILAChannelBit : Zalrotor.LogicAnalyzer.Common.IChannelBit
    {
        long PicoSecondsOffset { get; set; }
        long TicksOffset { get; set; }
        event ObjectEventHandler HardwareNameChanged;
    }

    public interface ILAChannelGroup
    {
    }

    public interface IListingWindow
    {
        void Export(string fileName, object args);
    }

    public interface IMemoryDepth
    {
        long MaximumMemoryDepth { get; }
        long MemoryDepth { get; set; }
    }

    public interface IPacketEvent
    {
        ISearchPacket Packet { get; set; }
        PacketSidebandDef[] SidebandDefs { get; }
        event EventHandler PacketChanged;
        event EventHandler SidebandDefsChanged;
    }

    public interface IPhysicalDSOModule
    {
    }

    public interface IPhysicalExternalOscilloscopeModule
    {
    }

    public interface IPhysicalLAModule
    {
        int NumberAnalogOutputs { get; }
        int MaxAsyncRateMHz { get; }
        int MaxSyncRateMHz { get; }
        void SetAnalogFeed(string feedName, int outputChannel);
        void SetAnalogFeed(Zalrotor.LogicAnalyzer.Common.IChannelBit feed, int outputChannel);
    }

    public interface IPhysicalSAModule
    {
    }

    public interface IRowInfo
    {
        ObservableCollection<IGridCell> Cells { get; }
    }

    public interface ISampleClockDefinition
    {
        int MaxClockExpressions { get; }
        int MaxEventsPerExpression { get; }
        event EventHandler DefinitionChanged;
    }

    public interface ISamplePoint
    {
        SamplePointState State { get; }
        LAClockEdgeType ClockEdge { get; }
        LAClockEdgePos ClockEdgePosition { get; }
        long SetupTime { get; set; }
        long HoldTime { get; set; }
        event EventHandler StateChanged;
        event EventHandler SetupHoldTimeChanged;
        event EventHandler BusformTypeChanged;
        event EventHandler ClockEdgePositionChanged;
        event EventHandler ClockEdgeChanged;
    }

    public interface ISamplerThumbnailCell
    {
        event EventHandler SamplerDiagramChanged;
    }

    public interface ISignalSampler
    {
        SamplerDiagramTypeValue MasterSamplerDiagramType { get; }
        SamplerDiagramTypeValue SecSamplerDiagramType { get; }
        ObservableCollection<IChannelTreeNode> ChannelTreeNodes { get; }
        System.Collections.Generic.List<ISamplePoint> SamplePoints { get; }
        System.Collections.Generic.List<ThresholdPreset> ThresholdPresets { get; }
        bool CanShowThresholdPane { get; }
        bool CanShowSamplingDiagram { get; }
        bool CanShowDialog { get; set; }
        long ClockRate { get; }
        System.Collections.Generic.IList<ButtonInfo> GetThresholdButtons();
        System.Collections.Generic.List<IChannelCell> GetChannels();
        System.Collections.Generic.List<IChannelCell> GetSelectedChannels();
        System.Collections.Generic.List<IChannelTreeNode> GetSelectedTreeNodes();
        System.Collections.Generic.List<IChannelCell> FindChannels(Predicate<IChannelCell> match);
        IChannelCell FindChannel(Predicate<IChannelCell> match);
        event EventHandler CanShowDialogChanged;
        event EventHandler MasterSamplerDiagramTypeChanged;
        event EventHandler SecSamplerDiagramTypeChanged;
    }

    public interface ISingleSyncClocking
    {
        System.Collections.Generic.List<string> AvailableClocks { get; }
        System.Collections.Generic.List<ISamplePoint> SamplePoints { get; }
        bool IsDDRSupported { get; }
        bool DDR { get; }
        event EventHandler DDRChanged;
        event EventHandler SUTClockRateChanged;
        event EventHandler LAMaxDataRateChanged;
        event EventHandler ClockChanged;
    }

    public interface ISyncClocking
    {
        ISingleSyncClocking SingleSyncClockingObject { get; }
        IComplexSyncClocking ComplexSyncClockingObject { get; }
        SyncClockingModeValue SyncClockingMode { get; }
        long MinSetupHoldWindowWidth { get; }
    }

    public interface ITlaRunControl
    {
        bool IsRunning { get; }
        bool IsRepetitive { set; }
        Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSetup RepetitiveProperties { set; }
        void Run();
        void Stop();
        event EventHandler RunStarted;
        event EventHandler RunCompleted;
        event EventHandler RepetitiveIterationStopped;
        event Zalrotor.LogicAnalyzer.TpiNet.RepetitiveStopHandler RepetitiveRunStopped;
    }

    public interface ITlaSystem
    {
        ITlaRunControl RunControl { get; }
        System.Collections.ArrayList DataWindows { get; }
        event CollectionChangedHandler DataWindowsChanged;
        Zalrotor.LogicAnalyzer.Common.IDataSource[] DataSources { get; }
        event CollectionChangedHandler DataSourcesChanged;
        Zalrotor.LogicAnalyzer.Common.ISearchEngine CreateSearchEngine(string name);
        ICorrelator CreateCorrelator();
        ISymbolFile FindSymbolFile(string fileName);
        ISymbolFile LoadSymbolFile(string fileName, bool preventUnload);
    }

    public interface IWaveformWindow
    {
    }

    /// <summary>The position of a sample point on its clock edge.</summary>
    public enum LAClockEdgePos
    {
    }

    /// <summary>The clock edge a sample point belongs to.</summary>
    public enum LAClockEdgeType
    {
    }

    public enum RepetitiveSaveOptions
    {
        allRecords,
        currentRecord,
        firstRecord,
        recordSelectAll,
        recordSelection,
        unknown,
    }

    public class RepetitiveSetup
    {
    }

    public enum SamplerDiagramTypeValue
    {
        None,
        Rising,
        Falling,
        Both,
    }

    public enum SamplerType
    {
        None,
        Setup,
        SetupAndHold,
    }

    public enum SaveDataOptions
    {
    }

    public enum SymbolNameMatchType
    {
        contains,
        exact,
        noMatch,
        startWith,
    }

    public enum SyncClockingModeValue
    {
        smComplex,
        smSingle,
    }

    /// <summary>A named threshold preset (mV).</summary>
    public class ThresholdPreset
    {
        public ThresholdPreset(string name, long threshold)
        {
            Name = name;
            Threshold = threshold;
        }

        public string Name { get; }

        public long Threshold { get; }
    }

    /// <summary>What was last copied or dragged between the application and plug-ins.</summary>
    public static class TpiNetClipboard
    {
        public static object[] Data { get; set; }
    }

    public class VoltsRange
    {
        /// <summary>The top voltage of the range.</summary>
        public decimal Volts1 { get; set; }

        /// <summary>The bottom voltage of the range.</summary>
        public decimal Volts2 { get; set; }
    }
}
