using System;
using System.Net;
using System.Net.Sockets;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

partial class AcquisitionDataServer
{
    /// <summary>
    /// The setting (an environment variable) naming the address the server
    /// listens on; all addresses when it is not set.
    /// </summary>
    public const string ListenAddressSetting = "TLA700_ACQUISITION_SERVER_ADDRESS";

    /// <summary>
    /// The setting (an environment variable) naming the port the server
    /// listens on; PORT when it is not set.
    /// </summary>
    public const string ListenPortSetting = "TLA700_ACQUISITION_SERVER_PORT";

    /// <summary>
    /// The number of records sent per write, so large transfers do not need one large buffer.
    /// </summary>
    const int RecordsPerWrite = 4096;

    static IPAddress ListenAddress()
    {
        string value = Environment.GetEnvironmentVariable(ListenAddressSetting);
        IPAddress address;
        if (!string.IsNullOrEmpty(value) && IPAddress.TryParse(value.Trim(), out address))
        {
            return address;
        }
        return IPAddress.Any;
    }

    static int ListenPort()
    {
        string value = Environment.GetEnvironmentVariable(ListenPortSetting);
        int port;
        if (!string.IsNullOrEmpty(value) && int.TryParse(value.Trim(), out port) && port >= IPEndPoint.MinPort && port <= IPEndPoint.MaxPort)
        {
            return port;
        }
        return PORT;
    }

    /// <summary>
    /// Runs on the main thread for each accepted request: the raw records [start, start + count)
    /// of the system's data source at the index are written to the client as the number of
    /// records (Int64), the bytes per record (Int32) and the records. A request that cannot be
    /// served gets a record count of -1. The client is closed afterwards.
    /// </summary>
    void OnTransferClientSocketData()
    {
        TcpClient client = m_client;
        if (client == null)
        {
            return;
        }

        try
        {
            NetworkStream stream = client.GetStream();
            RecordAccess records = CreateRecordAccess(m_dataSourceIndex);
            if (records == null)
            {
                SocketWriteInt64(stream, RW_ERROR);
                return;
            }

            try
            {
                try
                {
                    records.FormatRaw();
                }
                catch (ArgumentException)
                {
                    // A source without channels has no raw format: answered as an unknown source.
                    SocketWriteInt64(stream, RW_ERROR);
                    return;
                }
                long available = records.NumberOfRecords(records.DataSet);
                if (m_startSample < 0 || m_startSample > available || m_numSamples < 0)
                {
                    SocketWriteInt64(stream, RW_ERROR);
                    return;
                }

                long count = Math.Min(m_numSamples, available - m_startSample);
                int bytesPerRecord = records.BytesPerRecord;
                if (SocketWriteInt64(stream, count) == RW_ERROR || SocketWriteInt32(stream, bytesPerRecord) == RW_ERROR)
                {
                    return;
                }

                long sent = 0;
                while (sent < count && bytesPerRecord > 0)
                {
                    int n = (int)Math.Min(RecordsPerWrite, count - sent);
                    byte[] buffer = records.GetBytes1D(m_startSample + sent, n);
                    if (SocketWriteBuffer(stream, buffer, buffer.Length) == RW_ERROR)
                    {
                        return;
                    }
                    sent += n;
                }
            }
            finally
            {
                records.Dispose();
            }
        }
        finally
        {
            client.Close();
            if (m_client == client)
            {
                m_client = null;
            }
        }
    }

    /// <summary>
    /// A raw-record reader of the acquisition of the system's data source at the index; null when
    /// there is no such source, it has no acquisition data it can give or no record reader.
    /// </summary>
    static RecordAccess CreateRecordAccess(int dataSourceIndex)
    {
        TlaSystem system = TlaSystem.GetGCSystem();
        IDataSource[] sources = (system != null) ? system.DataSources : null;
        if (sources == null || dataSourceIndex < 0 || dataSourceIndex >= sources.Length)
        {
            return null;
        }

        try
        {
            IStandardDataSource source = sources[dataSourceIndex] as IStandardDataSource;
            AcquisitionData acquisition = (source != null) ? source.GetAcquisitionDataObject() as AcquisitionData : null;
            if (acquisition == null || !acquisition.IsValid)
            {
                return null;
            }
            return acquisition.CreateRecordAccessObject() as RecordAccess;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }
}
