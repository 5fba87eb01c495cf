// Stands in for the native host application: the AFC array cell, a cell holding a list of native objects.
using System;
using System.Runtime.InteropServices;

/// <summary>The CafcCell header (+0..+23), +24 the flags, +28 the element buffer, +32 the count, +36 the allocated count.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CafcArrayCell
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal uint m_nFlags;
    [FieldOffset(28)] internal int m_pData;
    [FieldOffset(32)] internal int m_nSize;
    [FieldOffset(36)] internal int m_nMaxSize;

    public enum Flags : uint
    {
        AFC_ARY_RESET = 16,
    }

    public int GetSize()
    {
        return m_nSize;
    }

    public void* GetAt(int nIndex)
    {
        if (nIndex < 0 || nIndex >= m_nSize)
            throw new ArgumentOutOfRangeException(nameof(nIndex));
        return (void*)((int*)m_pData)[nIndex];
    }

    public static int GetSize(CafcArrayCell* self)
    {
        return self->GetSize();
    }

    public static void* GetAt(CafcArrayCell* self, int nIndex)
    {
        return self->GetAt(nIndex);
    }

    /// <summary>The number of items the array holds.</summary>
    public static int get_NumActualItems(CafcArrayCell* self)
    {
        return self->GetSize();
    }

    public static void* get_ItemAt(CafcArrayCell* self, int nIndex)
    {
        return self->GetAt(nIndex);
    }
}

internal static unsafe partial class AFCAPICLR
{
    internal static int GetCafcArrayCellSize(CafcArrayCell* self)
    {
        return self->GetSize();
    }

    internal static void* GetCafcArrayCellIndex(CafcArrayCell* self, int nIndex)
    {
        return self->GetAt(nIndex);
    }
}

internal unsafe partial class Module1
{
    /// <summary>Appends the object and tells the watchers an item was added; returns its index.</summary>
    internal static int CafcArrayCell_Add(CafcArrayCell* self, void* item)
    {
        int index = self->m_nSize;
        int value = (int)item;
        CArray_SetAtGrow((byte*)self + 24, index, &value, 4);
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return index;
    }

    /// <summary>Puts the object at the index and tells the watchers an item was added.</summary>
    internal static void CafcArrayCell_InsertAt(CafcArrayCell* self, int index, void* item)
    {
        int value = (int)item;
        CArray_SetAtGrow((byte*)self + 24, self->m_nSize, &value, 4);
        int* items = (int*)self->m_pData;
        for (int i = self->m_nSize - 1; i > index; i--)
            items[i] = items[i - 1];
        items[index] = value;
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>Removes the object at the index and tells the watchers an item was deleted; an open transaction keeps the edit.</summary>
    internal static void CafcArrayCell_RemoveAt(CafcArrayCell* self, int index)
    {
        if (index < 0 || index >= self->m_nSize)
            throw new ArgumentOutOfRangeException(nameof(index));
        int* items = (int*)self->m_pData;
        IntPtr p = (IntPtr)self, item = (IntPtr)items[index];
        for (int i = index; i < self->m_nSize - 1; i++)
            items[i] = items[i + 1];
        self->m_nSize--;
        GblRecordEdit(() => CafcArrayCell_InsertAt((CafcArrayCell*)p, index, (void*)item), () => CafcArrayCell_RemoveAt((CafcArrayCell*)p, index));
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    /// <summary>Empties the array; the watchers are told when it held items.</summary>
    internal static void CafcArrayCell_RemoveAll(CafcArrayCell* self)
    {
        bool hadItems = self->m_nSize != 0;
        self->m_pData = 0;
        self->m_nSize = 0;
        self->m_nMaxSize = 0;
        self->m_nFlags |= (uint)CafcArrayCell.Flags.AFC_ARY_RESET;
        if (hadItems)
            CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    /// <summary>CafcArrayCell::GetAt.</summary>
    internal static void* fcf(CafcArrayCell* self, int nIndex)
    {
        return self->GetAt(nIndex);
    }

    /// <summary>CafcArrayCell::GetSize.</summary>
    internal static int fcg(CafcArrayCell* self)
    {
        return self->m_nSize;
    }

    /// <summary>GetSize of the array cell whose address a native object keeps as an int.</summary>
    internal static int fcg(int pArrayCell)
    {
        return ((CafcArrayCell*)pArrayCell)->m_nSize;
    }

    /// <summary>CafcArrayCell::RemoveAll through a typed array's name.</summary>
    internal static void foj(CafcArrayCell* self)
    {
        CafcArrayCell_RemoveAll(self);
    }
    internal static void* CafcArrayCell_GetAt(CafcArrayCell* self, int nIndex)
    {
        return self->GetAt(nIndex);
    }

    /// <summary>The array cell's deleting destructor: the items are let go and no watcher is told of it any more.</summary>
    internal static void CafcArrayCellDelete(CafcArrayCell* self)
    {
        CafcCell_DropWatchers((CafcCell*)self);
        self->m_pData = 0;
        self->m_nSize = 0;
        self->m_nMaxSize = 0;
    }
}
