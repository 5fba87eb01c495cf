using System;
using System.Collections;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using Tpi = Zalrotor.LogicAnalyzer.Serial;

internal partial class SAModule
{
    /// <summary>
    /// A new instrument drops the acquisition data and channel groupings built on the old one;
    /// they are rebuilt on demand.
    /// </summary>
    protected override unsafe void ResetInstRefs()
    {
        CcmInstrument* previous = GetCommonInstrument();
        base.ResetInstRefs();
        if (previous != GetCommonInstrument())
        {
            CleanUp();
        }
    }

    /// <summary>
    /// One channel grouping per physical module (at least one), each over the module's
    /// instrument.
    /// </summary>
    private void InitChannelGrouping()
    {
        int count = Math.Max(1, m_PhysicalModules.Length);
        SAChannelGrouping[] groupings = new SAChannelGrouping[count];
        for (int i = 0; i < count; i++)
        {
            groupings[i] = new SAChannelGrouping(this, i);
        }
        m_channelGroupingObjects = groupings;
    }

    /// <summary>
    /// One acquisition data object per physical module (at least one); left null when the
    /// module has no instrument.
    /// </summary>
    private unsafe void InitAcquisitionData()
    {
        if (GetCommonInstrument() == null)
        {
            m_acquisitionDataObjects = null;
            return;
        }
        int count = Math.Max(1, m_PhysicalModules.Length);
        SAAcquisitionData[] acqData = new SAAcquisitionData[count];
        for (int i = 0; i < count; i++)
        {
            acqData[i] = new SAAcquisitionData(this, i);
        }
        m_acquisitionDataObjects = acqData;
    }
}

/// <summary>
/// The acquired data of one physical part of a serial (SA) module.
/// </summary>
internal class SAAcquisitionData : AcquisitionData
{
    protected SAModule m_saModule;
    protected int m_index;

    public unsafe SAAcquisitionData(SAModule saModule, int index)
    {
        m_saModule = saModule;
        m_index = index;
        TrackInstrument(saModule.GetCommonInstrument());
    }

    /// <summary>
    /// Serial data is read through the support package's own objects, not record by record.
    /// </summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        throw new NotSupportedException("Record access is not available for serial module acquisition data.");
    }
}

/// <summary>
/// The channel grouping of one physical part of a serial (SA) module: the names of its
/// channel groups and channels as the instrument holds them.
/// </summary>
internal class SAChannelGrouping : TpiProxyCell, IChannelGrouping
{
    protected SAModule m_saModule;
    protected int m_index;
    protected ArrayList m_groups = new ArrayList();
    protected ArrayList m_bits = new ArrayList();
    protected unsafe CnetmAfcBridgeCell* m_pBridge;

    public unsafe SAChannelGrouping(SAModule saModule, int index)
        : base(AFC_STATE_PRIORITY)
    {
        m_saModule = saModule;
        m_index = index;
        CcmInstrument* instrument = saModule.GetCommonInstrument();
        if (instrument != null)
        {
            m_pBridge = AddBridgeCell((CafcCell*)instrument);
        }
        Rebuild();
    }

    public virtual ArrayList Groups
    {
        get { return m_groups; }
    }

    public virtual ArrayList Bits
    {
        get { return m_bits; }
    }

    protected unsafe void Rebuild()
    {
        m_groups.Clear();
        m_bits.Clear();
        CcmInstrument* instrument = m_saModule != null ? m_saModule.GetCommonInstrument() : null;
        SetIsValid(instrument != null);
        if (instrument == null)
        {
            return;
        }
        int groupCount = Module1.CcmInstrument_GetGroupCount(instrument);
        for (int i = 0; i < groupCount; i++)
        {
            m_groups.Add(Module1.CcmInstrument_GetGroupName(instrument, i));
        }
        int channelCount = Module1.CcmInstrument_GetChannelCount(instrument);
        for (int i = 0; i < channelCount; i++)
        {
            m_bits.Add(Module1.CcmInstrument_GetChannelName(instrument, i));
        }
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (!IsGarbage && bridgeCell == m_pBridge)
        {
            Rebuild();
        }
    }

    protected override unsafe void CleanUp()
    {
        if (m_pBridge != null)
        {
            RemoveBridgeCell(m_pBridge);
            m_pBridge = null;
        }
        m_groups.Clear();
        m_bits.Clear();
        m_saModule = null;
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
}

/// <summary>
/// The detailed status of a serial (SA) module, read from the support package's timebase.
/// Only the live data set has a status.
/// </summary>
internal class SADetailedStatus : DetailedStatus
{
    protected Tpi.IHWTimebase m_timebase;

    public SADetailedStatus(Tpi.IHWTimebase timebase)
    {
        Reinitialize(timebase);
    }

    /// <summary>
    /// Points the status at another timebase (or none); the status is valid while the timebase
    /// is.
    /// </summary>
    public void Reinitialize(Tpi.IHWTimebase timebase)
    {
        m_timebase = timebase;
        SetIsValid(timebase != null && timebase.IsValid);
    }

    private Tpi.IHWTimebase Timebase(DataSetValue dset)
    {
        if (!TimebaseStatusSupported(dset))
        {
            throw new ArgumentException("Status for the given time base is not supported.");
        }
        return m_timebase;
    }

    public override bool TimebaseStatusSupported(DataSetValue dset)
    {
        return m_timebase != null && m_timebase.IsValid && dset == DataSetValue.Live;
    }

    public override RunStateValue TimebaseRunState(DataSetValue dset)
    {
        return Timebase(dset).RunState;
    }

    public override long TimebaseSampleDepth(DataSetValue dset)
    {
        return Timebase(dset).SampleDepth;
    }

    public override int TimebaseTriggerPercent(DataSetValue dset)
    {
        return Timebase(dset).TriggerPercent;
    }

    public override long TimebaseTriggerPrefill(DataSetValue dset)
    {
        return Timebase(dset).TriggerPrefill;
    }

    public override long TimebaseTriggerPostfill(DataSetValue dset)
    {
        return Timebase(dset).TriggerPostfill;
    }
}
