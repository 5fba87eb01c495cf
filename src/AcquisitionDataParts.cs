using System;
using Zalrotor.LogicAnalyzer.Common;

abstract partial class AcquisitionData
{
    /// <summary>
    /// The probe status that marks a module whose data cannot be processed; the object stays
    /// invalid while the instrument reports it.
    /// </summary>
    protected const VcmModuleProbeStatus VCM_MODULE_PROBE_STATUS_NOT_A_FLEX_PROCESSING_MODULE =
        VcmModuleProbeStatus.VCM_MODULE_PROBE_STATUS_NOT_A_FLEX_PROCESSING_MODULE;

    /// <summary>
    /// Follows the instrument: hears when it is removed and, when there is one, watches it and
    /// takes its present state.
    /// </summary>
    protected unsafe void TrackInstrument(CcmInstrument* instrument)
    {
        m_instRef = new NativeInstRef();
        m_instRef.SetInstrument(instrument);
        m_instRefHandler = new EventHandler(InstRefHandler);
        m_instRef.Removed += m_instRefHandler;
        if (instrument != null)
        {
            m_coherentBridge = AddBridgeCell((CafcCell*)instrument);
            Update(m_coherentBridge);
        }
    }

    /// <summary>
    /// Gives a new reader the instrument and keeps it with the readers handed out, which are
    /// disposed with this object.
    /// </summary>
    protected unsafe IRecordAccess AdoptRecordAccess(RecordAccess recordAccess)
    {
        recordAccess.SetInstrument(m_instRef != null ? m_instRef.GetInstrument() : null);
        lock (m_recordAccessLock)
        {
            if (m_RecordAccessDisposer != null)
            {
                m_RecordAccessDisposer.Add(recordAccess);
            }
        }
        return recordAccess;
    }

    /// <summary>
    /// Runs on the main thread: writes the offset to the instrument under a transaction.
    /// </summary>
    protected unsafe void OnSetTimeOffset(decimal time)
    {
        CcmInstrument* pInst = GetUnmanagedInstrument();
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CcmInstrument_SetTimeOffset(pInst, time);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe decimal GetTimeOffset()
    {
        return Module1.CcmInstrument_GetTimeOffset(GetUnmanagedInstrument());
    }

    /// <summary>
    /// The time of the system trigger on the instrument's time base.
    /// </summary>
    public virtual unsafe decimal SystemTriggerTime
    {
        get
        {
            return Module1.CcmInstrument_GetSystemTriggerTime(GetUnmanagedInstrument());
        }
    }

    public virtual unsafe AcquisitionSummary TimebaseSummary(DataSetValue dset)
    {
        ThrowIfUnsupportedDataSet(dset);
        return new AcquisitionSummary(SampleTimestamps(dset).LongLength);
    }

    /// <summary>
    /// The timestamp of a sample; a sample number outside the acquisition throws.
    /// </summary>
    public virtual decimal GetTimestamp(long sampleNumber, DataSetValue dset)
    {
        ThrowIfUnsupportedDataSet(dset);
        decimal[] timestamps = SampleTimestamps(dset);
        if (sampleNumber < 0 || sampleNumber >= timestamps.LongLength)
        {
            throw new ArgumentOutOfRangeException("sampleNumber");
        }
        return timestamps[sampleNumber];
    }

    /// <summary>
    /// The first sample at or after the time, with its timestamp; -1 when there is none.
    /// </summary>
    public virtual long GetSampleOnOrAfter(decimal timestamp, DataSetValue dset, ref decimal sampleTimestamp)
    {
        ThrowIfUnsupportedDataSet(dset);
        decimal[] timestamps = SampleTimestamps(dset);
        long lo = SamplesBefore(timestamps, timestamp, false);
        if (lo >= timestamps.LongLength)
        {
            return -1;
        }
        sampleTimestamp = timestamps[lo];
        return lo;
    }

    /// <summary>
    /// The last sample at or before the time, with its timestamp; -1 when there is none.
    /// </summary>
    public virtual long GetSampleOnOrBefore(decimal timestamp, DataSetValue dset, ref decimal sampleTimestamp)
    {
        ThrowIfUnsupportedDataSet(dset);
        decimal[] timestamps = SampleTimestamps(dset);
        long lo = SamplesBefore(timestamps, timestamp, true);
        if (lo == 0)
        {
            return -1;
        }
        sampleTimestamp = timestamps[lo - 1];
        return lo - 1;
    }

    /// <summary>How many of the ordered timestamps lie before the time (with orAt, at or before it).</summary>
    private static long SamplesBefore(decimal[] timestamps, decimal timestamp, bool orAt)
    {
        long lo = 0, hi = timestamps.LongLength;
        while (lo < hi)
        {
            long mid = lo + (hi - lo) / 2;
            if (timestamps[mid] < timestamp || (orAt && timestamps[mid] == timestamp))
                lo = mid + 1;
            else
                hi = mid;
        }
        return lo;
    }

    private unsafe decimal[] SampleTimestamps(DataSetValue dset)
    {
        return Module1.CcmInstrument_GetSampleTimestamps(GetUnmanagedInstrument(), (int)dset);
    }

    /// <summary>
    /// Releases the bridges and the instrument reference; the record-access objects handed out
    /// are disposed with it.
    /// </summary>
    public void CleanUp()
    {
        lock (m_recordAccessLock)
        {
            if (m_RecordAccessDisposer != null)
            {
                m_RecordAccessDisposer.Dispose();
                m_RecordAccessDisposer = null;
            }
        }
        CleanUpBridgeCells();
    }
}
