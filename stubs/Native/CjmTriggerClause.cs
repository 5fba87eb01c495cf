// Stands in for the native host application: a clause of a trigger state (events, logic, actions).
using System.Runtime.InteropServices;

/// <summary>
/// +0 the deleted-notice cell, +24 the owning trigger, +32 the label cell (string), +56 the event
/// logic cell (JtmClauseType), +80 the event array, +88 the action array, +96 the delayed
/// defaulted-notice cell.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 120)]
public unsafe struct CjmTriggerClause
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CjmTrigger* m_pTrigger;
    [FieldOffset(32)] public CafcCell m_label;
    [FieldOffset(56)] public CafcCell m_eventLogic;
    [FieldOffset(80)] public jj* m_pEventArray;
    [FieldOffset(88)] public jj* m_pActionArray;
    [FieldOffset(96)] public CafcCell m_defaulted;
}

internal unsafe partial class Module1
{
    /// <summary>Most actions one clause can hold.</summary>
    internal const int TRIGGER_CLAUSE_MAX_ACTIONS = 8;

    internal static CjmTriggerClause* NewCjmTriggerClause(CjmTrigger* trigger, string label)
    {
        CjmTriggerClause* c = NativeNew<CjmTriggerClause>();
        c->m_pTrigger = trigger;
        c->m_pEventArray = NewTriggerResourceArray();
        c->m_pActionArray = NewTriggerResourceArray();
        CafcCell_SetString(&c->m_label, label);
        return c;
    }

    internal static string CjmTriggerClause_GetLabel(CjmTriggerClause* self)
    {
        return CafcCell_GetString(&self->m_label);
    }

    internal static void CjmTriggerClause_SetLabel(CjmTriggerClause* self, string label)
    {
        CafcCell_SetString(&self->m_label, label);
    }

    internal static void CjmTriggerClause_SetClauseType(CjmTriggerClause* self, JtmClauseType type)
    {
        CafcCell_SetValue(&self->m_eventLogic, (long)type);
    }

    /// <summary>
    /// Adds the action at the index unless the clause is full (status 3) or already holds the
    /// same action (status 1); 0 when it was added.
    /// </summary>
    internal static JmTrigActionStatus CjmTriggerClause_InsertAction(CjmTriggerClause* self, int index, CjmTriggerResource* action)
    {
        JmTrigActionStatus status = CjmTriggerClause_CanAddAction(self, action);
        if (status == (JmTrigActionStatus)0)
            jj_InsertAt(self->m_pActionArray, index, action);
        return status;
    }

    internal static JmTrigActionStatus CjmTriggerClause_CanAddAction(CjmTriggerClause* self, CjmTriggerResource* action)
    {
        jj* actions = self->m_pActionArray;
        if (actions->m_cMaxIndex >= TRIGGER_CLAUSE_MAX_ACTIONS)
            return (JmTrigActionStatus)3;
        for (int i = 0; i < actions->m_cMaxIndex; i++)
        {
            if (actions->m_rgpArrayCell[i] == action)
                return (JmTrigActionStatus)1;
        }
        return (JmTrigActionStatus)0;
    }

    /// <summary>Empties the events and actions and sets the logic back, then tells the delayed relatives.</summary>
    internal static void CjmTriggerClause_Default(CjmTriggerClause* self)
    {
        jj_RemoveAll(self->m_pEventArray);
        jj_RemoveAll(self->m_pActionArray);
        CafcCell_SetValue(&self->m_eventLogic, 0);
        CafcCell_NotifyWatchers(&self->m_defaulted, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>A copy with copies of the events and actions, in the same trigger.</summary>
    internal static CjmTriggerClause* CjmTriggerClause_Clone(CjmTriggerClause* self)
    {
        CjmTriggerClause* c = NewCjmTriggerClause(self->m_pTrigger, CafcCell_GetString(&self->m_label));
        c->m_eventLogic.m_value = self->m_eventLogic.m_value;
        for (int i = 0; i < self->m_pEventArray->m_cMaxIndex; i++)
            jj_InsertAt(c->m_pEventArray, i, CjmTriggerResource_Clone(self->m_pEventArray->m_rgpArrayCell[i]));
        for (int i = 0; i < self->m_pActionArray->m_cMaxIndex; i++)
            jj_InsertAt(c->m_pActionArray, i, CjmTriggerResource_Clone(self->m_pActionArray->m_rgpArrayCell[i]));
        return c;
    }
}

internal unsafe partial class Module1
{
    /// <summary>The clause is gone from its state: the wrappers watching it hear of the deletion.</summary>
    internal static void CjmTriggerClause_Delete(CjmTriggerClause* self)
    {
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }
}
