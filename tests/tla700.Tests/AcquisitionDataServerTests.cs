using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// J15: the host starts the bridge, whose data server answers (source, start, count) requests.
[Collection("NetRoot")]
public class AcquisitionDataServerTests
{
    static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Connects once the listener is up; the bridge's UI thread (this one) is pumped meanwhile.
    static TcpClient Connect(int port)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            var client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, port);
                return client;
            }
            catch (SocketException)
            {
                client.Close();
                if (watch.ElapsedMilliseconds > 10000)
                    throw;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }

    static byte[] Request(int port, int source, long start, long count)
    {
        using (TcpClient client = Connect(port))
        {
            NetworkStream stream = client.GetStream();
            var writer = new BinaryWriter(stream);
            writer.Write(source);
            writer.Write(start);
            writer.Write(count);
            writer.Flush();
            Task<byte[]> reply = Task.Run(() =>
            {
                var all = new MemoryStream();
                stream.CopyTo(all);
                return all.ToArray();
            });
            // The reply is written on the bridge's main thread: pump it until the server closes.
            var watch = Stopwatch.StartNew();
            while (!reply.IsCompleted && watch.ElapsedMilliseconds < 10000)
                Application.DoEvents();
            Assert.True(reply.IsCompleted, "the server did not answer");
            return reply.Result;
        }
    }

    [Fact]
    public void TheBridgeServesOnTheSetAddressAnswersAMissingSourceWithAnErrorAndStopsOnShutDown()
    {
        string oldAddress = Environment.GetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting);
        string oldPort = Environment.GetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting);
        int port = FreeLoopbackPort();
        Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting, "127.0.0.1");
        Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting, port.ToString());
        try
        {
            Module1.dvo();
            try
            {
                // No data source at index 3: the record count is -1.
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, 3, 0, 10));
                // A request cut short (no count) is closed without an answer.
                using (TcpClient client = Connect(port))
                {
                    NetworkStream stream = client.GetStream();
                    stream.Write(BitConverter.GetBytes(0), 0, 4);
                    client.Client.Shutdown(SocketShutdown.Send);
                    stream.ReadTimeout = 10000;
                    Assert.Equal(0, stream.Read(new byte[8], 0, 8));
                }
            }
            finally
            {
                Module1.dvp();
            }
            // Shut down: nothing listens on the port any more.
            using (var client = new TcpClient())
                Assert.Throws<SocketException>(() => client.Connect(IPAddress.Loopback, port));
        }
        finally
        {
            Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting, oldAddress);
            Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting, oldPort);
        }
    }
}
