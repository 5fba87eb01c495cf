using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// J15: the host starts the bridge, whose data server answers (source, start, count) requests.
[Collection("NetRoot")]
public unsafe class AcquisitionDataServerTests
{
    /// <summary>A data-source plug-in whose acquisition is that of a scope instrument.</summary>
    class ScopeSource : IDataSourcePlugIn, IDataSource, IStandardDataSource, IDisposable
    {
        public static IntPtr Instrument;
        readonly ScopeAcquisitionData m_acquisition = new ScopeAcquisitionData((CcmInstrument*)Instrument);
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => null;
        public string UserName { get; set; } = "Scope";
        public string FilePath => "";
        public string FileName => "";
        public bool IsReference => false;
        public bool IsReadOnlySetup => true;
        public bool IsDataAvailable => true;
        public event EventHandler UserNameChanged { add { } remove { } }
        public IAcquisitionData GetAcquisitionDataObject() => m_acquisition;
        public IChannelGrouping GetChannelGroupingObject() => null;
        public void Dispose() => m_acquisition.Dispose();
    }

    /// <summary>Runs the body with the server set to listen on a free loopback port.</summary>
    static void OnLoopback(Action<int> body)
    {
        string oldAddress = Environment.GetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting);
        string oldPort = Environment.GetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting);
        int port = FreeLoopbackPort();
        Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting, "127.0.0.1");
        Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting, port.ToString());
        try
        {
            body(port);
        }
        finally
        {
            Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenAddressSetting, oldAddress);
            Environment.SetEnvironmentVariable(AcquisitionDataServer.ListenPortSetting, oldPort);
        }
    }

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
        OnLoopback(port =>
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
        });
    }

    [Fact]
    public void ASourcesRawScopeRecordsComeOverTheSocket()
    {
        CcmInstrument* instrument = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        Module1.CcmInstrument_AddScopeChannel(instrument, "Ch1", new short[] { 1, 2, 3, 0x1234 });
        Module1.CcmInstrument_AddScopeChannel(instrument, "Ch2", new short[] { -1, 5, 6, 7, 8 });
        ScopeSource.Instrument = (IntPtr)instrument;
        OnLoopback(port =>
        {
            using (var host = new InProcessHost())
            {
                // The scope is one of the host's instruments.
                Module1.CsmSystemModel_AddInstrument(host.System, Module1.NewCsmInstrument(instrument));
                NetRoot.PlugInManagerObject.CreatePlugIn(typeof(ScopeSource), false);
                int source = Array.FindIndex(NetRoot.TlaPlugInSupportObject.System.DataSources, s => s is ScopeSource);
                // Records 2 and 3 (the shorter channel has 4): 4 bytes each, every sample high byte first.
                byte[] expected = BitConverter.GetBytes(2L).Concat(BitConverter.GetBytes(4))
                    .Concat(new byte[] { 0, 3, 0, 6, 0x12, 0x34, 0, 7 }).ToArray();
                Assert.Equal(expected, Request(port, source, 2, 10));
                Assert.Equal(new byte[] { 0, 1, 0xFF, 0xFF }, Request(port, source, 0, 1).Skip(12));
                // A start past the end gets -1.
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, source, 5, 1));
            }
        });
    }
}

// J15: plug-ins find the bus-scope acquisition among the system's services and read its channels.
[Collection("NetRoot")]
public unsafe class BusScopeAcquisitionTests
{
    [Fact]
    public void APlugInFindsTheBusScopeAcquisitionAndReadsTheChannelsOfTheRunControl()
    {
        using (new InProcessHost())
        {
            Module1.dwg(Module1.dvt());
            var acquisition = (IBusScopeAcquisitionData)NetRoot.TlaPlugInSupportObject.GetService(typeof(IBusScopeAcquisitionData));
            BusScopeService.AddChannel(BusScopeService.GetBusScopeRunControl(), new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, -2);
            IBusScopeChannelRecord record = acquisition.GetChannelRecords().Last();
            Assert.Equal(-2, record.Triggers);
            Assert.Equal(new[] { 5, 6 }, record.GetRowData(1, 1, 2));
            Assert.Equal(new[] { 3, 6 }, record.GetColData(2, 0, 2));
        }
    }
}
