// Stands in for the native host application: the list of cells changed by one transaction, and the registration of a cell's sub-cells.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    // The cells each changed list holds.
    static readonly Dictionary<IntPtr, List<IntPtr>> s_changedLists = new Dictionary<IntPtr, List<IntPtr>>();

    /// <summary>CafcCell::RegisterCell: nothing to keep here, a stand-in sub-cell tells its own watchers of its changes.</summary>
    internal static void fen(CafcCell* self, CafcCell* subCell)
    {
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
