using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualC.MFC;
using Zalrotor.EICore;
using Zalrotor.LA.SetupWindow.Controls.SetupHold;
using Zalrotor.LA.SetupWindow.Model;
using Zalrotor.LA.TriggerSHViolationControl;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;

internal partial class CWinSHViolationControl
{
	/// <summary>
	/// The native half hands the instrument over as the 32-bit pointer it keeps.
	/// </summary>
	public unsafe CWinSHViolationControl(CnetvWinSHViolationControl* pControl, int pInstrument)
		: this(pControl, (CjmInstrument*)pInstrument)
	{
	}

	/// <summary>
	/// Creates the managed control inside the native dialog, fills it from the instrument's LA
	/// setup and builds the tree's context menu. Without an LA configuration for the instrument
	/// the control stays empty.
	/// </summary>
	public unsafe void CreateControl(CWnd* pWnd, CRect rect, int nCtrlType)
	{
		m_pManagedControl = new SHViolationControl();
		m_pSHViolationControl = Module1.NewCWinFormsControl();
		Module1.CWinFormsControl_CreateManagedControl(m_pSHViolationControl, m_pManagedControl, &rect, pWnd);
		LAConfig pLAConfig = LAConfig.FromInstrument(m_pInstrument);
		if (pLAConfig != null)
		{
			InitializeAllControls(pLAConfig);
			m_pSetupModel = new SetupModel(m_pSignalSampler);
			m_pManagedControl.Model = m_pSetupModel;
		}
		m_pManagedContextMenuHolder = new ManagedContextMenuHolder(this);
	}

	/// <summary>
	/// One selector and one diagram sample point per model sample point, each taking the model's
	/// state and setup/hold window; the fuzzband data follows.
	/// </summary>
	private void InitializeDiagram()
	{
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram == null || m_pSignalSampler == null)
		{
			return;
		}
		diagram.Clear();
		foreach (ISamplePoint samplePoint in m_pSignalSampler.SamplePoints)
		{
			if (samplePoint == null)
			{
				continue;
			}
			diagram.AddSamplePoint(new SamplePoint(samplePoint.ClockEdge, samplePoint.ClockEdgePosition),
				new Selector(samplePoint.ClockEdge, samplePoint.ClockEdgePosition, samplePoint.State));
			InitSetupHoldFromSamplePoint(samplePoint);
		}
		SetFuzzbandData();
		diagram.UpdateControls();
	}

	/// <summary>
	/// Copies the model's setup and hold times to the matching diagram sample point.
	/// </summary>
	private void InitSetupHoldFromSamplePoint(ISamplePoint pModelSamplePt)
	{
		SamplePoint diagramSamplePoint = GetUISamplePoint(pModelSamplePt);
		if (diagramSamplePoint != null)
		{
			diagramSamplePoint.SetupTime = pModelSamplePt.SetupTime;
			diagramSamplePoint.HoldTime = pModelSamplePt.HoldTime;
		}
	}

	/// <summary>
	/// An edit of a setup/hold window on the diagram is written to the model sample point; the
	/// model's SetupHoldTimeChanged then redraws the diagram.
	/// </summary>
	private void Diagram_SamplePointValueChanged(object sender, SamplePointValueChangedEventArgs e)
	{
		if (m_pSignalSampler == null || e.SamplePoint == null)
		{
			return;
		}
		ISamplePoint samplePoint = m_pSignalSampler.FindSamplePoint(e.SamplePoint.ClockEdge, e.SamplePoint.ClockEdgePosition);
		if (samplePoint != null)
		{
			// Both are read first: the setup write redraws the diagram point from the model.
			long holdTime = e.SamplePoint.HoldTime;
			samplePoint.SetupTime = e.SamplePoint.SetupTime;
			samplePoint.HoldTime = holdTime;
		}
	}

	/// <summary>
	/// A check box changed in the tree, by a click or by Check All/Uncheck All, is written to the
	/// model node's channel; a check the model itself set matches it already.
	/// </summary>
	private void ChannelTree_AfterCheck(object sender, TreeViewEventArgs e)
	{
		if (m_pSignalSampler == null)
		{
			return;
		}
		IChannelTreeNode pModelNode = e.Node.Tag as IChannelTreeNode;
		if (pModelNode != null && pModelNode.IsChecked != e.Node.Checked)
		{
			m_pSignalSampler.SetNodeChecked(pModelNode, e.Node.Checked);
		}
	}

	/// <summary>
	/// The check box switches the storage between normal acquisition and storing violations.
	/// </summary>
	private unsafe void StoreViolation(object sender, EventArgs e)
	{
		JmStorageAcqMode mode = GetStoreViolationsCheckBox().Checked ? JmStorageAcqMode.JmStorageAcqModeViolation : JmStorageAcqMode.JmStorageAcqModeNormal;
		CafcByteCell* pModeCell = (CafcByteCell*)*(int*)((IntPtr)Module1.fyd(m_pInstrument) + 128);
		try
		{
			Module1.GblBeginTransaction(0, 0);
			Module1.fbg(pModeCell, (byte)mode);
		}
		finally
		{
			Module1.GblEndTransaction();
		}
	}

	/// <summary>
	/// The native channel cell behind a channel node of the tree, or null for any other node.
	/// </summary>
	public unsafe CjmTriggerChanGridCell* GetTreeNodeChannelCell(TreeNode pNode)
	{
		IChannelTreeNode pModelNode = pNode?.Tag as IChannelTreeNode;
		if (pModelNode == null || !pModelNode.IsChannelCell)
		{
			return null;
		}
		LAChannelCell pChannelCell = pModelNode.NodeObject as LAChannelCell;
		if (pChannelCell == null)
		{
			return null;
		}
		return (CjmTriggerChanGridCell*)pChannelCell.GetAfcChannelCell();
	}

	/// <summary>
	/// The native trigger group card behind a group node of the tree, or null for any other node.
	/// </summary>
	public unsafe CjmTriggerGroupCard* GetTreeNodeGroupCard(TreeNode pNode)
	{
		IChannelTreeNode pModelNode = pNode?.Tag as IChannelTreeNode;
		if (pModelNode == null)
		{
			return null;
		}
		LAGroupCard pGroupCard = pModelNode.NodeObject as LAGroupCard;
		if (pGroupCard == null)
		{
			return null;
		}
		// The trigger groups wrap their native trigger group cards as group cards.
		return (CjmTriggerGroupCard*)pGroupCard.GetAfcGroupCard();
	}

	/// <summary>
	/// The setup time of the sample point whose fuzzband holds the node's channel; -1 when no
	/// sample point holds it.
	/// </summary>
	public long GetNodeSetupTime(TreeNode pNode)
	{
		ISamplePoint samplePoint = FindFuzzbandSamplePoint(pNode);
		return samplePoint != null ? samplePoint.SetupTime : -1;
	}

	/// <summary>
	/// The hold time of the sample point whose fuzzband holds the node's channel; -1 when no
	/// sample point holds it.
	/// </summary>
	public long GetNodeHoldTime(TreeNode pNode)
	{
		ISamplePoint samplePoint = FindFuzzbandSamplePoint(pNode);
		return samplePoint != null ? samplePoint.HoldTime : -1;
	}

	private ISamplePoint FindFuzzbandSamplePoint(TreeNode pNode)
	{
		IChannelTreeNode pModelNode = pNode?.Tag as IChannelTreeNode;
		IChannelCell pChannelCell = pModelNode?.NodeObject as IChannelCell;
		if (pChannelCell == null || m_pSignalSampler == null)
		{
			return null;
		}
		foreach (ISamplePoint samplePoint in m_pSignalSampler.SamplePoints)
		{
			if (samplePoint != null && m_pSignalSampler.GetFuzzbandChannels(samplePoint).Contains(pChannelCell))
			{
				return samplePoint;
			}
		}
		return null;
	}

	/// <summary>
	/// Detaches from the model and the controls and releases what CreateControl built: the
	/// context menu, the sampler, the undo object, the storage bridge and the control site.
	/// </summary>
	private unsafe void Disconnect()
	{
		if (m_pManagedControl != null)
		{
			UnsubscribeFromEvents();
		}
		if (m_pManagedContextMenuHolder != null)
		{
			m_pManagedContextMenuHolder.Dispose();
			m_pManagedContextMenuHolder = null;
		}
		if (m_pSignalSampler != null)
		{
			m_pSignalSampler.Dispose();
			m_pSignalSampler = null;
		}
		if (m_pUndoRedoObject != null)
		{
			m_pUndoRedoObject.Dispose();
			m_pUndoRedoObject = null;
		}
		if (m_pStorageModeBridge != null)
		{
			RemoveBridgeCell(m_pStorageModeBridge);
			m_pStorageModeBridge = null;
		}
		if (m_pSHViolationControl != null)
		{
			Module1.DestructCWinFormsControlSite((CWinFormsControlSite*)m_pSHViolationControl);
			m_pSHViolationControl = null;
		}
		if (m_pManagedControl != null)
		{
			m_pManagedControl.Dispose();
			m_pManagedControl = null;
		}
		m_pSetupModel = null;
		m_pUnmanagedProxy = null;
	}
}
