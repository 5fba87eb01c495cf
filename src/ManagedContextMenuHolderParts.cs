using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Controls;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

internal partial class ManagedContextMenuHolder
{
#region Constructor
    /// <summary>
    /// Builds the context menu of the violation control's channel tree, kept in
    /// m_contextMenuStrip apart from m_contextMenu, the holder's own menu that Dispose releases.
    /// Every sort key starts unsorted (Descending), so its first click sorts ascending.
    /// </summary>
    public ManagedContextMenuHolder(CWinSHViolationControl pWinSHVControl)
    {
        m_pWinSHVControl = pWinSHVControl;
        m_pChannelTree = pWinSHVControl.GetChannelTree();
        m_MSBLSBSortOrder = SortOrder.Descending;
        m_NameSortOrder = SortOrder.Descending;
        m_SetupTimeSortOrder = SortOrder.Descending;
        m_HoldTimeSortOrder = SortOrder.Descending;
        m_contextMenu = new ContextMenuStrip();
        InitializeTreeContextMenu();
    }
#endregion

    #region Sort keys
    private long GetNodeSetupTime(TreeNode pNode)
    {
        return m_pWinSHVControl.GetNodeSetupTime(pNode);
    }

    private long GetNodeHoldTime(TreeNode pNode)
    {
        return m_pWinSHVControl.GetNodeHoldTime(pNode);
    }
    #endregion
}
