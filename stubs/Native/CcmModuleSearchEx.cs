// Stands in for the native host application: the search of one module's data (clauses, any of which may hold), and its engine.
using System;
using System.Runtime.InteropServices;

/// <summary>The engine of a module search: +0 the progress in percent, +4 non-zero once aborted.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CcmModSearchEngineEx
{
    [FieldOffset(0)] public int nPercentProgress;
    [FieldOffset(4)] internal int m_aborted;
}

/// <summary>
/// A cell: +0 the CafcCell header; +24 the clauses (CcmSearchClauseEx**), +28 their count, +32 the
/// capacity; +36 the data source searched (CcmDataSource*); +40 the filter (CcmFilter*); +44 the
/// engine (CcmModSearchEngineEx*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CcmModuleSearchEx
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pClauses;
    [FieldOffset(28)] internal int m_nClauses;
    [FieldOffset(32)] internal int m_nCapacity;
    [FieldOffset(36)] internal int m_pDataSource;
    [FieldOffset(40)] internal int m_pFilter;
    [FieldOffset(44)] internal int m_pEngine;
}

internal unsafe partial class Module1
{
    internal static CcmDataSource* CcmModuleSearchEx_GetDataSource(CcmModuleSearchEx* search) { return (CcmDataSource*)search->m_pDataSource; }
    internal static CcmModSearchEngineEx* CcmModuleSearchEx_GetEngine(CcmModuleSearchEx* search) { return (CcmModSearchEngineEx*)search->m_pEngine; }

    internal static CcmSearchClauseEx* CcmModuleSearchEx_GetClause(CcmModuleSearchEx* search, int index)
    {
        if (index < 0 || index >= search->m_nClauses)
            throw new ArgumentOutOfRangeException("index");
        return (CcmSearchClauseEx*)((int*)search->m_pClauses)[index];
    }

    /// <summary>Creates a clause at the index (-1 appends); the search's watchers are told.</summary>
    internal static CcmSearchClauseEx* CcmModuleSearchEx_AddClause(CcmModuleSearchEx* search, int index)
    {
        CcmSearchClauseEx* clause = NativeNew<CcmSearchClauseEx>();
        InsertIntoPointerArray(&search->m_pClauses, ref search->m_nClauses, &search->m_nCapacity, index, (int)clause);
        CafcCell_NotifyWatchers(&search->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return clause;
    }
}
