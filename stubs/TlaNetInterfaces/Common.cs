// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.Common namespace.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    public interface IValidity
    {
        bool IsValid { get; }
        bool IsGarbage { get; }
        event EventHandler ValidityChanged;
    }
}
