// Stands in for the native host application: a capture channel cell of the channel grid (a CjmChannelGridCell).
using System;
using System.Runtime.InteropServices;

/// <summary>A CjmChannelGridCell seen as a capture channel cell: +24 its ID.</summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public unsafe struct CjmCaptureGridCell
{
    [FieldOffset(24)] public _GUID __id;
}
