using System;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
	internal abstract partial class ProxyCollection
	{
		#region Filling

		/// <summary>
		/// Create a managed item for each unmanaged item, in the unmanaged order.
		/// </summary>
		protected unsafe void Initialize()
		{
			// The first call makes the managed collection; later calls (from Reset) refill it.
			if (m_pManagedCollection == null)
			{
				m_pManagedCollection = new ObservableCollection<IChannelCell>();
			}
			int max = ((CafcArrayCell*)m_pUnmanagedCollection)->GetSize();
			for (int i = 0; i < max; ++i)
			{
				CjmTriggerChanGridCell* pItem = (CjmTriggerChanGridCell*)((CafcArrayCell*)m_pUnmanagedCollection)->GetAt(i);
				IChannelCell item = CreateManagedItem(pItem);
				// An unmanaged item without a managed counterpart is left out.
				if (item != null)
				{
					m_pManagedCollection.Add(item);
				}
			}
		}

		/// <summary>
		/// Create managed items for unmanaged items that don't exist yet in the managed collection.
		/// </summary>
		protected unsafe void UpdateAddedItems()
		{
			// Each new item goes right after the managed item of its unmanaged predecessor, so the
			// managed collection keeps the unmanaged order.
			int position = 0;
			int max = ((CafcArrayCell*)m_pUnmanagedCollection)->GetSize();
			for (int i = 0; i < max; ++i)
			{
				CjmTriggerChanGridCell* pItem = (CjmTriggerChanGridCell*)((CafcArrayCell*)m_pUnmanagedCollection)->GetAt(i);
				Guid itemID = *(Guid*)GetUnmanagedID(pItem);
				int index = GetManagedItemIndex(ref itemID);
				if (index != -1)
				{
					position = index + 1;
				}
				else
				{
					IChannelCell item = CreateManagedItem(pItem);
					if (item != null)
					{
						m_pManagedCollection.Insert(position, item);
						++position;
					}
				}
			}
		}

		/// <summary>
		/// Find the index of the unmanaged item with the given ID; -1 if not found.
		/// </summary>
		protected unsafe int GetUnmanagedItemIndex(ref Guid itemID)
		{
			int max = ((CafcArrayCell*)m_pUnmanagedCollection)->GetSize();
			for (int i = 0; i < max; ++i)
			{
				CjmTriggerChanGridCell* pItem = (CjmTriggerChanGridCell*)((CafcArrayCell*)m_pUnmanagedCollection)->GetAt(i);
				if ((*(Guid*)GetUnmanagedID(pItem)).Equals(itemID))
				{
					return i;
				}
			}
			return -1;
		}

		#endregion
	}
}
