// Stands in for the native host application: the trigger channels of an LA setup (async/sync or custom).
using System;
using System.Runtime.InteropServices;

/// <summary>+0 the trigger channel cells (CafcColTriggerLineCells* of CjmTriggerChanGridCell).</summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public unsafe struct CjmTriggerChannelCells
{
    [FieldOffset(0)] internal int m_pCells;

    public CafcColTriggerLineCells* GetCells()
    {
        return (CafcColTriggerLineCells*)m_pCells;
    }
}
