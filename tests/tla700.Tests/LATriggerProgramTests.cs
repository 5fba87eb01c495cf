/*
 * Each test gets a fresh host and a native LA instrument whose trigger has states S1 and S2, each
 * with one "If" clause holding a "Trigger Main" action, joined to the host as the single ILAModule
 * (xUnit builds a new instance per test, and Dispose shuts the host down). The tests edit the
 * program through the managed LATrigger objects: valid edits must reach the native cells, invalid
 * ones must throw and leave them unchanged, and states the host adds must appear in the managed
 * trigger. The last test compiles a trigger plug-in from source and drives the native
 * drag-and-drop entry points through TpiNetClipboard to hand it a dragged program.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// J16: a plug-in edits the LA trigger program it reaches through its module; the host hands a
// dragged trigger program to a trigger plug-in.
[Collection("NetRoot")]
public unsafe class LATriggerProgramTests : IDisposable
{
    /// <summary>
    /// Field initializers run in declaration order before the constructor body, so the host is up
    /// before the instrument and trigger are created.
    /// </summary>
    readonly InProcessHost m_host = new InProcessHost();
    readonly CjmInstrument* m_inst = ModuleJoinTests.NewLAInstrument("LA 1", false);
    readonly CjmTrigger* m_trigger = Module1.NewCjmTrigger();
    readonly CjmStorage* m_storage;
    readonly ILAModule m_module;

    public LATriggerProgramTests()
    {
        // The storage read here is the one the storage-mode test writes to through
        // m_refusedStorageModes and reads back with eks.
        m_storage = Module1.fyd(m_inst);
        Module1.LAInstrument_SetTrigger(m_inst, m_trigger);
        foreach (string label in new[] { "S1", "S2" })
        {
            CjmTriggerState* state = Module1.NewCjmTriggerState(m_trigger, label);
            CjmTriggerClause* clause = Module1.NewCjmTriggerClause(m_trigger, "If");
            // Each clause starts with one action at index 0, which the capacity test fills up to
            // the maximum.
            Module1.jj_InsertAt(clause->m_pActionArray, 0, Module1.NewCjmTriggerResource(Module1.TRIGGER_RESOURCE_ACTION, "Trigger Main"));
            Module1.CjmTriggerClauseArray_InsertAt(Module1.CjmTriggerState_GetClauseArray(state), 0, clause);
            Module1.CjmTrigger_AddState(m_trigger, state);
        }
        // The whole trigger program is built before the instrument is joined to the host's system.
        ModuleJoinTests.AddInstrument(m_host.System, (CcmInstrument*)m_inst, SmInstrument.smiLA, "LA-136");
        m_module = (ILAModule)NetRoot.TlaPlugInSupportObject.System.DataSources.Single();
    }

    public void Dispose() => m_host.Dispose();

    LATrigger Trigger => (LATrigger)m_module.GetTriggerObject();

    /// <summary>
    /// Reads the i-th pointer from the native state array, whose entries are stored as int.
    /// </summary>
    static CjmTriggerState* NativeState(CjmTrigger* trigger, int i) => (CjmTriggerState*)((int*)trigger->m_pStates)[i];

    [Fact]
    public void PlugInRelabelsAStateAndAddsACloneOfAClause()
    {
        LATrigger trigger = Trigger;
        Assert.Equal(2, trigger.NumberOfStates);
        LATriggerState state = (LATriggerState)trigger.GetState(1);
        CjmTriggerState* native = NativeState(m_trigger, 1);

        state.Label = "Armed";
        Assert.Equal("Armed", Module1.CjmTriggerState_GetLabel(native));
        // "s1" differs from state 0's "S1" only in case and is still refused, and the native label
        // stays "Armed".
        Assert.Throws<ArgumentException>(() => state.Label = "s1");
        Assert.Equal("Armed", Module1.CjmTriggerState_GetLabel(native));

        var changed = new ManualResetEventSlim();
        state.NumberOfClausesChanged += (s, e) => changed.Set();
        // The clone of clause 0 is added as a new clause; the change comes back through the event
        // path, hence the wait.
        state.AddClause((IDataSourceTriggerClause)((LATriggerClause)state.GetLAClause(0)).Clone());
        Assert.True(changed.Wait(10000));
        CjmTriggerClauseArray* clauses = Module1.CjmTriggerState_GetClauseArray(native);
        Assert.Equal(2, Module1.CjmTriggerClauseArray_GetSize(clauses));
        Assert.Equal(2, state.NumberOfClauses);
        // The two native clauses are distinct pointers, so the clone is a separate native clause,
        // and it carries the single action of the original.
        Assert.True(Module1.CjmTriggerClauseArray_GetAt(clauses, 0) != Module1.CjmTriggerClauseArray_GetAt(clauses, 1));
        Assert.Equal(1, ((LATriggerClause)state.GetLAClause(1)).NumberOfActions);

        // A state the host adds to the program reaches the plug-in's trigger.
        Module1.CjmTrigger_AddState(m_trigger, Module1.NewCjmTriggerState(m_trigger, "S3"));
        Assert.Equal(3, trigger.NumberOfStates);
        Assert.Equal("S3", ((LATriggerState)trigger.GetState(2)).GetLabel());
        // After the host adds S3, the managed state for index 1 is the same object as before and
        // is not marked garbage.
        Assert.Same(state, trigger.GetState(1));
        Assert.False(state.IsGarbage);
    }

    [Fact]
    public void ActionIntoAFullClauseIsRefusedAsACapacityConflict()
    {
        LATriggerClause clause = (LATriggerClause)((LATriggerState)Trigger.GetState(0)).GetLAClause(0);
        CjmTriggerClause* native = clause.GetAfcTriggerClause();
        // The clause starts with one action, so the loop adds one fewer than the maximum to reach
        // it exactly.
        for (int i = 1; i < Module1.TRIGGER_CLAUSE_MAX_ACTIONS; i++)
            clause.AddAction((IDataSourceTriggerAction)clause.GetLAAction(0));
        Assert.Equal(Module1.TRIGGER_CLAUSE_MAX_ACTIONS, native->m_pActionArray->m_cMaxIndex);

        // One more action is refused as an Action resource conflict with conflict code 0, and the
        // native action count stays at the maximum.
        var e = Assert.Throws<TlaTriggerResourceException>(() => clause.AddAction((IDataSourceTriggerAction)clause.GetLAAction(0)));
        Assert.Equal(TriggerResource.Action, e.Resource);
        Assert.Equal((TriggerConflict)0, e.Conflict);
        Assert.Contains("maximum number of actions", e.Message);
        Assert.Equal(Module1.TRIGGER_CLAUSE_MAX_ACTIONS, native->m_pActionArray->m_cMaxIndex);
    }

    [Fact]
    public void StorageTakesOnlyModesTheModuleAcceptsAndTryingOneIsSilent()
    {
        LATriggerStorage storage = (LATriggerStorage)Trigger.Storage;
        GlobalStorageType refused = Module1.dke((JmStorageMode)1);
        GlobalStorageType accepted = Module1.dke((JmStorageMode)2);
        // Setting bit 1 refuses storage mode 1, so mode 2 stays accepted.
        m_storage->m_refusedStorageModes = 1 << 1;
        int changes = 0;
        var changed = new ManualResetEventSlim();
        // The handler can run on another thread, so the count uses Interlocked and is read with
        // Volatile.Read.
        storage.GlobalStorageChanged += (s, e) => { Interlocked.Increment(ref changes); changed.Set(); };

        Assert.False(storage.IsGlobalStorageTypeValid(refused));
        Assert.True(storage.IsGlobalStorageTypeValid(accepted));
        Assert.Equal((JmStorageMode)0, Module1.eks(m_storage));
        // A refused mode throws and the native mode stays 0.
        Assert.Throws<ArgumentException>(() => storage.GlobalStorage = refused);
        Assert.Equal((JmStorageMode)0, Module1.eks(m_storage));

        storage.GlobalStorage = accepted;
        Assert.Equal((JmStorageMode)2, Module1.eks(m_storage));
        Assert.Equal(accepted, storage.GetGlobalStorage());
        Assert.True(changed.Wait(10000));
        Assert.Equal(1, Volatile.Read(ref changes));
    }

    [Fact]
    public void EventDefinitionIsCheckedAndDefaultsBack()
    {
        // The native event "A0 = 1" is inserted before the managed clause is fetched, so the
        // managed event reads it as its starting definition.
        CjmTriggerClause* native = Module1.CjmTriggerClauseArray_GetAt(Module1.CjmTriggerState_GetClauseArray(NativeState(m_trigger, 0)), 0);
        CjmTriggerResource* afcEvent = Module1.NewCjmTriggerResource(Module1.TRIGGER_RESOURCE_EVENT, "A0 = 1");
        Module1.jj_InsertAt(native->m_pEventArray, 0, afcEvent);
        LATriggerClause clause = (LATriggerClause)((LATriggerState)Trigger.GetState(0)).GetLAClause(0);
        var evt = (LATriggerEvent)clause.GetEvent(0);
        var changed = new ManualResetEventSlim();
        var defaulted = new ManualResetEventSlim();
        evt.DefinitionChanged += (s, e) => changed.Set();
        evt.Defaulted += (s, e) => defaulted.Set();

        evt.Definition = "A0 = 0";
        Assert.True(changed.Wait(10000));
        Assert.Equal("A0 = 0", Module1.CjmTriggerResource_GetDefinition(afcEvent));
        // A blank expression is invalid, and assigning it throws and leaves "A0 = 0" in place.
        Assert.False(evt.IsExpressionValid(" "));
        Assert.Throws<ArgumentException>(() => evt.Definition = " ");
        Assert.Equal("A0 = 0", evt.GetDefinition());

        // Default restores the starting definition "A0 = 1" in the native resource and raises
        // Defaulted.
        evt.Default();
        Assert.True(defaulted.Wait(10000));
        Assert.Equal("A0 = 1", Module1.CjmTriggerResource_GetDefinition(afcEvent));
    }

    // A trigger plug-in as a third party ships it; it tells what program it was handed.
    const string TriggerPlugInSource = @"
public class DropTarget : Zalrotor.LogicAnalyzer.PlugIn.IPlugIn, Zalrotor.LogicAnalyzer.Common.ITriggerPlugIn {
  public System.Windows.Forms.Form PrimaryForm { get { return null; } }
  public bool Initialize(Zalrotor.LogicAnalyzer.TpiNet.ITlaPlugInSupport support, bool userInit) { return true; }
  public bool CreateTriggerProgram(Zalrotor.LogicAnalyzer.TpiNet.IDragDropTriggerProgram program) {
    System.AppDomain.CurrentDomain.SetData(""dropped"", program); return true; }
}";

    /// <summary>
    /// The drop tip shows this ToString text, and the plug-in receives this same instance.
    /// </summary>
    class DraggedProgram : IDragDropTriggerProgram
    {
        public override string ToString() => "If A0 = 1 then trigger";
    }

    [Fact]
    public void DroppedTriggerProgramReachesTheTriggerPlugIn()
    {
        // A unique temporary folder receives the compiled plug-in and is deleted in finally.
        string folder = Path.Combine(Path.GetTempPath(), "tla700-trigger-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        PlugInManagerJobTests.Build(folder, TriggerPlugInSource);
        // The "dropped" slot is cleared so that a value left over from an earlier run cannot
        // satisfy the null and same-instance checks.
        AppDomain.CurrentDomain.SetData("dropped", null);
        // The clipboard is shared state, so its contents are saved and restored in finally.
        object[] previous = TpiNetClipboard.Data;
        try
        {
            PlugInManager manager = NetRoot.PlugInManagerObject;
            manager.PlugInDirectory = folder;
            Module1.dwg(Module1.dvt());
            // The DropTarget type is found by name among the manager's types, and its
            // assembly-qualified name is passed to dwo, which must return true.
            Assert.True(Module1.dwo(Module1.dvt(), Module1.NativeString(manager.GetTypes().Single(t => t.Name == "DropTarget").AssemblyQualifiedName), false));
            CcmDragDropTriggerSetup* setup = Module1.NativeNew<CcmDragDropTriggerSetup>();
            // The drag-drop setup is bound to the proxy cell of the only plug-in the manager
            // loaded.
            Module1.CcmDragDropTriggerSetup_SetPlugIn(setup, (CnetmTriggerPlugIn*)manager.GetProxyCell(manager.GetAllPlugIns().Single()));
            CcmElement* element = Module1.NativeNew<CcmElement>();
            ATL.i* tip = (ATL.i*)Module1.NativeNew<ATL.CString>();

            // Something that is no trigger program on the clipboard: nothing to drop.
            TpiNetClipboard.Data = new object[] { "text" };
            Assert.Equal(0, Module1.enk(setup));
            Assert.Equal(0, Module1.eng(setup, element, null));
            Assert.Equal(0, Module1.enh(setup, element, default(CcvMeasurableView.ChannelValue), null));
            Assert.Null(AppDomain.CurrentDomain.GetData("dropped"));

            var program = new DraggedProgram();
            TpiNetClipboard.Data = new object[] { program };
            Assert.Equal(1, Module1.enk(setup));
            Assert.Equal(1, Module1.eng(setup, element, null));
            // eni writes the program's ToString into the tip string, which is read back as a
            // narrow C string.
            Assert.Equal(1, Module1.eni(setup, element, default(CcvMeasurableView.ChannelValue), tip, null));
            Assert.Equal(program.ToString(), new string((sbyte*)((ATL.CString*)tip)->m_psz));
            // enh hands the program to the plug-in, which stores it under "dropped", and the
            // stored object is the same instance.
            Assert.Equal(1, Module1.enh(setup, element, default(CcvMeasurableView.ChannelValue), null));
            Assert.Same(program, AppDomain.CurrentDomain.GetData("dropped"));
        }
        finally
        {
            TpiNetClipboard.Data = previous;
            Directory.Delete(folder, true);
        }
    }
}
