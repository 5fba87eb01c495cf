// Stands in for the native host application: a sample point of the LA signal sampler.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Five cells: +0 the state (its value a SamplePointState), +24 the setup and hold time enable
/// (its watchers are told with bit 0 when the time changes), +48 the clock edge (an
/// LAClockEdgeType), +72 the edge position (an LAClockEdgePos), +96 the PQV bus form type; +120 the
/// setup time and +128 the hold time (ps); +136 the fuzzband channels (a CafcArrayCell of
/// CjmChannelGridCell).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 140)]
public unsafe struct CjmUISamplePoint
{
    [FieldOffset(0)] internal CafcCell m_state;
    [FieldOffset(24)] internal CafcCell m_setupHold;
    [FieldOffset(48)] internal CafcCell m_clockEdge;
    [FieldOffset(72)] internal CafcCell m_clockEdgePosition;
    [FieldOffset(96)] internal CafcCell m_busformType;
    [FieldOffset(120)] internal long m_setupTime;
    [FieldOffset(128)] internal long m_holdTime;
    [FieldOffset(136)] internal int m_pFuzzbandChannels;
}

internal unsafe partial class Module1
{
    internal static long CjmUISamplePoint_GetSetupTime(CjmUISamplePoint* self)
    {
        return self->m_setupTime;
    }

    internal static long CjmUISamplePoint_GetHoldTime(CjmUISamplePoint* self)
    {
        return self->m_holdTime;
    }

    internal static CafcArrayCell* CjmUISamplePoint_GetFuzzbandChannels(CjmUISamplePoint* self)
    {
        return (CafcArrayCell*)self->m_pFuzzbandChannels;
    }

    internal static void CjmUISamplePoint_SetState(CjmUISamplePoint* self, int state)
    {
        CafcCell_SetValue(&self->m_state, state);
    }

    /// <summary>Stores the times; the setup/hold cell's watchers are told with hint bit 0 when they changed.</summary>
    internal static void CjmUISamplePoint_SetSetupHoldTime(CjmUISamplePoint* self, long setupTime, long holdTime)
    {
        if (self->m_setupTime == setupTime && self->m_holdTime == holdTime)
            return;
        System.IntPtr p = (System.IntPtr)self;
        long setupBefore = self->m_setupTime, holdBefore = self->m_holdTime;
        self->m_setupTime = setupTime;
        self->m_holdTime = holdTime;
        GblRecordEdit(() => CjmUISamplePoint_SetSetupHoldTime((CjmUISamplePoint*)p, setupBefore, holdBefore),
            () => CjmUISamplePoint_SetSetupHoldTime((CjmUISamplePoint*)p, setupTime, holdTime));
        CafcCell_NotifyWatchers(&self->m_setupHold, AfcChangeReason.AFC_AFTER_FIELD_EDIT, 1u);
    }
}
