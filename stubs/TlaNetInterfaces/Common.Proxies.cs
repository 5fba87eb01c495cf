// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.Common types that the proxies and search settings use.

namespace Zalrotor.LogicAnalyzer.Common
{
    public interface IChannelGroup
    {
        string Name { get; set; }
        string BitsAssigned { get; set; }
        decimal TimeOffset { get; set; }
        event ObjectEventHandler TimeOffsetChanged;
        short NumberOfBits { get; }
        IChannelBit BitOfGroup(short bitNumber);
        event ObjectEventHandler NameChanged;
        event ObjectEventHandler BitsAssignedChanged;
        event ObjectEventHandler PolarityChanged;
        event ObjectEventHandler CompareEnableChanged;
    }
}
