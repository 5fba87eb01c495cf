// Stands in for the native host application: an instrument's display filters (each a named list of show/hide clauses).
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>A cell (its watchers are told when filters are added or removed), then +24 the filters (a CPtrArray of CcmFilter*).</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CcmFilters
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal CPtrArray m_filters;

    public int GetCount()
    {
        return m_filters.m_nSize;
    }

    public CcmFilter* GetFilter(int index)
    {
        fixed (CPtrArray* filters = &m_filters)
            return (CcmFilter*)Module1.CPtrArray_GetAt(filters, index);
    }
}

/// <summary>A cell (its string is the filter's name), then +24 the description cell (32-bit pointer) and +32 the clauses (a CPtrArray of CcmFilterClause*).</summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public unsafe struct CcmFilter
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pDescriptionCell;
    [FieldOffset(32)] internal CPtrArray m_clauses;

    public int GetCount()
    {
        return m_clauses.m_nSize;
    }

    public CcmFilterClause* GetClause(int index)
    {
        fixed (CPtrArray* clauses = &m_clauses)
            return (CcmFilterClause*)Module1.CPtrArray_GetAt(clauses, index);
    }
}

/// <summary>One clause of a filter: +0 what it does.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CcmFilterClause
{
    [FieldOffset(0)] internal FilterClauseType m_type;

    public new FilterClauseType GetType()
    {
        return m_type;
    }
}

internal unsafe partial class Module1
{
    internal static CcmFilters* NewCcmFilters()
    {
        return NativeNew<CcmFilters>();
    }

    /// <summary>A filter with its name, description and clauses.</summary>
    internal static CcmFilter* NewCcmFilter(string name, string description, FilterClauseType[] clauses)
    {
        CcmFilter* filter = NativeNew<CcmFilter>();
        CafcCell_SetString(&filter->m_cell, name);
        filter->m_pDescriptionCell = (int)NewCell(0);
        CafcCell_SetString((CafcCell*)filter->m_pDescriptionCell, description);
        foreach (FilterClauseType type in clauses)
        {
            CcmFilterClause* clause = NativeNew<CcmFilterClause>();
            clause->m_type = type;
            CPtrArray_SetAtGrow(&filter->m_clauses, filter->m_clauses.m_nSize, clause);
        }
        return filter;
    }

    /// <summary>Appends a filter; the list's watchers are told.</summary>
    internal static void CcmFilters_AddFilter(CcmFilters* filters, CcmFilter* filter)
    {
        CPtrArray_SetAtGrow(&filters->m_filters, filters->m_filters.m_nSize, filter);
        CafcCell_NotifyWatchers(&filters->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>Removes the last filter; the list's watchers are told.</summary>
    internal static void CcmFilters_RemoveLast(CcmFilters* filters)
    {
        if (filters->m_filters.m_nSize == 0)
            return;
        filters->m_filters.m_nSize--;
        CafcCell_NotifyWatchers(&filters->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    internal static string CcmFilter_GetName(CcmFilter* filter)
    {
        return CafcCell_GetString(&filter->m_cell) ?? "";
    }

    internal static void CcmFilter_SetName(CcmFilter* filter, string name)
    {
        CafcCell_SetString(&filter->m_cell, name);
    }

    internal static string CcmFilter_GetDescription(CcmFilter* filter)
    {
        return CafcCell_GetString((CafcCell*)filter->m_pDescriptionCell) ?? "";
    }

    /// <summary>Sets the description; the filter's watchers are told.</summary>
    internal static void CcmFilter_SetDescription(CcmFilter* filter, string description)
    {
        CafcCell_SetString((CafcCell*)filter->m_pDescriptionCell, description);
        CafcCell_NotifyWatchers(&filter->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
