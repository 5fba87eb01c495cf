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
    /// Copies the records from the start, as many as whole records fit in the buffer, in the
    /// current format; used by the acquisition data server.
    /// </summary>
    internal void ReadRawRecords(byte[] buffer, long start)
    {
        GetClientBytes(buffer, start);
    }
}
