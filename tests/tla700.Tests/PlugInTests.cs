using System;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

public unsafe class PlugInTests
{
    class FakeAcquisition : IAcquisitionPlugIn, ILDM, IValidity
    {
        public bool IsValid { get; set; } = true;
        public bool IsGarbage { get; set; }
        public event EventHandler ValidityChanged;
        public void SetValidity(bool valid, bool garbage) { IsValid = valid; IsGarbage = garbage; ValidityChanged?.Invoke(this, EventArgs.Empty); }
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => null;
        string name = "src";
        public string UserName { get => name; set { name = value ?? throw new ArgumentNullException(); UserNameChanged?.Invoke(this, EventArgs.Empty); } }
        public string FilePath => "";
        public string FileName => "";
        public bool IsReference => false;
        public bool IsReadOnlySetup => false;
        public bool IsDataAvailable => false;
        public event EventHandler UserNameChanged;
        public bool StartBeforeMainframe => true;
        public bool CanTriggerSystem => false;
        public bool CanBeTriggered => false;
        public PlugInTriggerMode TriggerMode { get; set; }
        public Exception Failure;
        public bool IsEnabled { get => true; set => throw Failure; }
        public RunStateValue RunState => RunStateValue.Stopped;
        public void SetupForStart() => throw Failure;
        public void Start(DateTime t) => throw Failure;
        public void Stop() => throw Failure;
        public IDetailedStatus GetDetailedStatus() => null;
        public event RunStateChangedHandler RunStateChanged;
        public void Run(RunStateValue s) => RunStateChanged?.Invoke(this, new RunStateEventArgs(s));
        public bool AddMeasurement(ILAMeasurement m) => throw Failure;
        public Type[] GetSupportedMeasurements() => new[] { typeof(int) };
        public bool RemoveMeasurement(ILAMeasurement m) => true;
    }

    class FakeWindow : IDataWindowPlugIn
    {
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => null;
        public string UserName { get; set; } = "win";
        public IDataSource[] GetDataSources() => new IDataSource[0];
        public event EventHandler UserNameChanged;
        public void Rename() => UserNameChanged?.Invoke(this, EventArgs.Empty);
        public bool IsValid => true;
        public event EventHandler ValidityChanged { add { } remove { } }
    }

    class FakeStatus : IDetailedStatus
    {
        public Exception Failure;
        public bool TimebaseStatusSupported(DataSetValue d) => throw Failure;
        public RunStateValue TimebaseRunState(DataSetValue d) => throw Failure;
        public long TimebaseSampleDepth(DataSetValue d) => d == DataSetValue.Timing ? 4096 : throw Failure;
        public int TimebaseTriggerPercent(DataSetValue d) => 50;
        public long TimebaseTriggerPrefill(DataSetValue d) => 0;
        public long TimebaseTriggerPostfill(DataSetValue d) => 0;
    }

    class Watcher : TpiProxyCell
    {
        public int Updates;
        public Watcher(CnetmPlugInProxyCell* cell) { AddBridgeCell((CafcCell*)cell); }
        public override void Update(CnetmAfcBridgeCell* bridgeCell) { Updates++; }
    }

    [Fact]
    public void WrapperMapsItsNativeCellAndFollowsThePlugInsValidity()
    {
        var plugIn = new FakeAcquisition();
        var proxy = new PlugIn(plugIn);
        CafcCell* cell = (CafcCell*)proxy.GetPlugInProxyCell();
        int changes = 0;
        proxy.ValidityChanged += (s, e) => changes++;

        Assert.Same(proxy, CellMapper.GetAssociatedObject(cell));
        Assert.True(proxy.IsValid);

        plugIn.SetValidity(false, true);
        Assert.Equal(1, changes);
        Assert.False(proxy.IsValid);
        Assert.True(proxy.IsGarbage);

        proxy.Dispose();
        Assert.Null(CellMapper.GetAssociatedObject(cell));
    }

    [Fact]
    public void RenameAndRunStateReachTheNativeCellAndTheWrapperUntilDisposed()
    {
        var plugIn = new FakeAcquisition();
        var proxy = new AcquisitionPlugIn(plugIn);
        var watcher = new Watcher(proxy.GetPlugInProxyCell());
        object nameSender = null, runSender = null;
        proxy.UserNameChanged += (s, e) => nameSender = s;
        proxy.RunStateChanged += (s, e) => runSender = s;

        Assert.True(proxy.GetAfcAcquisitionPlugIn() != null);
        Assert.Same(proxy, CellMapper.GetAssociatedObject((CafcCell*)proxy.GetPlugInProxyCell()));
        plugIn.UserName = "renamed";
        plugIn.Run(RunStateValue.PreTriggerState);
        Assert.Same(proxy, nameSender);
        Assert.Same(proxy, runSender);
        Assert.Equal(2, watcher.Updates);

        proxy.Dispose();
        nameSender = null;
        plugIn.UserName = "again";
        Assert.Null(nameSender);
        Assert.True(proxy.IsGarbage);
    }

    [Fact]
    public void DataWindowGetsItsOwnCellAndPassesRenamesOn()
    {
        var plugIn = new FakeWindow();
        var proxy = new DataWindowPlugIn(plugIn);
        var watcher = new Watcher(proxy.GetPlugInProxyCell());
        object sender = null;
        proxy.UserNameChanged += (s, e) => sender = s;

        Assert.False(proxy.IsGarbage);
        Assert.Equal(CnetmDataWindowPlugIn.Kind, ((CafcCell*)proxy.GetAfcDataWindowPlugIn())->m_kind);
        plugIn.Rename();
        Assert.Same(proxy, sender);
        Assert.Equal(1, watcher.Updates);
    }

    [Fact]
    public void SomePlugInFailuresAreLoggedAndOthersReachTheCaller()
    {
        var plugIn = new FakeAcquisition { Failure = new NotSupportedException() };
        var proxy = new AcquisitionPlugIn(plugIn);

        proxy.IsEnabled = false;
        Assert.True(proxy.CaughtException());
        Assert.Throws<NotSupportedException>(() => proxy.Stop());
        Assert.Throws<NotSupportedException>(() => proxy.SetupForStart());

        plugIn.Failure = new PlugInException();
        proxy.Start(DateTime.Now);
        Assert.True(proxy.CaughtException());

        proxy.UserName = null;
        Assert.True(proxy.CaughtException());
        Assert.Equal("src", proxy.UserName);
    }

    [Fact]
    public void DetailedStatusLogsStateErrorsButSupportedLetsArgumentErrorsThrough()
    {
        var status = new PlugInDetailedStatus(new FakeStatus { Failure = new ArgumentException() });

        Assert.True(status.GetAfcPlugInDetailedStatus() != null);
        Assert.Equal(4096, status.TimebaseSampleDepth(DataSetValue.Timing));
        Assert.Equal(0, status.TimebaseSampleDepth(DataSetValue.State));
        Assert.True(status.CaughtException());
        Assert.Equal(RunStateValue.Stopped, status.TimebaseRunState(DataSetValue.State));
        Assert.Throws<ArgumentException>(() => status.TimebaseStatusSupported(DataSetValue.State));
    }

    [Fact]
    public void MeasurementPlugInGetsItsOwnCellAndLogsPlugInFailures()
    {
        var plugIn = new FakeAcquisition { Failure = new PlugInException() };
        var proxy = new LADataMeasurementPlugin(plugIn);
        CafcCell* cell = (CafcCell*)proxy.GetPlugInProxyCell();

        Assert.True(proxy.IsValid);
        Assert.Equal(CnetmLADataMeasurementPlugIn.Kind, cell->m_kind);
        Assert.False(proxy.AddMeasurement(null));
        Assert.True(proxy.CaughtException());
        Assert.Equal(new[] { typeof(int) }, proxy.GetSupportedMeasurements());
    }
}
