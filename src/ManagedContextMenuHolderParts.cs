using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Controls;
using SortOrder = Zalrotor.LogicAnalyzer.TpiNet.SortOrder;

internal partial class ManagedContextMenuHolder
{
#region Constructor
    /// <summary>
    /// Builds the context menu of the violation control's channel tree. Every sort key starts
    /// unsorted (Descending), so its first click sorts ascending.
    /// </summary>
    public ManagedContextMenuHolder(CWinSHViolationControl pWinSHVControl)
    {
        m_pWinSHVControl = pWinSHVControl;
        m_pChannelTree = pWinSHVControl.GetChannelTree();
        m_MSBLSBSortOrder = SortOrder.Descending;
        m_NameSortOrder = SortOrder.Descending;
        m_SetupTimeSortOrder = SortOrder.Descending;
        m_HoldTimeSortOrder = SortOrder.Descending;
        InitializeTreeContextMenu();
        m_contextMenu = m_contextMenuStrip;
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
