// Stands in for the native host application: the auto-deskew object of an LA instrument and its analysis.
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Kept as 32-bit pointers: +0 the analysis (CjmAutoDeskewAnalysis), +4 the group card to deskew,
/// +8 the capture group card (what was deskewed), +12..+28 the five undo notifier cells (range
/// setup ticks, range hold ticks, quality, custom config name, custom setup name), +32 the
/// standardization (BORG) cell, whose value is non-zero while the module is standardized.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct CjmAutoDeskew
{
    [FieldOffset(0)] internal int m_pAnalysis;
    [FieldOffset(4)] internal int m_pGroupCard;
    [FieldOffset(8)] internal int m_pCaptureGroupCard;
    [FieldOffset(12)] internal int m_pRangeSetupTicksNotifier;
    [FieldOffset(16)] internal int m_pRangeHoldTicksNotifier;
    [FieldOffset(20)] internal int m_pQualityNotifier;
    [FieldOffset(24)] internal int m_pCustomConfigNameNotifier;
    [FieldOffset(28)] internal int m_pCustomSetupNameNotifier;
    [FieldOffset(32)] internal int m_pBorgCell;

    public CjmGroupCard* pJmAfcGroupCard => (CjmGroupCard*)m_pGroupCard;
    public CjmGroupCard* pJmAfcCaptureGroupCard => (CjmGroupCard*)m_pCaptureGroupCard;
    public CafcCell* pDVWARangeSetupTicksNotifier => (CafcCell*)m_pRangeSetupTicksNotifier;
    public CafcCell* pDVWARangeHoldTicksNotifier => (CafcCell*)m_pRangeHoldTicksNotifier;
    public CafcCell* pDVWAQualityNotifier => (CafcCell*)m_pQualityNotifier;
    public CafcCell* pCustomDeskewConfigNameNotifier => (CafcCell*)m_pCustomConfigNameNotifier;
    public CafcCell* pCustomDeskewSetupNameNotifier => (CafcCell*)m_pCustomSetupNameNotifier;
}

/// <summary>
/// The deskew analysis: +0 the completed cell, +4 the stopped cell, +8 the error cell (each told
/// when the analysis ends that way), +12 non-zero while the analysis runs.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public unsafe struct CjmAutoDeskewAnalysis
{
    [FieldOffset(0)] internal int m_pCompleted;
    [FieldOffset(4)] internal int m_pStopped;
    [FieldOffset(8)] internal int m_pError;
    [FieldOffset(12)] internal int m_bRunning;

    public CafcCell* pAutoDeskewAnalysisCompleted => (CafcCell*)m_pCompleted;
    public CafcCell* pAutoDeskewAnalysisStopped => (CafcCell*)m_pStopped;
    public CafcCell* pAutoDeskewAnalysisError => (CafcCell*)m_pError;
}

internal unsafe partial class Module1
{
    // The hardware channels the acquisition hardware can deskew, by name.
    static readonly HashSet<string> s_deskewHardwareChannels = new HashSet<string>();

    /// <summary>An auto-deskew object with its cells; the group cards are given by the host.</summary>
    internal static CjmAutoDeskew* NewCjmAutoDeskew(CjmGroupCard* groupCard, CjmGroupCard* captureGroupCard)
    {
        CjmAutoDeskew* d = NativeNew<CjmAutoDeskew>();
        CjmAutoDeskewAnalysis* a = NativeNew<CjmAutoDeskewAnalysis>();
        a->m_pCompleted = (int)NewCell(0);
        a->m_pStopped = (int)NewCell(0);
        a->m_pError = (int)NewCell(0);
        d->m_pAnalysis = (int)a;
        d->m_pGroupCard = (int)groupCard;
        d->m_pCaptureGroupCard = (int)captureGroupCard;
        d->m_pRangeSetupTicksNotifier = (int)NewCell(0);
        d->m_pRangeHoldTicksNotifier = (int)NewCell(0);
        d->m_pQualityNotifier = (int)NewCell(0);
        d->m_pCustomConfigNameNotifier = (int)NewCell(0);
        d->m_pCustomSetupNameNotifier = (int)NewCell(0);
        d->m_pBorgCell = (int)NewCell(0);
        return d;
    }

    /// <summary>The analysis of the auto-deskew object.</summary>
    internal static CjmAutoDeskewAnalysis* gft(CjmAutoDeskew* self)
    {
        return (CjmAutoDeskewAnalysis*)self->m_pAnalysis;
    }

    /// <summary>Starts the data-valid-window analysis.</summary>
    internal static JmAutoDeskewStatus gew(CjmAutoDeskew* self)
    {
        CjmAutoDeskewAnalysis* a = gft(self);
        a->m_bRunning = 1;
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>Ends the running analysis the given way (completed, stopped or error) and tells that cell's watchers.</summary>
    internal static void CjmAutoDeskew_EndAnalysis(CjmAutoDeskew* self, CafcCell* endCell)
    {
        CjmAutoDeskewAnalysis* a = gft(self);
        a->m_bRunning = 0;
        CafcCell_SetValue(endCell, CafcCell_GetValue(endCell) + 1);
    }

    /// <summary>Non-zero while the module is standardized (BORG).</summary>
    internal static int CjmAutoDeskew_IsBorg(CjmAutoDeskew* self)
    {
        return (int)CafcCell_GetValue((CafcCell*)self->m_pBorgCell);
    }

    /// <summary>Non-zero when the hardware channel of that name can be deskewed.</summary>
    internal static int gel(sbyte* hwName)
    {
        if (hwName == null)
            return 0;
        string name = new string(hwName);
        lock (s_deskewHardwareChannels)
            return s_deskewHardwareChannels.Contains(name) ? 1 : 0;
    }
}
