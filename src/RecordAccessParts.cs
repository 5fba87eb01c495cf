using System;

using Zalrotor.LogicAnalyzer.Common;

internal abstract partial class RecordAccess
{
    /// <summary>Empty provider and sample-buffer arrays; the instrument is set by the data that makes the reader.</summary>
    protected unsafe RecordAccess()
        : base(AFC_STATE_PRIORITY)
    {
        m_sampleBufLock = new object();
        m_polarize = false;
        m_dataSet = DataSetValue.Acquired;
        m_stringSeparator = ",";
        m_providers = (CObArray*)Module1.@new((uint)sizeof(CObArray));
        m_sampleBufs = (en*)Module1.@new((uint)sizeof(CPtrArray));
        m_clientBytesPerRecord = 0;
        m_instRef = new NativeInstRef();
        m_instRefHandler = new EventHandler(InstRefHandler);
        m_instRef.Removed += m_instRefHandler;
    }

    /// <summary>Reads from the instrument and hears when it is removed.</summary>
    public unsafe void SetInstrument(CcmInstrument* instrument)
    {
        m_instRef.SetInstrument(instrument);
        if (instrument != null)
        {
            AddBridgeCell((CafcCell*)instrument);
        }
    }

    private void InstRefHandler(object sender, EventArgs e)
    {
        CleanUp();
    }

    /// <summary>Lets go of the instrument's cells; later calls see IsGarbage and do nothing.</summary>
    protected override void CleanUp()
    {
        base.CleanUp();
        SetIsGarbage(true);
    }

    /// <summary>
    /// The number of records of the data set that can be read: the fewest samples any provider of
    /// the format holds; 0 without a format.
    /// </summary>
    public virtual long NumberOfRecords(DataSetValue which)
    {
        if (IsGarbage || !IsDataSetSupported(which))
        {
            return 0;
        }
        ValidateFormatProvider();
        int providers = NumProviders();
        if (providers == 0)
        {
            return 0;
        }
        long records = long.MaxValue;
        for (int i = 0; i < providers; i++)
        {
            records = Math.Min(records, NumProviderSamples(i, which));
        }
        return records;
    }

    /// <summary>The number of samples of the data set the provider at the index holds.</summary>
    protected abstract long NumProviderSamples(int index, DataSetValue which);

    protected unsafe int NumProviders()
    {
        return *(int*)((nint)m_providers + 8);
    }

    protected abstract void CopyToClientStrings(long startSample, int startElement, int numElements, string[] clientStrings);
}
