// Stands in for the native host application: the rows of the channel grid, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell (+24 the flags, +28 the items, +32 the count) of CjmGridRow.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmGridRowCollection
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
    [FieldOffset(24)] public uint m_nFlags;
}
