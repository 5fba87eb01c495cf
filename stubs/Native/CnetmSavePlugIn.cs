// Stands in for the native host application: the save cells that store and load the plug-ins with a system file.
using System.Runtime.InteropServices;

/// <summary>The plug-ins' types: +4 the save-info array whose plug-ins it stores or loads.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CnetmSavePlugIn
{
    [FieldOffset(4)] internal int m_pSaveInfos;
}

/// <summary>The plug-ins' states: +4 the save-info array.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CnetmSavePlugInState
{
    [FieldOffset(4)] internal int m_pSaveInfos;
}

/// <summary>The plug-ins' data: +4 the save-info array.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CnetmSavePlugInData
{
    [FieldOffset(4)] internal int m_pSaveInfos;
}
