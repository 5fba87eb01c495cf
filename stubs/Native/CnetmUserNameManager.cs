// Stands in for the native host application: the native half of the user-name manager and the small arrays it works with.
using System;
using System.Runtime.InteropServices;

/// <summary>The stand-in keeps +0 the name list the host's name-check dialog reads (a CStringArray*).</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CnetmUserNameManager
{
    [FieldOffset(0)] internal CStringArray* m_pNameList;
}

/// <summary>A native handle: a 32-bit pointer to the object (here the cell of a window or source).</summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public unsafe struct HANDLE
{
    [FieldOffset(0)] internal int m_value;
}

/// <summary>A bridge-cell slot: a 32-bit pointer to a CnetmAfcBridgeCell.</summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public unsafe struct NETBRIDGE
{
    [FieldOffset(0)] internal int m_pBridge;
}

/// <summary>A growable array of ints: +0 the count, +4 the allocated size, +8 the elements.</summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
public unsafe struct DynIndexArray
{
    [FieldOffset(0)] public int count;
    [FieldOffset(4)] internal int m_nMaxSize;
    [FieldOffset(8)] internal int m_pData;

    public int get(int nIndex)
    {
        if (nIndex < 0 || nIndex >= count)
            throw new ArgumentOutOfRangeException(nameof(nIndex));
        return ((int*)m_pData)[nIndex];
    }
}

internal static unsafe class helper
{
    /// <summary>The tag of a bridge cell: the handle of the object whose cell it watches.</summary>
    internal static HANDLE Tag(CnetmAfcBridgeCell* bridge)
    {
        HANDLE h;
        h.m_value = bridge != null ? bridge->m_pCell : 0;
        return h;
    }
}

internal unsafe partial class Module1
{
    internal static CnetmUserNameManager* ConstructUserNameManager(CnetmUserNameManager* _this, CStringArray* nameList)
    {
        _this->m_pNameList = nameList;
        return _this;
    }

    /// <summary>CArray::SetSize for the index array: new elements are 0.</summary>
    internal static void DynIndexArray_SetSize(DynIndexArray* self, int nNewSize, int nGrowBy)
    {
        if (nNewSize > self->m_nMaxSize)
        {
            int max = Math.Max(nNewSize, Math.Max(4, self->m_nMaxSize * 2));
            int* data = (int*)@new((uint)(max * 4));
            for (int i = 0; i < self->count; i++)
                data[i] = ((int*)self->m_pData)[i];
            self->m_pData = (int)data;
            self->m_nMaxSize = max;
        }
        for (int i = self->count; i < nNewSize; i++)
            ((int*)self->m_pData)[i] = 0;
        self->count = nNewSize;
    }

    /// <summary>CArray::SetAtGrow for the index array.</summary>
    internal static void DynIndexArray_Add(DynIndexArray* self, int nIndex, int value)
    {
        if (nIndex >= self->count)
            DynIndexArray_SetSize(self, nIndex + 1, -1);
        ((int*)self->m_pData)[nIndex] = value;
    }
}
