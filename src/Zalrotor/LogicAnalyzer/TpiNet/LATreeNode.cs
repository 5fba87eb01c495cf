using System;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{	
	using System.Runtime.InteropServices;

	/// <remarks>
	/// This class implements the LA stub (proxy) interface IChannelTreeNode which represents
	/// an LA tree node.  Managed tree nodes maybe used comparably to the unmanaged cell
	/// CjmSignalSamplerTreeNode.  Each LA tree node has a corresponding unmanaged CjmSignalSamplerTreeNode cell.
	/// </remarks>
	[ComVisible(false)]
	internal partial class LATreeNode : TreeNodeList, IChannelTreeNode
	{
		#region Member

		/// <summary>
		/// Channel implementation used during construction to add/remove channels from unmanaged
		/// tree node atoms.  Only kept at top level grid node. 
		/// </summary>
		protected LAChannelGrid m_pChannelGrid;
					
		/// <summary>
		/// Group Card implementation used during construction to create/detroy group card managed tree nodes
		/// We need to only keep the group card mananger here, because the base tree node list
		/// holds all group cards which are semantically equivalent to sub-grids.
		/// </summary>
		protected LAGroupCardManager m_pGroupCardManager;

		/// <summary>
		/// Pointer to LA Deskew Manager interface - needed for nodes that can manage deskew correction.
		/// </summary>
		protected LAAutoDeskew m_pDeskewManager;

		/// <summary>
		/// Pointer to LA setup for getting access to configuration properties.  Needed for querying
		/// the ID for the grid tree node (root ID).
		/// </summary>
		protected LASetup m_pLASetup;

		/// <summary>
		/// The unique ID of the corresponding unmanaged Treenode Atom: CjmSignalSamplerTreeNode
		/// </summary>
		protected Guid m_TreeNodeID;

		/// <summary>
		/// Unmanaged bridge cell for receiving updates from the unmanaged object.
		/// </summary>
		protected unsafe CnetmAfcBridgeCell* m_pBridgeCell;

		#endregion

		#region Method

		/// <summary>
		/// Return a pointer to node so that when subclases implement TrackVectorBase<IChannelTreeNode>
		/// they can cast the atom to the correct type.
		/// </summary>
		public ref Guid GetID()
		{
			// This returns a reference to the stored ID, so the sync code compares it without
			// copying. Writing through it would change the node's identity.
			return ref m_TreeNodeID;
		}

		#endregion

		#region IChannelTreeNode Implementation
		/// <summary>
		/// Provide access to the base class TrackVectorBase<IChannelTreeNode>.
		/// </summary>
		public virtual ObservableCollection<IChannelTreeNode> SubNodes
		{
			get
			{
				// This is the same collection that UpdateManaged mutates. Subscribers receive its
				// change notifications, including resets.
				return m_pManagedCollection;
			}
		}

		/// <summary>
		/// Does the tree node have child tree nodes?
		/// </summary>
		public virtual unsafe bool HasChildren
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// This reads the unmanaged count, not SubNodes. It can report children before
				// UpdateManaged has mirrored them.
				return (m_pUnmanagedCollection->Count() > 0) ? true : false;
			}
		}

		/// <summary>
		/// Event that signals the TextChanged event occurred.  This event is triggered by
		/// event notification from the unmanaged LA Source.
		/// </summary>
		public virtual event EventHandler TextChanged;

		/// <summary>
		/// Event that signals the SelectedChanged event occurred.  This event is triggered by
		/// event notification from the unmanaged LA Source.
		/// </summary>
		public virtual event EventHandler SelectedChanged;

		/// <summary>
		/// Event that signals the FocusChanged event occurred.  This event is triggered by
		/// event notification from the unmanaged LA Source.
		/// </summary>
		public virtual event EventHandler FocusChanged;

		/// <summary>
		/// Event that signals the CheckedChanged event occurred.  This event is triggered by
		/// event notification from the unmanaged LA Source.
		/// </summary>
		public virtual event EventHandler CheckedChanged;
	
		#endregion

		#region Unmanaged Mediation
		/// <summary>
		/// Query managed object for its corresponding unmanaged object.  Needed to provide dependent
		/// objects access to the unmanaged collection.
		/// </summary>
		public unsafe CjmSignalSamplerTreeNode* GetAfcTreeNode()
		{
			// This returns the same address as m_pUnmanagedCollection, reinterpreted as the tree
			// node cell.
			return ((CjmSignalSamplerTreeNode*)m_pUnmanagedCollection);
		}

		/// <summary>
		/// Callback for handling events (updating) from the core system.
		/// This call back is intended to update the Zalrotor.LogicAnalyzer.STub.ChannelTreeNode.
		/// When a new pBridgeCell is passed to TpiTrackVectorBase`1[TpiTrackVectorCell*] module,
		/// the events are processed and the arguments in pBridgeCell will be filled.
		/// </summary>
		/// <seealso cref="CnetmAfcBridgeCell"/>
		public override unsafe void Update(CnetmAfcBridgeCell* p_Bridgecell)
		{
			// check if this cell is the one registered
			if (m_pBridgeCell == p_Bridgecell)
			{
				// The update mask is checked bit by bit. Several events can fire in one call,
				// always in the order Text, Selected, Focus, Checked.
				uint update;
				EventHandler handler;

				// get the kind of update
				update = p_Bridgecell->GetTreeNodeUpdate();
				// do the update if the data has changed
				if ((update & 1u) !=0)
				{
					// inform clients about parameter changed
					handler = TextChanged;
					if (handler != null)
					{
						// Handlers receive null rather than EventArgs.Empty, so subscribers must
						// not dereference the argument.
						handler(this, null);
					}
				}
				// Bit 4 is selection. Bits 1, 4, 8 and 16 are tested independently.
				if ((update & 4u) !=0)
				{
					// inform clients about selection changed
					handler = SelectedChanged;
					if (handler != null)
					{
						handler(this, null);
					}
				}
				if ((update & 8u) !=0)
				{
					handler = FocusChanged;
					if (handler != null)
					{
						handler(this, null);
					}
				}
				if ((update & 16u) !=0)
				{
					handler = CheckedChanged;
					if (handler != null)
					{
						handler(this, null);
					}
				}
			}
		}

		/// <summary>
		/// Management Completed.
		/// </summary>
		protected override unsafe void CleanUp()
		{
			// Management complete.  Clear out any references.  The 
			// unmanaged system still holds references to the STL
			// vector (will be destroyed by garbage collection (finalize).
			m_pChannelGrid = null;
			// After this, CreateManagedItem passes a null setup to any child it creates.
			m_pLASetup = null;
			m_pGroupCardManager = null;
			m_pDeskewManager = null;

			// The bridge cell is unregistered before the pointer is nulled, so no further Update
			// calls match this node.
			if (m_pBridgeCell != null)
			{
				RemoveBridgeCell(m_pBridgeCell);
				m_pBridgeCell = null;
			}

			// call base completion.
			base.CleanUp();
		}
		#endregion

		#region TrackVectorBase<IChannelTreeNode> and BridgedTrackVectorBase<IChannelTreeNode> Implementation
		/// <summary>
		/// Convert a unmanaged TreeNodeList to a managed List<IChannelTreeNode>.
		/// </summary>
		protected override unsafe IChannelTreeNode CreateManagedItem(CjmSignalSamplerTreeNode* pNode)
		{
			// Each child shares this node's LASetup reference rather than receiving its own.
			return new LATreeNode(pNode, m_pLASetup);
		}

		/// <summary>
		/// The TrackVectorBase<IChannelTreeNode> uses this method to access the ID of the IChannelTreeNode for comparison
		/// and sync.
		/// </summary>
		protected override ref Guid GetManagedID(IChannelTreeNode managedItem)
		{
			// The 'as' cast yields null for any node that is not an LATreeNode, and GetID then
			// throws NullReferenceException. Only LATreeNode items may live in this collection.
			return ref (managedItem as LATreeNode).GetID();
		}

		/// <summary>
		/// The TrackVectorBase<IChannelTreeNode> uses this method to find the ID of the unmanaged unmanagedItem for comparison
		/// and sync.
		/// </summary>
		protected override unsafe _GUID *GetUnmanagedID(CjmSignalSamplerTreeNode* unmanagedItem)
		{
			// The pointer refers into the unmanaged node and is valid only while that node exists.
			return unmanagedItem->GetID_ptr();
		}
		#endregion

		#region Dispose/Finalize Pattern
		/// <summary>
		/// This method is called when disposal is explicitly or implicitly (by garbage
		/// collector) requested.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDestruct)
		{
			// The base class calls CleanUp when disposal is explicitly requested.
			base.Dispose(bDestruct);
		} 

		#endregion
	}
}
