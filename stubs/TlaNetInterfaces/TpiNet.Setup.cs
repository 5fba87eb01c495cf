// Stands in for the SDK assembly: the setup types of Zalrotor.LogicAnalyzer.TpiNet that the bridge names.
using System;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>The acquisition modes an LA storage can run in.</summary>
    public enum AcquireModeValue
    {
        amNormal,
        amViolation,
    }

    /// <summary>An LA module's configuration: its setup and its status messages.</summary>
    public interface ILAConfig
    {
        ILASetup LASetupObject { get; }
        IStatusMessages StatusMessages { get; }
        bool IsSystemRunning();
        void OpenDuplicateModuleConfigurationWindow();
    }

    /// <summary>An LA module's setup and the objects that make it up.</summary>
    public interface ILASetup
    {
        string UserName { get; }
        IClocking ClockingObject { get; }
        IAutoDeskew AutoDeskewObject { get; }
        IChannelGrid ChannelGridObject { get; }
        IGroupCardManager GroupCardManagerObject { get; }
        IChannelThresholds ChannelThresholdsObject { get; }
        IUndoRedo UndoRedoObject { get; }
        ISignalSampler SignalSampler { get; }
        long CurrentMaxSamples { get; }
        long CurrentMinSamples { get; }
        AcquireModeValue AcquireMode { get; }
        bool CanEnableAcquireMode(AcquireModeValue acqMode);
        bool HandleAcceleratorKeyMessage(ref Message m);
        event EventHandler UserNameChanged;
        event EventHandler SamplesPerChannelChanged;
        event EventHandler AcquireModeChanged;
        event EventHandler SupportedAcquireModesChanged;
        event EventHandler SupportedSamplesPerChannelChanged;
        bool HandleAcceleratorKeyEvent(System.Windows.Forms.KeyEventArgs e);
    }

    /// <summary>Tells one change of an observable collection, typed by its elements.</summary>
    public class NotifyCollectionChangedEventArgs<T> : System.Collections.Specialized.NotifyCollectionChangedEventArgs
    {
        public NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction action)
            : base(action)
        {
        }

        public NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction action, T item, int index)
            : base(action, item, index)
        {
        }

        public NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction action, T newItem, T oldItem, int index)
            : base(action, newItem, oldItem, index)
        {
        }
    }

    public delegate void NotifyCollectionChangedEventHandler<T>(object sender, NotifyCollectionChangedEventArgs<T> e);
}
