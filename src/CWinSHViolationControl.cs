/*
 * Connects an unmanaged dialog proxy to a managed setup/hold violation control. It builds a
 * channel tree and a setup/hold diagram from an LASignalSampler model and keeps the tree, the
 * diagram and the model in step through handlers in both directions. It also mirrors the
 * instrument's storage acquisition mode in a checkbox and offers undo through an UndoRedo object.
 * The constructor stores the unmanaged pointers and registers a bridge cell. InitializeAllControls
 * creates the sampler, builds the controls and only then subscribes to events, and Dispose
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Microsoft.VisualC;
using Microsoft.VisualC.MFC;
using Zalrotor.EICore;
using Zalrotor.LA.SetupWindow;
using Zalrotor.LA.SetupWindow.Controls.SetupHold;
using Zalrotor.LA.SetupWindow.Model;
using Zalrotor.LA.TriggerSHViolationControl;
using Zalrotor.LogicAnalyzer.Controls;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;
using Button = Zalrotor.LogicAnalyzer.Controls.Button;
using CheckBox = Zalrotor.LogicAnalyzer.Controls.CheckBox;

internal partial class CWinSHViolationControl : TpiProxyCell
{
	private ManagedContextMenuHolder m_pManagedContextMenuHolder;

	/// <summary>
	/// Model that the tree and the diagram are built from; it stays null until
	/// InitializeAllControls finds an LASetup, so handlers that use it check it or rely on that
	/// setup having run.
	/// </summary>
	private LASignalSampler m_pSignalSampler;

	private SetupModel m_pSetupModel;

	private SHViolationControl m_pManagedControl;

	private UndoRedo m_pUndoRedoObject;

	private unsafe ml* m_pSHViolationControl;

	/// <summary>
	/// Unmanaged dialog proxy handed in by the constructor; CloseDialog passes it back to
	/// Module1.eyh.
	/// </summary>
	private unsafe CnetvWinSHViolationControl* m_pUnmanagedProxy;

	private unsafe CjmInstrument* m_pInstrument;

	/// <summary>
	/// Bridge cell registered in the constructor; Update compares incoming cells against it, so
	/// only its notifications refresh the store-violations checkbox.
	/// </summary>
	private unsafe CnetmAfcBridgeCell* m_pStorageModeBridge;

	/// <summary>
	/// If creating the undo object or the bridge cell throws, constructed stays false and the
	/// finally block disposes the base before the exception leaves the constructor.
	/// </summary>
	public unsafe CWinSHViolationControl(CnetvWinSHViolationControl* pControl, CjmInstrument* pInstrument)
	{
		m_pManagedContextMenuHolder = null;
		m_pSignalSampler = null;
		m_pSetupModel = null;
		m_pManagedControl = null;
		m_pSHViolationControl = null;
		m_pUnmanagedProxy = pControl;
		m_pInstrument = pInstrument;
		bool constructed = false;
		try
		{
			m_pUndoRedoObject = new UndoRedo("Setup Hold Violation Dialog");
			// The registered cell is built from the pointer read at a fixed offset of what
			// Module1.fyd returns for the instrument; Update and InitializeStoreViolationCheckBox
			// read mode from that same location.
			m_pStorageModeBridge = AddBridgeCell((CafcCell*)(*(int*)((IntPtr)Module1.fyd(m_pInstrument) + 128)));
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				base.Dispose(true);
			}
		}
	}

	public Tree GetChannelTree()
	{
		return m_pManagedControl.trChannelTree;
	}

	public SetupHoldDiagram GetSHDiagram()
	{
		return m_pManagedControl.dgSHDiagram;
	}

	public CheckBox GetStoreViolationsCheckBox()
	{
		return m_pManagedControl.cbStoreViolations;
	}

	public Button GetCloseButton()
	{
		return m_pManagedControl.btClose;
	}

	public DropOpen GetUndoButton()
	{
		return m_pManagedControl.btnUndo;
	}

	public SHPanelStatus GetPanelStatus()
	{
		return m_pManagedControl.panelStatus;
	}

	/// <summary>
	/// Receives notifications from every bridge cell. Pointer equality filters out all cells except
	/// the storage-mode bridge.
	/// </summary>
	public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
	{
		if ((void*)m_pStorageModeBridge == bridgeCell)
		{
			// The box is checked exactly when the reported storage acquisition mode equals
			// JmStorageAcqModeViolation.
			GetStoreViolationsCheckBox().Checked = Module1.fbg(*(int*)((IntPtr)Module1.fyd(m_pInstrument) + 128)) == (int)JmStorageAcqMode.JmStorageAcqModeViolation;
		}
	}

	private void Diagram_SelectorClicked(object sender, DiagramSelectorClickedEventArgs e)
	{
		if (m_pSignalSampler != null)
		{
			// Maps the clicked diagram selector to the model sample point at the same clock edge
			// and position; a click with no matching point is ignored.
			ISamplePoint samplePoint = m_pSignalSampler.FindSamplePoint(e.Selector.ClockEdge, e.Selector.ClockEdgePosition);
			if (samplePoint != null)
			{
				m_pSignalSampler.ModifyState(samplePoint);
			}
		}
	}

	private void Diagram_FuzzbandSelectionChanged(object sender, FuzzbandSelectionChangedArgs e)
	{
		// Selected channels that have no model node are dropped from the list, and the focused
		// channel may resolve to null.
		List<IChannelTreeNode> list = new List<IChannelTreeNode>();
		foreach (IChannelCell selectedChannel in e.SelectedChannels)
		{
			IChannelTreeNode channelNode = FindModelTreeNode(selectedChannel);
			if (channelNode != null)
			{
				list.Add(channelNode);
			}
		}
		IChannelTreeNode pCurrentNode = FindModelTreeNode(e.FocusedChannel);
		m_pSignalSampler.SetNodeStates(list, pCurrentNode);
	}

	private void ChannelTree_NodeSelectionProcessed(object sender, NodeProcessedEventArgs e)
	{
		Tree channelTree = GetChannelTree();
		if (channelTree == null)
		{
			return;
		}
		List<IChannelTreeNode> list = new List<IChannelTreeNode>();
		IChannelTreeNode currentNode = null;
		// Scans every tree node, not just the top level. If more than one node is marked current,
		// the last one visited wins; with none, null is passed.
		foreach (TreeNodeTek allNode in channelTree.AllNodes)
		{
			if (allNode.IsSelected)
			{
				IChannelTreeNode selectedNode = allNode.Tag as IChannelTreeNode;
				if (selectedNode != null)
				{
					list.Add(selectedNode);
				}
			}
			if (allNode.IsCurrent)
			{
				currentNode = allNode.Tag as IChannelTreeNode;
			}
		}
		m_pSignalSampler.SetNodeStates(list, currentNode);
	}

	private void IChannelTreeNode_SelectedChanged(object sender, EventArgs e)
	{
		IChannelTreeNode channelNode = sender as IChannelTreeNode;
		if (channelNode != null)
		{
			TreeNodeTek treeNodeTek = FindTreeNodeTek(channelNode);
			// Writing only when the values differ avoids redundant repaints and stops a change
			// from echoing between tree and model.
			if (treeNodeTek != null && treeNodeTek.IsSelected != channelNode.IsSelected)
			{
				treeNodeTek.IsSelected = channelNode.IsSelected;
				GetChannelTree().Invalidate();
			}
		}
	}

	private void IChannelTreeNode_FocusChanged(object sender, EventArgs e)
	{
		IChannelTreeNode channelNode = sender as IChannelTreeNode;
		if (channelNode != null)
		{
			TreeNodeTek treeNodeTek = FindTreeNodeTek(channelNode);
			if (treeNodeTek != null && treeNodeTek.IsCurrent != channelNode.HasFocus)
			{
				treeNodeTek.IsCurrent = channelNode.HasFocus;
				GetChannelTree().Invalidate();
			}
		}
	}

	private void IChannelTreeNode_CheckedChanged(object sender, EventArgs e)
	{
		IChannelTreeNode channelNode = sender as IChannelTreeNode;
		if (channelNode != null)
		{
			TreeNodeTek treeNodeTek = FindTreeNodeTek(channelNode);
			if (treeNodeTek != null && treeNodeTek.Checked != channelNode.IsChecked)
			{
				treeNodeTek.Checked = channelNode.IsChecked;
				GetChannelTree().Invalidate();
			}
		}
	}

	private void Model_SamplePointStateChanged(object sender, EventArgs e)
	{
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram != null)
		{
			ISamplePoint iSamplePoint = sender as ISamplePoint;
			if (iSamplePoint != null)
			{
				// The diagram selector is located by clock edge and position, the same key the
				// model sample point uses.
				Selector selector = diagram.FindSelector(iSamplePoint.ClockEdge, iSamplePoint.ClockEdgePosition);
				if (selector != null && selector.State != iSamplePoint.State)
				{
					selector.State = iSamplePoint.State;
				}
			}
		}
	}

	private void Model_SamplePointSetupHoldTicksChanged(object sender, EventArgs e)
	{
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram != null)
		{
			ISamplePoint iSamplePoint = sender as ISamplePoint;
			if (iSamplePoint != null)
			{
				// Diagram events are detached while the diagram is refreshed from the model, so
				// the refresh is not handled as a user edit and fed back into the model. They are
				// reattached afterwards.
				UnsubscribeFromDiagramEvents();
				InitSetupHoldFromSamplePoint(iSamplePoint);
				SetFuzzbandData(iSamplePoint);
				diagram.UpdateControls();
				SubscribeToDiagramEvents();
			}
		}
	}

	private void UndoItemsChanged(object sender, EventArgs e)
	{
		DropOpen undoButton = GetUndoButton();
		undoButton.Items.Clear();
		// The drop list is rebuilt from scratch each time, so its index order matches UndoItems.
		undoButton.Items.AddRange(m_pUndoRedoObject.UndoItems);
	}

	private unsafe void CloseDialog(object sender, EventArgs e)
	{
		Module1.eyh(m_pUnmanagedProxy);
	}

	private void UndoListClicked(object sender, EventArgs e)
	{
		int selectedIndex = GetUndoButton().SelectedIndex;
		if (selectedIndex >= 0)
		{
			// Index 0 is the most recent step, so picking index 2 undoes three steps.
			m_pUndoRedoObject.Undo(selectedIndex + 1);
		}
	}

	private void UndoButtonClicked(object sender, EventArgs e)
	{
		// An empty list means nothing to undo, so a plain click then does nothing.
		if (GetUndoButton().Items.Count > 0)
		{
			m_pUndoRedoObject.Undo(1);
		}
	}

	private void SubscribeToEvents()
	{
		SubscribeToDiagramEvents();
		SubscribeToModelEvents();
		SubscribeToTreeEvents();
		m_pUndoRedoObject.UndoItemsChanged += UndoItemsChanged;
		GetStoreViolationsCheckBox().CheckedChanged += StoreViolation;
		GetCloseButton().Click += CloseDialog;
		GetUndoButton().SelectedIndexChanged += UndoListClicked;
		GetUndoButton().Click += UndoButtonClicked;
	}

	private void UnsubscribeFromEvents()
	{
		UnsubscribeFromDiagramEvents();
		UnsubscribeFromModelEvents();
		UnsubscribeFromTreeEvents();
		m_pUndoRedoObject.UndoItemsChanged -= UndoItemsChanged;
		GetStoreViolationsCheckBox().CheckedChanged -= StoreViolation;
		GetCloseButton().Click -= CloseDialog;
		GetUndoButton().SelectedIndexChanged -= UndoListClicked;
		GetUndoButton().Click -= UndoButtonClicked;
	}

	private void SubscribeToDiagramEvents()
	{
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram != null)
		{
			// Removing first makes repeated subscription safe: detaching a handler that is not
			// attached is a no-op, so each handler ends up attached once.
			UnsubscribeFromDiagramEvents();
			diagram.SelectorClicked += Diagram_SelectorClicked;
			diagram.SamplePointValueChanged += Diagram_SamplePointValueChanged;
			diagram.FuzzbandSelectionChanged += Diagram_FuzzbandSelectionChanged;
		}
	}

	private void UnsubscribeFromDiagramEvents()
	{
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram != null)
		{
			diagram.SelectorClicked -= Diagram_SelectorClicked;
			diagram.SamplePointValueChanged -= Diagram_SamplePointValueChanged;
			diagram.FuzzbandSelectionChanged -= Diagram_FuzzbandSelectionChanged;
		}
	}

	private void SubscribeToModelEvents()
	{
		if (m_pSignalSampler != null)
		{
			UnsubscribeFromModelEvents();
			// Null entries in SamplePoints are skipped; every other point gets both handlers, and
			// then the whole channel node tree is hooked.
			foreach (ISamplePoint samplePoint in m_pSignalSampler.SamplePoints)
			{
				if (samplePoint != null)
				{
					samplePoint.StateChanged += Model_SamplePointStateChanged;
					samplePoint.SetupHoldTimeChanged += Model_SamplePointSetupHoldTicksChanged;
				}
			}
			SubscribeToModelNodeEvents(m_pSignalSampler.ChannelTreeNodes);
		}
	}

	private void UnsubscribeFromModelEvents()
	{
		if (m_pSignalSampler != null)
		{
			foreach (ISamplePoint samplePoint in m_pSignalSampler.SamplePoints)
			{
				if (samplePoint != null)
				{
					samplePoint.StateChanged -= Model_SamplePointStateChanged;
					samplePoint.SetupHoldTimeChanged -= Model_SamplePointSetupHoldTicksChanged;
				}
			}
			UnsubscribeFromModelNodeEvents(m_pSignalSampler.ChannelTreeNodes);
		}
	}

	private void SubscribeToTreeEvents()
	{
		// Detach before attaching so calling this twice does not double-register the tree
		// handlers.
		UnsubscribeFromTreeEvents();
		Tree channelTree = GetChannelTree();
		if (channelTree != null)
		{
			channelTree.AfterCheck += ChannelTree_AfterCheck;
			channelTree.NodeSelectionProcessed += ChannelTree_NodeSelectionProcessed;
		}
	}

	private void UnsubscribeFromTreeEvents()
	{
		Tree channelTree = GetChannelTree();
		if (channelTree != null)
		{
			channelTree.AfterCheck -= ChannelTree_AfterCheck;
			channelTree.NodeSelectionProcessed -= ChannelTree_NodeSelectionProcessed;
		}
	}

	/// <summary>
	/// Recurses through SubNodes so every node at any depth raises changes into this control.
	/// </summary>
	private void SubscribeToModelNodeEvents(ObservableCollection<IChannelTreeNode> pSubNodes)
	{
		foreach (IChannelTreeNode pSubNode in pSubNodes)
		{
			pSubNode.SelectedChanged += IChannelTreeNode_SelectedChanged;
			pSubNode.FocusChanged += IChannelTreeNode_FocusChanged;
			pSubNode.CheckedChanged += IChannelTreeNode_CheckedChanged;
			SubscribeToModelNodeEvents(pSubNode.SubNodes);
		}
	}

	private void UnsubscribeFromModelNodeEvents(ObservableCollection<IChannelTreeNode> pSubNodes)
	{
		foreach (IChannelTreeNode pSubNode in pSubNodes)
		{
			pSubNode.SelectedChanged -= IChannelTreeNode_SelectedChanged;
			pSubNode.FocusChanged -= IChannelTreeNode_FocusChanged;
			pSubNode.CheckedChanged -= IChannelTreeNode_CheckedChanged;
			UnsubscribeFromModelNodeEvents(pSubNode.SubNodes);
		}
	}

	private void InitializeAllControls(LAConfig pLAConfig)
	{
		LASetup laSetup = pLAConfig.LASetupObject as LASetup;
		if (laSetup != null)
		{
			// The sampler must exist before the tree, diagram and checkbox are built from it.
			// Subscription comes last so that building the controls does not fire handlers. If
			// LASetupObject is not an LASetup, nothing is initialized.
			m_pSignalSampler = new LASignalSampler(laSetup);
			m_pSignalSampler.SetContextTrigGroups();
			InitializeChannelTree();
			InitializeDiagram();
			InitializeStoreViolationCheckBox();
			GetPanelStatus().InitializePanel();
			SubscribeToEvents();
		}
	}

	private void InitializeChannelTree()
	{
		Tree channelTree = GetChannelTree();
		if (channelTree != null)
		{
			// Checkboxes are enabled before rebuilding, so the Checked values copied from the
			// model show up.
			channelTree.CheckBoxes = true;
			ClearChannelTree();
			BuildChannelTree();
		}
	}

	private void ClearChannelTree()
	{
		Tree channelTree = GetChannelTree();
		if (channelTree != null && channelTree.Nodes != null)
		{
			channelTree.Nodes.Clear();
		}
	}

	private void BuildChannelTree()
	{
		if (m_pSignalSampler == null)
		{
			return;
		}
		Tree channelTree = GetChannelTree();
		if (channelTree == null)
		{
			return;
		}
		// Layout is suspended while the whole tree is added, then resumed without forcing an
		// immediate layout pass.
		channelTree.SuspendLayout();
		foreach (IChannelTreeNode item in m_pSignalSampler.ChannelTreeNodes)
		{
			if (item == null || item.NodeObject == null)
			{
				continue;
			}
			TreeNodeTek treeNodeTek = AddModelNodeToTree(item, null);
			if (treeNodeTek == null)
			{
				continue;
			}
			bool hasSelectedChild = false;
			// Only the direct children of each top-level node are checked. A top-level node
			// expands when at least one child is selected, otherwise it collapses.
			foreach (TreeNodeTek childNode in treeNodeTek.Nodes)
			{
				if (childNode != null && childNode.IsSelected)
				{
					hasSelectedChild = true;
					break;
				}
			}
			if (hasSelectedChild)
			{
				treeNodeTek.Expand();
			}
			else
			{
				treeNodeTek.Collapse();
			}
		}
		channelTree.ResumeLayout(false);
	}

	private unsafe void InitializeStoreViolationCheckBox()
	{
		CheckBox storeViolationsCheckBox = GetStoreViolationsCheckBox();
		storeViolationsCheckBox.Checked = Module1.fbg(*(int*)((IntPtr)Module1.fyd(m_pInstrument) + 128)) == (int)JmStorageAcqMode.JmStorageAcqModeViolation;
		bool enabled;
		// The box is enabled only when the tree has at least one node and Module1.gia returns
		// nonzero for the violation mode.
		if (GetChannelTree().Nodes.Count > 0 && Module1.gia(Module1.fyd(m_pInstrument), JmStorageAcqMode.JmStorageAcqModeViolation) != 0)
		{
			enabled = true;
		}
		else
		{
			enabled = false;
		}
		storeViolationsCheckBox.Enabled = enabled;
	}

	private TreeNodeTek AddModelNodeToTree(IChannelTreeNode pModelNode, TreeNodeTek pParent)
	{
		if (pModelNode == null)
		{
			return null;
		}
		TreeNodeTek treeNodeTek = new TreeNodeTek(pModelNode.Text);
		// The Tag links the view node back to its model node; FindTreeNodeTek and the tree
		// selection handler depend on it.
		treeNodeTek.Tag = pModelNode;
		treeNodeTek.IsSelected = pModelNode.IsSelected;
		treeNodeTek.IsCurrent = pModelNode.HasFocus;
		treeNodeTek.Checked = pModelNode.IsChecked;
		treeNodeTek.IsOutlined = false;
		if (pParent == null)
		{
			GetChannelTree().AddNode(treeNodeTek);
		}
		else
		{
			pParent.AddChild(treeNodeTek);
		}
		// If several model nodes report focus, the last one added becomes the tree's current node.
		if (pModelNode.HasFocus)
		{
			GetChannelTree().CurrentNode = treeNodeTek;
		}
		// Children are added depth-first after the parent is attached, so the whole model subtree
		// is mirrored.
		foreach (IChannelTreeNode subNode in pModelNode.SubNodes)
		{
			AddModelNodeToTree(subNode, treeNodeTek);
		}
		return treeNodeTek;
	}

	private TreeNodeTek FindTreeNodeTek(IChannelTreeNode pModelNode)
	{
		if (pModelNode == null)
		{
			return null;
		}
		// Linear scan over all nodes, matching on reference equality of the Tag; returns null when
		// the model node is not shown.
		foreach (TreeNodeTek allNode in GetChannelTree().AllNodes)
		{
			if (allNode.Tag == pModelNode)
			{
				return allNode;
			}
		}
		return null;
	}

	private IChannelTreeNode FindModelTreeNode(ObservableCollection<IChannelTreeNode> pSubNodes, IChannelCell pChannelCell)
	{
		if (pChannelCell == null)
		{
			return null;
		}
		foreach (IChannelTreeNode item in pSubNodes)
		{
			// Matches only channel-cell nodes whose NodeObject is the same reference. Otherwise
			// the search descends into children depth-first, so the first match in pre-order is
			// returned.
			if (item != null && item.IsChannelCell && item.NodeObject is IChannelCell && item.NodeObject == pChannelCell)
			{
				return item;
			}
			IChannelTreeNode channelNode = FindModelTreeNode(item.SubNodes, pChannelCell);
			if (channelNode != null)
			{
				return channelNode;
			}
		}
		return null;
	}

	private IChannelTreeNode FindModelTreeNode(IChannelCell pChannelCell)
	{
		return FindModelTreeNode(m_pSignalSampler.ChannelTreeNodes, pChannelCell);
	}

	private void SetFuzzbandData(ISamplePoint pModelSamplePt)
	{
		if (m_pSignalSampler == null || pModelSamplePt == null)
		{
			return;
		}
		SamplePoint diagramSamplePoint = GetUISamplePoint(pModelSamplePt);
		if (diagramSamplePoint != null)
		{
			List<IChannelCell> fuzzbandChannels = m_pSignalSampler.GetFuzzbandChannels(pModelSamplePt);
			diagramSamplePoint.SetFuzzbandData(fuzzbandChannels);
		}
	}

	private void SetFuzzbandData()
	{
		if (m_pSignalSampler != null)
		{
			foreach (ISamplePoint samplePoint in m_pSignalSampler.SamplePoints)
			{
				// Sample points in HOLD or SETUP state are skipped; all others get fuzzband data.
				if (samplePoint.State != SamplePointState.HOLD && samplePoint.State != SamplePointState.SETUP)
				{
					SetFuzzbandData(samplePoint);
				}
			}
		}
	}

	private SamplePoint GetUISamplePoint(ISamplePoint pModelSamplePt)
	{
		if (pModelSamplePt == null)
		{
			return null;
		}
		SetupHoldDiagram diagram = GetSHDiagram();
		if (diagram == null)
		{
			return null;
		}
		// The diagram's sample point is found by the model point's clock edge and position; null
		// when the diagram lacks one.
		return diagram.FindSamplePoint(pModelSamplePt.ClockEdge, pModelSamplePt.ClockEdgePosition);
	}

	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool explicitDisposing)
	{
		if (explicitDisposing)
		{
			// The finally block ensures base disposal runs even if Disconnect throws.
			try
			{
				Disconnect();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
