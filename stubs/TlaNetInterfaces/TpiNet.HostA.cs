// Stands in for the SDK assembly: value types of Zalrotor.LogicAnalyzer.TpiNet that the native glue in Module1 converts.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>Which kinds of symbols a symbol-file lookup takes (a bit set; 0 means all).</summary>
    [Flags]
    public enum SymbolType
    {
    }

    public enum ValueToSymbolLookupType
    {
    }

    /// <summary>The value of one channel at a point of a data window.</summary>
    public enum ChannelValue
    {
    }

    public enum StatusBitsModeValue
    {
    }
}
