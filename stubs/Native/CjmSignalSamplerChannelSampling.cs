// Stands in for the native host application: the channel sampling of a signal sampler definition.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the master clock edge cell and +24 the slave clock edge cell (their values JmClockEdges),
/// +48 the clock rate, +56 the sample points (CjmSignalSamplerSamplePoints*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 60)]
public unsafe struct CjmSignalSamplerChannelSampling
{
    [FieldOffset(0)] internal CafcCell m_masterClockEdge;
    [FieldOffset(24)] internal CafcCell m_slaveClockEdge;
    [FieldOffset(48)] internal long m_clockRate;
    [FieldOffset(56)] internal int m_pSamplePoints;

    public int GetMasterClockEdge()
    {
        return (int)m_masterClockEdge.m_value;
    }

    public int GetSlaveClockEdge()
    {
        return (int)m_slaveClockEdge.m_value;
    }

    public long GetClockRate()
    {
        return m_clockRate;
    }

    public CjmSignalSamplerSamplePoints* GetSamplePointInfo()
    {
        return (CjmSignalSamplerSamplePoints*)m_pSamplePoints;
    }
}
