// Stands in for the native host application: the native half of the plug-in manager and its run-control cell.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// +120 the array of plug-in save infos read from the system file; the stand-in keeps +4 the
/// run-control cell.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
public unsafe struct CnetmPlugInManager
{
    [FieldOffset(4)] internal CnetmPlugInRunControl* m_pRunControl;
    [FieldOffset(120)] internal int m_pSaveInfos;
}

/// <summary>
/// The run-control cell of the plug-in manager; it starts with a cell header, so it can be used as
/// a CafcCell* key. +24 the GCHandle of the managed PlugInRunControl it is tagged with.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CnetmPlugInRunControl
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal IntPtr m_managedTag;

    /// <summary>The managed run controller the manager's run-control cell is tagged with.</summary>
    internal static object GetManagedInstanceTag(CnetmPlugInManager* manager)
    {
        if (manager == null || manager->m_pRunControl == null || manager->m_pRunControl->m_managedTag == IntPtr.Zero)
            return null;
        return GCHandle.FromIntPtr(manager->m_pRunControl->m_managedTag).Target;
    }
}

internal unsafe partial class Module1
{
    static CnetmPlugInManager* s_plugInManager;
    static CsmSystemModel* s_plugInManagerSystem;

    /// <summary>Run-state passes the plug-in run control asked the system run control for.</summary>
    internal static readonly List<IntPtr> s_processRunStateRequests = new List<IntPtr>();

    /// <summary>
    /// The application's plug-in manager (native half), made on first use like the host does in
    /// its start-up: its run-control cell is tagged with the managed run controller, which drives
    /// the current system model's run control. A host that has moved to another system model gets a
    /// manager of its own, whose run control drives that model's run.
    /// </summary>
    internal static CnetmPlugInManager* GblPlugInManager()
    {
        CsmSystemModel* system = AfxGetModuleState()->m_pCurrentSystemModel;
        if (s_plugInManager == null || s_plugInManagerSystem != system)
        {
            CnetmPlugInManager* manager = NativeNew<CnetmPlugInManager>();
            CnetmPlugInRunControl* runControl = NativeNew<CnetmPlugInRunControl>();
            manager->m_pRunControl = runControl;
            PlugInRunControl controller = new PlugInRunControl(runControl, system != null ? system->RunControl() : null);
            runControl->m_managedTag = GCHandle.ToIntPtr(GCHandle.Alloc(controller));
            s_plugInManager = manager;
            s_plugInManagerSystem = system;
        }
        return s_plugInManager;
    }

    /// <summary>
    /// The system run control re-evaluates its state (the plug-ins may now be ready or complete):
    /// the request is kept and the run control's watchers are told.
    /// </summary>
    internal static void CsmRunControl_ProcessRunState(CsmRunControl* runControl)
    {
        lock (s_processRunStateRequests)
        {
            s_processRunStateRequests.Add((IntPtr)runControl);
        }
        CafcCell_NotifyWatchers((CafcCell*)runControl, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
