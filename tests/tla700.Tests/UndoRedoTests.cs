using System;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

// The undo object of the setup the host made for an LA instrument, over the setup's undo context.
public unsafe class UndoRedoTests
{
    static IUndoRedo SetupUndo(CjmInstrument* inst, out CafcUndoContext* context)
    {
        context = Module1.GetManagedUndoContext((CnetmLAConfig*)inst->m_pLAConfig);
        return ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject.UndoRedoObject;
    }

    [Fact]
    public void UndoOfSeveralStepsRestoresCellsAndRaisesOnce()
    {
        CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA U1", false);
        IUndoRedo undoRedo = SetupUndo(inst, out CafcUndoContext* context);
        CafcCell* cell = Module1.NewCell(1);
        Module1.CafcUndoContext_SetValue(context, "First", cell, 2);
        Module1.CafcUndoContext_SetValue(context, "Second", cell, 3);
        int undoChanges = 0, redoChanges = 0;
        undoRedo.UndoItemsChanged += (s, e) => undoChanges++;
        undoRedo.RedoItemsChanged += (s, e) => redoChanges++;

        undoRedo.Undo(2);

        Assert.Equal(1L, Module1.CafcCell_GetValue(cell));
        Assert.Empty(undoRedo.UndoItems);
        Assert.Equal(new[] { "First", "Second" }, undoRedo.RedoItems);
        Assert.Equal(1, undoChanges);
        Assert.Equal(1, redoChanges);

        undoRedo.Redo();

        Assert.Equal(2L, Module1.CafcCell_GetValue(cell));
        Assert.Equal(new[] { "First" }, undoRedo.UndoItems);
        Module1.CjmInstrumentDelete(inst);
    }

    [Fact]
    public void TheUndoObjectOfADeletedInstrumentHearsNoMoreEdits()
    {
        CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA U2", false);
        IUndoRedo watcher = SetupUndo(inst, out CafcUndoContext* context);
        int changes = 0;
        watcher.UndoItemsChanged += (s, e) => changes++;
        Module1.CjmInstrumentDelete(inst);

        Module1.CafcUndoContext_SetValue(context, "Edit", Module1.NewCell(0), 1);

        Assert.Equal(0, changes);
        Assert.Empty(watcher.UndoItems);
        Assert.True(((UndoRedo)watcher).IsGarbage);
    }
}

// A plug-in's edit of the LA setup the host made is one undo item of the setup's undo context.
[Collection("NetRoot")]
public unsafe class SetupUndoTests
{
    [Fact]
    public void EachOfAPlugInsSetupAndHoldEditsIsUndoneAndRedoneAsOneItem()
    {
        using (new InProcessHost())
        {
            CjmClock* clock = Module1.NewCjmClock(0, false, null, new[] { "CK0" });
            CjmUISamplePoint* native = Module1.NativeNew<CjmUISamplePoint>();
            Module1.CjmUISamplePoint_SetSetupHoldTime(native, 100, 200);
            Module1.CafcArrayCell_Add(&clock->RAfxGet_m_pSyncClock()->RAfxGet_m_pSingleSyncClock()->M_sampleOffset->m_array, native);
            CjmInstrument* inst = Module1.NewCjmInstrument("LA U", clock, Module1.NewProbeSet(1500, -2000, 5000, 10));
            ILASetup setup = ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject;
            ISamplePoint point = setup.ClockingObject.SyncClockingObject.SingleSyncClockingObject.SamplePoints[0];
            IUndoRedo undoRedo = setup.UndoRedoObject;

            point.SetupTime = 300;
            point.HoldTime = 400;
            Assert.Equal(2, undoRedo.UndoItems.Length);

            undoRedo.Undo();
            Assert.Equal(300L, point.SetupTime);
            Assert.Equal(200L, point.HoldTime);
            undoRedo.Undo();
            Assert.Equal(100L, Module1.CjmUISamplePoint_GetSetupTime(native));
            undoRedo.Redo();
            Assert.Equal(300L, point.SetupTime);
            Assert.Equal(200L, point.HoldTime);
            Assert.Single(undoRedo.RedoItems);
            Module1.CjmInstrumentDelete(inst);
        }
    }
}
