/*
 * Runs a TCP server on a background thread that accepts clients one after another, reads a fixed
 * request header from each and, when the header is complete, hands control to
 * OnTransferClientSocketData through NetRoot.Dispatch. The header is a 4-byte data source index,
 * an 8-byte start sample and an 8-byte sample count, 20 bytes in all, decoded with BitConverter in
 * the host's byte order. The socket thread and the dispatched handler share m_client and the three
 * request fields. CleanUp, also reached through Dispose, stops the listener, which ends the accept
 * loop, and closes the current client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Zalrotor.LogicAnalyzer.TpiNet;

partial class AcquisitionDataServer : IDisposable
{
    public delegate void TransferClientSocketData();
    /// <summary>
    /// Bound in the constructor to OnTransferClientSocketData and dispatched once for each client
    /// whose header was read in full.
    /// </summary>
    public TransferClientSocketData m_TransferClientSocketData = null;
    /// <summary>
    /// ReadClientParameters treats any field equal to this value as failure, so a client sending -1
    /// in a field is handled like a broken connection.
    /// </summary>
    static public int RW_ERROR = -1;

    int m_dataSourceIndex;
    long m_startSample;
    long m_numSamples = 0;
    static int PORT = 9100;
    int m_timeOutPeriod = 5000;

    Thread m_socketThread = null;
    TcpClient m_client = null;
    TcpListener m_server = null;
    bool m_isServerInitialised = false;

    public AcquisitionDataServer()
    {
        m_TransferClientSocketData = new TransferClientSocketData(OnTransferClientSocketData);
        m_socketThread = new Thread(new ThreadStart(this.CreateTcpListener));
        m_socketThread.Name = "Socket Data Transfer";
        m_socketThread.IsBackground = true;
        // IsBackground lets the process exit while this thread is still blocked in
        // AcceptTcpClient.
        m_socketThread.Start();
    }

    public void CreateTcpListener()  
    {
        TcpListener server=null; 
        // Server socket constructor binds server to local IP address and specifies port. 
        try  
        {  
            server=new TcpListener(ListenAddress(), ListenPort());
            // The address and port come from the settings (all addresses and PORT unless set), so the
            // server accepts connections only on the address it is told.
            server.Start();   // Activates server 
            m_server = server;
        }   
        catch (SocketException)  
        {  
            // If the port cannot be bound the thread ends quietly and m_server stays null, so
            // CleanUp has no listener to stop.
            return;
        }
        while (true)  
        {  
            try
            {
                m_client = server.AcceptTcpClient();  
            }
            catch (Exception)
            {
                // CleanUp stopped the listener.
                return;
            }
            // Blocks on the socket thread until the header arrives or a read fails; only a full
            // header sets m_isServerInitialised.
            ReadClientParameters();
            if (m_isServerInitialised)
            {
                // The client is left open in m_client for the dispatched handler to read from or
                // write to.
                NetRoot.Dispatch(m_TransferClientSocketData, null);
            }
            else
            {
                m_client.Close();
                m_client = null;
            }
            // Cleared after every client so the next connection must send its own complete header
            // before anything is dispatched.
            m_isServerInitialised = false;
        }
    }

    public void ReadClientParameters()
    {
        NetworkStream stream = m_client.GetStream();
        // Each field is read only if the previous one succeeded, and the first failure leaves
        // m_isServerInitialised false. Example: a client that sends 12 bytes and closes yields the
        // index and start sample but fails on the count.
        m_dataSourceIndex = SocketReadInt32(stream);
        if (m_dataSourceIndex != -1)
        {
            m_startSample = SocketReadInt64(stream);
            if (m_startSample != -1)
            {
                m_numSamples = SocketReadInt64(stream);
                if (m_numSamples != -1)
                {
                    m_isServerInitialised = true;
                }
            }
        }
    }

    public void CleanUp()
    {
        if (m_server != null)
        {
            m_server.Stop();
            // Setting m_server to null lets a second CleanUp skip Stop.
            m_server = null;
        }
        if (m_client != null)
        {
            m_client.Close();
        }
    }

    private int SocketReadInt32(System.Net.Sockets.NetworkStream stream)
    {
        Byte[] byteBuffer = new Byte[4];
        if (SocketReadBuffer(stream, byteBuffer) == RW_ERROR)
        {
            return RW_ERROR;
        }

        return BitConverter.ToInt32(byteBuffer, 0);
    }

    private long SocketReadInt64(System.Net.Sockets.NetworkStream stream)
    {
        Byte[] byteBuffer = new Byte[8];
        if (SocketReadBuffer(stream, byteBuffer) == RW_ERROR)
        {
            return RW_ERROR;
        }

        return BitConverter.ToInt64(byteBuffer, 0);
    }

    private int SocketWriteInt32(System.Net.Sockets.NetworkStream stream, int val)
    {
        Byte[] byteBuffer = BitConverter.GetBytes(val);
        int errorcode = RW_ERROR;
        if (SocketWriteBuffer(stream, byteBuffer, byteBuffer.Length) != RW_ERROR)
        {
            // ~(-1) is 0, so a successful write returns 0 and a failed one keeps -1, matching the
            // read helpers.
            errorcode = ~errorcode;
        }
        return errorcode;
    }

    private int SocketWriteInt64(System.Net.Sockets.NetworkStream stream, long val)
    {
        Byte[] byteBuffer = BitConverter.GetBytes(val);
        int errorcode = RW_ERROR;
        if (SocketWriteBuffer(stream, byteBuffer, byteBuffer.Length) != RW_ERROR)
        {
            errorcode = ~errorcode;
        }
        return errorcode;
    }

    private int SocketReadBuffer(System.Net.Sockets.NetworkStream stream, Byte[] byteBuffer)
    {
        int sizeRead = 0;
        int numBytesRead = 0;
        if (stream.CanRead)
        {
            // Read may return fewer bytes than asked, so the loop keeps filling the rest of the
            // buffer. Example: for 8 bytes, a 3-byte read leaves sizeRead at 3 and the next call
            // asks for 5 at offset 3.
            while (sizeRead < byteBuffer.Length)
            {
                try 
	            {	        
		            numBytesRead = stream.Read(byteBuffer, sizeRead, byteBuffer.Length - sizeRead);
	            }
	            catch (System.Exception)
	            {
                    return RW_ERROR;
	            }

                // A zero-byte read means the peer closed the connection; returning here keeps the
                // loop from spinning forever.
                if (numBytesRead == 0)
                {
                    return RW_ERROR;
                }
                sizeRead = numBytesRead + sizeRead; 
            }
            return 0;
        }

        return RW_ERROR;
    }

    private int SocketWriteBuffer(System.Net.Sockets.NetworkStream stream, 
        Byte[] byteBuffer, int size)
    {
        if (stream.CanWrite)
        {
            try
            {
                stream.Write(byteBuffer, 0, size);
            }
            catch (Exception e)
            {
                // A write failure is also shown to the user in a message box before the error code
                // is returned.
                MessageBox.Show(e.Message);
                return RW_ERROR;
            }
            return 0;
        }

        return RW_ERROR;
    }

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
        // Only the explicit Dispose path runs CleanUp; with disposing false nothing is released
        // here.
        if (disposing)
            this.CleanUp();
    }

    public void Dispose() 
    {
        // Call our helper method.
        // Specifying true for the argument indicates that 
        // we want Dispose to free all resources.
        this.Dispose(true);
      
        // Now, because we have already freed everything
        // we need to, we want to keep the system from 
        // needlessly calling the finalizer.
        System.GC.SuppressFinalize(this);
    }
    #endregion
}
