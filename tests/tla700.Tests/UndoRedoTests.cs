using System;
using Xunit;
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
