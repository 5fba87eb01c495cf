// Stands in for the native host application: the record the system file keeps for each saved plug-in.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A composite cell: +120 the plug-in's proxy cell, +124 its window parameters (read by the
/// bridge); the stand-in keeps +128 the plug-in's user name and +132 its type name (native strings).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 136)]
public unsafe struct CnetmPlugInSaveInfo
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(120)] internal int m_pProxyCell;
    [FieldOffset(124)] internal int m_pWindowParams;
    [FieldOffset(128)] internal int m_lpszName;
    [FieldOffset(132)] internal int m_lpszTypeName;
}

internal unsafe partial class Module1
{
    // The save info's composite fields: whether the plug-in's data is saved, and whether it is saved with the model.
    internal const int bff = 1;
    internal const int bfg = 2;

    /// <summary>A save info for a plug-in instance, as the host makes one when it saves or loads it.</summary>
    internal static CnetmPlugInSaveInfo* NewPlugInSaveInfo(string name, string typeName, CnetmPlugInProxyCell* proxyCell)
    {
        CnetmPlugInSaveInfo* info = NativeNew<CnetmPlugInSaveInfo>();
        info->m_lpszName = (int)NativeString(name);
        info->m_lpszTypeName = (int)NativeString(typeName);
        info->m_pProxyCell = (int)proxyCell;
        return info;
    }

    internal static string CnetmPlugInSaveInfo_GetName(CnetmPlugInSaveInfo* info)
    {
        return info->m_lpszName != 0 ? new string((sbyte*)info->m_lpszName) : null;
    }

    internal static string CnetmPlugInSaveInfo_GetTypeName(CnetmPlugInSaveInfo* info)
    {
        return info->m_lpszTypeName != 0 ? new string((sbyte*)info->m_lpszTypeName) : null;
    }

    internal static void CnetmPlugInSaveInfo_SetTypeName(CnetmPlugInSaveInfo* info, string typeName)
    {
        info->m_lpszTypeName = (int)NativeString(typeName);
    }
}
