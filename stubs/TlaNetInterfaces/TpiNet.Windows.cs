// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet namespace.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public enum SortOrder
    {
        Ascending,
        Descending,
    }
}
