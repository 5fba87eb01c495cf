// Stands in for the native host application: the instruments of its object model and their channel information.
using System;
using System.Collections.Generic;

/// <summary>The probe status a module reports.</summary>
public enum VcmModuleProbeStatus
{
    VCM_MODULE_PROBE_STATUS_OK,
    VCM_MODULE_PROBE_STATUS_NOT_A_FLEX_PROCESSING_MODULE,
}

/// <summary>The module state an instrument keeps (by value).</summary>
public struct CcmModuleState
{
    public VcmModuleProbeStatus m_forecePodStatus;
}

/// <summary>
/// An instrument of the object model. Its fields live in side tables keyed by its address, so the
/// object keeps whatever layout the subclass stand-ins (CjmInstrument) give it.
/// </summary>
public unsafe struct CcmInstrument
{
    /// <summary>The module state, read from the instrument's side table.</summary>
    public CcmModuleState m_modState
    {
        get
        {
            fixed (CcmInstrument* self = &this)
                return Module1.CcmInstrument_GetModuleState(self);
        }
    }

    /// <summary>The timebase instrument array the instrument is a member of (none for most).</summary>
    public CcmTimebaseInstrumentArrayRef m_timebaseInstrumentArray
    {
        get
        {
            fixed (CcmInstrument* self = &this)
                return new CcmTimebaseInstrumentArrayRef(Module1.CcmInstrument_GetModuleData(self).TimebaseArray);
        }
    }
}

/// <summary>A reference to a timebase instrument array, as the instrument holds it.</summary>
public unsafe struct CcmTimebaseInstrumentArrayRef
{
    private readonly CcmTimebaseInstrumentArray* m_pArray;

    internal CcmTimebaseInstrumentArrayRef(CcmTimebaseInstrumentArray* pArray)
    {
        m_pArray = pArray;
    }

    public CcmTimebaseInstrumentArray* GetPointerTo()
    {
        return m_pArray;
    }
}

/// <summary>What an instrument holds for the module objects: channels, groups, timebases, status.</summary>
internal sealed unsafe class CcmInstrumentModuleData
{
    internal readonly List<string> GroupNames = new List<string>();
    internal readonly List<string> ChannelNames = new List<string>();
    internal CcmTimebaseInstrumentArray* TimebaseArray;
    internal CafcCell* RunStateCell;
    internal long SampleDepth;
    internal int TriggerPercent;
    internal long TriggerPrefill;
    internal long TriggerPostfill;
    internal CafcCell* UserNameCell;
    internal bool ReadOnly;
}

/// <summary>What an instrument holds about its acquisition: time offset, trigger time, samples.</summary>
internal sealed unsafe class CcmInstrumentAcquisition
{
    internal CcmModuleState ModuleState;
    internal decimal TimeOffset;
    internal decimal SystemTriggerTime;
    internal readonly Dictionary<int, decimal[]> SampleTimestamps = new Dictionary<int, decimal[]>();
    internal readonly Dictionary<int, Dictionary<IntPtr, byte[]>> ChannelSamples = new Dictionary<int, Dictionary<IntPtr, byte[]>>();
    internal CafcCell* TimeskewCell;
}

internal unsafe partial class Module1
{
    static readonly Dictionary<IntPtr, CcmInstrumentAcquisition> s_instrumentAcquisition = new Dictionary<IntPtr, CcmInstrumentAcquisition>();

    static CcmInstrumentAcquisition InstrumentAcquisition(CcmInstrument* instrument)
    {
        lock (s_instrumentAcquisition)
        {
            if (!s_instrumentAcquisition.TryGetValue((IntPtr)instrument, out CcmInstrumentAcquisition acq))
            {
                acq = new CcmInstrumentAcquisition();
                acq.TimeskewCell = NewCell(0);
                s_instrumentAcquisition[(IntPtr)instrument] = acq;
            }
            return acq;
        }
    }

    internal static CcmModuleState CcmInstrument_GetModuleState(CcmInstrument* instrument)
    {
        return InstrumentAcquisition(instrument).ModuleState;
    }

    /// <summary>The cell told when the instrument's time offset changes.</summary>
    internal static CafcCell* CcmInstrument_GetTimeskewCell(CcmInstrument* instrument)
    {
        return InstrumentAcquisition(instrument).TimeskewCell;
    }

    internal static decimal CcmInstrument_GetTimeOffset(CcmInstrument* instrument)
    {
        return InstrumentAcquisition(instrument).TimeOffset;
    }

    internal static void CcmInstrument_SetTimeOffset(CcmInstrument* instrument, decimal offset)
    {
        CcmInstrumentAcquisition acq = InstrumentAcquisition(instrument);
        if (acq.TimeOffset == offset)
            return;
        acq.TimeOffset = offset;
        CafcCell_NotifyWatchers(acq.TimeskewCell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static decimal CcmInstrument_GetSystemTriggerTime(CcmInstrument* instrument)
    {
        return InstrumentAcquisition(instrument).SystemTriggerTime;
    }

    /// <summary>Stores the acquired samples' timestamps (ascending) of a data set.</summary>
    internal static void CcmInstrument_SetSampleTimestamps(CcmInstrument* instrument, int dataSet, decimal[] timestamps)
    {
        InstrumentAcquisition(instrument).SampleTimestamps[dataSet] = (decimal[])timestamps.Clone();
    }

    /// <summary>The acquired samples' timestamps of a data set; empty when nothing was acquired.</summary>
    internal static decimal[] CcmInstrument_GetSampleTimestamps(CcmInstrument* instrument, int dataSet)
    {
        return InstrumentAcquisition(instrument).SampleTimestamps.TryGetValue(dataSet, out decimal[] timestamps) ? timestamps : new decimal[0];
    }

    /// <summary>Stores the acquired levels (0 or 1, one a sample) of one channel of a data set.</summary>
    internal static void CcmInstrument_SetChannelSamples(CcmInstrument* instrument, int dataSet, void* channel, byte[] levels)
    {
        CcmInstrumentAcquisition acq = InstrumentAcquisition(instrument);
        if (!acq.ChannelSamples.TryGetValue(dataSet, out Dictionary<IntPtr, byte[]> channels))
            acq.ChannelSamples[dataSet] = channels = new Dictionary<IntPtr, byte[]>();
        channels[(IntPtr)channel] = (byte[])levels.Clone();
    }

    /// <summary>The acquired levels of one channel of a data set; empty when nothing was acquired.</summary>
    internal static byte[] CcmInstrument_GetChannelSamples(CcmInstrument* instrument, int dataSet, void* channel)
    {
        return InstrumentAcquisition(instrument).ChannelSamples.TryGetValue(dataSet, out Dictionary<IntPtr, byte[]> channels)
            && channels.TryGetValue((IntPtr)channel, out byte[] levels) ? levels : new byte[0];
    }

    // The channel information each instrument holds.
    static readonly Dictionary<IntPtr, IntPtr> s_instrumentChannelInfo = new Dictionary<IntPtr, IntPtr>();

    /// <summary>CcmInstrument::GetChannelInfo: null for an instrument without one.</summary>
    internal static void* fce(CcmInstrument* instrument)
    {
        lock (s_instrumentChannelInfo)
            return s_instrumentChannelInfo.TryGetValue((IntPtr)instrument, out IntPtr info) ? (void*)info : null;
    }

    #region Module objects
    static readonly Dictionary<IntPtr, CcmInstrumentModuleData> s_instrumentModuleData = new Dictionary<IntPtr, CcmInstrumentModuleData>();

    internal static CcmInstrumentModuleData CcmInstrument_GetModuleData(CcmInstrument* instrument)
    {
        lock (s_instrumentModuleData)
        {
            if (!s_instrumentModuleData.TryGetValue((IntPtr)instrument, out CcmInstrumentModuleData data))
            {
                data = new CcmInstrumentModuleData();
                data.UserNameCell = NewCell(0);
                data.RunStateCell = NewCell(0);
                s_instrumentModuleData[(IntPtr)instrument] = data;
            }
            return data;
        }
    }

    /// <summary>The cell holding the instrument's user name (its string); its watchers hear of a rename.</summary>
    internal static CafcCell* CcmInstrument_GetUserNameCell(CcmInstrument* instrument)
    {
        return CcmInstrument_GetModuleData(instrument).UserNameCell;
    }

    /// <summary>True while the instrument's setup cannot be changed.</summary>
    internal static bool CcmInstrument_IsReadOnly(CcmInstrument* instrument)
    {
        return CcmInstrument_GetModuleData(instrument).ReadOnly;
    }

    internal static int CcmInstrument_GetGroupCount(CcmInstrument* instrument)
    {
        return CcmInstrument_GetModuleData(instrument).GroupNames.Count;
    }

    internal static string CcmInstrument_GetGroupName(CcmInstrument* instrument, int index)
    {
        return CcmInstrument_GetModuleData(instrument).GroupNames[index];
    }

    internal static int CcmInstrument_GetChannelCount(CcmInstrument* instrument)
    {
        return CcmInstrument_GetModuleData(instrument).ChannelNames.Count;
    }

    internal static string CcmInstrument_GetChannelName(CcmInstrument* instrument, int index)
    {
        return CcmInstrument_GetModuleData(instrument).ChannelNames[index];
    }

    /// <summary>The cell holding the instrument's run state (a RunStateValue); its watchers hear of a start or stop.</summary>
    internal static CafcCell* CcmInstrument_GetRunStateCell(CcmInstrument* instrument)
    {
        return CcmInstrument_GetModuleData(instrument).RunStateCell;
    }

    internal static Zalrotor.LogicAnalyzer.Common.RunStateValue CcmInstrument_RunState(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        return (Zalrotor.LogicAnalyzer.Common.RunStateValue)CafcCell_GetValue(CcmInstrument_GetModuleData(instrument).RunStateCell);
    }

    internal static long CcmInstrument_SampleDepth(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        return CcmInstrument_GetModuleData(instrument).SampleDepth;
    }

    internal static int CcmInstrument_TriggerPercent(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        return CcmInstrument_GetModuleData(instrument).TriggerPercent;
    }

    internal static long CcmInstrument_TriggerPrefill(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        return CcmInstrument_GetModuleData(instrument).TriggerPrefill;
    }

    internal static long CcmInstrument_TriggerPostfill(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        return CcmInstrument_GetModuleData(instrument).TriggerPostfill;
    }
    #endregion
}
