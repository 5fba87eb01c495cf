// Stands in for the native host application: a buffer of 16-bit samples read from one channel.
using System.Runtime.InteropServices;

/// <summary>+0 the first sample number, +8 the sample count, +12 the sample block, +16 its capacity. 64 bytes, as the bridge allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct CcmSampleBuffer
{
    [FieldOffset(0)] internal long m_llStart;
    [FieldOffset(8)] internal int m_nCount;
    [FieldOffset(12)] internal int m_pData;
    [FieldOffset(16)] internal int m_nCapacity;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: an empty buffer.</summary>
    internal static CcmSampleBuffer* feg(CcmSampleBuffer* self)
    {
        *self = default(CcmSampleBuffer);
        return self;
    }

    internal static void CcmSampleBuffer_Reserve(CcmSampleBuffer* self, int count)
    {
        if (count <= self->m_nCapacity)
            return;
        self->m_pData = (int)@new((uint)(count * 2));
        self->m_nCapacity = count;
        self->m_nCount = 0;
    }

    /// <summary>The sample at the position within the buffer; 0 past its end.</summary>
    internal static short CcmSampleBuffer_GetAt(CcmSampleBuffer* self, int index)
    {
        if (index < 0 || index >= self->m_nCount)
            return 0;
        return ((short*)self->m_pData)[index];
    }
}
