// Stands in for the native host application: the trigger channel cells of a trigger column, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell of CjmTriggerChanGridCell; +24 the array's flags (16: rebuilt as a whole).</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CafcColTriggerLineCells
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
    [FieldOffset(24)] public uint m_nFlags;
}
