// Stands in for the native host application: the channel grid of an LA setup.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the rows (CjmGridRowCollection*), +4 the capture channels (CjmCaptureChannels*), +8 the input
/// channel cells (CjmChannelGridCellArray*), +12 the async/sync trigger channels and +16 the custom
/// trigger channels (CjmTriggerChannelCells*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CjmChannelGrid
{
    [FieldOffset(0)] internal int m_pRows;
    [FieldOffset(4)] internal int m_pCaptureChannels;
    [FieldOffset(8)] internal int m_pInputChannels;
    [FieldOffset(12)] internal int m_pAsyncSyncTrigChannels;
    [FieldOffset(16)] internal int m_pCustomTrigChannels;
}
