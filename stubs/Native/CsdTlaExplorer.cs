// Stands in for the native host application: the explorer view that lists the data sources and windows of the system.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +116 the cell the managed explorer is registered under (read by the bridge); the stand-in keeps
/// +0 the number of full updates, +4 whether its plug-in object cache is filled, +8 whether a
/// data-set notifier is open.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
public unsafe struct CsdTlaExplorer
{
    [FieldOffset(0)] internal int m_updateCount;
    [FieldOffset(4)] internal int m_plugInCacheValid;
    [FieldOffset(8)] internal int m_notifierOpen;
    [FieldOffset(116)] internal CafcCell m_cell;
}

internal unsafe partial class Module1
{
    /// <summary>Drops the explorer's cached plug-in objects; they are rebuilt on the next update.</summary>
    internal static void RemovePlugInObjectCache(CsdTlaExplorer* explorer)
    {
        if (explorer != null)
            explorer->m_plugInCacheValid = 0;
    }

    /// <summary>Closes the data-set notifier the explorer had open.</summary>
    internal static void CloseNotifier(CsdTlaExplorer* explorer)
    {
        if (explorer != null)
            explorer->m_notifierOpen = 0;
    }

    /// <summary>Rebuilds the whole explorer tree, refilling the plug-in object cache.</summary>
    internal static void UpdateAll(CsdTlaExplorer* explorer)
    {
        if (explorer == null)
            return;
        explorer->m_updateCount++;
        explorer->m_plugInCacheValid = 1;
    }
}
