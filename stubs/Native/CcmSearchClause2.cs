// Stands in for the native host application: a clause of a search definition (its condition, whether it is local, its events).
using System.Runtime.InteropServices;

/// <summary>
/// +24 the event list, +132 the condition cell (SearchCond, read by Module1.eik), +136 the
/// local-option cell; cells are kept as 32-bit pointers.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
public unsafe struct CcmSearchClause2
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CPtrArray* m_events;
    [FieldOffset(132)] public int conditions;
    [FieldOffset(136)] public int local;
}

internal unsafe partial class Module1
{
    internal static CcmSearchClause2* NewCcmSearchClause2(int condition, int local, CcmFSEventProperties*[] events)
    {
        CcmSearchClause2* clause = NativeNew<CcmSearchClause2>();
        clause->conditions = (int)NewCell(condition);
        clause->local = (int)NewCell(local);
        clause->m_events = NativeNew<CPtrArray>();
        for (int i = 0; i < events.Length; i++)
            CPtrArray_SetAtGrow(clause->m_events, i, events[i]);
        return clause;
    }
}
