/*
 * Tests the managed wrappers the bridge puts around plug-ins. A wrapper passes on a plug-in's
 * events, with itself as sender, until the plug-in turns invalid. It catches and flags some
 * plug-in failures and lets others reach the caller. PlugInHost reuses PlugInManagerJobTests'
 * setup and teardown, so each test gets a fresh bridge and plug-in folder.
 */
using System;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The bridge started as the host starts it, with a plug-in assembly built from the source into its
/// plug-in folder and discovered (dwg); plug-ins are created by type name through dwo.
/// </summary>
unsafe sealed class PlugInHost : IDisposable
{
    /// <summary>
    /// Constructing the job tests object runs the whole host setup, and Dispose runs its teardown.
    /// </summary>
    readonly PlugInManagerJobTests m_host = new PlugInManagerJobTests();

    public PlugInHost(string source)
    {
        // Compilation and discovery happen before any Create.
        PlugInManagerJobTests.Build(m_host.folder, source);
        Module1.dwg(Module1.dvt());
    }

    public static PlugInManager Manager => NetRoot.PlugInManagerObject;

    /// <summary>
    /// First throws if the type was not discovered.
    /// </summary>
    public Type Type(string name) => Manager.GetTypes().First(t => t.Name == name);

    public dynamic Create(string type)
    {
        Assert.True(Module1.dwo(Module1.dvt(), Module1.NativeString(Type(type).AssemblyQualifiedName), false));
        // Returns the newest instance of the type, the one just created. It is dynamic, so tests
        // can reach members only the built type has.
        return Manager.GetAllPlugIns().Last(p => p.GetType().Name == type);
    }

    public static CnetmPlugInProxyCell* Cell(object plugIn) => Manager.GetProxyCell((IPlugIn)plugIn);

    public void Dispose() => m_host.Dispose();
}

/// <summary>
/// Tests in the NetRoot collection run one at a time, because they share the bridge's statics.
/// </summary>
[Collection("NetRoot")]
public unsafe class PlugInTests
{
    /// <summary>
    /// Acq's setters, run methods and status members throw the exception held in Failure, so a test
    /// picks what each wrapper call meets. Invalidate, Run and Rename raise their events without a
    /// null check, so they rely on the wrapper having subscribed. TimebaseSampleDepth fails only
    /// for data sets other than Timing. Ldm's AddMeasurement always throws PlugInException.
    /// </summary>
    const string Source = @"
public class Acq : IAcquisitionPlugIn, IValidity, IDetailedStatus
{
    public Exception Failure;
    void Fail() { if (Failure != null) throw Failure; }
    bool valid = true;
    public bool IsValid => valid;
    public bool IsGarbage => !valid;
    public event EventHandler ValidityChanged;
    public void Invalidate() { valid = false; ValidityChanged(this, EventArgs.Empty); }
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => null;
    string name = ""src"";
    public string UserName { get => name; set { name = value ?? throw new ArgumentNullException(); UserNameChanged?.Invoke(this, EventArgs.Empty); } }
    public string FilePath => """";
    public string FileName => """";
    public bool IsReference => false;
    public bool IsReadOnlySetup => false;
    public bool IsDataAvailable => false;
    public event EventHandler UserNameChanged;
    public bool StartBeforeMainframe => true;
    public bool CanTriggerSystem => false;
    public bool CanBeTriggered => false;
    public PlugInTriggerMode TriggerMode { get; set; }
    public bool IsEnabled { get => true; set => Fail(); }
    public RunStateValue RunState => RunStateValue.Stopped;
    public void SetupForStart() => Fail();
    public void Start(DateTime t) => Fail();
    public void Stop() => Fail();
    public IDetailedStatus GetDetailedStatus() => this;
    public event RunStateChangedHandler RunStateChanged;
    public void Run(RunStateValue s) => RunStateChanged(this, new RunStateEventArgs(s));
    public bool TimebaseStatusSupported(DataSetValue d) => throw Failure;
    public RunStateValue TimebaseRunState(DataSetValue d) => throw Failure;
    public long TimebaseSampleDepth(DataSetValue d) { if (d != DataSetValue.Timing) Fail(); return 4096; }
    public int TimebaseTriggerPercent(DataSetValue d) => 50;
    public long TimebaseTriggerPrefill(DataSetValue d) => 0;
    public long TimebaseTriggerPostfill(DataSetValue d) => 0;
}
public class Win : IDataWindowPlugIn
{
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => null;
    public string UserName { get => ""win""; set { } }
    public IDataSource[] GetDataSources() => new IDataSource[0];
    public event EventHandler UserNameChanged;
    public void Rename() => UserNameChanged(this, EventArgs.Empty);
    public bool IsValid => true;
    public event EventHandler ValidityChanged { add { } remove { } }
}
public class Ldm : IPlugIn, ILDM
{
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public bool AddMeasurement(ILAMeasurement m) => throw new PlugInException();
    public Type[] GetSupportedMeasurements() => null;
    public bool RemoveMeasurement(ILAMeasurement m) => true;
}";

    [Fact]
    public void PlugInChangesReachTheWrapperUntilThePlugInGoesInvalid()
    {
        using (var host = new PlugInHost(Source))
        {
            dynamic acq = host.Create("Acq"), win = host.Create("Win");
            // Each native cell maps to the plug-in's managed wrapper, whose events the test
            // watches.
            var proxy = (AcquisitionPlugIn)CellMapper.GetAssociatedObject((CafcCell*)PlugInHost.Cell((object)acq));
            var windowProxy = (DataWindowPlugIn)CellMapper.GetAssociatedObject((CafcCell*)PlugInHost.Cell((object)win));
            object nameSender = null, runSender = null, windowSender = null;
            int validityChanges = 0;
            proxy.UserNameChanged += (s, e) => nameSender = s;
            proxy.RunStateChanged += (s, e) => runSender = s;
            proxy.ValidityChanged += (s, e) => validityChanges++;
            windowProxy.UserNameChanged += (s, e) => windowSender = s;

            acq.UserName = "renamed";
            acq.Run(RunStateValue.PreTriggerState);
            win.Rename();
            // The wrapper, not the plug-in, is the sender of each forwarded event.
            Assert.Same(proxy, nameSender);
            Assert.Same(proxy, runSender);
            Assert.Same(windowProxy, windowSender);

            // An invalid plug-in is deleted: its wrapper turns garbage and lets go of the plug-in.
            acq.Invalidate();
            // The validity change is forwarded once, and the wrapper now reports invalid and
            // garbage. A later rename is no longer forwarded.
            Assert.Equal(1, validityChanges);
            Assert.False(proxy.IsValid);
            Assert.True(proxy.IsGarbage);
            nameSender = null;
            acq.UserName = "again";
            Assert.Null(nameSender);
        }
    }

    [Fact]
    public void SomePlugInFailuresAreLoggedAndOthersReachTheCaller()
    {
        using (var host = new PlugInHost(Source))
        {
            dynamic acq = host.Create("Acq"), ldm = host.Create("Ldm");
            // GetManagedProxy returns the wrapper directly from the plug-in object.
            var proxy = (AcquisitionPlugIn)PlugInHost.Manager.GetManagedProxy((IPlugIn)acq);
            acq.Failure = new NotSupportedException();

            proxy.IsEnabled = false;
            // The failing IsEnabled setter is caught and flagged. Stop and SetupForStart let the
            // same NotSupportedException reach the caller.
            Assert.True(proxy.CaughtException());
            Assert.Throws<NotSupportedException>(() => proxy.Stop());
            Assert.Throws<NotSupportedException>(() => proxy.SetupForStart());

            acq.Failure = new PlugInException();
            // A PlugInException from Start is caught and flagged.
            proxy.Start(DateTime.Now);
            Assert.True(proxy.CaughtException());

            // The plug-in rejects null with ArgumentNullException; the wrapper catches it and the
            // name stays "src".
            proxy.UserName = null;
            Assert.True(proxy.CaughtException());
            Assert.Equal("src", proxy.UserName);

            // The detailed status logs state errors, but Supported lets argument errors through.
            acq.Failure = new ArgumentException();
            // For Timing, the plug-in returns 4096. For State it throws, and the status wrapper
            // gives 0 and Stopped instead. Only TimebaseStatusSupported lets the ArgumentException
            // through.
            PlugInDetailedStatus status = proxy.GetPlugInDetailedStatus();
            Assert.Equal(4096, status.TimebaseSampleDepth(DataSetValue.Timing));
            Assert.Equal(0, status.TimebaseSampleDepth(DataSetValue.State));
            Assert.True(status.CaughtException());
            Assert.Equal(RunStateValue.Stopped, status.TimebaseRunState(DataSetValue.State));
            Assert.Throws<ArgumentException>(() => status.TimebaseStatusSupported(DataSetValue.State));

            // A measurement plug-in logs the plug-in's failures.
            var measurer = (LADataMeasurementPlugin)PlugInHost.Manager.GetManagedProxy((IPlugIn)ldm);
            // AddMeasurement's PlugInException is caught, giving false.
            Assert.False(measurer.AddMeasurement(null));
            Assert.True(measurer.CaughtException());
        }
    }
}
