/*
 * Base reader that turns samples held by native providers into client arrays of bytes or strings,
 * one entry per record. A Format call (raw, logical groupings or objects) runs a subclass
 * validator under m_sampleBufLock; the validator picks the providers and sets the bytes per
 * record. A read checks the requested range with NumOutputRecords, then splits it into chunks of
 * at most SampleRequestLimit records. For each chunk the subclass fills its source buffers and
 * copies them into the client array. Once IsGarbage is set, by CleanUp when the instrument goes,
 * setters are ignored, counts are 0 and reads copy nothing.
 */
using System;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.Common;

internal abstract partial class RecordAccess : TpiProxyCell, IRecordAccess
{
    protected bool m_polarize;

    protected DataSetValue m_dataSet;

    protected string m_stringSeparator;

    /// <summary>
    /// Native list of the providers of the current format; its element count is the int that
    /// NumProviders and ValidateFormatProvider read.
    /// </summary>
    protected unsafe CObArray* m_providers;

    protected unsafe en* m_sampleBufs;

    /// <summary>
    /// Size of one record in client byte arrays; the flat GetClientBytes divides the array length
    /// by it to get the record count, and ScopeRecordAccess adds 2 per channel.
    /// </summary>
    protected int m_clientBytesPerRecord;

    /// <summary>
    /// Held by every Format call and by GetBytes, GetBytes1D and GetStrings, so the format cannot
    /// change while records are being copied.
    /// </summary>
    protected readonly object m_sampleBufLock;

    protected NativeInstRef m_instRef;

    protected EventHandler m_instRefHandler;

    /// <summary>
    /// Always called just before a CopyTo* call with the same start sample and count, so the copy
    /// can rely on the buffers holding that chunk.
    /// </summary>
    protected abstract void FillSourceBuffers(long startSample, int numSamples);

    protected abstract void CopyToClientBytes(long startSample, int startElement, int numElements, byte[,] clientBytes);

    protected abstract void CopyToClientBytes1D(long startSample, int startElement, int numElements, byte[] clientBytes);

    /// <summary>
    /// A false return from any Validate* method makes the matching Format call throw
    /// ArgumentException.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatRaw();

    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatLogical(string[] groupings);

    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatObjects(object[] objects);

    private void ReleaseResources()
    {
        CleanUp();
    }

    /// <summary>
    /// Runs when a bridge cell reports a change; once the instrument is gone the reader cleans up,
    /// and CleanUp marks it garbage.
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (!IsGarbage && m_instRef.GetInstrument() == null)
        {
            CleanUp();
        }
    }

    public virtual bool Polarize
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_polarize;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!IsGarbage)
            {
                m_polarize = value;
            }
        }
    }

    public virtual DataSetValue DataSet
    {
        get
        {
            return m_dataSet;
        }
        set
        {
            if (!IsGarbage)
            {
                // Only Acquired passes the base IsDataSetSupported, so any other value throws
                // unless a subclass accepts it; once garbage, the value is dropped without an
                // error.
                if (!IsDataSetSupported(value))
                {
                    throw new ArgumentException("Acquisition data for the given data set is not supported.");
                }
                m_dataSet = value;
            }
        }
    }

    public virtual string StringSeparator
    {
        get
        {
            return m_stringSeparator;
        }
        set
        {
            if (!IsGarbage)
            {
                m_stringSeparator = value;
            }
        }
    }

    public virtual string TimestampGroupName => string.Empty;

    public virtual decimal RawTimestampMultiplier => 0;

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool IsDataSetSupported(DataSetValue which)
    {
        bool supported = false;
        if (!IsGarbage && DataSetValue.Acquired == which)
        {
            supported = true;
        }
        return supported;
    }

    public virtual void FormatRaw()
    {
        if (!IsGarbage)
        {
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatRaw())
                {
                    throw new ArgumentException("Invalid grouping specified for record access.");
                }
            }
        }
    }

    public virtual void FormatLogical(string[] groupings)
    {
        if (!IsGarbage)
        {
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatLogical(groupings))
                {
                    throw new ArgumentException("Invalid grouping specified for record access.");
                }
            }
        }
    }

    public virtual void FormatObjects(object[] objects)
    {
        if (!IsGarbage)
        {
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatObjects(objects))
                {
                    throw new ArgumentException("Invalid objects specified for record access.");
                }
            }
        }
    }

    /// <summary>
    /// With no providers yet, the raw format is applied so NumberOfRecords has providers to count;
    /// its result is not checked, and if it adds none NumberOfRecords returns 0.
    /// </summary>
    protected unsafe void ValidateFormatProvider()
    {
        if (*(int*)((nint)m_providers + 8) == 0)
        {
            ValidateFormatRaw();
        }
    }

    /// <summary>
    /// Example: with 100 records, start 90 and count 20 give 10, and count 5 gives 5. A start below
    /// 0 or at or past the record count throws for start before count is checked; with no records
    /// every start throws. Garbage gives 0.
    /// </summary>
    protected int NumOutputRecords(long start, int count)
    {
        if (IsGarbage)
        {
            return 0;
        }
        long records = NumberOfRecords(DataSet);
        if (records > start && 0 <= start)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Narrowed to int only once capped by count, which is an int.
            long available = records - start;
            if (count < available)
            {
                available = count;
            }
            return (int)available;
        }
        throw new ArgumentOutOfRangeException("start");
    }

    protected void GetClientBytes(byte[] clientBytes, long start)
    {
        if (!IsGarbage)
        {
            long sample = start;
            // Record count from the byte length; element counts records, not bytes, and the
            // subclass maps it into the flat array.
            int remaining = clientBytes.Length / m_clientBytesPerRecord;
            int element = 0;
            if (0 < remaining)
            {
                int chunk;
                do
                {
                    // Example: 10 records with a limit of 4 are read as 4, 4 and 2, with sample
                    // and element advancing together; SampleRequestLimit must return at least 1 or
                    // the loop never ends.
                    chunk = SampleRequestLimit(remaining);
                    FillSourceBuffers(sample, chunk);
                    CopyToClientBytes1D(sample, element, chunk, clientBytes);
                    sample += chunk;
                    element = chunk + element;
                    remaining -= chunk;
                }
                while (0 < remaining);
            }
        }
    }

    protected void GetClientBytes(byte[,] clientBytes, long start)
    {
        if (!IsGarbage)
        {
            long sample = start;
            // One record per row; chunking is the same as in the flat version.
            int remaining = clientBytes.GetLength(0);
            int element = 0;
            if (0 < remaining)
            {
                int chunk;
                do
                {
                    chunk = SampleRequestLimit(remaining);
                    FillSourceBuffers(sample, chunk);
                    CopyToClientBytes(sample, element, chunk, clientBytes);
                    sample += chunk;
                    element = chunk + element;
                    remaining -= chunk;
                }
                while (0 < remaining);
            }
        }
    }

    protected void GetClientStrings(string[] clientStrings, long start)
    {
        if (!IsGarbage)
        {
            long sample = start;
            int remaining = clientStrings.GetLength(0);
            int element = 0;
            if (0 < remaining)
            {
                int chunk;
                do
                {
                    chunk = SampleRequestLimit(remaining);
                    FillSourceBuffers(sample, chunk);
                    CopyToClientStrings(sample, element, chunk, clientStrings);
                    sample += chunk;
                    element = chunk + element;
                    remaining -= chunk;
                }
                while (0 < remaining);
            }
        }
    }

    /// <summary>
    /// 0 once garbage; together with NumOutputRecords returning 0, GetBytes then builds empty
    /// arrays.
    /// </summary>
    protected int ClientBytesPerRecord()
    {
        if (IsGarbage)
        {
            return 0;
        }
        return m_clientBytesPerRecord;
    }

    /// <summary>
    /// The default reads every requested record in one chunk; overrides may cap the count but must
    /// keep it positive.
    /// </summary>
    protected virtual int SampleRequestLimit(int samplesRequested)
    {
        return samplesRequested;
    }

    protected virtual unsafe CcmInstrument* GetCommonInstrument()
    {
        return m_instRef.GetInstrument();
    }

    /// <summary>
    /// Subclass resources are released first, and the finally makes the base dispose run even if
    /// CleanUp throws; with disposing false, only the base runs.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseResources();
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
