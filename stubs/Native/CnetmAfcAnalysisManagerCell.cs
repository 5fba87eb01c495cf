// Stands in for the native host application: the analysis manager that runs the auto-deskew analyses (data valid window, setup/hold).
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +8 (the cell value) whether an analysis runs; the stand-in keeps +24 the DVW/SHV flag,
/// +28 the test-mode threshold flag, +32 whether the run is infinite, and +36/+40/+44 the
/// completed, stopped and error cells.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CnetmAfcAnalysisManagerCell
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal DvwShvFlagEnum m_dvwShvFlag;
    [FieldOffset(28)] internal int m_isTestModeThresholdEnabled;
    [FieldOffset(32)] internal int m_isInfiniteRun;
    [FieldOffset(36)] internal int m_pCompleted;
    [FieldOffset(40)] internal int m_pStopped;
    [FieldOffset(44)] internal int m_pError;
}

internal unsafe partial class Module1
{
    internal const int CnetmAfcAnalysisManagerCell_STATE_PRIORITY = 90;

    static CnetmAfcAnalysisManagerCell* s_analysisManager;

    internal static CnetmAfcAnalysisManagerCell* GblAnalysisManager()
    {
        if (s_analysisManager == null)
        {
            CnetmAfcAnalysisManagerCell* mgr = NativeNew<CnetmAfcAnalysisManagerCell>();
            mgr->m_pCompleted = (int)NewCell(0);
            mgr->m_pStopped = (int)NewCell(0);
            mgr->m_pError = (int)NewCell(0);
            s_analysisManager = mgr;
        }
        return s_analysisManager;
    }

    internal static DvwShvFlagEnum CnetmAfcAnalysisManagerCell_DVW_SHV_FLAG(CnetmAfcAnalysisManagerCell* mgr)
    {
        return mgr->m_dvwShvFlag;
    }

    internal static int CnetmAfcAnalysisManagerCell_get_IsTestModeThresholdEnabled(CnetmAfcAnalysisManagerCell* mgr)
    {
        return mgr->m_isTestModeThresholdEnabled;
    }

    internal static void CnetmAfcAnalysisManagerCell_put_IsTestModeThresholdEnabled(CnetmAfcAnalysisManagerCell* mgr, int value)
    {
        mgr->m_isTestModeThresholdEnabled = value;
    }

    internal static CafcCell* CnetmAfcAnalysisManagerCell_CompletedCell(CnetmAfcAnalysisManagerCell* mgr) { return (CafcCell*)mgr->m_pCompleted; }
    internal static CafcCell* CnetmAfcAnalysisManagerCell_StoppedCell(CnetmAfcAnalysisManagerCell* mgr) { return (CafcCell*)mgr->m_pStopped; }
    internal static CafcCell* CnetmAfcAnalysisManagerCell_ErrorCell(CnetmAfcAnalysisManagerCell* mgr) { return (CafcCell*)mgr->m_pError; }

    /// <summary>Starts the data valid window analysis; a running analysis must be stopped first.</summary>
    internal static JmAutoDeskewStatus CnetmAfcAnalysisManagerCell_StartDVWA(CnetmAfcAnalysisManagerCell* mgr, int isInfiniteRun)
    {
        if (mgr->m_cell.m_value != 0)
            return JmAutoDeskewStatus.AutoDeskewProblemWithHardware;
        mgr->m_dvwShvFlag = DvwShvFlagEnum.DVW_FLAG;
        mgr->m_isInfiniteRun = isInfiniteRun;
        CafcCell_SetValue(&mgr->m_cell, 1);
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>The user stops the running analysis of the given kind: the stopped cell tells its watchers.</summary>
    internal static void CnetmAfcAnalysisManagerCell_StopAnalysis(CnetmAfcAnalysisManagerCell* mgr, DvwShvFlagEnum kind)
    {
        if (mgr->m_cell.m_value == 0 || mgr->m_dvwShvFlag != kind)
            return;
        CafcCell_SetValue(&mgr->m_cell, 0);
        CafcCell_NotifyWatchers((CafcCell*)mgr->m_pStopped, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>The running analysis finishes (completed, or with an error): the matching cell tells its watchers.</summary>
    internal static void CnetmAfcAnalysisManagerCell_Finish(CnetmAfcAnalysisManagerCell* mgr, bool failed)
    {
        if (mgr->m_cell.m_value == 0)
            return;
        CafcCell_SetValue(&mgr->m_cell, 0);
        CafcCell_NotifyWatchers((CafcCell*)(failed ? mgr->m_pError : mgr->m_pCompleted), AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
