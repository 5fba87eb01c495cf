// Stands in for the native host application: the native half of the plug-in manager, its run-control cell, and its saving and loading of the plug-ins with a system file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Zalrotor.LogicAnalyzer.PlugIn;

/// <summary>
/// +120 the array of plug-in save infos saved in or read from the system file; the stand-in keeps +4 the
/// run-control cell.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 124)]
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

    /// <summary>
    /// The host saves its plug-ins in a system file: a save info for each plug-in (its saved ID, its
    /// cell, and whether its data is saved), the save infos' records, then the plug-ins' types,
    /// states and data through the save cells, and the end marker.
    /// </summary>
    internal static void CnetmPlugInManager_SaveSystemFile(CnetmPlugInManager* manager, string path, SmSaveContent content)
    {
        CafcArrayCell* saveInfos = NativeNew<CafcArrayCell>();
        PlugInManager plugIns = NetRoot.PlugInManagerObject;
        foreach (IPlugIn plugIn in plugIns.GetAllPlugIns())
        {
            CnetmPlugInSaveInfo* info = NewPlugInSaveInfo(plugIn.GetType().Name + " " + (fcg(saveInfos) + 1), null, plugIns.GetProxyCell(plugIn));
            dzj(info, plugIn is ISaveData && content != SmSaveContent.sm_savecontent_none ? 1 : 0);
            CafcArrayCell_Add(saveInfos, info);
        }
        manager->m_pSaveInfos = (int)saveInfos;

        CafcArchive* archive = ConstructCafcArchive(NativeNew<CafcArchive>(), path, true);
        CafcArchive_WriteLength(archive, fcg(saveInfos));
        for (int n = 0; n < fcg(saveInfos); n++)
        {
            CnetmPlugInSaveInfo* info = (CnetmPlugInSaveInfo*)fcf(saveInfos, n);
            byte[] name = Encoding.UTF8.GetBytes(CnetmPlugInSaveInfo_GetName(info));
            CafcArchive_WriteLength(archive, name.Length);
            fixed (byte* bytes = name)
                CafcArchive_Write(archive, bytes, (uint)name.Length);
            CafcArchive_WriteLength(archive, dzj(info));
        }
        CnetmSavePlugIn* savePlugIn = NativeNew<CnetmSavePlugIn>();
        CnetmSavePlugInState* saveState = NativeNew<CnetmSavePlugInState>();
        CnetmSavePlugInData* saveData = NativeNew<CnetmSavePlugInData>();
        savePlugIn->m_pSaveInfos = saveState->m_pSaveInfos = saveData->m_pSaveInfos = (int)saveInfos;
        ean(savePlugIn, archive);
        ead(saveState, archive);
        dzw(saveData, archive);
        eae(saveState, archive);
        DestructCafcArchive(archive);
    }

    /// <summary>
    /// Reads the save infos of a system file: their records, then through the plug-in save cell
    /// the type of each.
    /// </summary>
    static CafcArrayCell* CnetmPlugInManager_ReadSaveInfos(CafcArchive* archive)
    {
        CafcArrayCell* saveInfos = NativeNew<CafcArrayCell>();
        long count = CafcArchive_ReadLength(archive);
        for (long n = 0; n < count; n++)
        {
            byte[] name = new byte[CafcArchive_ReadLength(archive)];
            CafcArchive_File(archive).Read(name, 0, name.Length);
            CnetmPlugInSaveInfo* info = NewPlugInSaveInfo(Encoding.UTF8.GetString(name), null, null);
            dzj(info, (int)CafcArchive_ReadLength(archive));
            CafcArrayCell_Add(saveInfos, info);
        }
        CnetmSavePlugIn* savePlugIn = NativeNew<CnetmSavePlugIn>();
        savePlugIn->m_pSaveInfos = (int)saveInfos;
        ean(savePlugIn, archive);
        return saveInfos;
    }

    /// <summary>
    /// The host loads the plug-ins of a system file: the save infos, the plug-ins re-created with
    /// their states, then each one's data handed over (dxl) up to the end marker.
    /// </summary>
    internal static void CnetmPlugInManager_LoadSystemFile(CnetmPlugInManager* manager, string path)
    {
        CafcArchive* archive = ConstructCafcArchive(NativeNew<CafcArchive>(), path, false);
        CafcArrayCell* saveInfos = CnetmPlugInManager_ReadSaveInfos(archive);
        manager->m_pSaveInfos = (int)saveInfos;
        CnetmSavePlugInState* saveState = NativeNew<CnetmSavePlugInState>();
        saveState->m_pSaveInfos = (int)saveInfos;
        ead(saveState, archive);
        dxl(manager, archive);
        CafcArchive_ReadLength(archive);
        DestructCafcArchive(archive);
    }

    /// <summary>
    /// The saved IDs of the plug-ins in a system file, of the given type (by its full name, as
    /// saved) or of any type; none when there is no such file.
    /// </summary>
    static List<string> CnetmPlugInManager_SavedIDs(string path, Type type)
    {
        List<string> ids = new List<string>();
        if (!File.Exists(path))
            return ids;
        CafcArchive* archive = ConstructCafcArchive(NativeNew<CafcArchive>(), path, false);
        CafcArrayCell* saveInfos = CnetmPlugInManager_ReadSaveInfos(archive);
        DestructCafcArchive(archive);
        for (int n = 0; n < fcg(saveInfos); n++)
        {
            CnetmPlugInSaveInfo* info = (CnetmPlugInSaveInfo*)fcf(saveInfos, n);
            string typeName = CnetmPlugInSaveInfo_GetTypeName(info);
            if (type == null || (typeName != null && typeName.Split(',')[0] == type.FullName))
                ids.Add(CnetmPlugInSaveInfo_GetName(info));
        }
        return ids;
    }
}
