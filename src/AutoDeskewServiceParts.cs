/*
 * Manages bus-deskew services and their handles. AutoDeskewService starts and stops the host's
 * data-valid-window and setup/hold analyses. Every start or stop first calls LinkAfc, which
 * attaches bridge cells to the analysis manager and its completed, stopped and error cells. A
 * non-OK start status becomes an exception. The handle factory hands out process-wide integer
 * handles, which both the service and AutoDeskewServiceService use to track instances.
 */
using System;
using System.Collections;
using System.Threading;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using static Module1;

internal partial class AutoDeskewService
{
    #region Constructor / Destructor
    /// <summary>
    /// A further service made by AutoDeskewServiceService.CreateService, known by its handle.
    /// </summary>
    public AutoDeskewService(ValueType bdsHandle)
        : this()
    {
        m_bdsHandle = bdsHandle;
    }
    #endregion // Constructor / Destructor

    #region Class Data
    private bool m_isValid;
    private ArrayList m_unitTests = new ArrayList();
    #endregion // Class Data

    #region Public Members
    /// <summary>
    /// The handle of this service; the default service (made without one) takes the next handle
    /// the first time it is asked.
    /// </summary>
    public virtual object BDSHandle
    {
        get
        {
            if (m_bdsHandle == null)
            {
                // A service built without a handle takes one here, on first read, so its number
                // reflects when it was first asked for, not when it was built.
                m_bdsHandle = BusDeskewServiceHandleFactory.NextHandle();
            }
            return m_bdsHandle;
        }
    }
    #endregion // Public Members

    #region Private Members
    /// <summary>
    /// The host's analysis manager, which runs the data-valid-window (DVW) and setup/hold (SHV)
    /// analyses; the completed, stopped and error cells are watched from the first start on.
    /// </summary>
    protected unsafe CnetmAfcAnalysisManagerCell* GetAutoDeskewMgr()
    {
        return GblAnalysisManager();
    }

    /// <summary>
    /// Each bridge is added only while its field is null, so repeated calls add each cell once;
    /// validity is likewise reported once.
    /// </summary>
    protected unsafe void LinkAfc()
    {
        CnetmAfcAnalysisManagerCell* mgr = GetAutoDeskewMgr();
        if (m_AutoDeskewBridge == null)
            m_AutoDeskewBridge = AddBridgeCell((CafcCell*)mgr);
        if (m_AutoDeskewAnalysisCompleted == null)
            m_AutoDeskewAnalysisCompleted = AddBridgeCell(CnetmAfcAnalysisManagerCell_CompletedCell(mgr));
        if (m_AutoDeskewAnalysisStopped == null)
            m_AutoDeskewAnalysisStopped = AddBridgeCell(CnetmAfcAnalysisManagerCell_StoppedCell(mgr));
        if (m_AutoDeskewAnalysisError == null)
            m_AutoDeskewAnalysisError = AddBridgeCell(CnetmAfcAnalysisManagerCell_ErrorCell(mgr));
        if (!m_isValid)
        {
            m_isValid = true;
            SetIsValid(true);
        }
    }

    protected unsafe void OnStartDVWA(bool isInfiniteRun)
    {
        LinkAfc();
        // The native call takes an int flag, so true is passed as 1 and false as 0.
        JmAutoDeskewStatus status = CnetmAfcAnalysisManagerCell_StartDVWA(GetAutoDeskewMgr(), isInfiniteRun ? 1 : 0);
        if (status != JmAutoDeskewStatus.AutoDeskewOK)
        {
            ThrowAutoDeskewException(status, "The data valid window analysis could not be started.");
        }
    }

    protected unsafe void OnStopDVWA()
    {
        LinkAfc();
        CnetmAfcAnalysisManagerCell_StopAnalysis(GetAutoDeskewMgr(), DvwShvFlagEnum.DVW_FLAG);
    }

    protected unsafe void OnStopSHVA()
    {
        LinkAfc();
        CnetmAfcAnalysisManagerCell_StopAnalysis(GetAutoDeskewMgr(), DvwShvFlagEnum.SHV_FLAG);
    }

    /// <summary>
    /// Only a hardware problem maps to Internal; every other status, OK included, maps to Unknown.
    /// </summary>
    protected BusServiceExceptionReason AutoDeskewStatusToBusServiceExceptionReason(JmAutoDeskewStatus status)
    {
        switch (status)
        {
            case JmAutoDeskewStatus.AutoDeskewProblemWithHardware:
                return BusServiceExceptionReason.Internal;
            default:
                return BusServiceExceptionReason.Unknown;
        }
    }

    protected void RegisterUnitTest(UnitTest test)
    {
        // Null tests and tests already present, as judged by the list's Equals check, are ignored.
        if (test != null && !m_unitTests.Contains(test))
        {
            m_unitTests.Add(test);
        }
    }
    #endregion // Private Members
}

public partial class BusDeskewServiceHandleFactory
{
    private static int s_lastHandle;

    /// <summary>A new handle for each service, unique in the process.</summary>
    public static ValueType NextHandle()
    {
        // Interlocked.Increment keeps concurrent callers from sharing a value: the first handles
        // are 1, 2, 3. The int is boxed, so the result is never null.
        return Interlocked.Increment(ref s_lastHandle);
    }
}

internal partial class AutoDeskewServiceService
{
    public AutoDeskewServiceService()
    {
        m_bdsList = new ArrayList();
        m_orphanDisposer = new OrphanDisposer();
        // The default service is added lazily, on the first CreateService.
        m_addedDefaultService = false;
        SetIsValid(true);
    }
}
