// Stands in for the native host application: the channel cells of a channel set, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell of channel grid cells; +24 the array's flags, read as bit flags.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmChannelGridCellArray
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
    [FieldOffset(24)] public CafcArrayBitFlags bitFlags;
}
