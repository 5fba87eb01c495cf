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

internal unsafe partial class Module1
{
    /// <summary>Adds an instrument to the array and records the array on it.</summary>
    internal static void CcmTimebaseInstrumentArray_Add(CcmTimebaseInstrumentArray* self, CcmInstrument* instrument)
    {
        CPtrArray* array = &self->m_instruments.m_array;
        CPtrArray_SetAtGrow(array, array->m_nSize, instrument);
        CcmInstrument_SetTimebaseArray(instrument, self);
    }
}
