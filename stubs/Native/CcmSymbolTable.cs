// Stands in for the native host application: the symbol tables it has loaded from symbol files, looked up by path.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the reload cell, changed each time the table is read again from its file; +24 the table
/// type (2: pattern, otherwise range); +28 the default radix (0 hex, 1 octal, 2 binary, 3 ASCII,
/// 4 decimal, 5 S-record); +32 the number of users preventing the unload; +120 the file path (the
/// CString's character pointer, read through fax by Module1.eoe).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
public unsafe struct CcmSymbolTable
{
    [FieldOffset(0)] internal CafcCell m_reloadCell;
    [FieldOffset(24)] public int bit_table_type;
    [FieldOffset(28)] public int default_radix;
    [FieldOffset(32)] internal int m_nUnloadLocks;
    [FieldOffset(120)] internal int m_pszFileName;

    /// <summary>How a symbol name is matched in a lookup by name.</summary>
    public enum MatchType
    {
        exact,
        startWith,
        contains,
    }

    /// <summary>Which symbol a value-to-symbol lookup returns.</summary>
    public enum ValToSymLookupType
    {
    }
}

internal unsafe partial class Module1
{
    static readonly Dictionary<string, IntPtr> s_symbolTables = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The host reads a symbol file into a table, kept under its path.</summary>
    internal static CcmSymbolTable* CcmSymbolTable_Add(string path, int bitTableType, int defaultRadix)
    {
        CcmSymbolTable* table = NativeNew<CcmSymbolTable>();
        table->bit_table_type = bitTableType;
        table->default_radix = defaultRadix;
        table->m_pszFileName = (int)NativeString(path);
        lock (s_symbolTables)
            s_symbolTables[path] = (IntPtr)table;
        return table;
    }

    /// <summary>The table loaded from that path, or null.</summary>
    internal static CcmSymbolTable* CcmSymbolTable_Load(string path)
    {
        lock (s_symbolTables)
            return s_symbolTables.TryGetValue(path, out IntPtr table) ? (CcmSymbolTable*)table : null;
    }

    /// <summary>The file was read again: the table takes the new contents and its reload cell tells the watchers.</summary>
    internal static void CcmSymbolTable_Reload(CcmSymbolTable* table, int bitTableType, int defaultRadix)
    {
        table->bit_table_type = bitTableType;
        table->default_radix = defaultRadix;
        CafcCell_NotifyWatchers(&table->m_reloadCell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static CafcCell* CcmSymbolTable_GetReloadCell(CcmSymbolTable* table)
    {
        return &table->m_reloadCell;
    }

    internal static void CcmSymbolTable_PreventUnload(CcmSymbolTable* table, bool prevent)
    {
        table->m_nUnloadLocks += prevent ? 1 : -1;
    }

    /// <summary>The host may unload a table only while no user prevents it.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CcmSymbolTable_CanUnload(CcmSymbolTable* table)
    {
        return table->m_nUnloadLocks == 0;
    }
}
