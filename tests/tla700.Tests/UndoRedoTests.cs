/*
 * Checks that each plug-in edit of the LA setup is one item in the setup's undo context. The items
 * can be undone and redone singly or several at a time, and a batch raises each list-change event
 * only once. Once the instrument is deleted, its undo object is disposed and no longer hears the
 * context.
 */
using System;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

// A plug-in's edit of the LA setup the host made is one undo item of the setup's undo context.
[Collection("NetRoot")]
public unsafe class SetupUndoTests
{
    [Fact]
    public void EachOfAPlugInsSetupEditsIsUndoneAndRedoneAsOneItem()
    {
        using (new InProcessHost())
        {
            CjmClock* clock = Module1.NewCjmClock(0, false, null, new[] { "CK0" });
            CjmUISamplePoint* native = Module1.NativeNew<CjmUISamplePoint>();
            Module1.CjmUISamplePoint_SetSetupHoldTime(native, 100, 200);
            // Adds a native sample point with setup 100 and hold 200 to the single sync clock
            // before the instrument is made, so the managed sample point wraps it.
            Module1.CafcArrayCell_Add(&clock->RAfxGet_m_pSyncClock()->RAfxGet_m_pSingleSyncClock()->M_sampleOffset->m_array, native);
            CjmInstrument* inst = Module1.NewCjmInstrument("LA U", clock, Module1.NewProbeSet(1500, -2000, 5000, 10));
            // A group card with one item, channel A0.
            CjmChannelGridCell* a0 = (CjmChannelGridCell*)((CjmGridCellArray*)LASetupWindowTests.AddRow(inst, "A0")->m_pCells)->m_array.GetAt(0);
            CjmGroupCard* card = Module1.NativeNew<CjmGroupCard>();
            *(Guid*)&card->m_id = Guid.NewGuid();
            // Fills the card's definition and item collection with fresh native objects, stored as
            // integers.
            card->m_pDefinition = (int)Module1.NewCell(0);
            CjmGroupCardItemCollection* items = Module1.NativeNew<CjmGroupCardItemCollection>();
            card->m_pItems = (int)items;
            CjmGroupCardItem* item = Module1.NativeNew<CjmGroupCardItem>();
            // Ties the item to channel A0 by both the channel's ID and its grid cell.
            item->m_guidChannels = a0->__id;
            item->m_pGridCell = (int)a0;
            Module1.CafcArrayCell_Add(&items->m_array, item);
            Module1.CafcArrayCell_Add(&((CjmGroupCardCollection*)((CjmGroupCardManager*)inst->m_pGroupCardManager)->m_pGroupCards)->m_array, card);
            ILASetup setup = ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject;
            ISamplePoint point = setup.ClockingObject.SyncClockingObject.SingleSyncClockingObject.SamplePoints[0];
            IGroupCard group = setup.GroupCardManagerObject.GroupCards[0];
            IChannelCell channel = group.Items[0].ChannelCell;
            IUndoRedo undoRedo = setup.UndoRedoObject;

            point.SetupTime = 300;
            point.HoldTime = 400;
            // The item's text renames its channel and rewrites the definition; an empty text takes it out.
            group.SetItemText(group.Items[0], "DATA");
            group.SetItemText(group.Items[0], "");
            // The two point edits make two items and the two text edits make three.
            Assert.Equal(5, undoRedo.UndoItems.Length);

            undoRedo.Undo();
            // The first undo brings the taken-out item back, and the next two undos restore the
            // channel name and the empty definition.
            Assert.Single(group.Items);
            undoRedo.Undo(2);
            Assert.Equal("a0", channel.Name);
            Assert.Null(group.GroupDefinition);
            undoRedo.Undo();
            // Only the hold edit is undone here; the setup time goes back to 100 with the next
            // undo.
            Assert.Equal(300L, point.SetupTime);
            Assert.Equal(200L, point.HoldTime);
            undoRedo.Undo();
            Assert.Equal(100L, Module1.CjmUISamplePoint_GetSetupTime(native));
            // Counters are attached only now, so they see only the batched redo.
            int undoChanges = 0, redoChanges = 0;
            undoRedo.UndoItemsChanged += (s, e) => undoChanges++;
            undoRedo.RedoItemsChanged += (s, e) => redoChanges++;
            // Redoing four items brings back everything except the last text edit, and each
            // list-change event fires once for the whole batch.
            undoRedo.Redo(4);
            Assert.Equal(400L, point.HoldTime);
            Assert.Equal("DATA", channel.Name);
            Assert.Equal("DATA,", group.GroupDefinition);
            Assert.Equal(1, undoChanges);
            Assert.Equal(1, redoChanges);
            Module1.CjmInstrumentDelete(inst);
        }
    }

    [Fact]
    public void TheUndoObjectOfADeletedInstrumentHearsNoMoreEdits()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA U2", false);
            // The native undo context is taken before the delete so that it can still be edited
            // afterwards.
            CafcUndoContext* context = Module1.GetManagedUndoContext((CnetmLAConfig*)inst->m_pLAConfig);
            IUndoRedo watcher = ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject.UndoRedoObject;
            int changes = 0;
            watcher.UndoItemsChanged += (s, e) => changes++;
            Module1.CjmInstrumentDelete(inst);

            // An edit in the context after the delete reaches no managed watcher.
            Module1.CafcUndoContext_SetValue(context, "Edit", Module1.NewCell(0), 1);

            Assert.Equal(0, changes);
            Assert.Empty(watcher.UndoItems);
            Assert.True(((UndoRedo)watcher).IsGarbage);
        }
    }
}
