namespace Zalrotor.LogicAnalyzer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using CafcHelper;	
	using Zalrotor.LogicAnalyzer.TpiNet;

	internal abstract partial class GroupCardItemCollection : TpiProxyCell
	{
		protected unsafe ObservableCollection<IGroupCardItem> m_pManagedCollection;
		protected unsafe CjmGroupCardItemCollection* m_pUnmanagedCollection;
		protected unsafe LinkGroupCardItemList* m_pLinkCell;
		/// <summary>
		/// Indicates whether the managed GroupCardItem<c>s</c> are coupled with 
		/// the unmanaged CjmGroupCardItem<c>s</c> 
		/// contained in this collection.
		/// </summary>
		protected bool m_ownsChildren;

		/// <summary>
		/// Creates a new <see cref="IGroupCardItem"/> instance that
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
		protected abstract unsafe IGroupCardItem CreateManagedItem(CjmGroupCardItem* unmanagedItem);
	   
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
		/// GetAFCGroupCardItem method on it.
		/// </remarks>
		protected abstract unsafe CjmGroupCardItem* GetUnmanagedItem(IGroupCardItem managedItem);
	   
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
		protected abstract ref Guid GetManagedID(IGroupCardItem managedItem);

		/// <summary>
		/// Gets a pointer to the stored ID of the specified unmanaged item.
		/// </summary>
		/// <param name="unmanagedItem">
		/// The unmanaged item whose ID is to be returned.
		/// </param>
		/// <returns>
		/// A pointer to the stored ID of the specified unmanaged item.
		/// </returns>
		protected abstract unsafe _GUID* GetUnmanagedID(CjmGroupCardItem* unmanagedItem);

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
			// The native array raises the reset flag when incremental diffing is not possible; the
			// whole managed list is then rebuilt from scratch.
			if ((m_pUnmanagedCollection->m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0)
			{
				Reset();
			}
			else
			{
				// Both counts match items by ID, not by pointer, so an item whose native cell
				// moved but kept its ID counts as neither removed nor added.
				int iNumRemovedItems = NumRemovedItems();
				int iNumAddedItems = NumAddedItems();
				// A single removal or a single addition is applied as its own change notification;
				// any mix or larger batch is wrapped in one reset notification instead.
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
					// Removals run before additions so that an ID reused by a newly added native
					// item cannot match a stale managed entry still in the list.
					UpdateRemovedItems();
					UpdateAddedItems();
					m_pManagedCollection.EndReset();
				}
			}
		}

		protected void Reset()
		{
			// BeginReset and EndReset are paired around the whole rebuild; RemoveAndDestroyAll
			// opens its own nested pair inside this one.
			m_pManagedCollection.BeginReset();

			// Only an owning collection disposes its items; a non-owning one just drops its
			// references and leaves disposal to the owner.
			if (m_ownsChildren)
			{
				RemoveAndDestroyAll();
			}
			else
			{
				RemoveAll();
			}

			// Initialize repopulates the managed list from the current native array after the old
			// entries are gone.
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

        	// Walking backwards keeps the indices of not-yet-visited items valid while RemoveAt
        	// shifts later entries down.
        	for (int li = m_pManagedCollection.Count - 1; li >= 0; --li)
			{
				IGroupCardItem item = m_pManagedCollection[li];
				IDisposable disposable = item as IDisposable;
				// The item is taken out of the list before it is disposed, so observers never see
				// a disposed entry in the collection.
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
			// Counts managed items whose ID no longer appears in the native array; each costs a
			// linear search, so the whole count is quadratic in size.
			int rc = 0;
			int nCount = m_pManagedCollection.Count;
            for (int i = 0; i < nCount; ++i)
            {
                IGroupCardItem pCardItem = m_pManagedCollection[i];
                ref Guid id = ref GetManagedID(pCardItem);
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
            // Counts native items whose ID has no managed counterpart yet. Example: native IDs
            // A,B,C against managed A,C gives 1.
            int rc = 0;
            int nCount = CafcArrayCell.GetSize((CafcArrayCell*)m_pUnmanagedCollection);
            for (int i = 0; i < nCount; ++i)
            {
                CjmGroupCardItem* pUnmanagedItem = (CjmGroupCardItem*)CafcArrayCell.GetAt((CafcArrayCell*)m_pUnmanagedCollection, i);
                // The native ID is copied into a managed Guid so it can be compared with the IDs
                // stored on the managed items.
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
            // Iterates from the end because matching entries are removed in place during the loop.
            for (int li = m_pManagedCollection.Count - 1; li >= 0; --li)
            {
				IGroupCardItem pCardItem = m_pManagedCollection[li];
				ref Guid id = ref GetManagedID(pCardItem);
                int index = GetUnmanagedItemIndex(ref id);
                if (index == -1)
                {
                    // The entry is removed before disposal, for the same reason as in
                    // RemoveAndDestroyAll.
                    m_pManagedCollection.RemoveAt(li);
                    IDisposable disp = pCardItem as IDisposable;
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
            // Linear search by ID; returns the first match, so duplicate IDs would resolve to the
            // lowest index.
            int nCount = m_pManagedCollection.Count;
            for (int i = 0; i < nCount; ++i)
            {
	            IGroupCardItem item = m_pManagedCollection[i];
	            if (GetManagedID(item).Equals(itemID))
	            {
	                return i;
	            }
            }
			
			// -1 means no managed item carries this ID; the counting and removal code treats that
			// as "not present".
			return -1;
		}

		public
		unsafe CjmGroupCardItemCollection* GetUnmanagedCollection()
		{
			return m_pUnmanagedCollection;
		}
	}
}

namespace Zalrotor.LogicAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using Zalrotor.LogicAnalyzer.TpiNet;
    using Zalrotor.WinMEF;

    internal partial class LAGroupCard : GroupCardItemCollection, IGroupCard
    {
		protected LAChannelGrid m_pChannelGrid;
        protected ISamplerThumbnailCell m_pThumbNailCell;
        protected List<IGroupCard> m_pPrimeGroups;
        protected LASetup m_pLASetup;
        protected unsafe CafcUndoContext* m_pAFCUndoContext;
        protected unsafe CnetmAfcBridgeCell* m_pUnmanagedCollectionBridgeCell;
        protected Guid m_groupCardID;
        protected EventHandler _NameChanged;
        protected EventHandler _DefinitionChanged;
        protected EventHandler _PolarityChanged;
        protected EventHandler _PrimeGroupsChanged;
        protected EventHandler _ExistenceChanged;

		void NotifyExistenceChanged()
		{
			raise_ExistenceChanged(this, null);
		}

        public ref Guid GetID()
        {
            return ref m_groupCardID;
        }

		public virtual ISamplerThumbnailCell SamplerThumbnail
		{
			get
			{
				return m_pThumbNailCell;
			}
		}
        
		public virtual ObservableCollection<IGroupCardItem> Items
        {
        	get
        	{
				return m_pManagedCollection;
			}
        }
        
        public virtual unsafe bool Selected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                CnetmAfcBridgeCell* bridge_cell = m_pUnmanagedCollectionBridgeCell;
                // Selection is only read from the native group card while its bridge cell is still
                // active; otherwise the group reports itself as unselected.
                if (bridge_cell != null && TrigUtil.AFCIsBtCellActive(bridge_cell)) 
                {
					return (CPersistentCollection.is_set(GetAfcGroupCard()->m_lTriggerDescFlags) != 0 ? true : false);
				}
				return false;
            }
        }

		public virtual unsafe void SetItemText(IGroupCardItem item, string newText)
        {
			// Bridge cell name can only be set if it is not read-only
			if (IsReadOnly)
			{
				// Checked before anything else so a read-only group is never partly changed.
				throw new InvalidOperationException("Read only group cannot be modified.");
			}
            // Nothing happens once the bridge cell is no longer active or when no item is given.
            if (TrigUtil.AFCIsBtCellActive(m_pUnmanagedCollectionBridgeCell) && item != null)
            {
                if (item.ChannelCell.Name != newText)
                {
                    // Clearing an entry's text removes that entry from the group instead of
                    // renaming it.
                    if (String.IsNullOrEmpty(newText))
                    {
                        List<IGroupCardItem> items = new List<IGroupCardItem>();
                        items.Add(item);
                        Remove(items);
                    }
                    else 
                    {
                        string hwName = newText;
                        // Only the text before the first comma is treated as the name; a comma at
                        // index 0 leaves the whole text in use.
                        int commaIndex = newText.IndexOf(',');
                        if (commaIndex > 0)
                        {
                            hwName = newText.Substring(0, commaIndex);
                        }

                        // A hardware channel name wins over a user label: entering the item's own
                        // hardware name clears its user label.
                        IChannelCell hwNameChannel = m_pChannelGrid.FindChannelByHwName(hwName);
                        if (hwNameChannel != null)
                        {
                            if(item.ChannelCell.HwName == hwName) // if hw name is given, the user name must be deleted
                                item.ChannelCell.Name = "";
                        }
                        else
                        {
                            IChannelCell nameChannel = m_pChannelGrid.FindChannelByName(hwName);
                            // A user label that already names another channel is not assigned, so
                            // two channels never share a label through this path.
                            if (nameChannel == null)  // make sure user channel label is not ALSO a CHANNEL label (external, unchangeable!)
                                item.ChannelCell.Name = hwName;
                        }

                        // The group definition is rebuilt from every entry's current name, with
                        // the edited entry using the raw new text. Example: entries X, Y, Z with Y
                        // edited to "Q,2" give "X,Q,2,Z,".
                        StringBuilder newDef = new StringBuilder();
                        int nCount = m_pManagedCollection.Count;
                        for (int i = 0; i < nCount; ++i)
                        {
	                        IGroupCardItem thisItem = m_pManagedCollection[i];
                            String thisItemText;
                            if (thisItem == item)
                            {
                                thisItemText = newText;
                            }
                            else
                            {
                                thisItemText = thisItem.ChannelCell.Name;
                            }                                            
                            newDef.Append(thisItemText);
                            // Every entry, including the last, is followed by a comma.
                            newDef.Append(",");
                        }
						// Assigning the definition replaces the whole group content with the
						// rebuilt string.
						GroupDefinition = newDef.ToString();
                    }
                }
            }
        }
        
        public override unsafe void Update(CnetmAfcBridgeCell* p_Bridgecell)
        {
            // Updates for other bridge cells are ignored; only this group's own cell triggers
            // notifications.
            if(m_pUnmanagedCollectionBridgeCell == p_Bridgecell)
            {
                // Each flag bit raises its own event, so one update can raise several of the
                // three.
                uint flags = TrigUtil.AFCGetBridgedAfcFlags(p_Bridgecell);
                // Name
                if((flags & (uint)CafcBridgedCell.AfcFlags.AFC_BRIDGE_TRIGTEXT) != 0)
                {
                    raise_NameChanged( this, null );
                }
                // Definition
                if((flags & (uint)CafcBridgedCell.AfcFlags.AFC_BRIDGE_TRIGDESC) != 0)
                {
                    raise_DefinitionChanged( this, null );
                }
                // Polarity
                if((flags & (uint)CafcBridgedCell.AfcFlags.AFC_BRIDGE_POLARITY) != 0)
                {
                    raise_PolarityChanged( this, null );
                }
            }
        }
        
		public void ClearPrimeGroupList()
		{
	        List<IGroupCard> primes = m_pPrimeGroups;
    	    if (primes != null)  // free up any current prime group definitions
        	{
            	IDisposable disp = primes as IDisposable;
            	if (disp != null)
	            {
	                disp.Dispose();
    	        }
        	    // The list is dropped even when it is not disposable, so a later build starts from
        	    // an empty state.
        	    m_pPrimeGroups = null;
        	}
    	}

		#region event handlers
        public virtual event EventHandler NameChanged
        {
            add
            {
                _NameChanged = (EventHandler)Delegate.Combine(_NameChanged, value);
            }
            remove
            {
                _NameChanged = (EventHandler)Delegate.Remove(_NameChanged, value);
            }
        }  


        public virtual void raise_NameChanged(object sender, EventArgs ea)
        {
            if(_NameChanged != null)
            {
                _NameChanged(sender, ea);
            }            
        }
                
        public virtual event EventHandler DefinitionChanged
        {
            add
            {
                _DefinitionChanged = (EventHandler)Delegate.Combine(_DefinitionChanged, value);
            }
            remove
            {
                _DefinitionChanged = (EventHandler)Delegate.Remove(_DefinitionChanged, value);
            }
        }  


        public virtual void raise_DefinitionChanged(object sender, EventArgs ea)
        {
            if(_DefinitionChanged != null)
            {
                _DefinitionChanged(sender, ea);
            }            
        }
                

        public virtual event EventHandler PolarityChanged
        {
            add
            {
                _PolarityChanged = (EventHandler)Delegate.Combine(_PolarityChanged, value);
            }
            remove
            {
                _PolarityChanged = (EventHandler)Delegate.Remove(_PolarityChanged, value);
            }
        }  


        public virtual void raise_PolarityChanged(object sender, EventArgs ea)
        {
            if(_PolarityChanged != null)
            {
                _PolarityChanged(sender, ea);
            }            
        }

        public virtual event EventHandler ExistenceChanged
        {
            add
            {
                _ExistenceChanged = (EventHandler)Delegate.Combine(_ExistenceChanged, value);
            }
            remove
            {
                _ExistenceChanged = (EventHandler)Delegate.Remove(_ExistenceChanged, value);
            }
        }  

        public virtual void raise_ExistenceChanged(object sender, EventArgs ea)
        {
            if (_ExistenceChanged != null)
            {
                _ExistenceChanged(sender, ea);
            }
        }
        #endregion
        
        protected override unsafe void CleanUp()
        {
            // References are cleared first so nothing reached from this group still points into
            // the grid or undo context during teardown.
            m_pChannelGrid = null;
            m_pAFCUndoContext = null;
        
            if(m_pThumbNailCell != null)
            {
                IDisposable disp = m_pThumbNailCell as IDisposable;
                if (disp != null)
                {
                    disp.Dispose();
                }
                m_pThumbNailCell = null;
            }
            if(m_pUnmanagedCollectionBridgeCell != null)
            {
                // The bridge cell is unregistered before the pointer is cleared, so no further
                // Update calls arrive for it.
                RemoveBridgeCell(m_pUnmanagedCollectionBridgeCell);
                m_pUnmanagedCollectionBridgeCell = null;
            }
            if(m_pPrimeGroups != null)
            {
                IDisposable disp = m_pPrimeGroups as IDisposable;
                if (disp != null)
                {
                    disp.Dispose();
                }
                m_pPrimeGroups = null;
            }

            base.CleanUp();
        }
        
		protected override unsafe IGroupCardItem CreateManagedItem(CjmGroupCardItem* unmanagedItem)
		{
			IChannelCell channelCell;
			CjmChannelGridCell* unmanagedChannelCell = unmanagedItem->m_pGrid;
            // The channel cell is looked up through the grid's own managed rows, so the grid must
            // still be set when items are created.
            channelCell = m_pChannelGrid.GetChannelCell(unmanagedChannelCell);

			LAGroupCardItem item = null;
			// Returns null when the entry refers to a channel the grid does not know; callers must
			// cope with a null item.
			if (channelCell != null)
			{
				item = new LAGroupCardItem(unmanagedItem, channelCell);
			}
			
			return item;
		}
	   
		protected override unsafe CjmGroupCardItem* GetUnmanagedItem(IGroupCardItem managedItem)
		{
			return (managedItem as LAGroupCardItem).GetAFCGroupCardItem();
		}
	   
		protected override ref Guid GetManagedID(IGroupCardItem managedItem)
		{
			return ref (managedItem as LAGroupCardItem).GetID();
		}

		protected override unsafe _GUID* GetUnmanagedID(CjmGroupCardItem* unmanagedItem)
		{
			// Group entries are identified by their channel ID field, which is the ID the diffing
			// compares against.
			return &unmanagedItem->m_guidChannels;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Listeners are told the group is going away before the base disposal tears
					// down the collection.
					NotifyExistenceChanged();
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
