/*
 * Each test runs the setup/hold violation control inside an in-process host. It builds a native
 * instrument and a native control, links the control to a dialog with SetControlLink, and then
 * takes the managed CWinSHViolationControl that CellMapper associates with the native cell. The
 * first test follows the diagram, the store-violations check box, the undo drop list and the close
 * button through to the sample point, the acquisition-mode cell, the undo context and the dialog
 * result. The second test checks the channel tree's context menu against the sampler's tree nodes
 * and the order of the sort menu. In both tests the control is disposed before the instrument is
 * deleted.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Controls;
using Zalrotor.LogicAnalyzer.TpiNet;

// The setup/hold violation dialog: the host links its native control to the dialog, and the
// managed control it hosts works on the instrument's storage and the dialog.
[Collection("NetRoot")]
public unsafe class SHViolationDialogTests
{
    /// <summary>
    /// Matches by prefix and only among menu items, so separators are skipped and a key still
    /// matches after a sort adds a direction to its text, such as "Name (Descending)". First throws
    /// if nothing matches, which fails the test.
    /// </summary>
    static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
    {
        return items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(text));
    }

    [Fact]
    public void LinkedControlSwitchesTheStorageModeAndClosesTheDialog()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA 1", false, "A0");
            // The sampler's one sample point.
            CjmSignalSamplerChannelSampling* sampling = Module1.NativeNew<CjmSignalSamplerChannelSampling>();
            // The control reaches this point through a chain of native pointers stored as int
            // fields: instrument, then signal sampler, then channel sampling, then sample points.
            CjmSignalSamplerSamplePoints* points = Module1.NativeNew<CjmSignalSamplerSamplePoints>();
            CjmUISamplePoint* point = Module1.NativeNew<CjmUISamplePoint>();
            // The starting window is setup 100 and hold 200, so reading back 300 and 400 later can
            // only come from the diagram's edit.
            Module1.CjmUISamplePoint_SetSetupHoldTime(point, 100, 200);
            Module1.CafcArrayCell_Add(&points->m_array, point);
            sampling->m_pSamplePoints = (int)points;
            ((CjmSignalSamplerDefinition*)inst->m_pSignalSampler)->m_pChannelSampling = (int)sampling;
            // The native control is given only its instrument here; the dialog comes with the link
            // below.
            CnetvWinSHViolationControl* native = Module1.NativeNew<CnetvWinSHViolationControl>();
            native->m_pInstrument = (int)inst;
            CDialog* dialog = (CDialog*)Module1.@new(200u);
            // This is the acquisition-mode cell that the store-violations check box is bound to;
            // the test writes it from both sides.
            CafcCell* mode = (CafcCell*)Module1.fyd(inst)->m_pAcqModeCell;

            // The cast on the next line relies on the link having associated a managed control
            // with the native cell.
            Module1.SetControlLink(native, dialog, new CRect { right = 400, bottom = 300 }, 0);
            CWinSHViolationControl control = (CWinSHViolationControl)CellMapper.GetAssociatedObject((CafcCell*)native);
            try
            {
                // The link stored the dialog's pointer on the native control.
                Assert.Equal((int)dialog, native->m_pDialog);
                // A window edited on the diagram lands on the sample point, setup and hold both.
                control.GetSHDiagram().ChangeSamplePoint(control.GetSHDiagram().FindSamplePoint(default, default), 300, 400);
                Assert.Equal(new[] { 300L, 400L }, new[] { Module1.CjmUISamplePoint_GetSetupTime(point), Module1.CjmUISamplePoint_GetHoldTime(point) });
                System.Windows.Forms.CheckBox store = control.GetStoreViolationsCheckBox();
                Assert.False(store.Checked);
                // Checking the box writes the violation mode into the cell.
                store.Checked = true;
                Assert.Equal((long)JmStorageAcqMode.JmStorageAcqModeViolation, Module1.CafcCell_GetValue(mode));
                // Writing normal straight into the cell clears the box, so the binding also runs
                // from the cell to the control.
                Module1.CafcCell_SetValue(mode, (long)JmStorageAcqMode.JmStorageAcqModeNormal);
                Assert.False(store.Checked);

                // The dialog's undo list holds each item of its undo context, newest first;
                // picking the second takes back both.
                CafcUndoContext* undo = Module1.CafcUndoContext_Get("Setup Hold Violation Dialog");
                Module1.CafcUndoContext_SetValue(undo, "store", mode, (long)JmStorageAcqMode.JmStorageAcqModeViolation);
                Module1.CafcUndoContext_SetValue(undo, "normal", mode, (long)JmStorageAcqMode.JmStorageAcqModeNormal);
                DropOpen undoList = control.GetUndoButton();
                Assert.Equal(new object[] { "normal", "store" }, undoList.Items.Cast<object>());
                // Index 1 is "store", the older item. Selecting it takes back "normal" and then
                // "store", which leaves the list empty.
                undoList.SelectedIndex = 1;
                Assert.Empty(undoList.Items);
                // The context is released before the close path is exercised.
                Module1.CafcUndoContext_Release(undo);

                // The properties request counts as one module-list request on the dialog, and the
                // dialog's result is still 0 until Close is clicked.
                Module1.CnetvWinSHViolationControl_RequestProperties(native);
                Assert.Equal(1, Module1.SHViolationDialog_GetModuleListRequests(dialog));
                Assert.Equal(0, Module1.CDialog_GetResult(dialog));
                control.GetCloseButton().PerformClick();
                Assert.Equal(1, Module1.CDialog_GetResult(dialog));
            }
            finally
            {
                // The control is disposed in finally so that it is not left attached to the
                // instrument's cells, which the next line deletes.
                control.Dispose();
                Module1.CjmInstrumentDelete(inst);
            }
            // Once disposed the control no longer watches the storage.
            Module1.CafcCell_SetValue(mode, (long)JmStorageAcqMode.JmStorageAcqModeViolation);
        }
    }

    /// <summary>
    /// Adds a channel-cell node under parent for the grid cell at index and names it after the
    /// cell's hardware name, read as a native C string. It returns the node so that calls can be
    /// nested.
    /// </summary>
    static CjmSignalSamplerTreeNode* Node(CjmSignalSamplerTreeNode* parent, CjmGridCellArray* cells, int index)
    {
        CjmChannelGridCell* cell = (CjmChannelGridCell*)cells->m_array.GetAt(index);
        CjmSignalSamplerTreeNode* node = LASetupWindowTests.NewNode(parent, CjmSignalSamplerTreeNode.KindChannelCell, cell);
        Module1.CafcCell_SetString((CafcCell*)node, new string((sbyte*)cell->m_pHwName));
        return node;
    }

    // J19 from the start: the host links its native control to the dialog; the control builds its
    // tree from the instrument's sampler nodes, and the tree's menu checks them and sorts the tree.
    [Fact]
    public void TreeMenuChecksTwoLevelsIntoTheSamplerNodesAndShowsTheActiveSortKeyFirst()
    {
        using (new InProcessHost())
        {
            CjmInstrument* inst = Module1.NewCjmInstrument("LA 2", Module1.NewCjmClock(0, false, null, new[] { "CK0" }), Module1.NewProbeSet(1500, -2000, 5000, 10));
            // The row gives three grid cells, A3, A3(1) and CK0, which are used below by index 0,
            // 1 and 2.
            CjmGridCellArray* cells = (CjmGridCellArray*)LASetupWindowTests.AddRow(inst, "A3", "A3(1)", "CK0")->m_pCells;
            // The rows' watchers are told of a field edit, as happens after an edit in the grid,
            // before the sampler nodes are built on those cells.
            Module1.CafcCell_NotifyWatchers((CafcCell*)((CjmChannelGrid*)inst->m_pChannelGrid)->m_pRows, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
            CjmSignalSamplerTreeNode* root = (CjmSignalSamplerTreeNode*)((CjmSignalSamplerDefinition*)inst->m_pSignalSampler)->m_pRootNode;
            // The tree built is root, then A3, then A3(1), with CK0 as a second child of root.
            // Here, channel is the nested A3(1) node, whose checked bit is read later.
            CjmSignalSamplerTreeNode* channel = Node(Node(root, cells, 0), cells, 1);
            Node(root, cells, 2);
            CnetvWinSHViolationControl* native = Module1.NativeNew<CnetvWinSHViolationControl>();
            native->m_pInstrument = (int)inst;
            Module1.SetControlLink(native, (CDialog*)Module1.@new(200u), new CRect { right = 400, bottom = 300 }, 0);
            CWinSHViolationControl control = (CWinSHViolationControl)CellMapper.GetAssociatedObject((CafcCell*)native);
            try
            {
                Tree tree = control.GetChannelTree();
                // The top level holds the group A3, which has one child, and the clock CK0.
                TreeNode group = tree.Nodes[0], clock = tree.Nodes[1];
                ToolStripItemCollection menu = tree.ContextMenuStrip.Items;
                ToolStripMenuItem sortBy = Item(menu, "Sort by");

                // Checking reaches both tree levels and the nested native node.
                Item(menu, "Chec").PerformClick();
                Assert.True(group.Checked && clock.Checked && group.Nodes[0].Checked);
                // The checked bit is masked out of the cell value, so other state bits in that
                // value do not affect the assertion.
                Assert.NotEqual(0L, Module1.CafcCell_GetValue((CafcCell*)channel) & CjmSignalSamplerTreeNode.StateChecked);
                Item(menu, "&Uncheck").PerformClick();
                Assert.False(group.Checked || clock.Checked || group.Nodes[0].Checked);
                Assert.Equal(0L, Module1.CafcCell_GetValue((CafcCell*)channel) & CjmSignalSamplerTreeNode.StateChecked);

                // The first click sorts by name ascending, giving A3 before CK0. A second click on
                // the same key reverses the order and renames the item.
                Item(sortBy.DropDownItems, "Name").PerformClick();
                Assert.Equal(new[] { "A3", "CK0" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Item(sortBy.DropDownItems, "Name").PerformClick();
                Assert.Equal(new[] { "CK0", "A3" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("Name (Descending)", sortBy.DropDownItems[0].Text);

                // Once Hold Time is chosen, it moves to the top with its direction, followed by a
                // separator (projected as null) and then the remaining keys in the order asserted.
                Item(sortBy.DropDownItems, "Hold Time").PerformClick();
                Assert.Equal(new[] { "Hold Time (Ascending)", null, "MSB->LSB", "Name", "Setup Time" },
                    sortBy.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? null : i.Text));
            }
            finally
            {
                control.Dispose();
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }
}
