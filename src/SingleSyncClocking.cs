/*
 * Wraps a native single synchronous clock as a managed ISingleSyncClocking. The constructor
 * registers four bridge cells (SUT clock rate, DDR status, LA max data rate and clock channel),
 * then builds two lists once: LASamplePoint wrappers for the native sample offsets and managed
 * copies of the clock channel names. Update maps each bridge to its own change event. DDR support
 * and the DDR value are read live from native cells on every access. CleanUp, which runs on
 * Dispose(true) or when construction fails, removes the bridges, clears the channel list and
 * disposes the sample point wrappers. After that, both list properties return null.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using ATL;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

internal class SingleSyncClocking : TpiProxyCell, ISingleSyncClocking
{
    protected unsafe CjmSingleSyncClock* m_pSingleSyncClock = null;
    protected LASetup m_pLASetup = null;
    protected unsafe CnetmAfcBridgeCell* m_pSUTClockRateBridge = null;
    protected unsafe CnetmAfcBridgeCell* m_pDDRStatusBridge = null;
    protected unsafe CnetmAfcBridgeCell* m_pLAMaxDataRateBridge = null;
    protected unsafe CnetmAfcBridgeCell* m_pClockChannelBridge = null;
    /// <summary>
    /// Filled once by InitSamplePoints. The LASamplePoint objects are owned here and disposed in
    /// ClearSamplePoints.
    /// </summary>
    protected List<ISamplePoint> m_pSamplePoints = null;
    protected IChannelGrid m_pChannelGrid = null;
    /// <summary>
    /// Holds managed string copies made by InitClocksList, so the names do not depend on the native
    /// buffers after construction.
    /// </summary>
    protected List<string> m_pClockChannels = null;
    protected unsafe CafcUndoContext* m_pAFCUndoContext = null;

    // -----------------------------------------------------------------------
    public unsafe SingleSyncClocking(CjmSingleSyncClock* p_SingleSyncClock, LASetup p_LASetup)
    {
        // Init nulls
        m_pSingleSyncClock = p_SingleSyncClock;
        m_pLASetup = p_LASetup;
        m_pSUTClockRateBridge = null;
        m_pDDRStatusBridge = null;
        m_pLAMaxDataRateBridge = null;
        m_pClockChannelBridge = null;
        m_pSamplePoints = null;
        m_pChannelGrid = null;
        m_pClockChannels = null;
        m_pAFCUndoContext = null;

        // If any step throws, CleanUp undoes the partial setup before the exception is rethrown.
        try
        {
            UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;

            m_pAFCUndoContext = pUndoRedo.UndoContext;

            m_pSUTClockRateBridge = AddBridgeCell((CafcCell*)m_pSingleSyncClock->RAfxGet_m_pSUTClockRate());
            m_pDDRStatusBridge = AddBridgeCell((CafcCell*)m_pSingleSyncClock->RAfxGet_m_pDDRStatus());
            m_pLAMaxDataRateBridge = AddBridgeCell((CafcCell*)m_pSingleSyncClock->RAfxGet_m_pLAMaxDataRate());
            m_pClockChannelBridge = AddBridgeCell((CafcCell*)m_pSingleSyncClock->RAfxGet_m_pClockChannel());

            // The bridges are registered before the two lists are built. A throw while building
            // the lists still reaches CleanUp, which also disposes any sample points already
            // added.
            InitSamplePoints();
            m_pChannelGrid = m_pLASetup.ChannelGridObject;
            InitClocksList();
        }
        catch
        {
            CleanUp();
            throw;
        }
    }

    // -----------------------------------------------------------------------
    public unsafe void CleanUp()
    {
        RemoveBridgeCell(m_pSUTClockRateBridge);
        RemoveBridgeCell(m_pDDRStatusBridge);
        RemoveBridgeCell(m_pLAMaxDataRateBridge);
        RemoveBridgeCell(m_pClockChannelBridge);

        m_pSUTClockRateBridge = null;
        m_pDDRStatusBridge = null;
        m_pLAMaxDataRateBridge = null;
        m_pClockChannelBridge = null;

        if (m_pClockChannels != null)
        {
            m_pClockChannels.Clear();
            m_pClockChannels = null;
        }

        // Sample points are disposed last, after the bridges are removed and the channel list is
        // released.
        ClearSamplePoints();
    }
    
    // -----------------------------------------------------------------------
    public virtual List<string> AvailableClocks
    {
        get
        {
            // Returns the internal list itself, not a copy, so changes made by callers are visible
            // here. It is null after CleanUp.
            return m_pClockChannels;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual List<ISamplePoint> SamplePoints
    {
        get
        {
            return m_pSamplePoints;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe bool IsDDRSupported
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // This reads the DDR status info cell, which says whether DDR is offered. DDR below
            // reads the separate DDR status cell for the current value. Any nonzero value counts
            // as true.
            return m_pSingleSyncClock->RAfxGet_m_pDDRStatusInfo()->Boolean.AfxCCached() != 0;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe bool DDR
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_pSingleSyncClock->RAfxGet_m_pDDRStatus()->AfxGetBooleanCellValue() != 0;
        }
    }

    // -----------------------------------------------------------------------
    public override unsafe void Update(CnetmAfcBridgeCell* pBridgeCell)
    {
        // The pointer is compared against each stored bridge in turn, and only the first match
        // raises its event; an unknown bridge raises nothing.
        if (pBridgeCell == m_pSUTClockRateBridge)
        {
            raise_SUTClockRateChanged(this, null);
        }
        else if (pBridgeCell == m_pDDRStatusBridge)
        {
            raise_DDRChanged(this, null);
        }
        else if (pBridgeCell == m_pLAMaxDataRateBridge)
        {
            raise_LAMaxDataRateChanged(this, null);
        }
        else if (pBridgeCell == m_pClockChannelBridge)
        {
            raise_ClockChanged(this, null);
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler DDRChanged;
    
    public virtual void raise_DDRChanged(object sender, EventArgs ea)
    {
        DDRChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler SUTClockRateChanged;
    
    public virtual void raise_SUTClockRateChanged(object sender, EventArgs ea)
    {
        SUTClockRateChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler LAMaxDataRateChanged;
    
    public virtual void raise_LAMaxDataRateChanged(object sender, EventArgs ea)
    {
        LAMaxDataRateChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler ClockChanged;
    
    public virtual void raise_ClockChanged(object sender, EventArgs ea)
    {
        ClockChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    private unsafe void InitSamplePoints()
    {
        // The null guard makes a second call a no-op, so the existing wrappers are never rebuilt
        // or duplicated.
        if (m_pSamplePoints == null)
        {
            m_pSamplePoints = new List<ISamplePoint>();
            CjmSingleSyncSamplePts* pSPArray = m_pSingleSyncClock->M_sampleOffset;

            // The count comes from the native array. With a count of 0 the list is empty but not
            // null.
            int nSize = pSPArray->AfxCCached();

            for (int i = 0; i < nSize; i++)
            {
                // Each native sample point is wrapped in index order; for example, a count of 3
                // wraps indices 0, 1 and 2.
                CjmUISamplePoint* pUISP = pSPArray->AfxCPSingleSyncSamplePts(i);
                LASamplePoint pSP = new LASamplePoint(pUISP, m_pLASetup);
                m_pSamplePoints.Add(pSP);
            }
        }
    }

    private void ClearSamplePoints()
    {
        if (m_pSamplePoints != null)
        {
            // Elements are disposed through `as IDisposable`, so any element that does not
            // implement it is skipped rather than causing a throw.
            for(int i = 0; i < m_pSamplePoints.Count; i++)
            {
                (m_pSamplePoints[i] as IDisposable)?.Dispose();
            }
            m_pSamplePoints.Clear();
            m_pSamplePoints = null;
        }
    }
    
    // -----------------------------------------------------------------------
    private unsafe void InitClocksList()
    {
        if (m_pClockChannels == null)
        {
            // This takes the address of the array embedded in the native clock, so nothing is
            // copied at this point.
            CStringArray* pStrArr = &m_pSingleSyncClock->M_clockChannelArray;
            
            int iSize = pStrArr->GetCount();
            m_pClockChannels = new List<string>();
            int nClocks = 0;
            
            while (nClocks < iSize)
            {
                // new string(char*) copies the characters into a managed string, which is why the
                // list stays valid independently of the native array.
                string pszClockName = new string(pStrArr->GetAt(nClocks).GetString());
                
                m_pClockChannels.Add(pszClockName);
                nClocks++;
            }
        }
    }

    // -----------------------------------------------------------------------
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        // The disposing branch runs CleanUp and then always reaches base.Dispose(true) through
        // finally. The finalizer path skips managed cleanup.
        if (bDisposing)
        {
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
