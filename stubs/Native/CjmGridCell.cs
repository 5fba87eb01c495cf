// Stands in for the native host application: a cell of the channel grid.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header (its string is the cell's text), +24 the cell's ID, +40 its row,
/// +44 its column.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CjmGridCell
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] public _GUID __id;
    [FieldOffset(40)] public int nRow;
    [FieldOffset(44)] public int nColumn;

    /// <summary>The header kind of the grid cells that are channel cells.</summary>
    internal const int KindChannel = 0x4347;
}
