// Stands in for the native host application: the array cell of the clauses of a trigger state.
using System.Runtime.InteropServices;

/// <summary>Same layout as the resource array (jj): +0 the cell, +28 the element block, +32 the count.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmTriggerClauseArray
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public uint m_nFlags;
    [FieldOffset(28)] public int m_pData;
    [FieldOffset(32)] public int m_cMaxIndex;
    [FieldOffset(36)] public int m_nMaxSize;
}

internal unsafe partial class Module1
{
    internal static int CjmTriggerClauseArray_GetSize(CjmTriggerClauseArray* self)
    {
        return self->m_cMaxIndex;
    }

    internal static CjmTriggerClause* CjmTriggerClauseArray_GetAt(CjmTriggerClauseArray* self, int index)
    {
        return (CjmTriggerClause*)jj_GetAt((jj*)self, index);
    }

    internal static void CjmTriggerClauseArray_InsertAt(CjmTriggerClauseArray* self, int index, CjmTriggerClause* clause)
    {
        jj_InsertAt((jj*)self, index, clause);
    }

    internal static void CjmTriggerClauseArray_RemoveAt(CjmTriggerClauseArray* self, int index)
    {
        jj_RemoveAt((jj*)self, index);
    }
}
