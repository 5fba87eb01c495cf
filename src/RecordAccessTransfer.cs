using System;

internal abstract partial class RecordAccess
{
    /// <summary>
    /// The bytes each record takes in the current format (0 once disposed).
    /// </summary>
    internal int BytesPerRecord
    {
        get { return ClientBytesPerRecord(); }
    }

    /// <summary>
    /// The records from the start on in the current format, one row of bytes each: count of them,
    /// or as many as there are after the start. A start outside the records or a count of 0 or
    /// less throws.
    /// </summary>
    public virtual byte[,] GetBytes(long start, int count)
    {
        lock (m_sampleBufLock)
        {
            byte[,] clientBytes = new byte[NumOutputRecords(start, count), ClientBytesPerRecord()];
            GetClientBytes(clientBytes, start);
            return clientBytes;
        }
    }

    /// <summary>The records as GetBytes reads them, one after the other in one array.</summary>
    public virtual byte[] GetBytes1D(long start, int count)
    {
        lock (m_sampleBufLock)
        {
            byte[] clientBytes = new byte[NumOutputRecords(start, count) * ClientBytesPerRecord()];
            GetClientBytes(clientBytes, start);
            return clientBytes;
        }
    }

    /// <summary>The records as GetBytes reads them, one string each.</summary>
    public virtual string[] GetStrings(long start, int count)
    {
        lock (m_sampleBufLock)
        {
            string[] clientStrings = new string[NumOutputRecords(start, count)];
            GetClientStrings(clientStrings, start);
            return clientStrings;
        }
    }
}
