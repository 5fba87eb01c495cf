// Stands in for the native host application: the sample points of a signal sampler, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell of CjmUISamplePoint.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmSignalSamplerSamplePoints
{
    [FieldOffset(0)] internal CafcArrayCell m_array;

    public uint Count()
    {
        return (uint)m_array.GetSize();
    }

    public void* GetAt(int nIndex)
    {
        return m_array.GetAt(nIndex);
    }
}
