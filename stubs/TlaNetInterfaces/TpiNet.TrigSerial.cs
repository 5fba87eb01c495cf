// Stands in for the SDK assembly: trigger-program value types of Zalrotor.LogicAnalyzer.TpiNet that the bridge names.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public enum LogicOperator
    {
        And,
        Or,
    }

    public enum GlobalStorageType
    {
        StoreAll,
        StoreNone,
        StoreConditional,
        StoreStartStop,
        StoreTransitional,
    }

    public enum StartStopStoreType
    {
        Start,
        Stop,
        StartStop,
    }
}

namespace Zalrotor.LogicAnalyzer.TpiNet.Acq
{
    /// <summary>A resource (event or action) of an acquisition trigger program.</summary>
    public interface ILATriggerResource
    {
        string Definition { set; }
        event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler DefinitionChanged;
        bool IsExpressionValid(string expression);
        void Default();
        event EventHandler Defaulted;
    }
}

namespace Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig
{
    /// <summary>An event of a trigger clause.</summary>
    public interface ILATriggerEvent : Zalrotor.LogicAnalyzer.Common.IDataSourceTriggerEvent, Acq.ILATriggerResource
    {
    }
}
