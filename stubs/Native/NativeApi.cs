// Stands in for the native host application: the helpers the bridge reads native search definitions through.
using System.Collections.Generic;

internal static unsafe partial class NativeApi
{
    internal static int GetClauseCount(CPtrArray* list)
    {
        return list != null ? list->m_nSize : 0;
    }

    internal static CcmSearchClause2* GetClauseAt(CPtrArray* list, int index)
    {
        return (CcmSearchClause2*)Module1.CPtrArray_GetAt(list, index);
    }

    /// <summary>The value of an option cell given as a 32-bit pointer; 0 for no cell.</summary>
    internal static int GetOptionValue(int pOptionCell)
    {
        return pOptionCell != 0 ? (int)Module1.CafcCell_GetValue((CafcCell*)pOptionCell) : 0;
    }

    /// <summary>The value of a condition cell given as a 32-bit pointer; 0 for no cell.</summary>
    internal static int GetConditionValue(int pConditionCell)
    {
        return pConditionCell != 0 ? (int)Module1.CafcCell_GetValue((CafcCell*)pConditionCell) : 0;
    }

    internal static int GetNumEvents(CcmSearchClause2* clause)
    {
        return clause->m_events != null ? clause->m_events->m_nSize : 0;
    }

    internal static CcmFSEventProperties* GetEventAtIndex(CcmSearchClause2* clause, int index)
    {
        return (CcmFSEventProperties*)Module1.CPtrArray_GetAt(clause->m_events, index);
    }

    internal static int GetNumGroups(CcmFSEventProperties* ev)
    {
        return Module1.CcmFSEventProperties_GetGroups(ev).Count;
    }

    internal static string GetGroupName(CcmFSEventProperties* ev, int index)
    {
        return Module1.CcmFSEventProperties_GetGroups(ev)[index].Key;
    }

    internal static string GetGroupValue(CcmFSEventProperties* ev, int index)
    {
        return Module1.CcmFSEventProperties_GetGroups(ev)[index].Value;
    }
}
