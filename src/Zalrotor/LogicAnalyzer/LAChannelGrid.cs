namespace Zalrotor.LogicAnalyzer
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;
	using CafcHelper;	
	using Zalrotor.LogicAnalyzer.TpiNet;

	internal abstract partial class GridRowCollection : TpiProxyCell
	{
		protected unsafe ObservableCollection<IRowInfo> m_pManagedCollection;
		protected unsafe CjmGridRowCollection* m_pUnmanagedCollection;
		protected unsafe LinkGridRowList* m_pLinkCell;
		/// <summary>
		/// Indicates whether the managed RowInfo<c>s</c> are coupled with 
		/// the unmanaged CjmGridRow<c>s</c> 
		/// contained in this collection.
		/// </summary>
		protected bool m_ownsChildren;

		/// <summary>
		/// Creates a new <see cref="IRowInfo"/> instance that
		/// is coupled with the specified unmanaged item.
		/// </summary>
		/// <param name="unmanagedItem">
		/// The unmanaged item with which the new item is coupled.
		/// </param>
		/// <returns>
		/// The new managed item, or null if the new item could not be
		/// created (e.g. because it denotes a channel that does not exist,
		/// or because the AFC Bridge Cell has been disposed).
		/// </returns>
		protected abstract unsafe IRowInfo CreateManagedItem(CjmGridRow* unmanagedItem);
	   
		/// <summary>
		/// Gets the unmanaged item that is coupled with the specified managed item.
		/// </summary>
		/// <param name="managedItem">
		/// The managed item whose unmanaged item is to be retrieved.
		/// </param>
		/// <returns>
		/// The unmanaged item.
		/// </returns>
		/// <remarks>
		/// This method does the equivalent of downcasting the specified
		/// managed item to its concrete type and then invoking the
		/// GetAfcGridRow method on it.
		/// </remarks>
		protected abstract unsafe CjmGridRow* GetUnmanagedItem(IRowInfo managedItem);
	   
		/// <summary>
		/// Determines the ID of the specified managed item.
		/// </summary>
		/// <param name="managedItem">
		/// The managed item whose ID is to be returned.
		/// </param>
		/// <returns>
		/// The ID of the specified managed item.
		/// </returns>
		/// <remarks>
		/// This method does the equivalent of downcasting the specified
		/// managed item to its concrete type and then invoking the
		/// GetID method on it.
		/// </remarks>
		protected abstract ref Guid GetManagedID(IRowInfo managedItem);

		/// <summary>
		/// Gets a pointer to the stored ID of the specified unmanaged item.
		/// </summary>
		/// <param name="unmanagedItem">
		/// The unmanaged item whose ID is to be returned.
		/// </param>
		/// <returns>
		/// A pointer to the stored ID of the specified unmanaged item.
		/// </returns>
		protected abstract unsafe _GUID* GetUnmanagedID(CjmGridRow* unmanagedItem);

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				try
				{
					CleanUp();			
				}
				finally
				{
					// Dispose base
					base.Dispose(true);
				}
			}
			else
			{
				// Dispose base
				base.Dispose(false);
			}
		}

		public override unsafe void Update(CnetmAfcBridgeCell* e)
		{}
		
		public virtual unsafe void UpdateManaged()
		{
			// When the native array signals a reset, the rows are rebuilt from scratch instead of
			// being diffed.
			if ((m_pUnmanagedCollection->m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0)
			{
				Reset();
			}
			else
			{
				int iNumRemovedItems = NumRemovedItems();
				int iNumAddedItems = NumAddedItems();
				// One removal or one addition gets its own notification; every other combination
				// is wrapped in a single reset notification.
				if (iNumRemovedItems == 1 && iNumAddedItems == 0)
				{
					// Only one item needs to be removed; for performance
					// reasons, don't try to optimize any further
					UpdateRemovedItems();
				}
				else if (iNumRemovedItems == 0 && iNumAddedItems == 1)
				{
					// Only one item needs to be added; for performance
					// reasons, don't try to optimize any further
					UpdateAddedItems();
				}
				else
				{
					// In all other cases, announce reset
					m_pManagedCollection.BeginReset();
					// Removals come before additions so a reused ID cannot match a stale row still
					// in the list.
					UpdateRemovedItems();
					UpdateAddedItems();
					m_pManagedCollection.EndReset();
				}
			}
		}

		/// <summary>
		/// Gets the managed item that coincides with the specified unmanaged item. 
		/// </summary>
		/// <param name="unmanagedItem">
		/// The unmanaged item whose managed representant is to be retrieved.
		/// </param>
		/// <returns>
		/// The requested managed item.
		/// </returns>
		public unsafe IRowInfo GetManagedItem(CjmGridRow* unmanagedItem)
		{
        	// Rows are matched by native pointer here, not by ID, so a row whose native cell was
        	// replaced is not found.
        	for (int i = 0; i < m_pManagedCollection.Count; ++i)
        	{
	            IRowInfo item = m_pManagedCollection[i];
	            if(unmanagedItem == GetUnmanagedItem(item))
	            {
	                return item;
	            }
			}
			
			// Null means no managed row wraps this native row.
			return null;
		}
				
		protected void Reset()
		{
			m_pManagedCollection.BeginReset();

			// Only an owning collection disposes its rows; a non-owning one just clears its
			// references.
			if (m_ownsChildren)
			{
				RemoveAndDestroyAll();
			}
			else
			{
				RemoveAll();
			}

			// Rows are rebuilt from the current native array between the paired reset
			// notifications.
			Initialize();

			m_pManagedCollection.EndReset();
		}

		protected
		void RemoveAll()
		{
			m_pManagedCollection.Clear();
		}

		protected
		void RemoveAndDestroyAll()
		{
			m_pManagedCollection.BeginReset();

        	// Iterating backwards keeps the remaining indices valid while rows are removed.
        	for (int li = m_pManagedCollection.Count - 1; li >= 0; --li)
			{
				IRowInfo item = m_pManagedCollection[li];
				IDisposable disposable = item as IDisposable;
				// The row leaves the list before it is disposed, so observers never see a disposed
				// row in the collection.
				m_pManagedCollection.RemoveAt(li);

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}  

			m_pManagedCollection.EndReset();
		}

		protected
		int NumRemovedItems()
		{
			// Counts rows whose ID is missing from the native array; each check is a linear
			// search.
			int rc = 0;
			int nCount = m_pManagedCollection.Count;
            for (int i = 0; i < nCount; ++i)
            {
                IRowInfo pRowInfo = m_pManagedCollection[i];
                ref Guid id = ref GetManagedID(pRowInfo);
                int index = GetUnmanagedItemIndex(ref id);
                if (index == -1)
                {
                    ++ rc;
                }
            }
			return rc;
		}

		protected unsafe
		int NumAddedItems()
		{
            // Counts native rows that have no managed row with the same ID. Example: native IDs
            // A,B,C against managed B gives 2.
            int rc = 0;
            int nCount = CafcArrayCell.GetSize((CafcArrayCell*)m_pUnmanagedCollection);
            for (int i = 0; i < nCount; ++i)
            {
                CjmGridRow* pUnmanagedItem = (CjmGridRow*)CafcArrayCell.GetAt((CafcArrayCell*)m_pUnmanagedCollection, i);
                Guid      id = GetUnmanagedID(pUnmanagedItem)->ToGuid();
                int index = GetManagedItemIndex(ref id);
                if (index == -1)
                {
                	++ rc;
                }
			}
			return rc;
		}

		protected
		void UpdateRemovedItems()
		{
            // Backward iteration, because matching rows are removed in place.
            for (int li = m_pManagedCollection.Count - 1; li >= 0; --li)
            {
				IRowInfo pRowInfo = m_pManagedCollection[li];
				ref Guid id = ref GetManagedID(pRowInfo);
                int index = GetUnmanagedItemIndex(ref id);
                if (index == -1)
                {
                    m_pManagedCollection.RemoveAt(li);
                    IDisposable disp = pRowInfo as IDisposable;
                    if (disp != null)
                    {
                        disp.Dispose();
                    }
                }
            }
		}

		protected
		int GetManagedItemIndex(ref Guid itemID)
		{
            // Linear search returning the first row with a matching ID, or -1 when there is none.
            int nCount = m_pManagedCollection.Count;
            for (int i = 0; i < nCount; ++i)
            {
	            IRowInfo item = m_pManagedCollection[i];
	            if (GetManagedID(item).Equals(itemID))
	            {
	                return i;
	            }
            }
			
			return -1;
		}

		public
		unsafe CjmGridRowCollection* GetUnmanagedCollection()
		{
			return m_pUnmanagedCollection;
		}
	}
}

namespace Zalrotor.LogicAnalyzer
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Zalrotor.LogicAnalyzer.TpiNet;
    using Zalrotor.WinMEF;

    internal partial class LAChannelGrid : GridRowCollection, IChannelGrid
    {
        protected LASetup m_pLASetup;

        protected LACaptureChannels m_pCaptureChannels;
        protected LAInputChannels m_pInputChannels;
        protected LATriggerChannels m_pAsyncSyncTrigChannels;
        protected LATriggerChannels m_pCustomTrigChannels;

		public virtual ObservableCollection<IRowInfo> Rows
        {
        	get
        	{
				return m_pManagedCollection;
			}
        }

        public virtual IChannelCell FindChannelByName(string pChanName)
        {
            // A null name never matches any channel.
            if (pChanName == null)
            {
                return null;
            }
                // do all rows for channel matches
            for (int i = 0; i < m_pManagedCollection.Count; ++i)
            {
                // Rows are searched in list order and the first match wins, so duplicate names
                // resolve to the earliest row.
                IChannelCell cell = (m_pManagedCollection[i] as RowInfo).FindChannelByName(pChanName);
                if (cell != null)
                {
                    return cell;
                }
            }

            return null;
        }
        
        public virtual IChannelCell FindChannelByHwName(string pChanHwName)
        {
            // A null hardware name never matches any channel.
            if (pChanHwName == null)
            {
                return null;
            }

                // do all rows for channel matches
            for (int i = 0; i < m_pManagedCollection.Count; ++i)
            {
                IChannelCell cell = (m_pManagedCollection[i] as RowInfo).FindChannelByHwName(pChanHwName);
                if (cell != null)
                {
                    return cell;
                }
            }
            
            return null;
        }
        
		public unsafe IChannelCell GetTriggerChannelCell(CjmTriggerChanGridCell* pUnmanagedCell)
		{
			LATriggerChannels channels = GetTriggerChannels(pUnmanagedCell);
			// Null is returned when the native cell belongs to no known trigger channel set.
			if (channels != null)
			{
				return channels.GetManagedItem(pUnmanagedCell);
			}

			return null;
		}

		public unsafe IRowInfo GetManagedGridRow(CjmGridRow* pUnmanagedRow)
		{
			return (GetManagedItem(pUnmanagedRow));
		}
		
		protected override void CleanUp()
        {
            // The setup reference is dropped before the base cleanup; rows created after this
            // would get a null setup.
            m_pLASetup = null;
            
            base.CleanUp();
        }
        

        protected override unsafe IRowInfo CreateManagedItem(CjmGridRow* unmanagedItem)
        {
            return new RowInfo(m_pLASetup, unmanagedItem);
        }
        
        protected override unsafe CjmGridRow* GetUnmanagedItem(IRowInfo managedItem)
        {
            return (managedItem as RowInfo).GetAfcGridRow();
        }
        
        protected override ref Guid GetManagedID(IRowInfo managedItem)
        {
            return ref (managedItem as RowInfo).GetID();
        }

		protected override unsafe _GUID* GetUnmanagedID(CjmGridRow* unmanagedItem)
		{
			// Rows are identified by their trigger ID field, which is the ID the diffing compares
			// against.
			return &unmanagedItem->m_TrigGuid;
		}
		
        protected override void Dispose (bool disposing)
        {
            if(disposing)
            {
                try
                {
                    // free capture, input, asynctrig, customtrig channels
                               
                    // Clean up own resources
                    if (m_pCaptureChannels != null)
                    {
                        ((IDisposable)m_pCaptureChannels).Dispose();
                        // Each channel set is disposed and set to null, so a second Dispose call
                        // skips the sets already freed.
                        m_pCaptureChannels = null;
                    }
                    if (m_pInputChannels != null)
                    {
                        ((IDisposable)m_pInputChannels).Dispose();
                        m_pInputChannels = null;
                    }
                    if (m_pAsyncSyncTrigChannels != null)
                    {
                        ((IDisposable)m_pAsyncSyncTrigChannels).Dispose();
                        m_pAsyncSyncTrigChannels = null;
                    }
                    if (m_pCustomTrigChannels != null)
                    {
                        ((IDisposable)m_pCustomTrigChannels).Dispose();
                        m_pCustomTrigChannels = null;
                    }
                }
            	finally
               	{
                   	// Dispose base
                   	base.Dispose(true);
               	}
            }
            else
            {
                // Dispose base
                base.Dispose(false);
            }
        }

    }
}
