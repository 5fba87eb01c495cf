/*
 * Builds native LA instruments through Module1 and wraps them with LAConfig.FromInstrument. The
 * checks cover the managed setup objects (clocking, custom clocking, channel grid, signal sampler
 * tree and undo): each must follow native cell changes and write its own edits back to the cells.
 * Every test runs inside an InProcessHost and deletes the instrument in a finally block, so the
 * bridge never outlives the native objects it watches. NewInstrument and AddRow build channel
 * rows, Changed tells the row collection's watchers about them, and NewNode hangs sampler tree
 * nodes under a parent. The NetRoot collection keeps xUnit from running these tests in parallel
 * with others that share NetRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;

// The LA setup window's model: the host makes the LAConfig of an LA instrument and the setup
// window works on its LASetup (clocking, channel grid, undo context).
[Collection("NetRoot")]
public unsafe class LASetupWindowTests
{
    // An LA instrument as the host makes it, with its configuration, and one row of channel cells.
    internal static CjmInstrument* NewInstrument(string name, bool customOffered, params string[] hwNames)
    {
        // The clock is built with style 0, the custom-offered flag from the caller, no
        // custom-clock name and the two clocks CK0 and CK1; the single-clock test later reads back
        // exactly these names.
        CjmInstrument* inst = Module1.NewCjmInstrument(name, Module1.NewCjmClock(0, customOffered, null, new[] { "CK0", "CK1" }),
            Module1.NewProbeSet(1500, -2000, 5000, 10));
        // AddRow appends without notifying anyone, so this one Changed call on the row collection
        // is what a grid already watching the rows reacts to.
        AddRow(inst, hwNames);
        Changed((void*)((CjmChannelGrid*)inst->m_pChannelGrid)->m_pRows);
        return inst;
    }

    /// <summary>
    /// Adds one row with a fresh trigger GUID and one channel cell per hardware name to the
    /// instrument's row collection; the caller must call Changed afterwards for a live grid to see
    /// it.
    /// </summary>
    internal static CjmGridRow* AddRow(CjmInstrument* inst, params string[] hwNames)
    {
        // Native fields hold pointers as int, which is why each allocated object is cast to int
        // when stored.
        CjmGridRow* row = Module1.NativeNew<CjmGridRow>();
        *(Guid*)&row->m_TrigGuid = Guid.NewGuid();
        CjmGridCellArray* cells = Module1.NativeNew<CjmGridCellArray>();
        row->m_pCells = (int)cells;
        foreach (string hw in hwNames)
        {
            CjmChannelGridCell* cell = Module1.NativeNew<CjmChannelGridCell>();
            // The kind field marks the cell as a channel cell; the cell gets its own fresh GUID as
            // well.
            cell->m_gridCell.m_cell.m_kind = CjmGridCell.KindChannel;
            *(Guid*)&cell->__id = Guid.NewGuid();
            // m_pHwName is what FindChannelByHwName matches, while the cell string set next is
            // what FindChannelByName and LAChannelCell.Name read.
            cell->m_pHwName = (int)Module1.NativeString(hw);
            // The channel's name starts as the lowercase hardware name, so "A1" reads back as "a1"
            // in the grid test.
            Module1.CafcCell_SetString((CafcCell*)cell, hw.ToLowerInvariant());
            Module1.CafcArrayCell_Add(&cells->m_array, cell);
        }
        CafcArrayCell* rows = &((CjmGridRowCollection*)((CjmChannelGrid*)inst->m_pChannelGrid)->m_pRows)->m_array;
        Module1.CafcArrayCell_Add(rows, row);
        return row;
    }

    /// <summary>
    /// Raises AFC_AFTER_FIELD_EDIT on any cell, here the row collection, so watchers re-read it.
    /// </summary>
    static void Changed(void* cell)
    {
        Module1.CafcCell_NotifyWatchers((CafcCell*)cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    // J17 from the start: the bridge is up, the host makes an LA instrument with its configuration,
    // and a plug-in works on the setup through the SDK while the host reads its undo context.
    [Fact]
    public void HostMadeConfigGivesTheSetupItsUndoContextAndClockingFollowsTheNativeClock()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = NewInstrument("LA 1", true, "A0");
            CnetmLAConfig* native = (CnetmLAConfig*)inst->m_pLAConfig;
            // The config keeps its link to the native LAConfig, and after the instrument is
            // deleted its LASetupObject reads null.
            ILAConfig config = LAConfig.FromInstrument(inst);
            try
            {
                ILASetup setup = config.LASetupObject;
                Assert.Equal("LA 1", setup.UserName);
                // The native config's managed undo context must be the very pointer that the
                // setup's UndoRedo object wraps, not a copy.
                CafcUndoContext* context = Module1.GetManagedUndoContext(native);
                Assert.True(context != null);
                Assert.True(context == ((UndoRedo)setup.UndoRedoObject).UndoContext);

                IClocking clocking = setup.ClockingObject;
                // With customOffered true all three clocking types are offered, in this order.
                Assert.Equal(new[] { ClockingTypeValue.ltAsynchronous, ClockingTypeValue.ltSynchronous, ClockingTypeValue.ltCustom },
                    clocking.SupportedClockingTypes.ToArray());
                // The counts are checked right after each native write without waiting, so both
                // events must be raised synchronously on this thread.
                int supportedChanges = 0, typeChanges = 0;
                clocking.SupportedClockingTypesChanged += (s, e) => supportedChanges++;
                clocking.ClockingTypeChanged += (s, e) => typeChanges++;
                CjmClock* clock = inst->m_pClock;
                // Setting the clocking style info to 0 drops ltCustom and raises exactly one
                // SupportedClockingTypesChanged; setting the style to 1 then raises exactly one
                // ClockingTypeChanged.
                Module1.CafcCell_SetValue((CafcCell*)clock->RAfxGet_m_pClockingStyleInfo(), 0);
                Module1.CafcCell_SetValue(clock->RAfxGet_m_pClockingStyle(), 1);
                Assert.Equal(1, supportedChanges);
                Assert.Equal(1, typeChanges);
                Assert.DoesNotContain(ClockingTypeValue.ltCustom, clocking.SupportedClockingTypes);

                // The synchronous clock's single clock reads the native clock and tells of DDR changes.
                ISingleSyncClocking single = clocking.SyncClockingObject.SingleSyncClockingObject;
                Assert.Equal(new[] { "CK0", "CK1" }, single.AvailableClocks);
                int ddrChanges = 0;
                single.DDRChanged += (s, e) => ddrChanges++;
                CjmSingleSyncClock* pSingle = clock->RAfxGet_m_pSyncClock()->RAfxGet_m_pSingleSyncClock();
                // A DDR status of 1 in the native single sync clock reads as DDR true and raises
                // DDRChanged once.
                Module1.CafcCell_SetValue((CafcCell*)pSingle->RAfxGet_m_pDDRStatus(), 1);
                Assert.True(single.DDR);
                Assert.Equal(1, ddrChanges);
            }
            finally
            {
                // Deleting in finally runs even when an assert fails; the two checks after it
                // prove that deletion also drops the managed undo context and the setup.
                Module1.CjmInstrumentDelete(inst);
            }
            Assert.True(Module1.GetManagedUndoContext(native) == null);
            Assert.Null(config.LASetupObject);
        }
    }

    // Custom clocking from the start: the support package of the host's LA instrument defines a
    // custom clock; a plug-in clocks the module by it, reads it and picks one of its options.
    [Fact]
    public void PlugInClocksTheModuleByTheSupportPackagesCustomClockAndPicksAnOption()
    {
        using (var host = new InProcessHost())
        {
            // A clock whose support package defines the custom clock "Bus Clock" with clock CK0,
            // the state-speed feature, and two options: Edge (Rising, Falling) and Width (8, 16).
            CjmClock* clock = Module1.NewCjmClock(0, true, "Bus Clock", new[] { "CK0" }, CjmCustomClock.FeatureStateSpeed,
                ("Edge", new[] { "Rising", "Falling" }), ("Width", new[] { "8", "16" }));
            CjmInstrument* inst = Module1.NewCjmInstrument("LA C", clock, Module1.NewProbeSet(1500, -2000, 5000, 10));
            // Joining the instrument to the host's system makes it the only data source, and
            // Single throws if there is not exactly one.
            ModuleJoinTests.AddInstrument(host.System, (CcmInstrument*)inst, SmInstrument.smiLA, "LA-136");
            var module = (ILAModule)NetRoot.TlaPlugInSupportObject.System.DataSources.Single();
            try
            {
                IClocking clocking = LAConfig.FromInstrument(inst).LASetupObject.ClockingObject;
                // The change of clock mode arrives through the bridge's event path rather than
                // inline, so the test waits on an event with a 10 s timeout.
                var clockedBy = new ManualResetEventSlim();
                clocking.ClockingTypeChanged += (s, e) => clockedBy.Set();
                // Before custom clocking is chosen the module reports no support-package clock
                // options.
                Assert.Equal(0, module.SupportPackageClockOptCount);
                module.GetClockModeObject().ClockMode = ClockModeValue.cmCustom;
                Assert.True(clockedBy.Wait(10000));
                // The plug-in's cmCustom request must reach the native clocking style as
                // ClockType.Custom.
                Assert.Equal((long)ClockType.Custom, Module1.CafcCell_GetValue(clock->RAfxGet_m_pClockingStyle()));

                ICustomClocking custom = clocking.CustomClockingObject;
                Assert.Equal("Bus Clock", custom.Name);
                Assert.Equal(new[] { false, false, true }, new[] { custom.IsDataExpansionSupported, custom.IsAsyncSupported, custom.IsStateSpeedSupported });
                Assert.Equal("Max", custom.StateSpeed);
                // 133333333 Hz reads back as "133 MHz", while an unset state speed reads as "Max".
                Module1.CafcCell_SetValue(clock->m_pCustomClock->GetStateSpeedCell(), 133333333);
                Assert.Equal("133 MHz", custom.StateSpeed);
                Assert.Equal(new[] { "Edge", "Width" }, custom.CustomOptionStrings);
                Assert.Equal(new[] { "8", "16" }, custom.GetCustomOptionValues("Width"));
                Assert.Throws<ArgumentException>(() => custom.GetCustomOption("Depth"));

                var optionsChanged = new ManualResetEventSlim();
                custom.CustomOptionsChanged += (s, e) => optionsChanged.Set();
                // Selects value index 1 of option index 1, that is Width = "16", which the native
                // options record as selected index 1 for option 1.
                module.SetSupportPackageClockOptSel(1, 1);
                Assert.True(optionsChanged.Wait(10000));
                Assert.Equal(1, clock->m_pCustomClock->m_pCustomOptions->GetSelectedIndex(1));
                Assert.Equal(2, custom.CustomOptionStrings.Count);
                Assert.Equal("16", custom.GetCustomOption("Width"));

                // Another support package drops what the custom clocking read of the last one.
                var asyncChanged = new ManualResetEventSlim();
                custom.AsyncChanged += (s, e) => asyncChanged.Set();
                // Loading another support package raises AsyncChanged, and afterwards the custom
                // clocking no longer answers with the previous package's option values.
                module.LoadSupportPackage("PCI");
                Assert.True(asyncChanged.Wait(10000));
                Assert.Null(custom.GetCustomOption("Width"));
            }
            finally
            {
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }

    [Fact]
    public void ChannelGridReadsAndRenamesNativeChannelsAndFollowsAddedRows()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = NewInstrument("LA 2", false, "A0", "A1");
            try
            {
                // The casts to concrete types reach members that the interfaces do not expose,
                // such as FindChannelByHwName and GetAfcChannelCell.
                LASetup setup = (LASetup)LAConfig.FromInstrument(inst).LASetupObject;
                LAChannelGrid grid = (LAChannelGrid)setup.ChannelGridObject;
                LAChannelCell a1 = (LAChannelCell)grid.FindChannelByHwName("A1");
                Assert.Equal("a1", a1.Name);
                Assert.Same(a1, grid.FindChannelByName("a1"));
                // A hardware name that no row holds returns null rather than throwing.
                Assert.Null(grid.FindChannelByHwName("B0"));

                int renames = 0;
                a1.NameChanged += (s, e) => renames++;
                // A rename writes the native cell string at once and raises NameChanged exactly
                // once, synchronously.
                a1.Name = "DATA1";
                Assert.Equal("DATA1", Module1.CafcCell_GetString((CafcCell*)a1.GetAfcChannelCell()));
                Assert.Equal(1, renames);

                // A row the host adds arrives in the grid, its channels found by name.
                AddRow(inst, "B0");
                Changed((void*)((CjmChannelGrid*)inst->m_pChannelGrid)->m_pRows);
                // The grid now holds two rows, and the new row's channel carries the lowercase
                // name that AddRow gave it.
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal("b0", ((LAChannelCell)grid.FindChannelByHwName("B0")).Name);
            }
            finally
            {
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }
    [Fact]
    public void SwappedStorageIsFollowedAndCtrlZYStepThroughTheSetupsUndoContext()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = NewInstrument("LA 3", false, "A0");
            CnetmLAConfig* native = (CnetmLAConfig*)inst->m_pLAConfig;
            LAConfig config = LAConfig.FromInstrument(inst);
            try
            {
                LASetup setup = (LASetup)config.LASetupObject;
                int modeChanges = 0;
                setup.AcquireModeChanged += (s, e) => modeChanges++;
                // fyd(inst) gives the storage the instrument holds before the swap; the test later
                // checks that changes to it are no longer followed.
                CjmStorage* old = Module1.fyd(inst);
                CjmStorage* fresh = Module1.NewCjmStorage(JmStorageAcqMode.JmStorageAcqModeViolation);

                // A data file brings its own storage; the host tells the trigger model with hint bit 0.
                Module1.CjmInstrument_SetStorage(inst, fresh);
                Module1.CafcCell_NotifyWatchers(Module1.CjmInstrument_GetTriggerModelCell(inst), AfcChangeReason.AFC_AFTER_FIELD_EDIT, 1u);
                // The old storage is changed after the swap, and no AcquireModeChanged may come
                // from it, which shows the setup unhooked it.
                Module1.CafcCell_SetValue((CafcCell*)old->pJmAcqMode, (long)JmStorageAcqMode.JmStorageAcqModeViolation);
                Assert.Equal(0, modeChanges);
                // The fresh storage was created in Violation mode, so setting Normal is a real
                // change, and it must raise exactly one event.
                Module1.CafcCell_SetValue((CafcCell*)fresh->pJmAcqMode, (long)JmStorageAcqMode.JmStorageAcqModeNormal);
                Assert.Equal(1, modeChanges);

                // Ctrl+Z and Ctrl+Y step the setup's own undo context; with nothing to step, the key is left.
                CafcCell* threshold = Module1.NewCell(100);
                // The threshold cell starts at 100, and the setup's undo context records a change
                // named "Threshold" to 250, which gives exactly one step to undo and redo.
                Module1.CafcUndoContext_SetValue(Module1.GetManagedUndoContext(native), "Threshold", threshold, 250);
                var ctrlZ = new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z);
                var ctrlY = new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y);
                // The first Ctrl+Z is handled and restores 100; the second finds nothing left to
                // undo and returns false.
                Assert.True(setup.HandleAcceleratorKeyEvent(ctrlZ));
                Assert.Equal(100L, Module1.CafcCell_GetValue(threshold));
                Assert.False(setup.HandleAcceleratorKeyEvent(ctrlZ));
                Assert.True(setup.HandleAcceleratorKeyEvent(ctrlY));
                Assert.Equal(250L, Module1.CafcCell_GetValue(threshold));
                // A plain Z without Control is never treated as an accelerator.
                Assert.False(setup.HandleAcceleratorKeyEvent(new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Z)));
            }
            finally
            {
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }
    /// <summary>
    /// Appends a node with a fresh GUID, the given kind and object pointer to the parent's
    /// children; kind 0 with a null object is used here as a plain grouping node.
    /// </summary>
    internal static CjmSignalSamplerTreeNode* NewNode(CjmSignalSamplerTreeNode* parent, int kind, void* obj)
    {
        CjmSignalSamplerTreeNode* node = Module1.NativeNew<CjmSignalSamplerTreeNode>();
        *(Guid*)node->GetID_ptr() = Guid.NewGuid();
        node->m_nObjectKind = kind;
        node->m_pObject = (int)obj;
        Module1.TpiTrackVectorCell_Add(&parent->m_children, node);
        return node;
    }

    [Fact]
    public void SamplerTreeResolvesChannelNodesToGridCellsAndWritesNodeStates()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = NewInstrument("LA 4", false, "A0", "A1");
            LAConfig config = LAConfig.FromInstrument(inst);
            try
            {
                LASetup setup = (LASetup)config.LASetupObject;
                LAChannelGrid grid = (LAChannelGrid)setup.ChannelGridObject;
                LAChannelCell a0 = (LAChannelCell)grid.FindChannelByHwName("A0");
                LAChannelCell a1 = (LAChannelCell)grid.FindChannelByHwName("A1");
                // One pod node under the sampler root holds two channel-cell nodes that point at
                // the native cells of A0 and A1, in that order.
                CjmSignalSamplerTreeNode* pod = NewNode((CjmSignalSamplerTreeNode*)((CjmSignalSamplerDefinition*)inst->m_pSignalSampler)->m_pRootNode, 0, null);
                NewNode(pod, CjmSignalSamplerTreeNode.KindChannelCell, a0.GetAfcChannelCell());
                CjmSignalSamplerTreeNode* n1 = NewNode(pod, CjmSignalSamplerTreeNode.KindChannelCell, a1.GetAfcChannelCell());

                LASignalSampler sampler = (LASignalSampler)setup.SignalSampler;
                // GetChannels resolves the tree's channel nodes back to the same managed cell
                // instances the grid returned, in tree order.
                Assert.Equal(new object[] { a0, a1 }, sampler.GetChannels().ToArray());

                LATreeNode podNode = (LATreeNode)sampler.ChannelTreeNodes[0];
                // SubNodes[1] is the node for A1, the second child added to the pod.
                LATreeNode node1 = (LATreeNode)podNode.SubNodes[1];
                var events = new List<string>();
                node1.SelectedChanged += (s, e) => events.Add("selected");
                node1.FocusChanged += (s, e) => events.Add("focus");
                node1.CheckedChanged += (s, e) => events.Add("checked");

                // Selecting and focusing node1 and then checking it must raise the three events in
                // exactly this order.
                sampler.SetNodeStates(new List<IChannelTreeNode> { node1 }, node1);
                sampler.SetNodeChecked(node1, true);
                Assert.Equal(new[] { "selected", "focus", "checked" }, events);
                // The native node's cell value holds the three state flags ORed together.
                Assert.Equal((long)(CjmSignalSamplerTreeNode.StateSelected | CjmSignalSamplerTreeNode.StateFocused | CjmSignalSamplerTreeNode.StateChecked),
                    Module1.CafcCell_GetValue((CafcCell*)n1));
                Assert.Equal(new object[] { a1 }, sampler.GetSelectedChannels().ToArray());

                // An empty selection with no focus node clears the selected channels but leaves
                // node1 checked.
                sampler.SetNodeStates(new List<IChannelTreeNode>(), null);
                Assert.Empty(sampler.GetSelectedChannels());
                Assert.True(node1.IsChecked);
            }
            finally
            {
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }
}
