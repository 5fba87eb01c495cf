// Stands in for the native host application: the event kinds its system-model notifications carry.
using System;

internal static class TlaObjects
{
    /// <summary>
    /// Bits of the event mask a host notification delivers to a bridge cell (bridge+92); they lie
    /// above the AFC change reasons so the two never mix.
    /// </summary>
    [Flags]
    internal enum EventType
    {
        None = 0,
        ActiveWindowChanged = 0x100,
        SelectedInstrumentChanged = 0x200,
    }
}

internal unsafe partial class Module1
{
    static CafcCell* s_activeWindowCell;

    /// <summary>
    /// The host's active-data-window cell: its value is the active window's cell, and each change
    /// is announced with EventType.ActiveWindowChanged.
    /// </summary>
    internal static CafcCell* GblActiveWindowCell()
    {
        if (s_activeWindowCell == null)
            s_activeWindowCell = NewCell(0);
        return s_activeWindowCell;
    }

    /// <summary>Makes another window the active one and tells the watchers.</summary>
    internal static void GblSetActiveWindow(CafcCell* window)
    {
        CafcCell* cell = GblActiveWindowCell();
        cell->m_value = (int)window;
        CafcCell_NotifyWatchers(cell, (AfcChangeReason)TlaObjects.EventType.ActiveWindowChanged);
    }
}
