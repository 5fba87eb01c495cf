// Stands in for the native host application: MFC's CPtrList (the same node layout as CObList).
using System.Runtime.InteropServices;

/// <summary>+4 head node, +8 tail node, +12 count; a node is next, prev, data.</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public unsafe struct CPtrList
{
    [FieldOffset(4)] internal int m_pNodeHead;
    [FieldOffset(8)] internal int m_pNodeTail;
    [FieldOffset(12)] internal int m_nCount;
}

internal unsafe partial class Module1
{
    internal static void CPtrList_AddTail(CPtrList* self, void* data)
    {
        CObList_AddTail((CObList*)self, (int)data);
    }

    /// <summary>CPtrList::RemoveAll.</summary>
    internal static void flt(CPtrList* self)
    {
        CObList_RemoveAll((CObList*)self);
    }
}
