/*
 * Checks how native system instruments become plug-in data sources and how setups move between LA
 * modules. Each test builds native instruments through Module1 and wraps them with AddInstrument
 * into the per-test system model that the constructor installs. It then observes the result
 * through NetRoot's plug-in System, the copy-setup service or a compiled support package. The
 * constructor swaps in a new current system model and Dispose puts the old one back, so every
 * test's instruments live in a fresh model. Because NetRoot state is shared, the class sits in the
 * NetRoot collection, and xUnit never runs it in parallel with the collection's other classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;

// The modules the system makes for the host's instruments, as plug-ins reach them: J14 (the
// system's data sources), J21 (copy setup between LA modules) and J9 (a module configuration gets
// its module as data source).
[Collection("NetRoot")]
public unsafe class ModuleJoinTests : IDisposable
{
    /// <summary>
    /// The system model that was current before this test, put back by Dispose.
    /// </summary>
    readonly CsmSystemModel* m_previousSystem;
    /// <summary>
    /// The fresh model that every instrument of this test is added to.
    /// </summary>
    readonly CsmSystemModel* m_system;
    /// <summary>
    /// A plug-in folder unique to this instance. xUnit builds one instance per test, so each test
    /// gets its own folder, and the N format keeps the GUID part to hex digits.
    /// </summary>
    readonly string m_plugIns = Path.Combine(Path.GetTempPath(), "tla700-modules-" + Guid.NewGuid().ToString("N"));

    public ModuleJoinTests()
    {
        // The new model is installed in the module state before dvo runs, and Dispose calls dvp
        // while it is still installed, so both calls see this test's model.
        AFX_MODULE_STATE* state = Module1.AfxGetModuleState();
        m_previousSystem = state->m_pCurrentSystemModel;
        m_system = Module1.NewSystemModel();
        state->m_pCurrentSystemModel = m_system;
        Module1.dvo();
        // The folder is created before the plug-in manager is pointed at it; the serial-package
        // test builds its package inside it.
        Directory.CreateDirectory(m_plugIns);
        NetRoot.PlugInManagerObject.PlugInDirectory = m_plugIns;
    }

    public void Dispose()
    {
        // dvp runs before the previous model is restored, the reverse of the constructor's order.
        Module1.dvp();
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_previousSystem;
        // Deletion is best effort: an IO or access error leaves the test result unchanged, while
        // any other exception still propagates.
        try { Directory.Delete(m_plugIns, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Every test reads data sources through this one shared plug-in system, which reports the
    /// instruments added to this test's model.
    /// </summary>
    static ITlaSystem PlugInSystem => NetRoot.TlaPlugInSupportObject.System;

    /// <summary>An LA instrument named as the user named it, with one group of two channels.</summary>
    internal static CjmInstrument* NewLAInstrument(string userName, bool readOnly)
    {
        // The module cells are initialized first. The user name cell is then replaced by a new
        // cell held in an int field, which is why it is cast back to CafcCell* to store the name.
        CjmInstrument* inst = Module1.NativeNew<CjmInstrument>();
        Module1.CjmInstrument_InitModuleCells(inst);
        inst->m_pUserNameCell = (int)Module1.NewCell(0);
        Module1.CafcCell_SetString((CafcCell*)inst->m_pUserNameCell, userName);
        // Storage in normal acquisition mode, whose samples-per-channel list offers 1024 and 4096.
        Module1.CjmInstrument_SetStorage(inst, Module1.NewCjmStorage(JmStorageAcqMode.JmStorageAcqModeNormal));
        Module1.CjmStorage_SetSamplesPerChannelList(Module1.fyd(inst), new long[] { 1024, 4096 });
        // Only the Reference instrument of the memory-depth test is made read-only, and its data
        // source then reports IsReadOnlySetup.
        Module1.LAInstrument_SetReadOnly(inst, readOnly);
        CjmChannelGroup* group = Module1.NewCjmChannelGroup("Addr");
        // Each channel is added both to the instrument and to the Addr group, so the first test
        // sees a grouping of two bits; A0, for example, gets Addr(A0) as its second name.
        foreach (string name in new[] { "A0", "A1" })
        {
            CjmChannel* channel = Module1.NewCjmChannel(name, "Addr(" + name + ")");
            Module1.LAInstrument_AddChannel(inst, channel);
            Module1.CjmChannelGroup_AddChannel(group, channel);
        }
        Module1.LAInstrument_AddGroup(inst, group);
        return inst;
    }

    /// <summary>
    /// Instance shortcut that always adds to this test's model.
    /// </summary>
    CsmInstrument* AddInstrument(CcmInstrument* instrument, SmInstrument kind, string model) => AddInstrument(m_system, instrument, kind, model);

    /// <summary>A system instrument of the kind over one module of the model, as the host adds it.</summary>
    internal static CsmInstrument* AddInstrument(CsmSystemModel* system, CcmInstrument* instrument, SmInstrument kind, string model)
    {
        // The instrument kind is written into the SM_INSTRUMENT_TYPE field. The module's
        // nomenclature becomes the physical module's model name, which the first test reads back
        // as LA-136.
        CsmInstrument* inst = Module1.NewCsmInstrument(instrument);
        Module1.flp((CafcCompositeCell*)inst, Module1.SM_INSTRUMENT_TYPE, (int)kind);
        CsmModule* module = Module1.NewCsmModule();
        Module1.CafcCompositeCell_SetFieldString((CafcCompositeCell*)module, Module1.SM_MODULE_NOMENCLATURE, model);
        Module1.CafcCell_SetValue(Module1.CafcCompositeCell_GetField((CafcCompositeCell*)module, Module1.SM_MODULE_CHAN_WIDTH), 34);
        Module1.CsmInstrument_AddModule(inst, module);
        // The instrument joins the system model only after its type and module are filled in; the
        // first test waits on this add as a DataSourcesChanged event.
        Module1.CsmSystemModel_AddInstrument(system, inst);
        return inst;
    }

    static T Source<T>(string userName) where T : class
    {
        // Single throws when no data source, or more than one, has the name. The as cast yields
        // null when the source does not implement T, so a wrong kind shows up later as a null
        // rather than here.
        return PlugInSystem.DataSources.Single(s => s.UserName == userName) as T;
    }

    [Fact]
    public void InstrumentsTheHostAddsAndRemovesComeAndGoAsDataSources()
    {
        // The handler locks the list and releases the semaphore once per event, so the test can
        // wait for a given number of changes even when they arrive asynchronously.
        var changes = new List<SystemCollectionEventArgs>();
        var changed = new SemaphoreSlim(0);
        PlugInSystem.DataSourcesChanged += (s, e) => { lock (changes) changes.Add(e); changed.Release(); };

        CjmInstrument* la = NewLAInstrument("Bus", false);
        CsmInstrument* laInst = AddInstrument((CcmInstrument*)la, SmInstrument.smiLA, "LA-136");
        CcmInstrument* dso = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        Module1.CafcCell_SetString(Module1.CcmInstrument_GetUserNameCell(dso), "Scope");
        AddInstrument(dso, SmInstrument.smiDSO, "DSO-4");
        // An instrument of kind 0 with an unknown model is also added, but only two waits follow
        // and only two sources appear, so it is expected to produce no data source.
        AddInstrument((CcmInstrument*)Module1.NativeNew<CjmInstrument>(), 0, "unknown");
        // The && stops at the first timeout; both waits must succeed, one per expected added
        // source.
        Assert.True(changed.Wait(10000) && changed.Wait(10000));

        IDataSource[] sources = PlugInSystem.DataSources;
        Assert.Equal(2, sources.Length);
        var module = Source<ILAModule>("Bus");
        Assert.IsType<ZalrotorLogicAnalyzer.DSOModule>(Source<IDSOModule>("Scope"));
        // Every added event's element must match the current sources. Both lists are compared in
        // user-name order because the events may arrive in a different order.
        Assert.Equal(sources.OrderBy(m => m.UserName), changes.Where(c => c.IsElementAdded).Select(c => (IDataSource)c.Element).OrderBy(m => m.UserName));
        // The logical module carries exactly one physical module. Its model name comes from the
        // nomenclature set in AddInstrument, and it points back to the same logical module object.
        IPhysicalModule physical = ((IModule)module).PhysicalModuleArray.Single();
        Assert.IsType<ZalrotorLogicAnalyzer.PhysicalLAModule>(physical);
        Assert.Equal("LA-136", physical.ModelName);
        Assert.Same(module, ((PhysicalModule)physical).LogicalModule);
        IChannelGrouping grouping = ((IStandardDataSource)module).GetChannelGroupingObject();
        // Two bits, one for each of the channels A0 and A1 that NewLAInstrument put in the Addr
        // group.
        Assert.Equal(2, grouping.Bits.Count);

        // A rename in the host reaches the plug-in.
        var renamed = new ManualResetEventSlim();
        ((IDataSource)module).UserNameChanged += (s, e) => renamed.Set();
        // The rename is made on the native user name cell only; the plug-in side must pick it up
        // and raise UserNameChanged.
        Module1.CafcCell_SetString(Module1.CjmInstrument_GetUserNameCell(la), "Bus 2");
        Assert.True(renamed.Wait(10000));
        Assert.Equal("Bus 2", ((IDataSource)module).UserName);

        // A run the plug-in starts and stops reaches it as the instrument's run state.
        var states = new List<RunStateValue>();
        var ran = new SemaphoreSlim(0);
        ((IModuleRunStatus)module).RunStateChanged += (s, e) => { lock (states) states.Add(e.NewState); ran.Release(); };
        // Run and Stop are waited for one at a time, so the states must be recorded in exactly
        // this order: PreTriggerState after Run, then Stopped.
        NetRoot.TlaPlugInSupportObject.System.RunControl.Run();
        Assert.True(ran.Wait(10000));
        NetRoot.TlaPlugInSupportObject.System.RunControl.Stop();
        Assert.True(ran.Wait(10000));
        Assert.Equal(new[] { RunStateValue.PreTriggerState, RunStateValue.Stopped }, states.ToArray());

        // Removing the instrument must raise a removal event for the very same module object. It
        // must also mark the module, its physical module and its channel grouping as garbage,
        // leaving only Scope.
        Module1.CsmSystemModel_RemoveInstrument(m_system, laInst);
        Assert.True(changed.Wait(10000));
        Assert.False(changes.Last().IsElementAdded);
        Assert.Same(module, changes.Last().Element);
        Assert.True(((IValidity)module).IsGarbage);
        Assert.True(((PhysicalModule)physical).IsGarbage);
        Assert.True(((IValidity)grouping).IsGarbage);
        Assert.Equal(new[] { "Scope" }, PlugInSystem.DataSources.Select(s => s.UserName).ToArray());
    }

    [Fact]
    public void PlugInCopiesTheMemoryDepthToAnotherLAModuleButNotToAReadOnlyOne()
    {
        CjmInstrument* from = NewLAInstrument("From", false);
        CjmInstrument* to = NewLAInstrument("To", false);
        CjmInstrument* reference = NewLAInstrument("Reference", true);
        AddInstrument((CcmInstrument*)from, SmInstrument.smiLA, "LA-136");
        AddInstrument((CcmInstrument*)to, SmInstrument.smiLA, "LA-136");
        AddInstrument((CcmInstrument*)reference, SmInstrument.smiLA, "LA-136");
        // From gets 2048 while both targets start at 1024, so a successful copy shows as a change
        // from 1024 to 2048.
        Module1.LAInstrument_SetMemoryDepth(from, 2048);
        Module1.LAInstrument_SetMemoryDepth(to, 1024);
        Module1.LAInstrument_SetMemoryDepth(reference, 1024);

        // dwg(dvt()) is called before the service is fetched; the last test does the same before
        // its own CopySettings call.
        Module1.dwg(Module1.dvt());
        var service = (ICopySetupService)NetRoot.TlaPlugInSupportObject.GetService(typeof(ICopySetupService));
        CopyOption[] options = { CopyOption.MemoryDepth };
        service.CopySettings(Source<IModule>("From"), Source<IModule>("To"), options);
        // The same copy is attempted onto the read-only Reference module, which must keep 1024.
        service.CopySettings(Source<IModule>("From"), Source<IModule>("Reference"), options);

        Assert.Equal(2048, Module1.LAInstrument_GetMemoryDepth(to));
        Assert.Equal(1024, Module1.LAInstrument_GetMemoryDepth(reference));
        Assert.True(Source<IDataSource>("Reference").IsReadOnlySetup);
    }

    [Fact]
    public void DuplicatingTheSetupOrTheTriggerCopiesThemToTheCheckedLAModule()
    {
        CjmInstrument* from = NewLAInstrument("From", false);
        CjmInstrument* to = NewLAInstrument("To", false);
        // Builds a trigger with one state, Main, holding one clause. The clause's event array gets
        // A0 = 1 and its action array gets Trigger, each at index 0. To gets an empty trigger, so
        // any states it later has came from the copy.
        CjmTrigger* trigger = Module1.NewCjmTrigger();
        CjmTriggerState* state = Module1.NewCjmTriggerState(trigger, "Main");
        CjmTriggerClause* clause = Module1.NewCjmTriggerClause(trigger, "If");
        Module1.jj_InsertAt(clause->m_pEventArray, 0, Module1.NewCjmTriggerResource(Module1.TRIGGER_RESOURCE_EVENT, "A0 = 1"));
        Module1.jj_InsertAt(clause->m_pActionArray, 0, Module1.NewCjmTriggerResource(Module1.TRIGGER_RESOURCE_ACTION, "Trigger"));
        Module1.CjmTriggerClauseArray_InsertAt(Module1.CjmTriggerState_GetClauseArray(state), 0, clause);
        Module1.CjmTrigger_AddState(trigger, state);
        Module1.LAInstrument_SetTrigger(from, trigger);
        Module1.LAInstrument_SetTrigger(to, Module1.NewCjmTrigger());
        CsmInstrument* fromInst = AddInstrument((CcmInstrument*)from, SmInstrument.smiLA, "LA-136");
        CsmInstrument* toInst = AddInstrument((CcmInstrument*)to, SmInstrument.smiLA, "LA-136");
        // Memory depth 2048, trigger position 30 and the value 7 in field 1 of the module setup
        // are the setup values that the first duplicate must carry over.
        Module1.LAInstrument_SetMemoryDepth(from, 2048);
        Module1.CafcCell_SetValue(Module1.LAInstrument_TriggerPositionCell(from), 30);
        Module1.flp((CafcCompositeCell*)Module1.CsmInstrument_GetModuleSetup(fromInst), 1, 7);

        // The user checks the other module in the window and confirms.
        EventHandler confirm = (s, e) =>
        {
            // Application.Idle fires repeatedly, so the handler returns until a modal dialog is
            // open and visible. Setting DialogResult then closes that dialog as if the user
            // confirmed it.
            Form window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
            if (window == null) return;
            // The window must hold exactly one CheckedListBox, and its item 0 is expected to be
            // To, the only other LA module.
            window.Controls.OfType<CheckedListBox>().Single().SetItemChecked(0, true);
            window.DialogResult = DialogResult.OK;
        };
        // The handler is attached before dvy opens the modal dialog, since the assertions after
        // dvy rely on the dialog having been closed.
        Application.Idle += confirm;
        try
        {
            // With false, the setup values arrive at To while its trigger still has no states.
            Module1.dvy(Module1.NativeString("From"), false);
            Assert.Equal(2048, Module1.LAInstrument_GetMemoryDepth(to));
            Assert.Equal(30, ((IDataSourceTrigger)Source<ILAModule>("To").GetTriggerObject()).Position);
            Assert.Equal(7, Module1.fdp((CafcCompositeCell*)Module1.CsmInstrument_GetModuleSetup(toInst), 1));
            Assert.Equal(0, Source<ILAModule>("To").GetTriggerObject().NumberOfStates);

            // With true, the trigger program is copied; the result is checked after the handler is
            // removed.
            Module1.dvy(Module1.NativeString("From"), true);
        }
        finally
        {
            // Removed in finally so the handler never stays attached to later tests' message
            // loops.
            Application.Idle -= confirm;
        }
        Assert.Equal(1, Source<ILAModule>("To").GetTriggerObject().GetState(0).NumberOfClauses);
        CjmTrigger* copied = Module1.LAInstrument_GetTrigger(to);
        // m_pStates is read as an array of int-sized pointers, and its first entry is the copied
        // state.
        CjmTriggerState* copiedState = (CjmTriggerState*)((int*)copied->m_pStates)[0];
        Assert.Equal("Main", Module1.CjmTriggerState_GetLabel(copiedState));
        CjmTriggerClause* copy = Module1.CjmTriggerClauseArray_GetAt(Module1.CjmTriggerState_GetClauseArray(copiedState), 0);
        // The copy is a new clause owned by the copied trigger, not the original clause pointer
        // reused, while its event and action definitions match.
        Assert.True(copy != clause && copy->m_pTrigger == copied);
        Assert.Equal("A0 = 1", Module1.CjmTriggerResource_GetDefinition((CjmTriggerResource*)copy->m_pEventArray->m_rgpArrayCell[0]));
        Assert.Equal("Trigger", Module1.CjmTriggerResource_GetDefinition((CjmTriggerResource*)copy->m_pActionArray->m_rgpArrayCell[0]));

        // A copy onto the same module leaves its program as it is.
        Module1.dwg(Module1.dvt());
        var service = (ICopySetupService)NetRoot.TlaPlugInSupportObject.GetService(typeof(ICopySetupService));
        // Copying To onto itself must leave its single state in place.
        service.CopySettings(Source<IModule>("To"), Source<IModule>("To"), new[] { CopyOption.TriggerProgram });
        Assert.Equal(1, Source<ILAModule>("To").GetTriggerObject().NumberOfStates);
    }

    // A support package whose module configuration tells what data source it was given.
    const string PackageSource = @"
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;
namespace ModuleJoinPkg {
  [FirmwareIdentity(""FW-JOIN"")]
  public class Setup : IHWSetup {
    public Setup(IHWAccess access, bool noGroup) { }
    public bool IsValid { get { return true; } }
    public bool IsGarbage { get { return false; } }
    public event EventHandler ValidityChanged { add { } remove { } }
    public event EventHandler Defaulted { add { } remove { } }
    public void Default() { }
    public event EventHandler TimebasesChanged { add { } remove { } }
    public event SignalSetupHandler SignalChanged { add { } remove { } }
    public event EventHandler ArmTargetChanged { add { } remove { } }
    public IHWLink[] Links { get { return null; } }
    public string BaseDirectory { get { return null; } }
    public IHWTimebase[] Timebases { get { return null; } }
    public IDataSource ArmTarget { get { return null; } }
    public void ClearSignalIn(InternalSignals s) { }
    public void ClearSignalOut(InternalSignals s) { }
    public bool UsesSignalIn(InternalSignals s) { return false; }
    public bool UsesSignalOut(InternalSignals s) { return false; }
  }
  public class Config : IModuleConfigPlugIn, IPlugIn {
    IDataSource m_source;
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return support != null; }
    public Form SetupWindow { get { return null; } }
    public Form TriggerWindow { get { return null; } }
    public IDataSource DataSource { get { return m_source; } }
    public bool InitializeDataSource(IDataSource source) {
      m_source = source;
      AppDomain.CurrentDomain.SetData(""join.source"", source);
      return source != null;
    }
    public bool ActivateSetupPage(string page) { return false; }
    public void Dispose() { }
  }
}";

    [Fact]
    public void ModuleConfigurationGetsItsSerialModuleAsDataSource()
    {
        // The package is built into a subfolder of this test's plug-in folder, where the plug-in
        // manager was pointed.
        string dir = Path.Combine(m_plugIns, "package");
        Directory.CreateDirectory(dir);
        PlugInManagerJobTests.Build(dir, PackageSource);
        // The AppDomain slot is cleared first, so a value counts only if
        // Config.InitializeDataSource wrote it during this test.
        AppDomain.CurrentDomain.SetData("join.source", null);

        CcmInstrument* instrument = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        Module1.CafcCell_SetString(Module1.CcmInstrument_GetUserNameCell(instrument), "Serial 1");
        // Unlike those from AddInstrument, this instrument is wrapped but never added to the
        // system model, and its module has no nomenclature or instrument type.
        CsmInstrument* inst = Module1.NewCsmInstrument(instrument);
        CsmModule* module = Module1.NewCsmModule();
        Module1.CafcCell_SetValue(Module1.CafcCompositeCell_GetField((CafcCompositeCell*)module, Module1.SM_MODULE_CHAN_WIDTH), 34);
        Module1.CsmInstrument_AddModule(inst, module);
        sbyte* firmware = Module1.NativeString("FW-JOIN");
        // FW-JOIN matches the package's FirmwareIdentity. The setup made here is passed to
        // CreateModuleConfigObjects, so it must exist first.
        CnetmHWSetup* setup = Module1.CreateHWSetupObjects(firmware, inst, null);
        Assert.True(setup != null);

        Assert.True(Module1.CreateModuleConfigObjects(firmware, inst, setup) != null);
        // The package's Config stored the source it was given in the AppDomain slot. That source
        // must be a serial module tied to this very system instrument and carrying its user name.
        var source = AppDomain.CurrentDomain.GetData("join.source") as IDataSource;
        Assert.IsType<SAModule>(source);
        Assert.True(((SAModule)source).GetSystemInstrument() == inst);
        Assert.Equal("Serial 1", source.UserName);

        // A new instrument lets go of the acquisition data made on the old one.
        IAcquisitionData acquisition = ((SAModule)source).GetAcquisitionDataObject();
        // Replacing the native instrument must turn the old acquisition data object into garbage
        // and make the module hand out a new one.
        Module1.CsmInstrument_SetInstrument(inst, (CcmInstrument*)Module1.NativeNew<CjmInstrument>());
        Assert.True(acquisition.IsGarbage);
        Assert.NotSame(acquisition, ((SAModule)source).GetAcquisitionDataObject());
        // Serial objects made by this test are deleted at the end.
        Module1.DeleteAllSerialObjects();
    }
}
