// Stands in for the native host application: a module's search definition (its list of search clauses).
using System.Runtime.InteropServices;

/// <summary>+0 the cell, +24 the clause list (InstList).</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CcmModuleSearch
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CPtrArray* InstList;
}

internal unsafe partial class Module1
{
    internal static CcmModuleSearch* NewCcmModuleSearch(CcmSearchClause2*[] clauses)
    {
        CcmModuleSearch* search = NativeNew<CcmModuleSearch>();
        search->InstList = NativeNew<CPtrArray>();
        for (int i = 0; i < clauses.Length; i++)
            CPtrArray_SetAtGrow(search->InstList, i, clauses[i]);
        return search;
    }
}
