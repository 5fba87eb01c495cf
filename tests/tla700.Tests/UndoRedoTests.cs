using System;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

public unsafe class UndoRedoTests
{
    [Fact]
    public void EditInTheContextReachesUndoItemsAndEvent()
    {
        using (UndoRedo undoRedo = new UndoRedo("edit-context"))
        {
            int changes = 0;
            undoRedo.UndoItemsChanged += (s, e) => changes++;

            Module1.CafcUndoContext_SetValue(undoRedo.UndoContext, "Threshold", Module1.NewCell(0), 7);

            Assert.Equal(1, changes);
            Assert.Equal(new[] { "Threshold" }, undoRedo.UndoItems);
        }
    }

    [Fact]
    public void UndoOfSeveralStepsRestoresCellsAndRaisesOnce()
    {
        using (UndoRedo undoRedo = new UndoRedo("steps-context"))
        {
            CafcCell* cell = Module1.NewCell(1);
            Module1.CafcUndoContext_SetValue(undoRedo.UndoContext, "First", cell, 2);
            Module1.CafcUndoContext_SetValue(undoRedo.UndoContext, "Second", cell, 3);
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
        }
    }

    [Fact]
    public void DisposedProxyHearsNoMoreEdits()
    {
        UndoRedo watcher = new UndoRedo("shared-context");
        using (UndoRedo editor = new UndoRedo("shared-context"))
        {
            int changes = 0;
            watcher.UndoItemsChanged += (s, e) => changes++;
            watcher.Dispose();

            Module1.CafcUndoContext_SetValue(editor.UndoContext, "Edit", Module1.NewCell(0), 1);

            Assert.Equal(0, changes);
            Assert.Empty(watcher.UndoItems);
            Assert.True(watcher.IsGarbage);
        }
    }
}

// A plug-in's edit of the LA setup the host made is one undo item of the setup's undo context.
[Collection("NetRoot")]
public unsafe class SetupUndoTests
{
    [Fact]
    public void PlugInsSetupHoldEditIsUndoneAndRedoneAsOneItem()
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
