// Stands in for the native host application: a row of the channel grid.
using System;
using System.Runtime.InteropServices;

/// <summary>A cell: +0 the CafcCell header, +24 the row's ID, +40 the row's cells (CjmGridCellArray*).</summary>
[StructLayout(LayoutKind.Explicit, Size = 44)]
public unsafe struct CjmGridRow
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] public _GUID m_TrigGuid;
    [FieldOffset(40)] internal int m_pCells;
}
