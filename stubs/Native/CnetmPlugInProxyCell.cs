// Stands in for the native host application: the plug-in proxy cells the bridge maps to its managed plug-in wrappers.
using System.Runtime.InteropServices;

/// <summary>
/// Native half of a managed plug-in wrapper. It starts with the AFC cell header, so it is also the
/// key under which CellMapper finds the wrapper; +176 is the embedded state cell.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 200)]
public unsafe struct CnetmPlugInProxyCell
{
    [FieldOffset(0)] internal CafcCell m_header;
}

[StructLayout(LayoutKind.Explicit, Size = 292)]
public unsafe struct CnetmPlugIn
{
    [FieldOffset(0)] internal CnetmPlugInProxyCell m_proxyCell;
}

[StructLayout(LayoutKind.Explicit, Size = 292)]
public unsafe struct CnetmDataSourcePlugIn
{
    [FieldOffset(0)] internal CnetmPlugIn m_plugIn;
}

[StructLayout(LayoutKind.Explicit, Size = 292)]
public unsafe struct CnetmAcquisitionPlugIn
{
    [FieldOffset(0)] internal CnetmDataSourcePlugIn m_dataSource;
}

[StructLayout(LayoutKind.Explicit, Size = 200)]
public unsafe struct CnetmPlugInDetailedStatus
{
    [FieldOffset(0)] internal CnetmPlugInProxyCell m_proxyCell;
}
