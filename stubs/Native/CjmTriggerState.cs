// Stands in for the native host application: a state of a trigger program (a label and its clauses).
using System.Runtime.InteropServices;

/// <summary>
/// +0 the deleted-notice cell, +24 the owning trigger, +32 the label cell (string), +56 the
/// delayed defaulted-notice cell, +136 the clause array (kept as a 32-bit pointer; Module1.ekf
/// reads its count there).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
public unsafe struct CjmTriggerState
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CjmTrigger* m_pTrigger;
    [FieldOffset(32)] public CafcCell m_label;
    [FieldOffset(56)] public CafcCell m_defaulted;
    [FieldOffset(136)] public int m_pClauseArray;
}

internal unsafe partial class Module1
{
    internal static CjmTriggerState* NewCjmTriggerState(CjmTrigger* trigger, string label)
    {
        CjmTriggerState* s = NativeNew<CjmTriggerState>();
        s->m_pTrigger = trigger;
        s->m_pClauseArray = (int)NativeNew<CjmTriggerClauseArray>();
        CafcCell_SetString(&s->m_label, label);
        return s;
    }

    internal static CjmTriggerClauseArray* CjmTriggerState_GetClauseArray(CjmTriggerState* self)
    {
        return (CjmTriggerClauseArray*)self->m_pClauseArray;
    }

    internal static string CjmTriggerState_GetLabel(CjmTriggerState* self)
    {
        return CafcCell_GetString(&self->m_label);
    }

    /// <summary>The label must be unique among the states of the trigger; false when it is taken.</summary>
    internal static bool CjmTriggerState_SetLabel(CjmTriggerState* self, string label)
    {
        if (string.IsNullOrEmpty(label))
            return false;
        CjmTrigger* trigger = self->m_pTrigger;
        if (trigger != null)
        {
            for (int i = 0; i < trigger->m_nStates; i++)
            {
                CjmTriggerState* other = (CjmTriggerState*)((int*)trigger->m_pStates)[i];
                if (other != self && string.Equals(CafcCell_GetString(&other->m_label), label, System.StringComparison.OrdinalIgnoreCase))
                    return false;
            }
        }
        CafcCell_SetString(&self->m_label, label);
        return true;
    }

    /// <summary>Leaves one empty clause, then tells the delayed relatives.</summary>
    internal static void CjmTriggerState_Default(CjmTriggerState* self)
    {
        CjmTriggerClauseArray* clauses = CjmTriggerState_GetClauseArray(self);
        while (clauses->m_cMaxIndex > 0)
            CjmTriggerClauseArray_RemoveAt(clauses, clauses->m_cMaxIndex - 1);
        CjmTriggerClauseArray_InsertAt(clauses, 0, NewCjmTriggerClause(self->m_pTrigger, ""));
        CafcCell_NotifyWatchers(&self->m_defaulted, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
