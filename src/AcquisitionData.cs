/*
 * Tracks whether an acquisition's instrument status can be read, driven by notifications that
 * arrive through native bridge cells. Update tells the three bridges apart by pointer: the
 * coherent bridge recomputes validity from the instrument's pod status, the suppression bridge
 * cycles validity off and on, and the time-skew bridge raises TimeOffsetChanged. The instrument
 * comes through a NativeInstRef, and once that reference yields no instrument, Update cleans the
 * object up. CleanUpBridgeCells detaches the reference and removes each bridge, and Dispose runs
 * cleanup before base disposal.
 */
using System;
using Zalrotor.LogicAnalyzer.Common;

abstract partial class AcquisitionData : TpiProxyCell, IAcquisitionData
{
    protected NativeInstRef m_instRef;
    /// <summary>
    /// Kept so CleanUpBridgeCells can detach the same handler from m_instRef.Removed.
    /// </summary>
    protected EventHandler m_instRefHandler;
    protected unsafe CnetmAfcBridgeCell* m_coherentBridge;
    protected unsafe CnetmAfcBridgeCell* m_instTimeskewBridge;
    protected unsafe CnetmAfcBridgeCell* m_suppressionBridge;
    protected OrphanDisposer m_RecordAccessDisposer = new OrphanDisposer();
    protected readonly object m_recordAccessLock = new object();
    private Zalrotor.LogicAnalyzer.Common.ObjectEventHandler _TimeOffsetChanged;

    public abstract IRecordAccess CreateRecordAccessObject();

    public delegate void SetTimeOffsetDelegate(decimal time);

    public unsafe AcquisitionData()
        : base(AFC_STATE_PRIORITY)
    {
        // If SetIsValid throws, constructed stays false and the finally disposes the base before
        // the exception leaves the constructor.
        bool constructed = false;
        try
        {
            SetIsValid(false);
            constructed = true;
        }
        finally
        {
            if (!constructed)
                base.Dispose(true);
        }
    }

    private void OnDispose()
    {
        CleanUp();
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // A notification that arrives after the object became garbage, or that carries no cell, is
        // dropped.
        if (IsGarbage || null == bridgeCell)
            return;

        CcmInstrument* pInst = m_instRef.GetInstrument();
        // A reference that has been cleaned up returns no instrument, so the acquisition is
        // cleaned up too.
        if (null == pInst)
        {
            CleanUp();
            return;
        }

        if (bridgeCell == m_coherentBridge)
        {
            bool isValid = VCM_MODULE_PROBE_STATUS_NOT_A_FLEX_PROCESSING_MODULE !=
                            pInst->m_modState.m_forecePodStatus;
            SetIsValid(isValid);
        }
        else if (bridgeCell == m_suppressionBridge)
        {
            // Only a valid object is cycled, and it ends valid again after passing through an
            // invalid state.
            if (IsValid)
            {
                SetIsValid(false);
                SetIsValid(true);
            }
        }
        else if (bridgeCell == m_instTimeskewBridge)
        {
            NetRoot.RaiseEvent(_TimeOffsetChanged
                , this
                , new ObjectEventArgs(this));
        }
    }

    /// <summary>
    /// Rechecks through the coherent path; after the instrument reference has cleaned itself up,
    /// GetInstrument returns null and this call ends in CleanUp.
    /// </summary>
    public unsafe void InstRefHandler(object sender, EventArgs e)
    {
        Update(m_coherentBridge);
    }

    #region IAcquisitionData Members

    public virtual decimal TimeOffset
    {
        get { return GetTimeOffset(); }
        set
        {
            // The new value is not stored here; it is boxed into an argument array and
            // OnSetTimeOffset is run through NetRoot.Dispatch.
            SetTimeOffsetDelegate del = OnSetTimeOffset;
            object[] args = { value };
            NetRoot.Dispatch(del, args);
        }
    }

    public virtual decimal CorrelationTimeOffset
    {
        get
        {
            // Offset relative to the system trigger: an offset of 5.0 with a trigger time of 2.0
            // gives 3.0.
            decimal dTime = TimeOffset;
            decimal trigTime = SystemTriggerTime;
            return dTime - trigTime;
        }
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual bool IsDataSetSupported(DataSetValue which)
    {
        // Only the time base data set is supported, and nothing is supported once the object is
        // garbage.
        return !IsGarbage && DataSetValue.TimeBase == which;
    }

    public virtual AcquisitionSummary TimebaseSummary()
    {
        return TimebaseSummary(DataSetValue.TimeBase);
    }

    public virtual event Zalrotor.LogicAnalyzer.Common.ObjectEventHandler TimeOffsetChanged
    {
        add { _TimeOffsetChanged += value; }
        remove { _TimeOffsetChanged -= value; }
    }

    #endregion

    #region Protected Members
    protected unsafe CcmInstrument* GetUnmanagedInstrument()
    {
        // Callers must wait for validity; asking for the instrument while invalid throws instead
        // of returning the pointer.
        if (!IsValid)
            throw new InvalidOperationException("Module status values are not valid at this time.");

        return m_instRef.GetInstrument();
    }

    protected void ThrowIfUnsupportedDataSet(DataSetValue dset)
    {
        if (!IsDataSetSupported(dset))
            throw new ArgumentException("Status for the given time base is not supported.");
    }

    protected unsafe void CleanUpBridgeCells()
    {
        // Each step checks its field first and resets it afterwards, so repeated calls do nothing
        // more.
        if (null != m_instRef)
        {
            EventHandler handler = m_instRefHandler;
            if (null != handler)
            {
                // Detached before disposal so this object no longer receives the reference's
                // Removed events.
                m_instRef.Removed -= handler;
                m_instRefHandler = null;
            }

            IDisposable dispIRef = m_instRef as IDisposable;
            if (null != dispIRef)
                dispIRef.Dispose();
            m_instRef = null;
        }

        CnetmAfcBridgeCell* pBridgeCell = m_coherentBridge;
        if (null != pBridgeCell)
        {
            RemoveBridgeCell(pBridgeCell);
            m_coherentBridge = (CnetmAfcBridgeCell*)0;
        }

        CnetmAfcBridgeCell* pTimeSkewBridgeCell = m_instTimeskewBridge;
        if (null != pTimeSkewBridgeCell)
        {
            RemoveBridgeCell(pTimeSkewBridgeCell);
            m_instTimeskewBridge = (CnetmAfcBridgeCell*)0;
        }

        CnetmAfcBridgeCell* pSuppressionBridgeCell = m_suppressionBridge;
        if (null != pSuppressionBridgeCell)
        {
            RemoveBridgeCell(pSuppressionBridgeCell);
            m_suppressionBridge = (CnetmAfcBridgeCell*)0;
        }
    }
    #endregion

    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // The finally makes base disposal run even when CleanUp throws; the non-disposing path
        // skips CleanUp and only disposes the base.
        if (disposing)
        {
            try
            {
                OnDispose();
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
