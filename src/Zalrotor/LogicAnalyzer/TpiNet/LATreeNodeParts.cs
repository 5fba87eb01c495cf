using System;
using System.Runtime.InteropServices;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	internal partial class LATreeNode
	{
		#region Construction

		/// <summary>
		/// Mirrors a native tree node and, through the base list, its child nodes. The channel
		/// grid, group card manager and deskew manager come from the setup; they resolve the
		/// object a node stands for. A bridge cell on the node raises the node's events, and a
		/// link cell keeps the child nodes in line with the native ones.
		/// </summary>
		public unsafe LATreeNode(CjmSignalSamplerTreeNode* pNode, LASetup pLASetup)
		{
			m_pLASetup = pLASetup;
			if (pLASetup != null)
			{
				m_pChannelGrid = pLASetup.ChannelGridObject as LAChannelGrid;
				m_pGroupCardManager = pLASetup.GroupCardManagerObject as LAGroupCardManager;
				m_pDeskewManager = pLASetup.AutoDeskewObject as LAAutoDeskew;
			}
			m_pUnmanagedCollection = &pNode->m_children;
			m_TreeNodeID = AFCAPICLR.ToNETGuid(pNode->GetID_ptr());
			m_ownsChildren = true;
			Initialize();
			m_pLinkCell = Module1.NewLinkCell<CnetmLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
			RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
			m_pBridgeCell = AddBridgeCell((CafcCell*)pNode);
		}

		#endregion

		#region IChannelTreeNode Implementation

		/// <summary>
		/// The text the node shows.
		/// </summary>
		public virtual unsafe string Text
		{
			get
			{
				return Module1.CafcCell_GetString((CafcCell*)GetAfcTreeNode());
			}
		}

		public virtual bool IsSelected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasState(CjmSignalSamplerTreeNode.StateSelected);
			}
		}

		public virtual bool HasFocus
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasState(CjmSignalSamplerTreeNode.StateFocused);
			}
		}

		public virtual bool IsChecked
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return HasState(CjmSignalSamplerTreeNode.StateChecked);
			}
		}

		/// <summary>
		/// Does the node stand for a channel cell?
		/// </summary>
		public virtual unsafe bool IsChannelCell
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return GetAfcTreeNode()->m_nObjectKind == CjmSignalSamplerTreeNode.KindChannelCell;
			}
		}

		/// <summary>
		/// The managed object the node stands for: a channel cell of the grid or a group card;
		/// null for a node that only groups other nodes.
		/// </summary>
		public virtual unsafe object NodeObject
		{
			get
			{
				CjmSignalSamplerTreeNode* pNode = GetAfcTreeNode();
				switch (pNode->m_nObjectKind)
				{
					case CjmSignalSamplerTreeNode.KindChannelCell:
						if (m_pChannelGrid != null)
						{
							return m_pChannelGrid.GetChannelCell((CjmChannelGridCell*)pNode->m_pObject);
						}
						break;
					case CjmSignalSamplerTreeNode.KindGroupCard:
						if (m_pGroupCardManager != null)
						{
							return m_pGroupCardManager.GetManagedItem((CjmGroupCard*)pNode->m_pObject);
						}
						break;
				}
				return null;
			}
		}

		private unsafe bool HasState(int stateBit)
		{
			return (Module1.CafcCell_GetValue((CafcCell*)GetAfcTreeNode()) & stateBit) != 0;
		}

		#endregion

		#region TrackVectorBase<IChannelTreeNode> Implementation

		/// <summary>
		/// The TrackVectorBase<IChannelTreeNode> uses this method to find the unmanaged node of a
		/// managed node.
		/// </summary>
		protected override unsafe CjmSignalSamplerTreeNode* GetUnmanagedItem(IChannelTreeNode managedItem)
		{
			return (managedItem as LATreeNode).GetAfcTreeNode();
		}

		#endregion
	}
}
