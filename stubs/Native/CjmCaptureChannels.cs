// Stands in for the native host application: the capture channels of an LA setup.
using System;
using System.Runtime.InteropServices;

/// <summary>+0 the capture channel cells (CjmChannelGridCellArray* of CjmCaptureGridCell).</summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public unsafe struct CjmCaptureChannels
{
    [FieldOffset(0)] internal int m_pCells;

    public CjmChannelGridCellArray* GetCells()
    {
        return (CjmChannelGridCellArray*)m_pCells;
    }
}
