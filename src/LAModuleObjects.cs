using System;
using System.Collections;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// Base of the LA module's sub-objects: each one belongs to an LAModule and watches one native
/// object of the module's LA instrument.
/// </summary>
internal abstract class LAModuleObject : TpiProxyCell
{
    protected LAModule m_pLAModule;
    protected unsafe CnetmAfcBridgeCell* m_pBridge;

    protected unsafe LAModuleObject(LAModule laModule, CafcCell* pCell)
        : base(AFC_STATE_PRIORITY)
    {
        bool constructed = false;
        try
        {
            if (laModule == null)
            {
                throw new ArgumentNullException("laModule");
            }
            m_pLAModule = laModule;
            m_pBridge = null;
            if (pCell != null)
            {
                m_pBridge = AddBridgeCell(pCell, AFC_STATE_PRIORITY);
            }
            SetIsValid(pCell != null);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    protected override unsafe void CleanUp()
    {
        if (m_pBridge != null)
        {
            RemoveBridgeCell(m_pBridge);
            m_pBridge = null;
        }
        m_pLAModule = null;
        base.CleanUp();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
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

    protected void ThrowIfGarbage()
    {
        if (IsGarbage)
        {
            throw new ObjectDisposedException(GetType().Name, "Object has been disposed.");
        }
    }
}

/// <summary>
/// The LA module's trigger program.
/// </summary>
internal class LATrigger : LAModuleObject, ILATrigger, IDataSourceTrigger
{
    protected unsafe CjmTrigger* m_pAfcTrigger;
    private ArrayList m_states = new ArrayList();
    private LATriggerStorage m_storage;

    /// <summary>Wraps each state of the native trigger and the instrument's storage.</summary>
    public unsafe LATrigger(LAModule laModule, CjmTrigger* pTrigger)
        : base(laModule, (CafcCell*)pTrigger)
    {
        m_pAfcTrigger = pTrigger;
        FillStates();
        CjmInstrument* instrument = laModule.GetLAInstrument();
        m_storage = new LATriggerStorage(this, instrument != null ? Module1.fyd(instrument) : null);
    }

    public int NumberOfStates
    {
        get { ThrowIfGarbage(); return m_states.Count; }
    }

    public ILATriggerState GetState(int index)
    {
        ThrowIfGarbage();
        return (ILATriggerState)m_states[index];
    }

    public ILATriggerStorage Storage
    {
        get { ThrowIfGarbage(); return m_storage; }
    }

    /// <summary>The trigger position the instrument keeps: the percentage of the memory filled after the trigger.</summary>
    public unsafe int Position
    {
        get
        {
            ThrowIfGarbage();
            return (int)Module1.CafcCell_GetValue(Module1.LAInstrument_TriggerPositionCell(m_pLAModule.GetLAInstrument()));
        }
        set
        {
            ThrowIfGarbage();
            try
            {
                Module1.GblBeginTransaction(0, 0);
                Module1.CafcCell_SetValue(Module1.LAInstrument_TriggerPositionCell(m_pLAModule.GetLAInstrument()), value);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
    }

    /// <summary>The native trigger added or removed states: the wrappers follow.</summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (bridgeCell == m_pBridge)
            FillStates();
    }

    /// <summary>Keeps the wrappers of the states still there, so the ones plug-ins hold stay valid.</summary>
    private unsafe void FillStates()
    {
        ArrayList old = m_states;
        m_states = new ArrayList();
        for (int i = 0; m_pAfcTrigger != null && i < m_pAfcTrigger->m_nStates; i++)
        {
            CjmTriggerState* afcState = (CjmTriggerState*)((int*)m_pAfcTrigger->m_pStates)[i];
            LATriggerState state = null;
            foreach (LATriggerState kept in old)
                if (kept.GetAfcTriggerState() == afcState)
                    state = kept;
            old.Remove(state);
            m_states.Add(state ?? new LATriggerState(this, afcState));
        }
        foreach (LATriggerState state in old)
            state.Dispose();
    }

    public unsafe CjmTrigger* GetAfcTrigger()
    {
        ThrowIfGarbage();
        return m_pAfcTrigger;
    }

    protected override unsafe void CleanUp()
    {
        m_pAfcTrigger = null;
        FillStates();
        if (m_storage != null)
        {
            m_storage.Dispose();
            m_storage = null;
        }
        base.CleanUp();
    }
}

/// <summary>
/// The LA module's memory depth: the selected samples per channel and the largest the module
/// allows.
/// </summary>
internal class LAMemoryDepth : LAModuleObject, IMemoryDepth
{
    public delegate void SetMemoryDepthDelegate(long depth);

    public unsafe LAMemoryDepth(LAModule laModule)
        : base(laModule, Module1.LAInstrument_MemoryDepthCell(laModule.GetLAInstrument()))
    {
    }

    public virtual unsafe long MaximumMemoryDepth
    {
        get
        {
            ThrowIfGarbage();
            return Module1.LAInstrument_GetMaxMemoryDepth(m_pLAModule.GetLAInstrument());
        }
    }

    public virtual unsafe long MemoryDepth
    {
        get
        {
            ThrowIfGarbage();
            return Module1.LAInstrument_GetMemoryDepth(m_pLAModule.GetLAInstrument());
        }
        set
        {
            NetRoot.Dispatch(new SetMemoryDepthDelegate(OnSetMemoryDepth), new object[] { value });
        }
    }

    public unsafe void OnSetMemoryDepth(long depth)
    {
        ThrowIfGarbage();
        if (depth <= 0 || depth > MaximumMemoryDepth)
        {
            throw new ArgumentOutOfRangeException("depth", "Memory depth is outside the range the module supports.");
        }
        try
        {
            Module1.GblBeginTransaction(0, 0);
            Module1.LAInstrument_SetMemoryDepth(m_pLAModule.GetLAInstrument(), depth);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }
}

/// <summary>
/// The LA module's sample period.
/// </summary>
internal class LASamplePeriod : LAModuleObject
{
    public unsafe LASamplePeriod(LAModule laModule)
        : base(laModule, Module1.LAInstrument_SamplePeriodCell(laModule.GetLAInstrument()))
    {
    }
}

/// <summary>
/// The LA module's channel thresholds.
/// </summary>
internal class LAThresholds : LAModuleObject
{
    public unsafe LAThresholds(LAModule laModule)
        : base(laModule, (CafcCell*)laModule.GetLAInstrument())
    {
    }
}

/// <summary>
/// The LA module's compare setup.
/// </summary>
internal class LACompareSetup : LAModuleObject
{
    public unsafe LACompareSetup(LAModule laModule)
        : base(laModule, (CafcCell*)laModule.GetLAInstrument())
    {
    }
}

/// <summary>
/// The LA module's channel grouping: the channel groups and all the channel bits.
/// </summary>
internal class ChannelGrouping : LAModuleObject, IChannelGrouping
{
    protected ArrayList m_groups;
    protected ArrayList m_bits;
    protected bool m_readOnlySetup;

    public unsafe ChannelGrouping(LAModule laModule, bool readOnlySetup)
        : base(laModule, (CafcCell*)laModule.GetLAInstrument())
    {
        m_groups = new ArrayList();
        m_bits = new ArrayList();
        m_readOnlySetup = readOnlySetup;
        Rebuild();
    }

    public virtual ArrayList Groups
    {
        get
        {
            ThrowIfGarbage();
            return m_groups;
        }
    }

    public virtual ArrayList Bits
    {
        get
        {
            ThrowIfGarbage();
            return m_bits;
        }
    }

    /// <summary>
    /// Builds one LAChannelBit per native channel and one ChannelGroup per native group, in the
    /// instrument's order.
    /// </summary>
    protected unsafe void Rebuild()
    {
        DisposeAll();
        CjmInstrument* instrument = m_pLAModule != null ? m_pLAModule.GetLAInstrument() : null;
        if (instrument == null)
        {
            return;
        }
        int channelCount = Module1.LAInstrument_GetChannelCount(instrument);
        for (int i = 0; i < channelCount; i++)
        {
            LAChannelBit bit = new LAChannelBit(m_readOnlySetup);
            bit.AfcSystemChannelBit(Module1.LAInstrument_GetChannel(instrument, i), instrument);
            m_bits.Add(bit);
        }
        int groupCount = Module1.LAInstrument_GetGroupCount(instrument);
        for (int i = 0; i < groupCount; i++)
        {
            ChannelGroup group = new ChannelGroup(m_bits, m_readOnlySetup);
            group.AfcSystemChannelGroup(Module1.LAInstrument_GetGroup(instrument, i));
            m_groups.Add(group);
        }
    }

    private void DisposeAll()
    {
        foreach (IDisposable group in m_groups)
        {
            group.Dispose();
        }
        m_groups.Clear();
        foreach (IDisposable bit in m_bits)
        {
            bit.Dispose();
        }
        m_bits.Clear();
    }

    /// <summary>
    /// Only a channel or group added to or removed from the instrument rebuilds the lists, so
    /// the proxies plug-ins hold stay in use across other instrument changes.
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (IsGarbage || bridgeCell == null || bridgeCell != m_pBridge)
        {
            return;
        }
        AfcChangeReason reason = Module1.ddv(bridgeCell);
        if (reason == AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM || reason == AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM)
        {
            Rebuild();
        }
    }

    protected override unsafe void CleanUp()
    {
        if (m_groups != null && m_bits != null)
        {
            DisposeAll();
        }
        base.CleanUp();
    }
}

/// <summary>
/// The grouping of the channels the LA module captures.
/// </summary>
internal class LACaptureGrouping : ChannelGrouping
{
    public unsafe LACaptureGrouping(LAModule laModule, bool readOnlySetup)
        : base(laModule, readOnlySetup)
    {
    }
}

/// <summary>
/// The grouping of the LA module's input signals.
/// </summary>
internal class LAInputSignalGrouping : ChannelGrouping
{
    public unsafe LAInputSignalGrouping(LAModule laModule, bool readOnlySetup)
        : base(laModule, readOnlySetup)
    {
    }
}

/// <summary>
/// The LA module's acquired data.
/// </summary>
internal partial class LAAcquisitionData : AcquisitionData
{
    protected LAModule m_pLAModule;

    /// <summary>
    /// Tracks the module's instrument; the object turns valid on the first coherent update that
    /// reports a usable module status.
    /// </summary>
    public unsafe LAAcquisitionData(LAModule laModule)
    {
        m_pLAModule = laModule;
        CcmInstrument* instrument = laModule.GetCommonInstrument();
        TrackInstrument(instrument);
        if (instrument != null)
        {
            m_instTimeskewBridge = AddBridgeCell(Module1.CcmInstrument_GetTimeskewCell(instrument));
        }
    }

    /// <summary>
    /// The bridge has no record reader for LA acquisitions; only scope data is read record by
    /// record.
    /// </summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        throw new NotSupportedException("Record access is not available for LA acquisition data.");
    }
}

/// <summary>
/// The LA module's run status, per data set, read from its instrument.
/// </summary>
internal class LADetailedStatus : DetailedStatus
{
    protected LAModule m_pLAModule;

    public unsafe LADetailedStatus(LAModule laModule)
    {
        m_pLAModule = laModule;
        m_instRef = new NativeInstRef();
        m_instRef.SetInstrument(laModule.GetCommonInstrument());
        m_instRefHandler = new EventHandler(InstRefHandler);
        m_instRef.Removed += m_instRefHandler;
    }

    /// <summary>
    /// True while the status still follows its instrument; false once the instrument went away.
    /// </summary>
    public unsafe bool IsTracking
    {
        get { return !IsGarbage && m_instRef != null && m_instRef.GetInstrument() != null; }
    }

    private unsafe CcmInstrument* Instrument()
    {
        CcmInstrument* instrument = m_instRef != null ? m_instRef.GetInstrument() : null;
        if (instrument == null)
        {
            throw new InvalidOperationException("Module status values are not valid at this time.");
        }
        return instrument;
    }

    public override bool TimebaseStatusSupported(DataSetValue dset)
    {
        return dset == DataSetValue.Live || dset == DataSetValue.PseudoLive;
    }

    public override unsafe RunStateValue TimebaseRunState(DataSetValue dset)
    {
        return Module1.CcmInstrument_RunState(Instrument(), dset);
    }

    public override unsafe long TimebaseSampleDepth(DataSetValue dset)
    {
        return Module1.CcmInstrument_SampleDepth(Instrument(), dset);
    }

    public override unsafe int TimebaseTriggerPercent(DataSetValue dset)
    {
        return Module1.CcmInstrument_TriggerPercent(Instrument(), dset);
    }

    public override unsafe long TimebaseTriggerPrefill(DataSetValue dset)
    {
        return Module1.CcmInstrument_TriggerPrefill(Instrument(), dset);
    }

    public override unsafe long TimebaseTriggerPostfill(DataSetValue dset)
    {
        return Module1.CcmInstrument_TriggerPostfill(Instrument(), dset);
    }
}
