/*
 * Exercises the host's plug-in manager exports against plug-in assemblies compiled at run time
 * into a private temporary folder. Each test object installs a new system model and main frame in
 * the MFC module state, then starts the bridge and points the managed PlugInManager at the folder.
 * Dispose stops the bridge, restores the saved state and deletes the folder. A test builds one of
 * the sources below with Build, runs discovery with dwg, then creates plug-ins through
 * CreateByName and checks both the native results and the managed manager. Discovery must come
 * before creation, because CreateByName looks up types the manager has found.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// The host's plug-in manager exports (discovery, creation, save/restore, run control), driven on a
// started bridge with plug-in assemblies built into a scratch folder, as the host finds them.
[Collection("NetRoot")]
public unsafe class PlugInManagerJobTests : IDisposable
{
    /// <summary>
    /// Put in front of every compiled source, so the plug-in sources can use the plug-in
    /// interfaces, Windows Forms and collections without their own using directives.
    /// </summary>
    const string Usings = "using System; using System.IO; using System.Collections.Generic; using System.Windows.Forms;\n" +
        "using Zalrotor.LogicAnalyzer.Common; using Zalrotor.LogicAnalyzer.PlugIn; using Zalrotor.LogicAnalyzer.TpiNet;\n";

    /// <summary>
    /// The discovery and acquisition sources share this base. Calls is static, so all instances in
    /// one built assembly append to the same list, and each new build has its own list. Initialize
    /// succeeds only when the host passes a support object.
    /// </summary>
    const string SourceBase = @"
public abstract class SourceBase : IDataSourcePlugIn, IDataSource
{
    public static List<string> Calls = new List<string>();
    string name = ""src"";
    public Form PrimaryForm { get { return null; } }
    public virtual bool Initialize(ITlaPlugInSupport support, bool userInit) { return support != null; }
    public UserControl SystemWindowControl { get { return null; } }
    public string UserName { get { return name; } set { name = value; } }
    public string FilePath { get { return """"; } }
    public string FileName { get { return """"; } }
    public bool IsReference { get { return false; } }
    public bool IsReadOnlySetup { get { return false; } }
    public bool IsDataAvailable { get { return false; } }
    public event EventHandler UserNameChanged { add { } remove { } }
}
public class Src : SourceBase { }";

    /// <summary>
    /// Gen and Single are generic plug-ins, and Refuses fails Initialize. NoDefaultConstructor has
    /// only an int constructor. Win is a data window and Src a data source. Win's static Sources
    /// and Form change what every Win instance reports.
    /// </summary>
    const string DiscoverySource = SourceBase + @"
public class Gen : IPlugIn
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return support != null && support.System != null; }
}
[PlugInInstantiation(true)]
public class Single : Gen { }
public class Refuses : IPlugIn
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return false; }
}
public class NoDefaultConstructor : Gen { public NoDefaultConstructor(int n) { } }
public class Win : IDataWindowPlugIn
{
    public static IDataSource[] Sources = new IDataSource[0];
    public static Form Form;
    public Form PrimaryForm { get { return Form; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public UserControl SystemWindowControl { get { return null; } }
    public string UserName { get { return ""win""; } set { } }
    public IDataSource[] GetDataSources() { return Sources; }
    public event EventHandler UserNameChanged { add { } remove { } }
    public bool IsValid { get { return true; } }
    public event EventHandler ValidityChanged { add { } remove { } }
}";

    /// <summary>
    /// Data round-trips its bytes through SavedDataStream: a writable stream receives them, and a
    /// readable one replaces them with its whole length. Lost inherits this but is not marked
    /// serializable. State serializes Value itself and estimates a fixed size of 10. Plain is
    /// serializable and has no state.
    /// </summary>
    const string SaverSource = @"
[Serializable]
public class Data : IPlugIn, ISaveData
{
    public byte[] Bytes = new byte[0];
    Stream stream;
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public long GetDataSize() { return Bytes.Length; }
    // Saving, the plug-in writes its data into the stream it is handed; loading, it reads it back.
    public Stream SavedDataStream
    {
        get { return stream; }
        set { stream = value; if (value != null && value.CanWrite) value.Write(Bytes, 0, Bytes.Length); else if (value != null) { Bytes = new byte[value.Length]; value.Read(Bytes, 0, Bytes.Length); } }
    }
}
public class Lost : Data { }
[Serializable]
public class State : IPlugIn, System.Runtime.Serialization.ISerializable, IPlugInSizeEstimate
{
    public int Value;
    public State() { }
    protected State(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { Value = info.GetInt32(""Value""); }
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { info.AddValue(""Value"", Value); }
    public long GetSerializedSize() { return 10; }
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
}
[Serializable]
public class Plain : IPlugIn
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
}";

    /// <summary>
    /// Acq logs setup, start and stop in the shared Calls list, each prefixed with its user name.
    /// The start time is written in UTC to the minute, so the test can compare it exactly. Report
    /// and Invalidate raise the run-state and validity events.
    /// </summary>
    const string AcquisitionSource = SourceBase + @"
public class Acq : SourceBase, IAcquisitionPlugIn, IValidity
{
    bool valid = true;
    public bool StartBeforeMainframe { get; set; }
    public bool CanTriggerSystem { get { return false; } }
    public bool CanBeTriggered { get { return false; } }
    public PlugInTriggerMode TriggerMode { get; set; }
    public bool IsEnabled { get; set; }
    public RunStateValue RunState { get; private set; }
    public void SetupForStart() { Calls.Add(UserName + "" setup""); }
    public void Start(DateTime startTime) { Calls.Add(UserName + "" start "" + startTime.ToUniversalTime().ToString(""yyyy-MM-dd HH:mm"")); }
    public void Stop() { Calls.Add(UserName + "" stop""); }
    public IDetailedStatus GetDetailedStatus() { return null; }
    public event RunStateChangedHandler RunStateChanged;
    public void Report(RunStateValue state) { RunState = state; if (RunStateChanged != null) RunStateChanged(this, new RunStateEventArgs(state)); }
    public bool IsValid { get { return valid; } }
    public bool IsGarbage { get { return !valid; } }
    public event EventHandler ValidityChanged;
    public void Invalidate() { valid = false; if (ValidityChanged != null) ValidityChanged(this, EventArgs.Empty); }
}";

    /// <summary>
    /// The form's strip holds a File menu with an item, a separator, a disabled item, and a Recent
    /// submenu with one visible and one unavailable entry.
    /// </summary>
    const string FormSource = @"
public class Menus : IPlugIn
{
    readonly Form form = new Zalrotor.LogicAnalyzer.NetSystem.TlaForm();
    public Menus()
    {
        ToolStripMenuItem recent = new ToolStripMenuItem(""Recent"");
        recent.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripMenuItem(""a.tla""), new ToolStripMenuItem(""hidden"") { Available = false } });
        ToolStripMenuItem file = new ToolStripMenuItem(""File"");
        file.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripMenuItem(""Open""), new ToolStripSeparator(), new ToolStripMenuItem(""Close"") { Enabled = false }, recent });
        form.MainMenuStrip = new MenuStripEx();
        form.MainMenuStrip.Items.Add(file);
    }
    public Form PrimaryForm { get { return form; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
}";

    /// <summary>
    /// Unique for each test object, so no two share a folder. It is internal so PlugInHost can
    /// build into it.
    /// </summary>
    internal readonly string folder = Path.Combine(Path.GetTempPath(), "tla700-plugins-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The constructor saves this, and Dispose puts it back so later tests find the module state
    /// unchanged.
    /// </summary>
    readonly CsmSystemModel* previousSystem;
    readonly int previousMainWnd;
    /// <summary>
    /// A new system model for each test object, made current by the constructor.
    /// </summary>
    readonly CsmSystemModel* system = Module1.NewSystemModel();
    /// <summary>
    /// The saved-file test checks that a restarted bridge returns this same pointer.
    /// </summary>
    readonly CnetmPlugInManager* manager;
    /// <summary>
    /// Not readonly, because the saved-file test fetches it again after restarting the bridge.
    /// </summary>
    PlugInManager managed;

    public PlugInManagerJobTests()
    {
        // The host's objects exist before it starts the bridge: the system model whose run the
        // plug-in run control drives, the main frame and the application.
        AFX_MODULE_STATE* state = Module1.AfxGetModuleState();
        // Both values are read before they are overwritten, so Dispose can restore them.
        previousSystem = state->m_pCurrentSystemModel;
        previousMainWnd = state->m_pMainWnd;
        state->m_pCurrentSystemModel = system;
        CFrameWnd* mainFrame = Module1.NativeNew<CFrameWnd>();
        // The frame gets its window handle before it becomes the module's main window.
        mainFrame->m_wnd.m_hWnd = (int)Module1.CreateStandInWindow(0, 0);
        state->m_pMainWnd = (int)mainFrame;
        Module1.fdu(0);
        // The folder exists before the bridge starts.
        Directory.CreateDirectory(folder);
        Module1.dvo();
        manager = Module1.dvt();
        // Discovery in each test reads only this test's folder.
        managed = NetRoot.PlugInManagerObject;
        managed.PlugInDirectory = folder;
    }

    public void Dispose()
    {
        // The bridge is stopped while the test's system model is still current; only then is the
        // earlier module state restored.
        Module1.dvp();
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = previousSystem;
        Module1.AfxGetModuleState()->m_pMainWnd = previousMainWnd;
        // The recursive delete also removes the built assemblies, the saved system file and the
        // bitmap.
        Directory.Delete(folder, true);
    }

    // Builds a plug-in assembly (named uniquely, so each test has its own types) into the folder.
    internal static string Build(string folder, string source, params string[] resources)
    {
        // A new name for each build keeps type identities apart when two tests compile the same
        // source.
        string name = "P" + Guid.NewGuid().ToString("N");
        // References the framework assemblies the sources use, the plug-in interface assembly, the
        // assembly that defines MenuStripEx, and this test assembly. The output goes straight into
        // the plug-in folder.
        var options = new CompilerParameters(new[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll", typeof(IPlugIn).Assembly.Location,
            typeof(MenuStripEx).Assembly.Location, typeof(PlugInManagerJobTests).Assembly.Location },
            Path.Combine(folder, name + ".dll"));
        // Each file is embedded under its file name, which is how Win.bmp becomes Win's icon.
        options.EmbeddedResources.AddRange(resources);
        CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, Usings + source);
        // When compilation fails, the assertion message carries the compiler's full output.
        Assert.False(built.Errors.HasErrors, string.Join("\n", built.Output.Cast<string>()));
        // The assembly name, without the .dll extension.
        return name;
    }

    /// <summary>
    /// Walks an MFC CPtrList. It starts at the head node and follows each node's first word to the
    /// next node until it reaches zero. From each node it takes the third word as a CRuntimeClass
    /// pointer and collects that class's name.
    /// </summary>
    static List<string> Names(CRuntimeClassList* list)
    {
        var names = new List<string>();
        for (int node = ((CPtrList*)list)->m_pNodeHead; node != 0; node = *(int*)node)
            names.Add(Module1.CRuntimeClass_GetName((CRuntimeClass*)((int*)node)[2]));
        return names;
    }

    /// <summary>
    /// Calls a list export with a new native list and returns the names sorted. Each name is cut at
    /// its first comma, so a name such as "Gen, P…" becomes "Gen".
    /// </summary>
    string[] TypeNames(delegate*<CnetmPlugInManager*, CRuntimeClassList*, void> export)
    {
        CPtrList* list = Module1.NativeNew<CPtrList>();
        export(manager, (CRuntimeClassList*)list);
        return Names((CRuntimeClassList*)list).Select(n => n.Substring(0, n.IndexOf(','))).OrderBy(n => n).ToArray();
    }

    /// <summary>
    /// First throws if discovery did not find the type. The result is whether the native manager
    /// created the plug-in from its assembly-qualified name.
    /// </summary>
    bool CreateByName(string type)
    {
        string name = managed.GetTypes().First(t => t.Name == type).AssemblyQualifiedName;
        return Module1.dwo(manager, Module1.NativeString(name), false);
    }

    /// <summary>
    /// Filters the live plug-ins by short type name.
    /// </summary>
    IPlugIn[] Instances(string type) => managed.GetAllPlugIns().Where(p => p.GetType().Name == type).ToArray();

    [Fact]
    public void HostDiscoversClassifiesCreatesAndDeletesPlugIns()
    {
        // A .dll file that is not an assembly must not stop discovery from finding the built one.
        File.WriteAllText(Path.Combine(folder, "notes.dll"), "not an assembly");
        // The toolbox image of a type is the bitmap resource named after it.
        string icon = Path.Combine(folder, "Win.bmp");
        // A 4×4 bitmap, saved in BMP format and then embedded.
        using (var bitmap = new System.Drawing.Bitmap(4, 4))
            bitmap.Save(icon, System.Drawing.Imaging.ImageFormat.Bmp);
        Build(folder, DiscoverySource, icon);

        Module1.dwg(manager);

        // Only the five concrete types with usable constructors are listed; neither SourceBase nor
        // NoDefaultConstructor appears.
        Assert.Equal(new[] { "Gen", "Refuses", "Single", "Src", "Win" }, TypeNames(&Module1.dwi));
        // The generic list and its count agree at 3. Windows and sources are listed separately,
        // one each.
        Assert.Equal(new[] { "Gen", "Refuses", "Single" }, TypeNames(&Module1.dwj));
        Assert.Equal(3, Module1.dwk(manager));
        Assert.Equal(new[] { "Win" }, TypeNames(&Module1.dwl));
        Assert.Equal(new[] { "Src" }, TypeNames(&Module1.dwm));
        Assert.Equal(1, Module1.dwn(manager));
        // After dxb, only Win, which matches the embedded Win.bmp, has an icon.
        Module1.dxb(manager);
        Assert.Equal(new[] { "Win" }, managed.GetTypes().Where(t => managed.GetPlugInIcon(t) != null).Select(t => t.Name));

        // Automatic creation makes each generic plug-in once; one that refuses to initialize is dropped.
        Module1.dwh(manager);
        // The second call adds nothing. Gen and Single each appear once, and Refuses, whose
        // Initialize returns false, is absent.
        Module1.dwh(manager);
        Assert.Equal(new[] { "Gen", "Single" }, managed.GetAllPlugIns().Select(p => p.GetType().Name).OrderBy(n => n).ToArray());
        // The created Gen instance is also served by its type.
        Assert.NotNull(managed.GetService(Instances("Gen")[0].GetType()));

        // Single already has an instance from automatic creation, so naming it fails. Refuses
        // fails in Initialize, and an assembly that cannot be found also fails. Src and Win
        // succeed.
        Assert.False(CreateByName("Single"));
        Assert.False(CreateByName("Refuses"));
        Assert.False(Module1.dwo(manager, Module1.NativeString("Src, NoSuchAssembly"), false));
        Assert.True(CreateByName("Src"));
        Assert.True(CreateByName("Win"));
        Assert.Single(managed.GetDataSourcePlugIns());
        Assert.Single(managed.GetDataWindowPlugIns());

        // A window uses a source when the source's instance is among the window's data sources.
        CnetmDataWindowPlugIn* window = (CnetmDataWindowPlugIn*)managed.GetProxyCell(Instances("Win")[0]);
        // The native calls below take these proxy cells as the host would.
        CnetmDataSourcePlugIn* source = (CnetmDataSourcePlugIn*)managed.GetProxyCell(Instances("Src")[0]);
        // dxg is false while Win.Sources is empty and true once it holds the Src instance. Sources
        // is static, so it is set by reflection on the built type.
        Assert.False(Module1.dxg(manager, window, source));
        Instances("Win")[0].GetType().GetField("Sources").SetValue(null, new[] { (IDataSource)Instances("Src")[0] });
        Assert.True(Module1.dxg(manager, window, source));

        // The host asks a plug-in's native half whether it is a live plug-in with a form of its own.
        Assert.True(Module1.dgm((CnetmPlugIn*)window));
        // dgj follows Win.Form: false while it is null, true while it holds a form. The field is
        // reset afterwards.
        Assert.False(Module1.dgj((CnetmPlugIn*)window));
        using (var form = new Form())
        {
            Instances("Win")[0].GetType().GetField("Form").SetValue(null, form);
            Assert.True(Module1.dgj((CnetmPlugIn*)window));
            Instances("Win")[0].GetType().GetField("Form").SetValue(null, null);
        }

        // Deleting by name reaches the plug-in with that user name only.
        var removed = new List<object>();
        // Only removals are recorded.
        managed.PlugInListChanged += (s, e) => { if (!e.IsElementAdded) removed.Add(e.Element); };
        IPlugIn src = Instances("Src")[0];
        // No plug-in is named "nobody". Src's default user name is "src", so that call removes
        // exactly that instance.
        Assert.False(Module1.dwp(manager, Module1.NativeString("nobody")));
        Assert.True(Module1.dwp(manager, Module1.NativeString("src")));
        Assert.Equal(new object[] { src }, removed);
        // After deletion, the source's cell maps to no managed object and dgm is false for it.
        Assert.Null(CellMapper.GetAssociatedObject((CafcCell*)source));
        Assert.False(Module1.dgm((CnetmPlugIn*)source));

        // Gen, Single and Win join Src in the removed list: 1 + 3 = 4.
        Module1.dwt(manager);
        Assert.Empty(managed.GetAllPlugIns());
        Assert.Equal(4, removed.Count);
    }

    [Fact]
    public void SavedPlugInsComeBackWithTheirStateAndDataInAFreshBridge()
    {
        Build(folder, SaverSource);
        Module1.dwg(manager);
        // Lost is not serializable, so it does not come back; its data is passed over.
        foreach (string type in new[] { "Lost", "Data", "State", "Plain" })
            Assert.True(CreateByName(type));
        // Set by reflection, since these types exist only in the built assembly. Lost gets two
        // bytes and Data three.
        Instances("Lost")[0].GetType().GetField("Bytes").SetValue(Instances("Lost")[0], new byte[] { 9, 9 });
        Instances("Data")[0].GetType().GetField("Bytes").SetValue(Instances("Data")[0], new byte[] { 1, 2, 3 });
        Instances("State")[0].GetType().GetField("Value").SetValue(Instances("State")[0], 42);

        string file = Path.Combine(folder, "system.tla");
        // The save and the second estimate below both use content value 1.
        Module1.CnetmPlugInManager_SaveSystemFile(manager, file, (SmSaveContent)1);
        // The estimate adds each plug-in's serialized size, and its data size when data is saved.
        Assert.Equal(10, Module1.dxd(manager, SmSaveContent.sm_savecontent_none));
        // Without data, only State's estimate of 10 counts. With data, Data's 3 bytes and Lost's 2
        // are added: 10 + 3 + 2 = 15. Plain adds nothing.
        Assert.Equal(15, Module1.dxd(manager, (SmSaveContent)1));

        // After the restart, the managed manager is fetched again and pointed at the folder.
        // Discovery runs again so the load can resolve the saved types.
        Module1.dvp();
        Module1.dvo();
        managed = NetRoot.PlugInManagerObject;
        managed.PlugInDirectory = folder;
        // The restarted bridge returns the same native manager, so the manager field stays valid.
        Assert.True(manager == Module1.dvt());
        Module1.dwg(manager);
        Module1.CnetmPlugInManager_LoadSystemFile(manager, file);

        // Lost is not restored. State's Value came back through its serialization constructor, and
        // Data's bytes through the readable stream.
        Assert.Equal(new[] { "Data", "Plain", "State" }, managed.GetAllPlugIns().Select(p => p.GetType().Name).OrderBy(n => n).ToArray());
        Assert.Equal(42, Instances("State")[0].GetType().GetField("Value").GetValue(Instances("State")[0]));
        Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Instances("Data")[0].GetType().GetField("Bytes").GetValue(Instances("Data")[0]));
        // The data streams stay open until the load is done.
        Assert.True(Module1.dxj(manager));
        // Once dxh ends the load, dxj turns false and the plug-in's stream property is null.
        Module1.dxh(manager);
        Assert.False(Module1.dxj(manager));
        Assert.Null(((ISaveData)Instances("Data")[0]).SavedDataStream);

        // A plug-in finds the saved entries of a type in the file.
        ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
        // An ID is the type name and a number. State was the third plug-in created, so it is
        // "State 3", and Lost, the first, is "Lost 1". Lost's data can be read by ID even though
        // Lost was not restored. An unknown ID gives null.
        Type state = Instances("State")[0].GetType();
        Assert.Equal(new[] { "State 3" }, support.GetSavedPlugInIDs(file, state));
        Assert.NotNull(support.GetSavedData(file, state));
        Assert.NotNull(support.GetSavedData(file, "Lost 1"));
        Assert.Null(support.GetSavedData(file, "missing"));
    }

    // The run control's call back into the system run: the pool thread posts it to this (the
    // bridge's main) thread, whose messages are pumped here until it arrives.
    void WaitForRunStatePasses(int count)
    {
        // Pumps messages for up to ten seconds, then asserts the exact count, so an extra pass
        // also fails.
        var watch = Stopwatch.StartNew();
        while (Passes() < count && watch.ElapsedMilliseconds < 10000)
            Application.DoEvents();
        Assert.Equal(count, Passes());
    }

    int Passes()
    {
        // The list is locked because it is filled from outside this thread. Only requests for this
        // test's run control count.
        lock (Module1.s_processRunStateRequests)
            return Module1.s_processRunStateRequests.Count(r => r == (IntPtr)system->RunControl());
    }

    [Fact]
    public void AcquisitionPlugInsRunAlongsideTheSystem()
    {
        Build(folder, AcquisitionSource);
        Module1.dwg(manager);
        // The run control's native cell maps to a managed PlugInRunControl.
        CnetmPlugInRunControl* run = Module1.dxi(manager);
        Assert.True(CellMapper.GetAssociatedObject((CafcCell*)run) is PlugInRunControl);

        // "before" starts ahead of the mainframe, "after" does not, "disabled" is switched off,
        // and "gone" is deleted during the run.
        for (int i = 0; i < 4; i++)
            Assert.True(CreateByName("Acq"));
        IPlugIn[] all = Instances("Acq");
        // dynamic lets the test reach Report, Invalidate and StartBeforeMainframe on the built
        // type.
        dynamic before = all[0], after = all[1];
        string[] names = { "before", "after", "disabled", "gone" };
        for (int i = 0; i < 4; i++)
        {
            ((IAcquisitionPlugIn)all[i]).UserName = names[i];
            ((IAcquisitionPlugIn)all[i]).IsEnabled = i != 2;
        }
        before.StartBeforeMainframe = true;
        // Calls is a static field of the base type, shared by all four instances.
        var calls = (List<string>)all[0].GetType().BaseType.GetField("Calls").GetValue(null);

        Assert.True(Module1.dyr(run));
        // 86400 seconds is one day, and the start time later logged is 1970-01-02 00:00 UTC.
        Module1.dys(run, 86400);
        Module1.dyt(run);
        // Setup reaches the enabled plug-ins in creation order and skips "disabled".
        Assert.Equal(new[] { "before setup", "after setup", "gone setup" }, calls);
        // dyu stays false after setup and after before's pre-trigger report. It turns true only
        // once "gone" is deleted and "after" is invalidated.
        Assert.False(Module1.dyu(run));

        // Each report becomes one pass into the system run.
        before.Report(RunStateValue.PreTriggerState);
        WaitForRunStatePasses(1);
        Assert.False(Module1.dyu(run));
        // A plug-in deleted during the run, or one that becomes invalid, is waited for no more.
        managed.DeleteInstance(all[3]);
        after.Invalidate();
        Assert.True(Module1.dyu(run));
        // Invalidating "after" removed it from the manager.
        Assert.DoesNotContain(all[1], managed.GetAllPlugIns());
        // dyy stays false until "before" reports post-trigger.
        Assert.False(Module1.dyy(run));

        calls.Clear();
        Module1.dyw(run);
        Module1.dyx(run);
        // Only "before" starts: "after" and "gone" are removed and "disabled" is off.
        Assert.Equal(new[] { "before start 1970-01-02 00:00" }, calls);
        before.Report(RunStateValue.PostTriggerState);
        WaitForRunStatePasses(2);
        Assert.True(Module1.dyy(run));
        Module1.dyz(run);
        // Stop is the last call logged.
        Assert.Equal("before stop", calls.Last());

        // After the clean-up the plug-ins' state changes no longer reach the system run.
        Module1.dyv(run);
        // After dyv, a further report adds no pass even after a message pump, so the count stays
        // 2.
        before.Report(RunStateValue.PreTriggerState);
        Application.DoEvents();
        Assert.Equal(2, Passes());
    }

    static HMENU__* Popup(HMENU__* bar)
    {
        // Creates an empty popup, appends it to bar with the popup's handle as the item, and
        // returns it.
        HMENU__* popup = Module1.CreatePopupMenu();
        Module1.AppendMenuA(bar, 0x10u, (uint)popup, null);
        return popup;
    }

    CnetmPlugIn* PlugInWithForm()
    {
        // Each caller gets its own assembly and one Menus plug-in, returned as its native proxy
        // cell.
        Build(folder, FormSource);
        Module1.dwg(manager);
        Assert.True(CreateByName("Menus"));
        return (CnetmPlugIn*)managed.GetProxyCell(Instances("Menus")[0]);
    }

    [Fact]
    public void PlugInsFormOpensInItsFramesWhoseMenuCommandsReachTheirItems()
    {
        CnetmPlugIn* plugIn = PlugInWithForm();
        using (Form form = Instances("Menus")[0].PrimaryForm)
        {
            // The host makes the frame's menu bar, then the frame with it; it hands the bar the MDI
            // and window menus, then one popup per strip item.
            HMENU__* bar = Module1.CreatePopupMenu();
            // fsu wraps the bar handle as a CMenu, and egd later gives back the same handle.
            CMenu* barMenu = Module1.fsu(bar);
            CnetvPlugInFrame* frame = Module1.CnetvPlugInFrame_Open(plugIn, barMenu);
            Assert.Same(form, Module1.eeu(frame));
            Assert.True(bar == Module1.egd(barMenu));
            // The first two popups fill the MDI and window menu slots, so the File popup sits at
            // position 2.
            Popup(bar);
            Popup(bar);
            HMENU__* filePopup = Popup(bar);
            MenuStripEx strip = (MenuStripEx)form.MainMenuStrip;
            int activations = 0, opened = 0;
            strip.MenuActivate += (s, e) => activations++;

            // Two calls name position 2 and one names position 1. MenuActivate fires twice, and
            // the repeated call does not duplicate items: four items and three commands remain.
            Module1.efo(frame, Module1.fsu(filePopup), 2u);
            Module1.efo(frame, Module1.fsu(filePopup), 2u);
            Module1.efo(frame, Module1.fsu(filePopup), 1u);

            var items = Module1.StandInMenuOf(filePopup).Items;
            // Items follow strip order. The separator has no text and id 0, and the disabled Close
            // keeps flag bit 1. Recent has id uint.MaxValue and a submenu, and the unavailable
            // "hidden" entry is left out. Ids count up from 55001, so a.tla, reached last, gets
            // 55003.
            Assert.Equal(new[] { "Open", null, "Close", "Recent" }, items.Select(i => i.text));
            Assert.Equal(new[] { 55001u, 0u, 55002u, uint.MaxValue }, items.Select(i => i.id));
            Assert.Equal(1u, items[2].flags & 1u);
            Assert.Equal(new[] { ("a.tla", 55003u) }, Module1.StandInMenuOf((HMENU__*)items[3].subMenu).Items.Select(i => (i.text, i.id)));
            // The frame's table maps each command id to its ToolStripItem; only the three commands
            // are in it.
            System.Collections.Hashtable table = Module1.eex(frame);
            Assert.Equal(3, table.Count);
            ToolStripItem open = ((ToolStripMenuItem)strip.Items[0]).DropDownItems[0];
            Assert.Same(open, table[55001u]);
            Assert.Equal(2, activations);

            // A chosen command runs its item's click; an id the table does not hold does nothing.
            open.Click += (s, e) => opened++;
            Module1.CnetvPlugInFrame_OnCommand(frame, 55001u, 0);
            // 55050 has no entry, so nothing runs.
            Module1.CnetvPlugInFrame_OnCommand(frame, 55050u, 0);
            Assert.Equal(1, opened);

            // SC_CLOSE reaches the form only while it has a control box; other system commands
            // take the frame's default handling.
            int frameWnd = Module1.CWnd_GetSafeHandle((CWnd*)frame);
            // While ControlBox is false, SC_CLOSE is dropped and the form survives. Once it is
            // true, the form is closed and disposed. The frame window's log holds only 0xF020, so
            // SC_CLOSE was never passed on.
            form.ControlBox = false;
            Module1.efy(frame, 0xF061u, 0);
            Module1.efy(frame, 0xF020u, 0);
            Assert.False(form.IsDisposed);
            form.ControlBox = true;
            Module1.efy(frame, 0xF061u, 0);
            Assert.True(form.IsDisposed);
            Assert.Equal(new[] { 0xF020u }, Module1.StandInWindowOf(frameWnd).Messages.Where(m => m.msg == 0x112u).Select(m => m.wParam));

            // After efr, eeu returns null. After efd, eex returns null.
            Module1.efr(frame);
            Assert.Null(Module1.eeu(frame));
            Module1.efd(frame);
            Assert.Null(Module1.eex(frame));
        }
    }

    [Fact]
    public void FormViewHelperKeepsTheFrameInStepUntilTheViewLetsGo()
    {
        CWnd* mdiClient = (CWnd*)Module1.@new(84u);
        // mdiClient is passed as the frame's parent, and its window log is read below.
        CnetvFormView* view = Module1.CnetvFormFrame_Open(PlugInWithForm(), mdiClient);
        // The view's parent is the frame window inspected below.
        CWnd* frame = Module1.CWnd_GetParentWnd((CWnd*)view);
        int frameWnd = Module1.CWnd_GetSafeHandle(frame);
        using (var form = (Zalrotor.LogicAnalyzer.NetSystem.TlaForm)Module1.ebn(view))
        {
            // ebu and ebv bracket the time the frame follows the form. ebw(view, false) is true
            // after ebu, and ebw(view, true) is false after ebv.
            Module1.ebu(view);
            Assert.True(Module1.ebw(view, false));

            form.Text = "Bus view";
            form.WindowState = FormWindowState.Maximized;
            form.Activate();
            // While linked, the form's text becomes the frame's title, and activation sends the
            // MDI client a 0x222 message carrying the frame's handle. Maximizing sets a bit in the
            // frame's style, read with index -16.
            Assert.Equal("Bus view", Module1.GetWindowTextA(frameWnd));
            Assert.Contains(Module1.StandInWindowOf(mdiClient->m_hWnd).Messages, m => m.msg == 0x222u && m.wParam == (uint)frameWnd);
            Assert.NotEqual(0, Module1.GetWindowLongA((HWND__*)frameWnd, -16) & 0x01000000);

            Module1.ebv(view);
            form.Text = "Renamed";
            // After ebv, renaming the form leaves the title unchanged.
            Assert.Equal("Bus view", Module1.GetWindowTextA(frameWnd));
            Assert.False(Module1.ebw(view, true));

            // The frame closes: the form goes back to being a top-level window.
            form.TopLevel = false;
            // ebe returns 1 and makes the form a top-level window shown in the taskbar again, even
            // though the test cleared TopLevel first.
            Assert.Equal(1, Module1.ebe((CnetvFormFrame*)frame));
            Assert.True(form.TopLevel);
            Assert.True(form.ShowInTaskbar);
        }
    }
}
