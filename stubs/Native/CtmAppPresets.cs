// Stands in for the native host application: the threshold presets of the application, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell of CafcCell: each cell's string is a preset name, its value the threshold (mV).</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CtmAppPresets
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
}
