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
using Zalrotor.LogicAnalyzer.TpiNet;

// J15: the host starts the bridge, whose data server answers (source, start, count) requests.
[Collection("NetRoot")]
public unsafe class AcquisitionDataServerTests
{
    /// <summary>A data-source plug-in that has no acquisition data to give.</summary>
    const string NoAcquisitionSource = @"
public class NoAcquisition : IDataSourcePlugIn, IDataSource, IStandardDataSource
{
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => null;
    public string UserName { get; set; } = ""No acquisition"";
    public string FilePath => """";
    public string FileName => """";
    public bool IsReference => false;
    public bool IsReadOnlySetup => true;
    public bool IsDataAvailable => true;
    public event EventHandler UserNameChanged { add { } remove { } }
    public IAcquisitionData GetAcquisitionDataObject() => throw new NotSupportedException();
    public IChannelGrouping GetChannelGroupingObject() => null;
}";

    /// <summary>
    /// The host adds an LA instrument (group Addr of channels A0 and A1) and a DSO instrument
    /// (channels Ch1 and Ch2) with what they acquired; the system makes their modules.
    /// </summary>
    static void AddInstruments(CsmSystemModel* system)
    {
        CjmInstrument* la = ModuleJoinTests.NewLAInstrument("Bus", false);
        byte[][] levels = { new byte[] { 1, 0, 1, 1, 0 }, new byte[] { 0, 0, 1, 1, 1 } };
        for (int i = 0; i < levels.Length; i++)
            Module1.CcmInstrument_SetChannelSamples((CcmInstrument*)la, (int)DataSetValue.Acquired, Module1.LAInstrument_GetChannel(la, i), levels[i]);
        CcmInstrument* dso = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        Module1.CcmInstrument_AddScopeChannel(dso, "Ch1", new short[] { 1, 2, 3, 0x1234 });
        Module1.CcmInstrument_AddScopeChannel(dso, "Ch2", new short[] { -1, 5, 6, 7, 8 });
        foreach (var added in new[] { ((IntPtr)la, SmInstrument.smiLA), ((IntPtr)dso, SmInstrument.smiDSO) })
        {
            CsmInstrument* inst = Module1.NewCsmInstrument((CcmInstrument*)added.Item1);
            Module1.flp((CafcCompositeCell*)inst, Module1.SM_INSTRUMENT_TYPE, (int)added.Item2);
            Module1.CsmSystemModel_AddInstrument(system, inst);
        }
        Assert.True(InProcessHost.WaitFor(() => NetRoot.TlaPlugInSupportObject.System.DataSources.Length == 2));
    }

    static int SourceIndex<T>() => Array.FindIndex(NetRoot.TlaPlugInSupportObject.System.DataSources, s => s is T);

    static IRecordAccess Records<T>() =>
        ((IStandardDataSource)NetRoot.TlaPlugInSupportObject.System.DataSources[SourceIndex<T>()]).GetAcquisitionDataObject().CreateRecordAccessObject();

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
            using (var host = new PlugInHost(NoAcquisitionSource))
            {
                // A source without acquisition data, and no data source at index 3: the record count is -1.
                object source = host.Create("NoAcquisition");
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, Array.IndexOf(NetRoot.TlaPlugInSupportObject.System.DataSources, source), 0, 10));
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
            // Shut down: nothing listens on the port any more.
            using (var client = new TcpClient())
                Assert.Throws<SocketException>(() => client.Connect(IPAddress.Loopback, port));
        });
    }

    [Fact]
    public void TheRawRecordsOfTheHostsLAAndDSOModulesComeOverTheSocket()
    {
        OnLoopback(port =>
        {
            using (var host = new InProcessHost())
            {
                AddInstruments(host.System);
                int dso = SourceIndex<IDSOModule>(), la = SourceIndex<ILAModule>();
                // Records 2 and 3 (the shorter channel has 4): 4 bytes each, every sample high byte first.
                byte[] expected = BitConverter.GetBytes(2L).Concat(BitConverter.GetBytes(4))
                    .Concat(new byte[] { 0, 3, 0, 6, 0x12, 0x34, 0, 7 }).ToArray();
                Assert.Equal(expected, Request(port, dso, 2, 10));
                Assert.Equal(new byte[] { 0, 1, 0xFF, 0xFF }, Request(port, dso, 0, 1).Skip(12));
                // LA records 3 and 4: one byte of both channels each, A0 the low bit.
                Assert.Equal(BitConverter.GetBytes(2L).Concat(BitConverter.GetBytes(1)).Concat(new byte[] { 3, 2 }), Request(port, la, 3, 10));
                // A start past the end gets -1.
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, dso, 5, 1));
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, la, 6, 1));
                // A DSO without channels has no raw records: -1 too.
                ModuleJoinTests.AddInstrument(host.System, (CcmInstrument*)Module1.NativeNew<CjmInstrument>(), SmInstrument.smiDSO, "DSO-0");
                Assert.True(InProcessHost.WaitFor(() => NetRoot.TlaPlugInSupportObject.System.DataSources.Length == 3));
                Assert.Equal(BitConverter.GetBytes(-1L), Request(port, 2, 0, 1));
            }
        });
    }

    [Fact]
    public void APlugInReadsTheRecordsOfTheHostsLAAndScopeModules()
    {
        IRecordAccess la, dso;
        using (var host = new InProcessHost())
        {
            AddInstruments(host.System);
            // Raw: one field of every channel, A0 the low bit; a count past the end is clamped.
            la = Records<ILAModule>();
            la.FormatRaw();
            Assert.Equal(5, la.NumberOfRecords(DataSetValue.Acquired));
            Assert.Equal(new byte[,] { { 0 }, { 3 }, { 3 }, { 2 } }, la.GetBytes(1, 10));
            // Logical: a field per named group; objects: a channel bit is a field of its own.
            la.FormatLogical(new[] { "addr", "Addr" });
            Assert.Equal(new[] { "03,03", "02,02" }, la.GetStrings(3, 2));
            var a1 = ((IStandardDataSource)NetRoot.TlaPlugInSupportObject.System.DataSources[SourceIndex<ILAModule>()]).GetChannelGroupingObject().Bits[1];
            la.FormatObjects(new object[] { a1 });
            Assert.Equal(new byte[] { 0, 0, 1, 1, 1 }, la.GetBytes1D(0, 5));
            Assert.Throws<ArgumentException>(() => la.FormatLogical(new[] { "Data" }));
            Assert.Throws<ArgumentOutOfRangeException>(() => la.GetBytes1D(5, 1));

            dso = Records<IDSOModule>();
            dso.FormatLogical(new[] { "Ch2" });
            Assert.Equal(new byte[] { 0, 8 }, dso.GetBytes1D(4, 1));
            dso.FormatRaw();
            Assert.Equal(new byte[,] { { 0, 3, 0, 6 }, { 0x12, 0x34, 0, 7 } }, dso.GetBytes(2, 10));

            // An external oscilloscope the host adds gives its channel's records too.
            CcmInstrument* scope = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
            Module1.CcmInstrument_AddScopeChannel(scope, "Ext", new short[] { 9 });
            ModuleJoinTests.AddInstrument(host.System, scope, SmInstrument.smiExternalOscilloscope, "Ext");
            Assert.True(InProcessHost.WaitFor(() => SourceIndex<IExternalOscilloscopeModule>() >= 0));
            IRecordAccess ext = Records<IExternalOscilloscopeModule>();
            ext.FormatRaw();
            Assert.Equal(new byte[] { 0, 9 }, ext.GetBytes1D(0, 1));
        }
        // The readers go with their modules' acquisition data when the bridge shuts down.
        Assert.True(((IValidity)la).IsGarbage && ((IValidity)dso).IsGarbage);
    }
}

// J15: plug-ins find the bus-scope acquisition among the system's services and read its channels and results.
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

            // A completed acquisition's results; the vertical range runs up from the offset.
            var time = new DateTime(2026, 12, 14, 9, 30, 0);
            BusScopeService.CompleteAcquisition(BusScopeService.GetBusScopeRunControl(), time, 0.000000002m, 100, 10, 1000);
            Assert.Equal(time, acquisition.AcquisitionTime);
            Assert.Equal(0.000000002m, acquisition.HorizontalResolution);
            Assert.Equal(0.000000006m, acquisition.HorizontalRange);
            Assert.Equal(100m, acquisition.TriggerPosition);
            Assert.Equal(10m, acquisition.VerticalResolution);
            Assert.Equal(new[] { 1020m, 1000m }, new[] { acquisition.VerticalRange.Volts1, acquisition.VerticalRange.Volts2 });
            Assert.Equal(new[] { 3, 2 }, new[] { acquisition.SamplesPerRow, acquisition.SamplesPerCol });
        }
    }
}
