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
    }

    public interface IBusScopeAcquisitionData
    {
    }

    public interface IBusScopeChannelRecord
    {
    }

    public interface IChannelGrid
    {
    }

    public interface IChannelThresholds
    {
    }

    public interface IClockMode
    {
        ClockModeValue ClockMode { get; set; }
    }

    public interface IClocking
    {
    }

    public interface IComplexSyncClocking
    {
    }

    public interface ICorrelator
    {
    }

    public interface ICustomClocking
    {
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
    }

    public interface IGroupCard
    {
    }

    public interface IGroupCardManager
    {
    }

    public interface IHWSetupDirty
    {
        bool HardwareSetupDirty { get; set; }
    }

    public interface ILAChannelBit : Zalrotor.LogicAnalyzer.Common.IChannelBit
    {
    }

    public interface ILAChannelGroup
    {
    }

    public interface IListingWindow
    {
    }

    public interface IMemoryDepth
    {
        long MaximumMemoryDepth { get; }
        long MemoryDepth { get; set; }
    }

    public interface IPacketEvent
    {
    }

    public interface IPhysicalDSOModule
    {
    }

    public interface IPhysicalExternalOscilloscopeModule
    {
    }

    public interface IPhysicalLAModule
    {
    }

    public interface IPhysicalSAModule
    {
    }

    public interface IRowInfo
    {
    }

    public interface ISampleClockDefinition
    {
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
    }

    public interface ISamplerThumbnailCell
    {
    }

    public interface ISignalSampler
    {
    }

    public interface ISingleSyncClocking
    {
    }

    public interface ISyncClocking
    {
    }

    public interface ITlaRunControl
    {
        bool IsRunning { get; }
    }

    public interface ITlaSystem
    {
        ITlaRunControl RunControl { get; }
        System.Collections.ArrayList DataWindows { get; }
        event CollectionChangedHandler DataWindowsChanged;
        Zalrotor.LogicAnalyzer.Common.IDataSource[] DataSources { get; }
        event CollectionChangedHandler DataSourcesChanged;
    }

    public interface IWaveformWindow
    {
    }

    /// <summary>The position of a sample point on its clock edge.</summary>
    public enum LAClockEdgePos
    {
        P,
        Q,
        V,
    }

    /// <summary>The clock edge a sample point belongs to.</summary>
    public enum LAClockEdgeType
    {
        Rising,
        Falling,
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
