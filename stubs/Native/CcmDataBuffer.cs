// Stands in for the native host application: a two-dimensional buffer of acquired values.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +20 the width (values per line), +36 the bytes per value, +40 the number of values held, +44 the
/// values (laid out line after line).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CcmDataBuffer
{
    [FieldOffset(20)] internal int m_nSizeX;
    [FieldOffset(36)] internal int m_nBytesPerValue;
    [FieldOffset(40)] public int m_nSizeInvalues;
    [FieldOffset(44)] internal int m_pData;

    /// <summary>The address of the value at column x of line y.</summary>
    public void* GetPointerXY(int x, int y)
    {
        return (byte*)m_pData + ((long)y * m_nSizeX + x) * m_nBytesPerValue;
    }
}
