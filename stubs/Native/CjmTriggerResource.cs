// Stands in for the native host application: an event or action of a trigger clause.
using System.Runtime.InteropServices;

/// <summary>
/// +0 the definition cell (its string is the definition), +24 the cell the relatives' bridge cells
/// are listed on (changes of the definition), +32 the delayed one (told after a reset), +40 the kind
/// (0 event, 1 action), +48 the cell holding the default definition, +72 the delayed notice cell.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 96)]
public unsafe struct CjmTriggerResource
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CafcCell* m_rgpBridgeCellRelative;
    [FieldOffset(32)] public CafcCell* m_rgpDelayedBridgeCellRelative;
    [FieldOffset(40)] public int m_kind;
    [FieldOffset(48)] public CafcCell m_defaultDefinition;
    [FieldOffset(72)] public CafcCell m_delayed;
}

internal unsafe partial class Module1
{
    internal const int TRIGGER_RESOURCE_EVENT = 0;
    internal const int TRIGGER_RESOURCE_ACTION = 1;

    /// <summary>A new event or action whose definition and default definition are the given text.</summary>
    internal static CjmTriggerResource* NewCjmTriggerResource(int kind, string definition)
    {
        CjmTriggerResource* r = NativeNew<CjmTriggerResource>();
        r->m_kind = kind;
        r->m_rgpBridgeCellRelative = &r->m_cell;
        r->m_rgpDelayedBridgeCellRelative = &r->m_delayed;
        CafcCell_SetString(&r->m_defaultDefinition, definition);
        CafcCell_SetString(&r->m_cell, definition);
        return r;
    }

    internal static string CjmTriggerResource_GetDefinition(CjmTriggerResource* self)
    {
        return CafcCell_GetString(&self->m_cell);
    }

    /// <summary>The trigger compiler accepts any definition with text in it.</summary>
    internal static bool CjmTriggerResource_IsExpressionValid(CjmTriggerResource* self, string expression)
    {
        return !string.IsNullOrWhiteSpace(expression);
    }

    /// <summary>Stores the definition (the relatives hear of it) and reports the status of the change.</summary>
    internal static void CjmTriggerResource_SetDefinition(CjmTriggerResource* self, string expression, JmTriggerResourceStatus* status)
    {
        CafcCell_SetString(&self->m_cell, expression);
        status->m_actionStatus = (JmTrigActionStatus)0;
    }

    /// <summary>Back to the default definition; the delayed relatives are told once it is done.</summary>
    internal static void CjmTriggerResource_Default(CjmTriggerResource* self)
    {
        CafcCell_SetString(&self->m_cell, CafcCell_GetString(&self->m_defaultDefinition));
        CafcCell_NotifyWatchers(&self->m_delayed, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static CjmTriggerResource* CjmTriggerResource_Clone(CjmTriggerResource* self)
    {
        CjmTriggerResource* r = NewCjmTriggerResource(self->m_kind, CafcCell_GetString(&self->m_defaultDefinition));
        CafcCell_SetString(&r->m_cell, CafcCell_GetString(&self->m_cell));
        return r;
    }
}
