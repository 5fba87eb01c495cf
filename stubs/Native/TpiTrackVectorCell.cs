// Stands in for the native host application: the tracked vector cell, a list of cells that records how it changed.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header; +24 the update flags of the last change (16: the vector was
/// rebuilt as a whole); +28 the item array (native pointers), +32 the count, +36 the capacity.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct TpiTrackVectorCell
{
    [FieldOffset(0)] internal CafcCell m_header;
    [FieldOffset(24)] public int m_nUpdateFlags;
    [FieldOffset(28)] internal int m_pItems;
    [FieldOffset(32)] internal int m_nCount;
    [FieldOffset(36)] internal int m_nCapacity;

    internal const int UpdateReset = 16;

    public int Count()
    {
        return m_nCount;
    }

    public void* GetAt(int index)
    {
        if (index < 0 || index >= m_nCount)
            throw new ArgumentOutOfRangeException("index");
        return (void*)((int*)m_pItems)[index];
    }
}

internal unsafe partial class Module1
{
    internal static void TpiTrackVectorCell_Add(TpiTrackVectorCell* vector, void* item)
    {
        GrowPointerArray(&vector->m_pItems, vector->m_nCount, &vector->m_nCapacity);
        ((int*)vector->m_pItems)[vector->m_nCount++] = (int)item;
    }

    internal static void TpiTrackVectorCell_RemoveAt(TpiTrackVectorCell* vector, int index)
    {
        if (index < 0 || index >= vector->m_nCount)
            throw new ArgumentOutOfRangeException("index");
        int* items = (int*)vector->m_pItems;
        for (int i = index; i < vector->m_nCount - 1; i++)
            items[i] = items[i + 1];
        vector->m_nCount--;
    }

    /// <summary>Marks how the vector changed, for its watchers to read.</summary>
    internal static void TpiTrackVectorCell_SetUpdateFlags(TpiTrackVectorCell* vector, int flags)
    {
        vector->m_nUpdateFlags = flags;
    }
}
