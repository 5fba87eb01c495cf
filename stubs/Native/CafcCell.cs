// Stands in for the native host application: the AFC cell, the unit of state in its object model, with change notification.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Every stand-in cell type starts with this header, so a pointer to any of them may be cast to
/// CafcCell*: +0 the kind, +4 the flags, +8 the value, +16 the string slot.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CafcCell
{
    [FieldOffset(0)] internal int m_kind;
    [FieldOffset(4)] internal int m_flags;
    [FieldOffset(8)] internal long m_value;
    [FieldOffset(16)] internal int m_stringSlot;

    internal const int FlagReadOnly = 1;

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsReadOnly()
    {
        return (m_flags & FlagReadOnly) != 0;
    }
}

public enum AfcChangeReason
{
    AFC_AFTER_FIELD_EDIT = 1,
    AFC_AFTER_LIST_ADD_ITEM = 2,
    AFC_AFTER_LIST_DELETE_ITEM = 3,
}

internal unsafe partial class Module1
{
    // The bridge cells watching each cell, in the order they were added.
    static readonly Dictionary<IntPtr, List<IntPtr>> s_cellWatchers = new Dictionary<IntPtr, List<IntPtr>>();
    static readonly List<string> s_cellStrings = new List<string> { null };

    internal static CafcCell* NewCell(long value)
    {
        CafcCell* cell = NativeNew<CafcCell>();
        cell->m_value = value;
        return cell;
    }

    internal static long CafcCell_GetValue(CafcCell* cell)
    {
        return cell->m_value;
    }

    /// <summary>Stores the value and notifies the watchers when it changed; an open transaction keeps the edit.</summary>
    internal static void CafcCell_SetValue(CafcCell* cell, long value)
    {
        if (cell->m_value == value)
            return;
        IntPtr p = (IntPtr)cell;
        long before = cell->m_value;
        cell->m_value = value;
        GblRecordEdit(() => CafcCell_SetValue((CafcCell*)p, before), () => CafcCell_SetValue((CafcCell*)p, value));
        CafcCell_NotifyWatchers(cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static string CafcCell_GetString(CafcCell* cell)
    {
        lock (s_cellStrings)
            return s_cellStrings[cell->m_stringSlot];
    }

    /// <summary>Stores the string and notifies the watchers when it changed; an open transaction keeps the edit.</summary>
    internal static void CafcCell_SetString(CafcCell* cell, string value, camValueBits aux = 0)
    {
        IntPtr p = (IntPtr)cell;
        string before;
        lock (s_cellStrings)
        {
            if (cell->m_stringSlot != 0 && s_cellStrings[cell->m_stringSlot] == value)
                return;
            before = s_cellStrings[cell->m_stringSlot];
            if (cell->m_stringSlot == 0)
            {
                s_cellStrings.Add(value);
                cell->m_stringSlot = s_cellStrings.Count - 1;
            }
            else
                s_cellStrings[cell->m_stringSlot] = value;
        }
        GblRecordEdit(() => CafcCell_SetString((CafcCell*)p, before, aux), () => CafcCell_SetString((CafcCell*)p, value, aux));
        CafcCell_NotifyWatchers(cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT, aux);
    }

    internal static void CafcCell_AddWatcher(CafcCell* cell, CnetmAfcBridgeCell* bridge)
    {
        lock (s_cellWatchers)
        {
            if (!s_cellWatchers.TryGetValue((IntPtr)cell, out List<IntPtr> list))
                s_cellWatchers[(IntPtr)cell] = list = new List<IntPtr>();
            // Higher priorities are told first; equal priorities in the order they were added.
            int at = list.FindIndex(b => ((CnetmAfcBridgeCell*)b)->m_priority < bridge->m_priority);
            list.Insert(at < 0 ? list.Count : at, (IntPtr)bridge);
        }
    }

    internal static void CafcCell_RemoveWatcher(CafcCell* cell, CnetmAfcBridgeCell* bridge)
    {
        lock (s_cellWatchers)
        {
            if (s_cellWatchers.TryGetValue((IntPtr)cell, out List<IntPtr> list))
            {
                list.Remove((IntPtr)bridge);
                if (list.Count == 0)
                    s_cellWatchers.Remove((IntPtr)cell);
            }
        }
    }

    /// <summary>Tells each bridge cell watching the cell, with the reason at bridge+92 and the aux bits at bridge+104.</summary>
    internal static void CafcCell_NotifyWatchers(CafcCell* cell, AfcChangeReason reason, camValueBits aux = 0)
    {
        IntPtr[] bridges;
        lock (s_cellWatchers)
        {
            if (!s_cellWatchers.TryGetValue((IntPtr)cell, out List<IntPtr> list))
                return;
            bridges = list.ToArray();
        }
        foreach (IntPtr b in bridges)
            CnetmAfcBridgeCell_Notify((CnetmAfcBridgeCell*)b, reason, aux);
    }
    /// <summary>A deleted cell: its watchers are no longer told of it.</summary>
    internal static void CafcCell_DropWatchers(CafcCell* cell)
    {
        lock (s_cellWatchers)
            s_cellWatchers.Remove((System.IntPtr)cell);
    }
}

internal unsafe partial class Module1
{
    // The CString each cell hands out for its name, by cell.
    static readonly Dictionary<IntPtr, IntPtr> s_cellNames = new Dictionary<IntPtr, IntPtr>();

    /// <summary>CafcCell::GetName: the cell's string as a CString slot kept for the cell.</summary>
    internal static ATL.i* fdn(CafcCell* cell)
    {
        string value = CafcCell_GetString(cell) ?? "";
        lock (s_cellNames)
        {
            if (!s_cellNames.TryGetValue((IntPtr)cell, out IntPtr slot))
                s_cellNames[(IntPtr)cell] = slot = (IntPtr)@new(4);
            sbyte* current = (sbyte*)*(int*)slot;
            if (current == null || new string(current) != value)
                CString_Set((void*)slot, value);
            return (ATL.i*)slot;
        }
    }
}
