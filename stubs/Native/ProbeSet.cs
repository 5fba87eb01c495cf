// Stands in for the native host application: the probe set of an LA instrument and its threshold limits.
using System.Runtime.InteropServices;

/// <summary>
/// +0 the default-threshold cell (32-bit pointer; its value in millivolts), +8 the smallest and +16
/// the largest threshold the probes support, +24 the threshold step (millivolts).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct ProbeSet
{
    [FieldOffset(0)] public int m_defaultThreshold;
    [FieldOffset(8)] public long m_minimumThresholdSupported;
    [FieldOffset(16)] public long m_maximumThresholdSupported;
    [FieldOffset(24)] public long m_thresholdStepSize;
}

internal unsafe partial class Module1
{
    internal static ProbeSet* NewProbeSet(long defaultThreshold, long minimum, long maximum, long step)
    {
        ProbeSet* p = NativeNew<ProbeSet>();
        p->m_defaultThreshold = (int)NewCell(defaultThreshold);
        p->m_minimumThresholdSupported = minimum;
        p->m_maximumThresholdSupported = maximum;
        p->m_thresholdStepSize = step;
        return p;
    }
}
