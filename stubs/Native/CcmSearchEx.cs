// Stands in for the native host application: a search definition (its name and module searches) and the engine that runs it.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header, whose string is the search's display name; +24 the module
/// searches (CcmModuleSearchEx**), +28 their count, +32 the capacity.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CcmSearchEx
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pModuleSearches;
    [FieldOffset(28)] internal int m_nModuleSearches;
    [FieldOffset(32)] internal int m_nCapacity;
}

/// <summary>The engine: +0 the definition it runs (CcmSearchEx*), +4 non-zero once aborted, +8 non-zero once deleted.</summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
public unsafe struct CcmSearchEngineEx
{
    [FieldOffset(0)] internal int m_pDefinition;
    [FieldOffset(4)] internal int m_aborted;
    [FieldOffset(8)] internal int m_deleted;
}

/// <summary>Where a search stopped: the sample, its time and which clauses held there.</summary>
internal sealed class CcmSearchHit
{
    internal decimal Timestamp;
    internal bool[] ClauseBits;
}

internal unsafe partial class Module1
{
    internal static CcmSearchEngineEx* NewSearchEngine(string name)
    {
        CcmSearchEx* definition = NativeNew<CcmSearchEx>();
        CafcCell_SetString(&definition->m_cell, name);
        CcmSearchEngineEx* engine = NativeNew<CcmSearchEngineEx>();
        engine->m_pDefinition = (int)definition;
        return engine;
    }

    internal static CcmSearchEx* CcmSearchEngineEx_GetDefinition(CcmSearchEngineEx* engine)
    {
        return (CcmSearchEx*)engine->m_pDefinition;
    }

    /// <summary>CafcCell::GetDisplayName: a new CString holding the name the cell shows (its string).</summary>
    internal static ATL.i* CafcCell_GetDisplayName(CafcCell* cell)
    {
        ATL.i* str = (ATL.i*)@new(4);
        CString_Set(str, CafcCell_GetString(cell) ?? "");
        return str;
    }

    /// <summary>Creates a module search over the data source at the index (-1 appends).</summary>
    internal static CcmModuleSearchEx* CcmSearchEx_AddModuleSearch(CcmSearchEx* definition, int index, CcmDataSource* source, CcmFilter* filter)
    {
        CcmModuleSearchEx* search = NativeNew<CcmModuleSearchEx>();
        search->m_pDataSource = (int)source;
        search->m_pFilter = (int)filter;
        search->m_pEngine = (int)NativeNew<CcmModSearchEngineEx>();
        InsertIntoPointerArray(&definition->m_pModuleSearches, ref definition->m_nModuleSearches, &definition->m_nCapacity, index, (int)search);
        CafcCell_NotifyWatchers(&definition->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return search;
    }

    internal static void CcmSearchEx_RemoveModuleSearch(CcmSearchEx* definition, CcmModuleSearchEx* search)
    {
        if (RemoveFromPointerArray(definition->m_pModuleSearches, ref definition->m_nModuleSearches, (int)search))
            CafcCell_NotifyWatchers(&definition->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }

    /// <summary>
    /// Runs the search: from the time, forward or backward, the first sample of any module search
    /// on which one of its clauses holds. The start sample itself counts only when inclusive.
    /// At most maxSamples samples are looked at per module when limited (a negative maximum means
    /// all). Null when nothing matches or the engine was aborted.
    /// </summary>
    internal static CcmSearchHit CcmSearchEngineEx_Search(CcmSearchEngineEx* engine, bool forward, decimal fromTimestamp, long maxSamples, bool setLimit, bool inclusive)
    {
        engine->m_aborted = 0;
        CcmSearchEx* definition = CcmSearchEngineEx_GetDefinition(engine);
        CcmSearchHit best = null;
        for (int m = 0; m < definition->m_nModuleSearches; m++)
        {
            CcmModuleSearchEx* search = (CcmModuleSearchEx*)((int*)definition->m_pModuleSearches)[m];
            CcmModSearchEngineEx* modEngine = CcmModuleSearchEx_GetEngine(search);
            modEngine->m_aborted = 0;
            modEngine->nPercentProgress = 0;
            CcmDataSource* source = CcmModuleSearchEx_GetDataSource(search);
            if (source == null || source->instrument() == null)
                continue;
            decimal[] timestamps = CcmInstrument_GetSampleTimestamps(source->instrument(), source->dataSet());
            long looked = 0;
            int n = timestamps.Length;
            for (int k = 0; k < n; k++)
            {
                if (engine->m_aborted != 0 || modEngine->m_aborted != 0)
                    return null;
                int i = forward ? k : n - 1 - k;
                decimal t = timestamps[i];
                bool inRange = forward ? (inclusive ? t >= fromTimestamp : t > fromTimestamp)
                                       : (inclusive ? t <= fromTimestamp : t < fromTimestamp);
                if (!inRange)
                    continue;
                if (setLimit && maxSamples >= 0 && looked >= maxSamples)
                    break;
                looked++;
                modEngine->nPercentProgress = (int)((k + 1) * 100L / n);
                bool[] bits = new bool[search->m_nClauses];
                bool any = false;
                for (int c = 0; c < search->m_nClauses; c++)
                {
                    bits[c] = CcmSearchClauseEx_Matches(CcmModuleSearchEx_GetClause(search, c), source, i, t);
                    any |= bits[c];
                }
                if (any)
                {
                    if (best == null || (forward ? t < best.Timestamp : t > best.Timestamp))
                        best = new CcmSearchHit { Timestamp = t, ClauseBits = bits };
                    break;
                }
            }
            modEngine->nPercentProgress = 100;
        }
        return best;
    }
}
