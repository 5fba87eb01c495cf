// Stands in for the native host application: the array cell of trigger resources (events or actions) of a clause.
using System.Runtime.InteropServices;

/// <summary>
/// An array cell (the CafcArrayCell layout, so Module1.ekp can read it as one): +0 the cell watchers
/// are listed on, +24 the flags, +28 the element block (32-bit pointers), +32 the element count
/// (m_cMaxIndex, read as the count by LATriggerClause), +36 the allocated count.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct jj
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public uint m_nFlags;
    [FieldOffset(28)] public int m_pData;
    [FieldOffset(32)] public int m_cMaxIndex;
    [FieldOffset(36)] public int m_nMaxSize;

    /// <summary>The elements, read as pointers.</summary>
    public Slots m_rgpArrayCell
    {
        get { return new Slots(m_pData); }
    }

    public struct Slots
    {
        private readonly int m_pData;

        internal Slots(int pData)
        {
            m_pData = pData;
        }

        public CjmTriggerResource* this[int index]
        {
            get { return (CjmTriggerResource*)((int*)m_pData)[index]; }
        }
    }
}

internal unsafe partial class Module1
{
    internal static jj* NewTriggerResourceArray()
    {
        return NativeNew<jj>();
    }

    /// <summary>Inserts the element at the index (0..count) and tells the watchers of the array.</summary>
    internal static void jj_InsertAt(jj* self, int index, void* item)
    {
        if (index < 0 || index > self->m_cMaxIndex)
            throw new System.ArgumentOutOfRangeException("index");
        GrowPointerArray(&self->m_pData, self->m_cMaxIndex, &self->m_nMaxSize);
        int* data = (int*)self->m_pData;
        for (int i = self->m_cMaxIndex; i > index; i--)
            data[i] = data[i - 1];
        data[index] = (int)item;
        self->m_cMaxIndex++;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>Removes the element at the index and tells the watchers of the array.</summary>
    internal static void jj_RemoveAt(jj* self, int index)
    {
        if (index < 0 || index >= self->m_cMaxIndex)
            throw new System.ArgumentOutOfRangeException("index");
        int* data = (int*)self->m_pData;
        for (int i = index; i < self->m_cMaxIndex - 1; i++)
            data[i] = data[i + 1];
        self->m_cMaxIndex--;
        data[self->m_cMaxIndex] = 0;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    internal static void jj_RemoveAll(jj* self)
    {
        if (self->m_cMaxIndex == 0)
            return;
        self->m_cMaxIndex = 0;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    internal static void* jj_GetAt(jj* self, int index)
    {
        if (index < 0 || index >= self->m_cMaxIndex)
            return null;
        return (void*)((int*)self->m_pData)[index];
    }
}
