// Stands in for the SDK assembly: trigger-program value types of Zalrotor.LogicAnalyzer.TpiNet that the bridge names.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public enum LogicOperator
    {
    }

    public enum GlobalStorageType
    {
    }

    public enum StartStopStoreType
    {
    }
}

namespace Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig
{
    /// <summary>An event of a trigger clause.</summary>
    public interface ILATriggerEvent : Zalrotor.LogicAnalyzer.Common.IDataSourceTriggerEvent
    {
        string Definition { set; }
        event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler DefinitionChanged;
        bool IsExpressionValid(string expression);
        void Default();
        event EventHandler Defaulted;
    }
}
