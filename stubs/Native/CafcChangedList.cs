// Stands in for the native host application: the list of cells changed by one transaction, and the sub-cells a cell registers.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    // The sub-cells each cell has registered, in order.
    static readonly Dictionary<IntPtr, List<IntPtr>> s_subCells = new Dictionary<IntPtr, List<IntPtr>>();
    // The cells each changed list holds.
    static readonly Dictionary<IntPtr, List<IntPtr>> s_changedLists = new Dictionary<IntPtr, List<IntPtr>>();

    /// <summary>CafcCell::RegisterCell: the sub-cell becomes part of the cell (once).</summary>
    internal static void fen(CafcCell* self, CafcCell* subCell)
    {
        lock (s_subCells)
        {
            if (!s_subCells.TryGetValue((IntPtr)self, out List<IntPtr> list))
                s_subCells[(IntPtr)self] = list = new List<IntPtr>();
            if (!list.Contains((IntPtr)subCell))
                list.Add((IntPtr)subCell);
        }
    }

    /// <summary>CafcChangedList::Find: the cell when the list holds it, otherwise null.</summary>
    internal static CafcCell* fem(CafcChangedList* list, CafcCell* cell)
    {
        lock (s_changedLists)
        {
            if (s_changedLists.TryGetValue((IntPtr)list, out List<IntPtr> cells) && cells.Contains((IntPtr)cell))
                return cell;
            return null;
        }
    }
}
