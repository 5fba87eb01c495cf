/*
 * Builds and services the right-click menu of a channel tree: checking or unchecking all signals,
 * collapsing or expanding groups, and a "Sort by" submenu. Each sort choice flips its own
 * remembered order and installs a comparer as the tree's TreeViewNodeSorter. It then rebuilds the
 * submenu so the chosen item comes first and its text shows the order. InitializeTreeContextMenu
 * needs m_pChannelTree already set, because it attaches the new strip to that tree. Dispose
 * releases m_contextMenu and the built strip.
 */
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Controls;
using Zalrotor.LogicAnalyzer.TpiNet;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

// ReSharper disable once CheckNamespace
internal partial class ManagedContextMenuHolder : IDisposable
{
    /// <summary>
    /// Maps tree nodes to native channel cells and group cards; GetNodeBitPos uses it to get each
    /// node's numeric key.
    /// </summary>
    private CWinSHViolationControl m_pWinSHVControl;
    private Tree m_pChannelTree;
    /// <summary>
    /// Readonly, so it can only be set at construction; Dispose disposes it without a null check.
    /// </summary>
    private readonly ContextMenuStrip m_contextMenu;
    private ContextMenuStrip m_contextMenuStrip;
    private ToolStripMenuItem m_sortByItem;
    private ToolStripMenuItem m_sortByMSBLSBItem;
    private ToolStripMenuItem m_sortByNameItem;
    private ToolStripMenuItem m_sortBySetupTimeItem;
    private ToolStripMenuItem m_sortByHoldTimeItem;
    /// <summary>
    /// Each sort field keeps its own order, so switching between keys keeps each key's last
    /// direction. Any value other than Ascending, including the field's starting value, becomes
    /// Ascending on the first toggle.
    /// </summary>
    private SortOrder m_MSBLSBSortOrder;
    private SortOrder m_NameSortOrder;
    private SortOrder m_SetupTimeSortOrder;
    private SortOrder m_HoldTimeSortOrder;

#region Public methods
    public void Dispose()
    {
        // Disposing with true releases both menu strips; SuppressFinalize then skips finalization
        // of this object.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
#endregion
#region Private methods

    #region Context Menu Event Handlers
    private void OnCollapseAll(object sender, EventArgs e)
    {
        m_pChannelTree.CollapseAll();
    }

    private void OnExpandAll(object sender, EventArgs e)
    {
        m_pChannelTree.ExpandAll();
    }

    private void OnCheckAll(object sender, EventArgs e)
    {
        UpdateCheckStates(true);
    }

    private void OnUncheckAll(object sender, EventArgs e)
    {
        UpdateCheckStates(false);
    }

    private void OnSortByMSBLSB(object sender, EventArgs e)
    {
        // The order is toggled before the comparer is built, so each click sorts in the new
        // direction.
        m_MSBLSBSortOrder = ToggleSortOrder(m_MSBLSBSortOrder);
        m_pChannelTree.TreeViewNodeSorter = new TreeNodeNumericSorter(m_MSBLSBSortOrder, GetNodeBitPos);
        UpdateSortByContextMenuItems(m_MSBLSBSortOrder, sender as ToolStripMenuItem);
    }

    private void OnSortByName(object sender, EventArgs e)
    {
        // The assignment inside the argument toggles and stores the order in one step, the same as
        // the other sort handlers.
        m_pChannelTree.TreeViewNodeSorter = new TreeNodeNameSorter(m_NameSortOrder = ToggleSortOrder(m_NameSortOrder));
        UpdateSortByContextMenuItems(m_NameSortOrder, sender as ToolStripMenuItem);
    }

    private void OnSortBySetupTime(object sender, EventArgs e)
    {
        m_SetupTimeSortOrder = ToggleSortOrder(m_SetupTimeSortOrder);
        m_pChannelTree.TreeViewNodeSorter = new TreeNodeNumericSorter(m_SetupTimeSortOrder, GetNodeSetupTime);
        UpdateSortByContextMenuItems(m_SetupTimeSortOrder, sender as ToolStripMenuItem);
    }

    private void OnSortByHoldTime(object sender, EventArgs e)
    {
        m_HoldTimeSortOrder = ToggleSortOrder(m_HoldTimeSortOrder);
        m_pChannelTree.TreeViewNodeSorter = new TreeNodeNumericSorter(m_HoldTimeSortOrder, GetNodeHoldTime);
        UpdateSortByContextMenuItems(m_HoldTimeSortOrder, sender as ToolStripMenuItem);
    }

    private SortOrder ToggleSortOrder(SortOrder sortOrder)
    {
        return sortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
    }

    private void InitializeTreeContextMenu()
    {
        // The strip must exist before InitializeSortByMenuItem runs, because that method adds the
        // submenu into it.
        m_contextMenuStrip = new ContextMenuStrip();

        m_contextMenuStrip.Items.Add(new ToolStripMenuItem("Chec&k All Signals", null, OnCheckAll));
        m_contextMenuStrip.Items.Add(new ToolStripMenuItem("&Uncheck All Signals", null, OnUncheckAll));

        m_contextMenuStrip.Items.Add(new ToolStripSeparator());
        InitializeSortByMenuItem();
        m_contextMenuStrip.Items.Add(new ToolStripSeparator());

        m_contextMenuStrip.Items.Add(new ToolStripMenuItem("Collapse Group(s)", null, OnCollapseAll));
        m_contextMenuStrip.Items.Add(new ToolStripMenuItem("Expand Group(s)", null, OnExpandAll));

        m_pChannelTree.ContextMenuStrip = m_contextMenuStrip;
    }

    private void InitializeSortByMenuItem()
    {
        m_sortByItem = new ToolStripMenuItem("Sort by");
        // This leading separator only exists until the first sort; UpdateSortByContextMenuItems
        // clears and rebuilds the list.
        m_sortByItem.DropDownItems.Add(new ToolStripSeparator());

        m_sortByMSBLSBItem = new ToolStripMenuItem("MSB->LSB (Ascending)", null, OnSortByMSBLSB);
        m_sortByItem.DropDownItems.Add(m_sortByMSBLSBItem);

        m_sortByNameItem = new ToolStripMenuItem("Name", null, OnSortByName);
        m_sortByItem.DropDownItems.Add(m_sortByNameItem);

        m_sortBySetupTimeItem = new ToolStripMenuItem("Setup Time", null, OnSortBySetupTime);
        m_sortByItem.DropDownItems.Add(m_sortBySetupTimeItem);

        m_sortByHoldTimeItem = new ToolStripMenuItem("Hold Time", null, OnSortByHoldTime);
        m_sortByItem.DropDownItems.Add(m_sortByHoldTimeItem);

        m_contextMenuStrip.Items.Add(m_sortByItem);
    }

    private void UpdateSortByContextMenuItems(SortOrder currentSortOrder, ToolStripMenuItem currentSortByItem)
    {
        var menuItems = new System.Collections.Generic.List<ToolStripMenuItem>
                      {
                          m_sortByMSBLSBItem,
                          m_sortByNameItem,
                          m_sortBySetupTimeItem,
                          m_sortByHoldTimeItem
                      };

        var menuItemNames = new System.Collections.Generic.List<string>
                      {
                          "MSB->LSB",
                          "Name",
                          "Setup Time",
                          "Hold Time"
                      };

        // Set the current menu item to the first item of the popup list
        m_sortByItem.DropDownItems.Clear();
        // The clicked item is placed first, followed by a separator and then the remaining keys in
        // their fixed order.
        m_sortByItem.DropDownItems.Add(currentSortByItem);     // Current sort menu item 
        m_sortByItem.DropDownItems.Add(new ToolStripSeparator());

        // If an item is sorted in Ascending or Descending order,
        // then update the item to indicate the sorting state.
        for (var i = 0; i < menuItems.Count; ++i)
        {
            // Items are compared by reference against the field instances. Resetting the text
            // removes the order suffix from the key that was current before.
            if (menuItems[i] != currentSortByItem)
            {
                menuItems[i].Text = menuItemNames[i];
                m_sortByItem.DropDownItems.Add(menuItems[i]);
            }
            else
            {
                // The suffix comes from the enum's name. For example, clicking Name while its
                // order is Ascending gives "Name (Descending)", a separator, then "MSB->LSB",
                // "Setup Time" and "Hold Time".
                currentSortByItem.Text = menuItemNames[i] + " (" + currentSortOrder + ")";
            }
        }
    }

    /// <summary>
    /// TreeNode Comparer Context Menu delegate
    /// </summary>
    private unsafe long GetNodeBitPos(TreeNode pNode)
    {
        CjmTriggerGroupCard* pGroupCard;
        CjmTriggerGroup* pGroup;

        // The key is found through a chain: node, then the channel cell, then the parent's group
        // card, group and channel. If any link is null, the result is -1, so those nodes sort as
        // one block at that value.
        CjmTriggerChanGridCell* pChannelCell = m_pWinSHVControl.GetTreeNodeChannelCell(pNode);
        if (pChannelCell != null)
        {
            pGroupCard = m_pWinSHVControl.GetTreeNodeGroupCard(pNode.Parent);
            if (pGroupCard != null)
            {
                pGroup = pGroupCard->m_pGroup;
                if (pGroup != null)
                {
                    CjmTriggerChannel* pChannel = pChannelCell->m_pChannel;
                    if (pChannel != null)
                    {
                        return Module1.GetChannelBitPosition(pGroup, pChannel);
                    }
                }
            }
        }

        return -1;
    }

    private void UpdateCheckStates(bool check)
    {
        // Only top-level nodes and their direct children change; deeper descendants keep their
        // state. Each node visited must be a TreeNodeTek, because foreach casts it.
        foreach (TreeNodeTek treeNode in m_pChannelTree.Nodes)
        {
            treeNode.Checked = check;
            if (treeNode.Nodes.Count > 0)
            {
                foreach (TreeNodeTek childTreeNode in treeNode.Nodes)
                {
                    childTreeNode.Checked = check;
                }
            }
        }
    }
    #endregion

    #region GC handlers
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The strip built in InitializeTreeContextMenu is kept in m_contextMenuStrip.
            m_contextMenu.Dispose();
            // The strip stays null until InitializeTreeContextMenu has run.
            if (m_contextMenuStrip != null)
            {
                m_contextMenuStrip.Dispose();
            }
        }
    }
    #endregion
#endregion
}
