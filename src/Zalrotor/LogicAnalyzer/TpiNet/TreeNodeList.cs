using System;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	/// <summary>
	/// Base class that keeps a managed collection of channel tree nodes in sync with
	/// the corresponding unmanaged collection.
	/// </summary>
	internal abstract partial class TreeNodeList : TpiProxyCell
	{
		#region Member

		/// <summary>
		/// The unmanaged collection that is mirrored.
		/// </summary>
		protected unsafe TpiTrackVectorCell* m_pUnmanagedCollection;

		/// <summary>
		/// The managed collection of tree nodes.
		/// </summary>
		protected ObservableCollection<IChannelTreeNode> m_pManagedCollection;

		/// <summary>
		/// Unmanaged link cell.
		/// </summary>
		protected unsafe CnetmLinkCell* m_pLinkCell;

		/// <summary>
		/// Whether the managed items are owned (and disposed) by this collection.
		/// </summary>
		protected bool m_ownsChildren;

		#endregion

		#region Abstract Item Access

		/// <summary>
		/// Create the managed item for an unmanaged item.
		/// </summary>
		protected abstract unsafe IChannelTreeNode CreateManagedItem(CjmSignalSamplerTreeNode* unmanagedItem);

		/// <summary>
		/// Get the unmanaged item for a managed item.
		/// </summary>
		protected abstract unsafe CjmSignalSamplerTreeNode* GetUnmanagedItem(IChannelTreeNode managedItem);

		/// <summary>
		/// Get the ID of a managed item.
		/// </summary>
		protected abstract ref Guid GetManagedID(IChannelTreeNode managedItem);

		/// <summary>
		/// Get the ID of an unmanaged item.
		/// </summary>
		protected abstract unsafe _GUID* GetUnmanagedID(CjmSignalSamplerTreeNode* unmanagedItem);

		#endregion

		#region Updating

		/// <summary>
		/// Updates are handled through UpdateManaged.
		/// </summary>
		public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
		{
		}

		/// <summary>
		/// Bring the managed collection in line with the unmanaged collection.
		/// </summary>
		public virtual unsafe void UpdateManaged()
		{
			// a complete reset was signalled by the unmanaged collection
			if ((m_pUnmanagedCollection->m_nUpdateFlags & TpiTrackVectorCell.UpdateReset) != 0)
			{
				// Bit 16 of the update flags means the unmanaged side asks for a full rebuild.
				// This takes precedence over any diffing.
				Reset();
			}
			else
			{
				// Both counts compare every item against the other collection by ID. The cost is
				// proportional to the product of the two sizes.
				int numRemoved = NumRemovedItems();
				int numAdded = NumAddedItems();
				// A single removal or a single addition is applied directly, so observers see one
				// fine-grained change. Any other mix is batched inside BeginReset/EndReset and
				// surfaces as one reset.
				if (numRemoved == 1 && numAdded == 0)
				{
					UpdateRemovedItems();
				}
				else if (numRemoved == 0 && numAdded == 1)
				{
					UpdateAddedItems();
				}
				else
				{
					m_pManagedCollection.BeginReset();
					// Removals run before additions, so stale items are gone before new ones are
					// appended.
					UpdateRemovedItems();
					UpdateAddedItems();
					m_pManagedCollection.EndReset();
				}
			}
		}

		/// <summary>
		/// Clear and rebuild the managed collection.
		/// </summary>
		protected void Reset()
		{
			m_pManagedCollection.BeginReset();
			// Items are disposed only when this list owns them. A non-owning list just drops its
			// references.
			if (m_ownsChildren)
			{
				RemoveAndDestroyAll();
			}
			else
			{
				RemoveAll();
			}
			// The collection is rebuilt from the unmanaged side while still inside the reset
			// bracket, so observers see a single reset.
			Initialize();
			m_pManagedCollection.EndReset();
		}

		/// <summary>
		/// Remove all managed items.
		/// </summary>
		protected void RemoveAll()
		{
			m_pManagedCollection.Clear();
		}

		/// <summary>
		/// Remove and dispose all managed items.
		/// </summary>
		protected void RemoveAndDestroyAll()
		{
			m_pManagedCollection.BeginReset();
			// Iteration runs backwards so RemoveAt does not shift items that have not been visited
			// yet. Each item is removed before it is disposed, so the collection never holds a
			// disposed node.
			for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
			{
				IDisposable pItem = m_pManagedCollection[i] as IDisposable;
				m_pManagedCollection.RemoveAt(i);
				if (pItem != null)
				{
					pItem.Dispose();
				}
			}
			m_pManagedCollection.EndReset();
		}

		/// <summary>
		/// Count managed items that no longer exist in the unmanaged collection.
		/// </summary>
		protected int NumRemovedItems()
		{
			int count = 0;
			int max = m_pManagedCollection.Count;
			for (int i = 0; i < max; ++i)
			{
				IChannelTreeNode item = m_pManagedCollection[i];
				ref Guid itemID = ref GetManagedID(item);
				// -1 means the managed item's ID no longer exists in the unmanaged collection.
				if (GetUnmanagedItemIndex(ref itemID) == -1)
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// Count unmanaged items that don't exist yet in the managed collection.
		/// </summary>
		protected unsafe int NumAddedItems()
		{
			int count = 0;
			int max = m_pUnmanagedCollection->Count();
			for (int i = 0; i < max; ++i)
			{
				CjmSignalSamplerTreeNode* pItem = (CjmSignalSamplerTreeNode*)m_pUnmanagedCollection->GetAt(i);
				// The unmanaged _GUID is reinterpreted in place as a managed Guid. Both are
				// 16-byte structures, so the ID bytes compare directly.
				Guid itemID = *(Guid*)GetUnmanagedID(pItem);
				if (GetManagedItemIndex(ref itemID) == -1)
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// Remove (and dispose) managed items that no longer exist in the unmanaged collection.
		/// </summary>
		protected void UpdateRemovedItems()
		{
			// Backward iteration keeps the indices valid while items are removed.
			for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
			{
				IChannelTreeNode item = m_pManagedCollection[i];
				ref Guid itemID = ref GetManagedID(item);
				if (GetUnmanagedItemIndex(ref itemID) == -1)
				{
					// Removal comes before disposal, as in RemoveAndDestroyAll. As in Reset, only
					// an owned item is disposed.
					m_pManagedCollection.RemoveAt(i);
					IDisposable pItem = item as IDisposable;
					if (m_ownsChildren && pItem != null)
					{
						pItem.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Find the index of the managed item with the given ID; -1 if not found.
		/// </summary>
		protected int GetManagedItemIndex(ref Guid itemID)
		{
			int max = m_pManagedCollection.Count;
			for (int i = 0; i < max; ++i)
			{
				IChannelTreeNode item = m_pManagedCollection[i];
				if (GetManagedID(item).Equals(itemID))
				{
					return i;
				}
			}
			// -1 is the not-found sentinel checked by NumAddedItems.
			return -1;
		}

		#endregion

		#region Dispose/Finalize Pattern

		/// <summary>
		/// This method is called when disposal is explicitly or implicitly (by garbage
		/// collector) requested.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDestruct)
		{
			if (bDestruct)
			{
				try
				{
					// The derived CleanUp runs before base disposal. The finally block makes sure
					// the base still runs if CleanUp throws.
					CleanUp();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// The finalizer path skips CleanUp and leaves only the base proxy cleanup.
				base.Dispose(false);
			}
		}

		#endregion

		/// <summary>
		/// Access to the unmanaged collection.
		/// </summary>
		public unsafe TpiTrackVectorCell* GetUnmanagedCollection()
		{
			// The raw pointer is not owned by the caller and stays valid only as long as the
			// unmanaged side keeps the collection.
			return m_pUnmanagedCollection;
		}
	}
}
