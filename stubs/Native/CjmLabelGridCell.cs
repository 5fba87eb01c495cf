// Stands in for the native host application: a label cell of the channel grid (a header).
using System;
using System.Runtime.InteropServices;

/// <summary>A grid cell (laid out as CjmGridCell) whose header string is the label.</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CjmLabelGridCell
{
    [FieldOffset(0)] internal CjmGridCell m_gridCell;
}
