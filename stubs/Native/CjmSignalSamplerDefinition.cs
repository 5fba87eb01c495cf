// Stands in for the native host application: the signal sampler (setup/hold) definition of an LA instrument.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header (its value is the data time run; 0 when none), +24 the channel
/// sampling (CjmSignalSamplerChannelSampling*, 0 when none), +28 the root of the channel tree
/// (CjmSignalSamplerTreeNode*), +32 the threshold buttons (a CafcArrayCell of CafcCell, each
/// cell's string the button text), +36 the threshold presets (CtmAppPresets*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmSignalSamplerDefinition
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pChannelSampling;
    [FieldOffset(28)] internal int m_pRootNode;
    [FieldOffset(32)] internal int m_pThresholdButtons;
    [FieldOffset(36)] internal int m_pAppPresets;

    public CjmSignalSamplerChannelSampling* GetChannelSampling()
    {
        return (CjmSignalSamplerChannelSampling*)m_pChannelSampling;
    }

    public long GetDataTimeRun()
    {
        return m_cell.m_value;
    }

    public CjmSignalSamplerTreeNode* GetRootNode()
    {
        return (CjmSignalSamplerTreeNode*)m_pRootNode;
    }

    public CafcArrayCell* GetThresholdButtons()
    {
        return (CafcArrayCell*)m_pThresholdButtons;
    }

    public CtmAppPresets* GetAppPresets()
    {
        return (CtmAppPresets*)m_pAppPresets;
    }
}

/// <summary>The clock edges a sampler diagram is drawn for.</summary>
public enum JmClockEdges
{
    JmClockEdgeNone = 0,
    JmClockEdgeRising = 1,
    JmClockEdgeFalling = 2,
    JmClockEdgeBoth = 3,
}

internal unsafe partial class Module1
{
    /// <summary>Sets the state bits of a tree node; its watchers are told with the bits that changed as the hint.</summary>
    internal static void CjmSignalSamplerTreeNode_SetState(CjmSignalSamplerTreeNode* node, int state)
    {
        CafcCell* cell = (CafcCell*)node;
        int old = (int)cell->m_value;
        if (old == state)
            return;
        cell->m_value = state;
        CafcCell_NotifyWatchers(cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT, (uint)(old ^ state));
    }
}
