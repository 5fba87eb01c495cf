// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.Serial that the bridge names.
using System;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.Serial
{
    public interface IAppComm
    {
        bool Poll { get; set; }
        bool IsArmTarget { get; }
        void PreSendSetupToHW();
        void SendSetupToHW();
        void SetupForAcq();
        int GetStatusSigArm();
        void Invalidate();
        IHWAccess HWAccess { get; set; }
        event EventHandler InstrumentTriggerChanged;
    }

    public interface IHWAccess
    {
        int NumPhysicalModules { get; }
        bool IsRealHW { get; }
        Zalrotor.LogicAnalyzer.TpiNet.ITlaPlugInSupport PlugInSupport { get; }
        bool CanArmModule(Zalrotor.LogicAnalyzer.TpiNet.IModule target);
        bool CanUseSignalIn(Zalrotor.LogicAnalyzer.Serial.InternalSignals signal);
        bool CanUseSignalOut(Zalrotor.LogicAnalyzer.Serial.InternalSignals signal);
        void PollEvent();
        bool CanReserveSignal(Zalrotor.LogicAnalyzer.Serial.InternalSignals sig, Zalrotor.LogicAnalyzer.TpiNet.IModule source, Zalrotor.LogicAnalyzer.TpiNet.IModule dest);
        bool ReserveSignal(Zalrotor.LogicAnalyzer.Serial.InternalSignals sig, Zalrotor.LogicAnalyzer.TpiNet.IModule source, Zalrotor.LogicAnalyzer.TpiNet.IModule dest);
        event EventHandler SignalReservationsChanged;
    }

    public interface IHWLane
    {
        IHWChannel PhysicalChannel { get; }
    }

    public interface IHWChannel
    {
        ChannelStatus Status { get; }
    }

    public enum ChannelStatus
    {
        Good,
        NotConnected = 4,
    }

    public interface IHWLink
    {
        IHWTimebase[] Timebases { get; }
    }

    public interface IHWSetup : IValidity, IDefault
    {
        event EventHandler TimebasesChanged;
        event SignalSetupHandler SignalChanged;
        event EventHandler ArmTargetChanged;
        IHWLink[] Links { get; }
        string BaseDirectory { get; }
        IHWTimebase[] Timebases { get; }
        Zalrotor.LogicAnalyzer.Common.IDataSource ArmTarget { get; }
        void ClearSignalIn(InternalSignals signal);
        void ClearSignalOut(InternalSignals signal);
        bool UsesSignalIn(InternalSignals signal);
        bool UsesSignalOut(InternalSignals signal);
    }

    public interface IHWTimebase
    {
        bool IsValid { get; }
        Zalrotor.LogicAnalyzer.Common.RunStateValue RunState { get; }
        long SampleDepth { get; }
        int TriggerPercent { get; }
        long TriggerPrefill { get; }
        long TriggerPostfill { get; }
        int SampleWidth { get; }
        Zalrotor.LogicAnalyzer.Common.IDataSourceTrigger Trigger { get; }
        IHWLane[] Lanes { get; }
    }

    /// <summary>Tells that a hardware setup changed its use of the internal signals.</summary>
    public class SignalSetupEventArgs : EventArgs
    {
    }

    public delegate void SignalSetupHandler(object sender, SignalSetupEventArgs e);

    public interface ISystemOptionAccess
    {
        event EventHandler DefaultNumberOfCursorsChanged;
        int DefaultNumberOfCursors { get; }
    }

    public enum InstrumentTriggerValue
    {
        triggerDisabled,
        triggerEnabled,
        triggerOff,
    }

    public enum InternalSignals
    {
        NucleusBusData,
        clockA,
        clockB,
        clockC,
        clockD,
    }

    public enum SearchCondition
    {
        Fails,
        Passes,
    }
}
