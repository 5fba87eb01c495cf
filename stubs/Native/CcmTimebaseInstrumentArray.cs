// Stands in for the native host application: the instruments that share one timebase.
using System.Runtime.InteropServices;

/// <summary>+0 the member instruments (a CPtrArray of CcmInstrument*).</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CcmTimebaseInstrumentArray
{
    [FieldOffset(0)] public CcmInstrumentPtrArray m_instruments;
}

/// <summary>A typed CPtrArray of instruments.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CcmInstrumentPtrArray
{
    [FieldOffset(0)] internal CPtrArray m_array;

    public int GetSize()
    {
        return m_array.m_nSize;
    }

    public CcmInstrument* this[int index]
    {
        get
        {
            fixed (CPtrArray* array = &m_array)
                return (CcmInstrument*)Module1.CPtrArray_GetAt(array, index);
        }
    }
}
