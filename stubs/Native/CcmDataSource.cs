// Stands in for the native host application: a data source (the acquired data of one module) that windows show.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header (watched for filter changes, aux bit kFilter), +24 the data set
/// shown (the DataSetValue's number), +28 the filter applied (CcmFilter*), +32 the timebase the data
/// comes from (Timebase), +36 the module's instrument (CcmInstrument*), +128 the module object
/// (a CObject whose run-time class names the kind of module; 0 when none).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 132)]
public unsafe struct CcmDataSource
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_dataSet;
    [FieldOffset(28)] internal int m_pFilter;
    [FieldOffset(32)] internal int m_timebase;
    [FieldOffset(36)] internal int m_pInstrument;
    [FieldOffset(128)] internal int m_pModule;

    public int dataSet()
    {
        return m_dataSet;
    }

    public CcmFilter* filter()
    {
        return (CcmFilter*)m_pFilter;
    }

    public CcmInstrument* instrument()
    {
        return (CcmInstrument*)m_pInstrument;
    }
}

internal static unsafe class CcmDataSourceFunctions
{
    /// <summary>The native data-set number is the SDK DataSetValue's number.</summary>
    internal static Zalrotor.LogicAnalyzer.Common.DataSetValue ToDataSetValue(int dataSet)
    {
        return (Zalrotor.LogicAnalyzer.Common.DataSetValue)dataSet;
    }
}

internal unsafe partial class Module1
{
    internal static CcmDataSource* NewDataSource(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet, Timebase timebase)
    {
        CcmDataSource* source = NativeNew<CcmDataSource>();
        source->m_pInstrument = (int)instrument;
        source->m_dataSet = (int)dataSet;
        source->m_timebase = (int)timebase;
        return source;
    }

    static readonly System.Collections.Generic.Dictionary<(IntPtr, int), IntPtr> s_instrumentDataSources = new System.Collections.Generic.Dictionary<(IntPtr, int), IntPtr>();

    /// <summary>The instrument's data source of the data set (one per instrument and data set).</summary>
    internal static CcmDataSource* CcmInstrument_GetDataSource(CcmInstrument* instrument, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet)
    {
        lock (s_instrumentDataSources)
        {
            if (!s_instrumentDataSources.TryGetValue(((IntPtr)instrument, (int)dataSet), out IntPtr source))
            {
                source = (IntPtr)NewDataSource(instrument, dataSet, Timebase.eOFF);
                s_instrumentDataSources[((IntPtr)instrument, (int)dataSet)] = source;
            }
            return (CcmDataSource*)source;
        }
    }

    /// <summary>Applies a filter (null for none); the source's watchers are told with the filter bit.</summary>
    internal static void CcmDataSource_SetFilter(CcmDataSource* source, CcmFilter* filter)
    {
        source->m_pFilter = (int)filter;
        CafcCell_NotifyWatchers(&source->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT, camValueBits.kFilter);
    }

    /// <summary>The timebase the data source's data comes from.</summary>
    internal static Timebase fgt(CcmDataSource* source)
    {
        return (Timebase)source->m_timebase;
    }
}
