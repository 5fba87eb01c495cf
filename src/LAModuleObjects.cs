using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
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
internal class LASamplePeriod : TpiProxyCell
{
}

/// <summary>
/// The LA module's channel thresholds.
/// </summary>
internal class LAThresholds : TpiProxyCell
{
}

/// <summary>
/// The LA module's compare setup.
/// </summary>
internal class LACompareSetup : TpiProxyCell
{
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
internal class LACaptureGrouping : TpiProxyCell
{
}

/// <summary>
/// The grouping of the LA module's input signals.
/// </summary>
internal class LAInputSignalGrouping : TpiProxyCell
{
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

    /// <summary>A reader of the records of the module's instrument.</summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        return AdoptRecordAccess(new LARecordAccess());
    }
}

/// <summary>
/// Reads LA records from the levels the instrument acquired for each channel. A record holds one
/// field per entry of the format (the raw format's one field is every channel of the instrument);
/// a field of n channels takes (n + 7) / 8 bytes, high byte first, its first channel bit 0 as in
/// the group's bit numbers.
/// </summary>
internal class LARecordAccess : RecordAccess
{
    // The channel count of each field; the providers are the fields' channels in order.
    protected List<int> m_fieldWidths = new List<int>();
    // The levels of each provider from the first sample of the last fill on.
    protected byte[][] m_levels = new byte[0][];

    protected unsafe CjmInstrument* GetInstrument()
    {
        return (CjmInstrument*)GetCommonInstrument();
    }

    protected unsafe CjmChannel* GetProvider(int index)
    {
        return (CjmChannel*)Module1.CObArray_GetAt(m_providers, index);
    }

    /// <summary>Drops the fields of the format.</summary>
    protected unsafe void ClearMemberData()
    {
        Module1.CObArray_RemoveAll(m_providers);
        m_fieldWidths.Clear();
        m_levels = new byte[0][];
        m_clientBytesPerRecord = 0;
    }

    /// <summary>Appends a field of the channels.</summary>
    protected unsafe void AddField(List<IntPtr> channels)
    {
        foreach (IntPtr channel in channels)
        {
            Module1.feh(m_providers, NumProviders(), (CObject*)channel);
        }
        m_fieldWidths.Add(channels.Count);
        m_clientBytesPerRecord += (channels.Count + 7) / 8;
    }

    /// <summary>The channels of the instrument's group of that name, in bit order; null when there is none.</summary>
    protected unsafe List<IntPtr> GetGroupChannels(string name)
    {
        CjmInstrument* instrument = GetInstrument();
        for (int i = 0, count = Module1.LAInstrument_GetGroupCount(instrument); i < count; i++)
        {
            CjmChannelGroup* group = Module1.LAInstrument_GetGroup(instrument, i);
            if (string.Equals(Module1.CjmChannelGroup_GetName(group), name, StringComparison.OrdinalIgnoreCase))
            {
                List<IntPtr> channels = new List<IntPtr>();
                for (short bit = 0; bit < group->xSignalInfo.uiNumChans; bit++)
                {
                    channels.Add((IntPtr)Module1.GetChannelGroupBit((CcmChannelGroup*)group, bit));
                }
                return channels;
            }
        }
        return null;
    }

    /// <summary>The instrument's channel of that name; null when there is none.</summary>
    protected unsafe CjmChannel* GetChannelByName(string name)
    {
        CjmInstrument* instrument = GetInstrument();
        for (int i = 0, count = Module1.LAInstrument_GetChannelCount(instrument); i < count; i++)
        {
            CjmChannel* channel = Module1.LAInstrument_GetChannel(instrument, i);
            if (string.Equals(Module1.CjmChannel_GetName(channel), name, StringComparison.OrdinalIgnoreCase))
            {
                return channel;
            }
        }
        return null;
    }

    /// <summary>The raw format: one field of every channel of the instrument, in channel order.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatRaw()
    {
        CjmInstrument* instrument = GetInstrument();
        if (instrument == null)
        {
            return false;
        }
        ClearMemberData();
        List<IntPtr> channels = new List<IntPtr>();
        for (int i = 0, count = Module1.LAInstrument_GetChannelCount(instrument); i < count; i++)
        {
            channels.Add((IntPtr)Module1.LAInstrument_GetChannel(instrument, i));
        }
        if (channels.Count == 0)
        {
            return false;
        }
        AddField(channels);
        return true;
    }

    /// <summary>The logical format: one field per named group; an unknown name rejects the whole format.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatLogical(string[] groupings)
    {
        if (GetInstrument() == null)
        {
            return false;
        }
        ClearMemberData();
        if (groupings == null || groupings.Length == 0)
        {
            return false;
        }
        foreach (string name in groupings)
        {
            List<IntPtr> channels = GetGroupChannels(name);
            if (channels == null)
            {
                ClearMemberData();
                return false;
            }
            AddField(channels);
        }
        return true;
    }

    /// <summary>
    /// The objects format: one field per channel group (its channels) or channel bit (that
    /// channel), found by name; any other entry or an unknown name rejects the whole format.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatObjects(object[] objects)
    {
        if (GetInstrument() == null)
        {
            return false;
        }
        ClearMemberData();
        if (objects == null || objects.Length == 0)
        {
            return false;
        }
        foreach (object obj in objects)
        {
            List<IntPtr> channels = null;
            if (obj is IChannelGroup channelGroup)
            {
                channels = GetGroupChannels(channelGroup.Name);
            }
            else if (obj is IChannelBit channelBit)
            {
                CjmChannel* channel = GetChannelByName(channelBit.Name);
                if (channel != null)
                {
                    channels = new List<IntPtr> { (IntPtr)channel };
                }
            }
            if (channels == null)
            {
                ClearMemberData();
                return false;
            }
            AddField(channels);
        }
        return true;
    }

    /// <summary>The levels the channel acquired in the data set.</summary>
    protected override unsafe long NumProviderSamples(int index, DataSetValue which)
    {
        return Module1.CcmInstrument_GetChannelSamples(GetCommonInstrument(), (int)which, GetProvider(index)).LongLength;
    }

    protected override unsafe void FillSourceBuffers(long startSample, int numSamples)
    {
        ValidateFormatProvider();
        byte[][] levels = new byte[NumProviders()][];
        for (int i = 0; i < levels.Length; i++)
        {
            byte[] samples = Module1.CcmInstrument_GetChannelSamples(GetCommonInstrument(), (int)m_dataSet, GetProvider(i));
            levels[i] = new byte[numSamples];
            Array.Copy(samples, startSample, levels[i], 0, Math.Max(0, Math.Min(numSamples, samples.LongLength - startSample)));
        }
        m_levels = levels;
    }

    /// <summary>The bytes of the nth record of the last fill.</summary>
    protected byte[] GetRecord(int n)
    {
        byte[] record = new byte[m_clientBytesPerRecord];
        int provider = 0;
        int end = 0;
        foreach (int width in m_fieldWidths)
        {
            end += (width + 7) / 8;
            for (int k = 0; k < width; k++, provider++)
            {
                if (m_levels[provider][n] != 0)
                {
                    int bit = k;
                    record[end - 1 - bit / 8] |= (byte)(1 << (bit % 8));
                }
            }
        }
        return record;
    }

    protected override void CopyToClientBytes(long startSample, int startElement, int numElements, byte[,] clientBytes)
    {
        for (int n = 0; n < numElements; n++)
        {
            byte[] record = GetRecord(n);
            for (int b = 0; b < record.Length; b++)
            {
                clientBytes[startElement + n, b] = record[b];
            }
        }
    }

    protected override void CopyToClientBytes1D(long startSample, int startElement, int numElements, byte[] clientBytes)
    {
        for (int n = 0; n < numElements; n++)
        {
            GetRecord(n).CopyTo(clientBytes, (startElement + n) * m_clientBytesPerRecord);
        }
    }

    /// <summary>Each record as its fields in hexadecimal, joined by the string separator.</summary>
    protected override void CopyToClientStrings(long startSample, int startElement, int numElements, string[] clientStrings)
    {
        for (int n = 0; n < numElements; n++)
        {
            byte[] record = GetRecord(n);
            StringBuilder text = new StringBuilder();
            for (int f = 0, at = 0; f < m_fieldWidths.Count; f++)
            {
                if (f > 0)
                {
                    text.Append(m_stringSeparator);
                }
                for (int end = at + (m_fieldWidths[f] + 7) / 8; at < end; at++)
                {
                    text.Append(record[at].ToString("X2"));
                }
            }
            clientStrings[startElement + n] = text.ToString();
        }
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
