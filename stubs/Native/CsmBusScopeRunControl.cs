// Stands in for the native host application: the bus-scope run control (the last bus-scope acquisition and its LA channels).
using System;
using System.Runtime.InteropServices;

/// <summary>The bus-scope setup: a cell (+0 the CafcCell header) told when the setup or its acquisition changes.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CsmBusScopeSetupParams
{
    [FieldOffset(0)] internal CafcCell m_cell;
}

/// <summary>
/// An LA channel of the bus scope: +0 its pattern data (CcmDataBuffer*; rows per channel values per
/// sample, sample after sample), +8 non-zero while a record uses it, +12 the signed trigger count.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public unsafe struct CsmBusScopeLAChannel
{
    [FieldOffset(0)] public CcmDataBuffer* pPatternData;
    [FieldOffset(8)] public int protListUsage;
    [FieldOffset(12)] public int m_signedTriggerCount;
}

/// <summary>
/// The run control: the setup, the acquisition state and results (set once an acquisition is
/// complete), the acquisition time (an OLE date), the samples per row, the rows per channel, the
/// seconds per sample, the trigger position, the volts per row and the offset (top) voltage, and
/// the LA channels (CsmBusScopeLAChannel**, count).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 96)]
public unsafe struct CsmBusScopeRunControl
{
    [FieldOffset(0)] public CsmBusScopeSetupParams* pAFCBusScopeSetupParams;
    [FieldOffset(8)] public void* m_psmAcqState;
    [FieldOffset(16)] public void* m_psmAcqResults;
    [FieldOffset(24)] public double acqTime;
    [FieldOffset(32)] public int nSamples;
    [FieldOffset(36)] public int nRowsPerChannel;
    [FieldOffset(40)] public decimal nSecondsPerSample;
    [FieldOffset(56)] public long nTriggerPosOffsetFromMemStart;
    [FieldOffset(64)] public long nVoltsPerRow;
    [FieldOffset(72)] public long nOffset;
    [FieldOffset(80)] internal int m_pChannels;
    [FieldOffset(84)] internal int m_nChannels;
}

/// <summary>The bus-scope service of the host: the one run control of the system.</summary>
internal static unsafe partial class BusScopeService
{
    static CsmBusScopeRunControl* s_runControl;

    /// <summary>The system's bus-scope run control (created with its setup on first use).</summary>
    internal static CsmBusScopeRunControl* GetBusScopeRunControl()
    {
        if (s_runControl == null)
        {
            CsmBusScopeRunControl* runControl = Module1.NativeNew<CsmBusScopeRunControl>();
            runControl->pAFCBusScopeSetupParams = Module1.NativeNew<CsmBusScopeSetupParams>();
            s_runControl = runControl;
        }
        return s_runControl;
    }

    internal static int GetChannelCount(CsmBusScopeRunControl* runControl)
    {
        return runControl->m_nChannels;
    }

    internal static CsmBusScopeLAChannel* GetChannel(CsmBusScopeRunControl* runControl, int index)
    {
        if (index < 0 || index >= runControl->m_nChannels)
            throw new ArgumentOutOfRangeException("index");
        return (CsmBusScopeLAChannel*)((int*)runControl->m_pChannels)[index];
    }

    /// <summary>
    /// Adds an LA channel whose pattern data holds the values ([row, sample]); the acquisition
    /// takes their rows and samples per row. The setup's watchers are told.
    /// </summary>
    internal static CsmBusScopeLAChannel* AddChannel(CsmBusScopeRunControl* runControl, int[,] values, int triggerCount)
    {
        int rows = values.GetLength(0), samples = values.GetLength(1);
        CcmDataBuffer* data = Module1.NativeNew<CcmDataBuffer>();
        data->m_nSizeX = rows * samples;
        data->m_nBytesPerValue = sizeof(int);
        data->m_nSizeInvalues = rows * samples;
        int* block = (int*)Module1.@new((uint)(rows * samples * sizeof(int)));
        for (int s = 0; s < samples; s++)
            for (int r = 0; r < rows; r++)
                block[rows * s + r] = values[r, s];
        data->m_pData = (int)block;
        CsmBusScopeLAChannel* channel = Module1.NativeNew<CsmBusScopeLAChannel>();
        channel->pPatternData = data;
        channel->m_signedTriggerCount = triggerCount;

        int* channels = (int*)Module1.@new((uint)((runControl->m_nChannels + 1) * sizeof(int)));
        for (int i = 0; i < runControl->m_nChannels; i++)
            channels[i] = ((int*)runControl->m_pChannels)[i];
        channels[runControl->m_nChannels] = (int)channel;
        runControl->m_pChannels = (int)channels;
        runControl->m_nChannels++;
        runControl->nSamples = samples;
        runControl->nRowsPerChannel = rows;
        Module1.CafcCell_NotifyWatchers(&runControl->pAFCBusScopeSetupParams->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
        return channel;
    }

    /// <summary>
    /// Completes the acquisition: its time, seconds per sample, trigger position (samples from the
    /// memory's start), volts per row and offset (top) voltage are kept, its state and results are
    /// set, and the setup's watchers are told.
    /// </summary>
    internal static void CompleteAcquisition(CsmBusScopeRunControl* runControl, DateTime time, decimal secondsPerSample, long triggerPosition, long voltsPerRow, long offset)
    {
        runControl->acqTime = time.ToOADate();
        runControl->nSecondsPerSample = secondsPerSample;
        runControl->nTriggerPosOffsetFromMemStart = triggerPosition;
        runControl->nVoltsPerRow = voltsPerRow;
        runControl->nOffset = offset;
        if (runControl->m_psmAcqState == null)
        {
            runControl->m_psmAcqState = Module1.NewCell(0);
            runControl->m_psmAcqResults = Module1.NewCell(0);
        }
        Module1.CafcCell_NotifyWatchers(&runControl->pAFCBusScopeSetupParams->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}

internal unsafe partial class Module1
{
    /// <summary>COleDateTime to DateTime: the OLE date the value holds.</summary>
    internal static DateTime djl(double* oleDate)
    {
        return DateTime.FromOADate(*oleDate);
    }
}
