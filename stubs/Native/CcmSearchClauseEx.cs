// Stands in for the native host application: a clause of a module search (events that must all hold on one sample).
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header; +24 the events (CcmFSEventProperties**), +28 their count, +32
/// the capacity; +36 the test condition (the SDK condition's number); +40 the first and +48 the
/// second argument of the condition (femtoseconds); +56 the number of arguments given.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct CcmSearchClauseEx
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pEvents;
    [FieldOffset(28)] internal int m_nEvents;
    [FieldOffset(32)] internal int m_nCapacity;
    [FieldOffset(36)] internal int m_testCondition;
    [FieldOffset(40)] internal long m_arg1;
    [FieldOffset(48)] internal long m_arg2;
    [FieldOffset(56)] internal int m_nArgs;
}

internal unsafe partial class Module1
{
    internal static CcmFSEventProperties* CcmSearchClauseEx_GetEvent(CcmSearchClauseEx* clause, int index)
    {
        if (index < 0 || index >= clause->m_nEvents)
            throw new ArgumentOutOfRangeException("index");
        return (CcmFSEventProperties*)((int*)clause->m_pEvents)[index];
    }

    /// <summary>Creates an event of the type at the index (-1 appends); the clause's watchers are told.</summary>
    internal static CcmFSEventProperties* CcmSearchClauseEx_AddEvent(CcmSearchClauseEx* clause, int index, FCEventTypes type)
    {
        CcmFSEventProperties* ev = NewSearchEvent(type);
        InsertIntoPointerArray(&clause->m_pEvents, ref clause->m_nEvents, &clause->m_nCapacity, index, (int)ev);
        CafcCell_NotifyWatchers(&clause->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return ev;
    }

    internal static void CcmSearchClauseEx_SetCondition(CcmSearchClauseEx* clause, int condition, int nArgs, long arg1, long arg2)
    {
        clause->m_testCondition = condition;
        clause->m_nArgs = nArgs;
        clause->m_arg1 = arg1;
        clause->m_arg2 = arg2;
        CafcCell_NotifyWatchers(&clause->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>A clause holds on a sample of the source when it has events and every one of them holds.</summary>
    internal static bool CcmSearchClauseEx_Matches(CcmSearchClauseEx* clause, CcmDataSource* source, long sampleNumber, decimal timestamp)
    {
        if (clause->m_nEvents == 0)
            return false;
        for (int i = 0; i < clause->m_nEvents; i++)
        {
            if (!CcmFSEventProperties_Matches(CcmSearchClauseEx_GetEvent(clause, i), source, sampleNumber, timestamp))
                return false;
        }
        return true;
    }

    /// <summary>Inserts a pointer at the index of an arena array of ints (-1 or past the end appends).</summary>
    static void InsertIntoPointerArray(int* pArray, ref int count, int* pCapacity, int index, int item)
    {
        GrowPointerArray(pArray, count, pCapacity);
        int* items = (int*)*pArray;
        if (index < 0 || index > count)
            index = count;
        for (int j = count; j > index; j--)
            items[j] = items[j - 1];
        items[index] = item;
        count++;
    }
}
