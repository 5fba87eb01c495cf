/*
 * A small serial support package is compiled into its own temporary plug-in directory. The tests
 * check how the host's serial manager uses it: creating a setup and module configuration for a
 * firmware ID, answering busy queries, letting setups go, judging firmware and module
 * compatibility, and mirroring the package's timebases and lanes as native objects. The package
 * reports its constructor arguments, invalidation and timebase list through AppDomain data under
 * "pkg." keys; the constructor clears these and Told reads them. Dispose tears down the host
 * before deleting the directory.
 */
using System;
using System.IO;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

// J9: the host has the serial manager make a module's setup from the installed support package.
[Collection("NetRoot")]
public unsafe class SerialSupportTests : IDisposable
{
    // A support package as a third party ships it: a hardware setup marked with its firmware
    // identity, and a module configuration. It tells what it was handed through AppDomain data.
    const string PackageSource = @"
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
namespace SerialPkg {
  public class Compat : FirmwareCompatibility {
    public override bool IsHardwareCompatible(string id) { return id == ""FW-HW""; }
    public override bool IsSavedSetupCompatible(string id) { return id == ""FW-SAVED""; }
  }
  [FirmwareIdentity(""FW-A"", LoadCompatibility = new string[] { ""FW-OLD"" }, CompatibilityType = typeof(Compat))]
  public class Setup : IHWSetup, IAppComm, IBusy {
    static void Tell(string k, object v) { AppDomain.CurrentDomain.SetData(""pkg."" + k, v); }
    public Setup(IHWAccess access, bool noGroup) { Tell(""access"", access); Tell(""noGroup"", noGroup); }
    public bool Busy;
    public bool IsValid { get { return true; } }
    public bool IsGarbage { get { return false; } }
    public event EventHandler ValidityChanged { add { } remove { } }
    public event EventHandler Defaulted { add { } remove { } }
    public void Default() { }
    public event EventHandler TimebasesChanged;
    public void ChangeTimebases() { TimebasesChanged(this, EventArgs.Empty); }
    public event SignalSetupHandler SignalChanged { add { } remove { } }
    public event EventHandler ArmTargetChanged { add { } remove { } }
    public IHWLink[] Links { get { return null; } }
    public string BaseDirectory { get { return null; } }
    public IHWTimebase[] Timebases { get { return (IHWTimebase[])AppDomain.CurrentDomain.GetData(""pkg.timebases""); } }
    public IDataSource ArmTarget { get { return null; } }
    public void ClearSignalIn(InternalSignals s) { }
    public void ClearSignalOut(InternalSignals s) { }
    public bool UsesSignalIn(InternalSignals s) { return false; }
    public bool UsesSignalOut(InternalSignals s) { return false; }
    public bool Poll { get; set; }
    public bool IsArmTarget { get { return false; } }
    public void PreSendSetupToHW() { }
    public void SendSetupToHW() { }
    public void SetupForAcq() { }
    public int GetStatusSigArm() { return 0; }
    public void Invalidate() { Tell(""invalidated"", true); }
    public IHWAccess HWAccess { get; set; }
    public event EventHandler InstrumentTriggerChanged { add { } remove { } }
    public bool IsBusy { get { return Busy; } }
    public event EventHandler IsBusyChanged { add { } remove { } }
  }
  public class Config : IModuleConfigPlugIn {
    IDataSource m_source;
    public Form SetupWindow { get { return null; } }
    public Form TriggerWindow { get { return null; } }
    public IDataSource DataSource { get { return m_source; } }
    public bool InitializeDataSource(IDataSource source) { m_source = source; return source != null; }
    public bool ActivateSetupPage(string page) { return false; }
    public void Dispose() { }
  }
}";

    /// <summary>
    /// The GUID suffix gives each test instance its own directory.
    /// </summary>
    readonly string m_plugIns = Path.Combine(Path.GetTempPath(), "tla700-serial-" + Guid.NewGuid().ToString("N"));
    readonly InProcessHost m_host = new InProcessHost();

    public SerialSupportTests()
    {
        // AppDomain data outlives each test class instance, so values left by an earlier test are
        // cleared before they can satisfy this test's checks.
        foreach (string k in new[] { "access", "noGroup", "invalidated", "timebases" })
            AppDomain.CurrentDomain.SetData("pkg." + k, null);
        // The serial manager looks for packages below the plug-in directory.
        string dir = Path.Combine(m_plugIns, "package");
        Directory.CreateDirectory(dir);
        PlugInManagerJobTests.Build(dir, PackageSource);
        // The plug-in directory is set only after the package has been built below it.
        NetRoot.PlugInManagerObject.PlugInDirectory = m_plugIns;
    }

    public void Dispose()
    {
        m_host.Dispose();
        // The directory is deleted recursively together with the compiled package.
        Directory.Delete(m_plugIns, true);
    }

    /// <summary>
    /// A lane that serves as its own physical channel, with a status the test sets.
    /// </summary>
    class Lane : IHWLane, IHWChannel
    {
        public ChannelStatus Status { get; set; }
        public IHWChannel PhysicalChannel => this;
    }

    /// <summary>
    /// A timebase with fixed values except width, lanes and memory depth; the host reads the width
    /// and the depth.
    /// </summary>
    class Timebase : IHWTimebase, Zalrotor.LogicAnalyzer.TpiNet.IMemoryDepth
    {
        public Timebase(int width, params IHWLane[] lanes) { SampleWidth = width; Lanes = lanes; }
        public bool IsValid => true;
        public RunStateValue RunState => RunStateValue.Stopped;
        public long SampleDepth => 0;
        public int TriggerPercent => 50;
        public long TriggerPrefill => 0;
        public long TriggerPostfill => 0;
        public int SampleWidth { get; }
        public IDataSourceTrigger Trigger => null;
        public IHWLane[] Lanes { get; }
        public long MaximumMemoryDepth => 1 << 20;
        public long MemoryDepth { get; set; } = 4096;
    }

    /// <summary>
    /// Returns null for a key the package has not set since the constructor ran. Casting that null
    /// to bool throws, which fails the test.
    /// </summary>
    static object Told(string key) => AppDomain.CurrentDomain.GetData("pkg." + key);

    /// <summary>
    /// Makes a module whose software-version field holds the firmware ID and whose channel-width
    /// field holds the channel count. These are the two values the module compatibility checks
    /// compare.
    /// </summary>
    static CsmModule* NewModule(string firmwareID, int channels)
    {
        CsmModule* module = Module1.NewCsmModule();
        Module1.CafcCompositeCell_SetFieldString((CafcCompositeCell*)module, Module1.SM_MODULE_SW_VERSION, firmwareID);
        Module1.CafcCell_SetValue(Module1.CafcCompositeCell_GetField((CafcCompositeCell*)module, Module1.SM_MODULE_CHAN_WIDTH), channels);
        return module;
    }

    [Fact]
    public void HostCreatesSetupAndModuleConfigFromTheInstalledPackage()
    {
        // An offline module: the firmware ID matches the package whatever its case.
        CcymConfig* config = Module1.NewCcymConfig("Serial 1", new[] { 34 });
        // With no instrument and a configuration supplied, the setup is built with noGroup true.
        CnetmHWSetup* native = Module1.CreateHWSetupObjects(Module1.NativeString("fw-a"), null, config);
        Assert.True(native != null);
        IHWSetup setup = Module1.epq(native);
        // The package's own Setup class was constructed, and the access object passed to its
        // constructor is the same one placed on it through IAppComm.
        Assert.Equal("SerialPkg.Setup", setup.GetType().FullName);
        Assert.True((bool)Told("noGroup"));
        Assert.IsType<HWAccess>(Told("access"));
        Assert.Same(Told("access"), ((IAppComm)setup).HWAccess);

        // The host's busy query reads the package's setup.
        Assert.False(Module1.IsBusy(native));
        // Busy is a public field on a type compiled at run time, so it is set through reflection.
        setup.GetType().GetField("Busy").SetValue(setup, true);
        Assert.True(Module1.IsBusy(native));

        // The setup is let go: its native side is no longer mapped.
        Module1.DeleteAllSerialObjects();
        Assert.True((bool)Told("invalidated"));
        Assert.True(Module1.epp(native) == null);
        Assert.False(Module1.IsBusy(native));
    }

    [Fact]
    public void FirmwareCompatibilityRules()
    {
        sbyte* fwA = Module1.NativeString("FW-A");
        // Saved setups load across the package's load list and its saved-setup rule, not its hardware rule.
        Assert.True(Module1.IsLoadCompatibleFwID(fwA, Module1.NativeString("FW-OLD")));
        Assert.True(Module1.IsLoadCompatibleFwID(Module1.NativeString("FW-SAVED"), fwA));
        Assert.False(Module1.IsLoadCompatibleFwID(fwA, Module1.NativeString("FW-HW")));
        // No support installed for an ID: not even compatible with itself.
        Assert.False(Module1.IsLoadCompatibleFwID(Module1.NativeString("FW-X"), Module1.NativeString("FW-X")));
        // A null second ID is never load-compatible.
        Assert.False(Module1.IsLoadCompatibleFwID(fwA, null));

        // Modules: same channel width and load-compatible firmware.
        Assert.True(Module1.CompatibleModules(NewModule("FW-A", 34), NewModule("FW-OLD", 34)));
        Assert.False(Module1.CompatibleModules(NewModule("FW-A", 34), NewModule("FW-OLD", 68)));
        Assert.False(Module1.CompatibleModules(NewModule("FW-A", 34), NewModule("FW-HW", 34)));

        // A mainframe module whose firmware the package drives by its hardware rule gets a setup
        // over the instrument's modules, in a group.
        CsmInstrument* inst = Module1.NewCsmInstrument(null);
        Module1.CsmInstrument_AddModule(inst, NewModule("FW-HW", 34));
        CnetmHWSetup* native = Module1.CreateHWSetupObjects(Module1.NativeString("FW-HW"), inst, null);
        Assert.True(native != null);
        Assert.False((bool)Told("noGroup"));
        Assert.Equal("SerialPkg.Setup", Module1.epq(native).GetType().FullName);
    }

    [Fact]
    public void HostReadsTheSetupsTimebasesAndLanes()
    {
        // The package's list is kept, null and an 8-wide timebase; kept's lanes are Good, null and
        // NotConnected. The host should mirror two timebases and, for kept, two lanes, with the
        // null entries skipped.
        var kept = new Timebase(34, new Lane { Status = ChannelStatus.Good }, null, new Lane { Status = ChannelStatus.NotConnected });
        AppDomain.CurrentDomain.SetData("pkg.timebases", new IHWTimebase[] { kept, null, new Timebase(8) });
        CnetmHWSetup* native = Module1.CreateHWSetupObjects(Module1.NativeString("FW-A"), null, Module1.NewCcymConfig("Serial 1", new[] { 34 }));
        IHWSetup setup = Module1.epq(native);
        Module1.EnableSHMode(native);
        // The setup cell the host hands on maps to the package's setup.
        Assert.Same(setup, CellMapper.GetAssociatedObject((CafcCell*)((byte*)native + 88)));
        CPtrArray* timebases = (CPtrArray*)Module1.GetHardwareTimebases(native);
        // Three package entries give two native timebases, because the null entry is skipped.
        Assert.Equal(2, timebases->m_nSize);
        CnetmHWTimebase* first = (CnetmHWTimebase*)Module1.CPtrArray_GetAt(timebases, 0);
        CnetmHWTimebase* dropped = (CnetmHWTimebase*)Module1.CPtrArray_GetAt(timebases, 1);
        Assert.Equal(34, Module1.GetSampleWidth(first));
        // 4096 is the default MemoryDepth of Timebase.
        Assert.Equal(4096, Module1.GetMemoryDepth(first));

        Module1.EnableLanes(first);
        CPtrArray* lanes = (CPtrArray*)Module1.GetHardwareLanes(first);
        Assert.Equal(2, lanes->m_nSize);
        Assert.Equal(0, (int)Module1.epl((CnetmHWLane*)Module1.CPtrArray_GetAt(lanes, 0)));
        Assert.Equal(2, (int)Module1.epl((CnetmHWLane*)Module1.CPtrArray_GetAt(lanes, 1)));

        // The package changes its timebases: the kept one keeps its native side, the dropped one
        // is let go, the new one is added after it.
        AppDomain.CurrentDomain.SetData("pkg.timebases", new IHWTimebase[] { kept, new Timebase(16) });
        setup.GetType().GetMethod("ChangeTimebases").Invoke(setup, null);
        // The same native array is refreshed in place: kept's native timebase stays at index 0 and
        // the new one takes index 1.
        Module1.EnableSHMode(native);
        Assert.Equal(2, timebases->m_nSize);
        Assert.True(first == (CnetmHWTimebase*)Module1.CPtrArray_GetAt(timebases, 0));
        Assert.Equal(16, Module1.GetSampleWidth((CnetmHWTimebase*)Module1.CPtrArray_GetAt(timebases, 1)));
        // The native timebase that was let go now reports a width of 0.
        Assert.Equal(0, Module1.GetSampleWidth(dropped));
        // Serial objects are released before the host is disposed.
        Module1.DeleteAllSerialObjects();
    }
}
