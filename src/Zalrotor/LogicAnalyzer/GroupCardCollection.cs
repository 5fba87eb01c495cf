using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;
using Zalrotor.Gpib.Interop.Tla.Core.ITriggerGroupCard_Interface;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This class provides the managed interface for a list of 
    /// group cards mirrored from an unmanaged collection.
    /// </summary>
    //////////////////////////////////////////////////////////////////////////////
    internal abstract partial class LAGroupCardCollection : TpiProxyCell
    {
        #region Member Data

        //Align unmanaged collection with proxy
        protected unsafe CjmGroupCardCollection* m_pUnmanagedCollection;

        //Align managed collection with proxy
        protected ObservableCollection<IGroupCard> m_pManagedCollection;

        //Align pointer for link cell
        protected unsafe CjmLinkCell* m_pLinkCell;

        //Align bool indicating if collection owns contents
        protected bool m_ownsChildren;

        #endregion

        /// <summary>
        /// Update the contents of the collection
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {            
        }
        
        /// <summary>
        /// This method updates the state of the managed collection based
        /// on the state of the unmanaged one.
        /// </summary>
        public virtual unsafe void UpdateManaged()
        {
            // A native reset always forces a full rebuild, whatever the add and remove counts are.
            Boolean isReset = AFCAPICLR.IsReset(m_pUnmanagedCollection) != 0;

            if (isReset == true)
            {
                // If the unmanaged list has been reset, rebuild the managed list from scratch
                Reset();
            }
            else
            {
                // Both counts compare GUIDs in each direction, each a nested scan, so the cost
                // grows with the product of the two list sizes.
                int numRemovedItems = NumRemovedItems();
                int numAddedItems = NumAddedItems();

                // A single remove or a single add is applied directly so listeners receive one
                // fine-grained change; any other mix is applied inside one reset block.
                if ((numRemovedItems == 1) && (numAddedItems == 0))
                {
                    // If the unmanaged list had one item removed, remove the item in the managed list
                    UpdateRemovedItems();
                }
                else if ((numRemovedItems == 0) && (numAddedItems == 1))
                {
                    // Add the new item to the managed list
                    UpdateAddedItems();
                }
                else
                {
                    // Otherwise apply all removes and adds within a reset block
                    m_pManagedCollection.BeginReset();

                    // Removals go first so the added-item pass runs against a list that no longer
                    // holds the stale cards.
                    UpdateRemovedItems();
                    UpdateAddedItems();

                    m_pManagedCollection.EndReset();
                }
            }
        }

        /// <summary>
        /// Rebuild the managed collection from the unmanaged one.
        /// </summary>
        protected void Reset()
        {
            // Open up a reset block
            m_pManagedCollection.BeginReset();

            // Child items are disposed only when this collection owns them; otherwise they are
            // just removed.
            if (m_ownsChildren == true)
            {
                RemoveAndDestroyAll();
            }
            else
            {
                RemoveAll();
            }

            // The list is rebuilt inside the open reset block so listeners see a single reset
            // rather than a clear followed by many adds.
            Initialize();

            // Close the reset block
            m_pManagedCollection.EndReset();
        }

        /// <summary>
        /// Remove all items in the managed collection
        /// </summary>
        protected void RemoveAll()
        {
            m_pManagedCollection.Clear();
        }

        /// <summary>
        /// Remove all items in the managed collection, and delete the items
        /// </summary>
        protected void RemoveAndDestroyAll()
        {
            // This nested reset block sits inside the one Reset opens, so BeginReset and EndReset
            // must nest correctly.
            m_pManagedCollection.BeginReset();

            // Walking backwards keeps the unvisited indexes valid as items are removed.
            for (int index = m_pManagedCollection.Count - 1; index >= 0; --index)
            {
                IDisposable iDispose = m_pManagedCollection[index] as IDisposable;
                // The item is removed before it is disposed, so listeners are never shown a
                // disposed item that is still in the list.
                m_pManagedCollection.RemoveAt(index);

                if (iDispose != null)
                {
                    iDispose.Dispose();
                }
            }

            m_pManagedCollection.EndReset();
        }

        /// <summary>
        /// This method returns the number of items removed in the unmanaged 
        /// collection since the last update.
        /// </summary>
        protected Int32 NumRemovedItems()
        {
            Int32 numRemovedItems = 0;

            // Determine how many items have been removed.
            int numGroupCards = m_pManagedCollection.Count;
            for (int index = 0; index < numGroupCards; ++index)
            {
                IGroupCard managedGroup = m_pManagedCollection[index];
                Guid managedGroupGuid = GetManagedID(managedGroup);

                // A managed card counts as removed when its GUID is no longer found in the native
                // collection.
                if (GetUnmanagedItemIndex(ref managedGroupGuid) == -1)
                {
                    numRemovedItems++;
                }
            }

            return numRemovedItems;
        }

        /// <summary>
        /// This method returns the number of items added in the unmanaged 
        /// collection since the last update.
        /// </summary>
        protected unsafe Int32 NumAddedItems()
        {
            Int32 numAddedItems = 0;

            // Determine how many items have been added.
            int numGroupCards = AFCAPICLR.GetCafcArrayCellSize((CafcArrayCell*) m_pUnmanagedCollection);

            for (int pos = 0; pos < numGroupCards; ++pos)
            {
                // Each item in the list is a GroupCard
                CjmGroupCard* pUnmanagedItem = (CjmGroupCard*) AFCAPICLR.GetCafcArrayCellIndex((CafcArrayCell*) m_pUnmanagedCollection, pos);
                
                // The native GUID is converted first so it can be compared with the managed IDs.
                Guid unmanagedGuid = AFCAPICLR.ToNETGuid(GetUnmanagedID(pUnmanagedItem));

                // A native card counts as added when no managed card carries its GUID.
                if (GetManagedItemIndex(ref unmanagedGuid) == -1)
                {
                    numAddedItems++;
                }
            }

            return numAddedItems;
        }

        /// <summary>
        /// This method is called to update the managed collection of items
        /// when it detects items that have been removed in the unmanaged collection.
        /// </summary>
        protected void UpdateRemovedItems()
        {
            // Walking backwards lets RemoveAt run without skipping the next item.
            for (int index = m_pManagedCollection.Count - 1; index >= 0; --index)
            {
                IGroupCard iGroupCard = m_pManagedCollection[index];
                Guid itemID = GetManagedID(iGroupCard);

                if (GetUnmanagedItemIndex(ref itemID) == -1)
                {
                    // Removal before Dispose means observers never see a disposed card still in
                    // the list. As in Reset, only an owned card is disposed.
                    m_pManagedCollection.RemoveAt(index);

                    IDisposable iDispose = iGroupCard as IDisposable;
                    if (m_ownsChildren && iDispose != null)
                    {
                        iDispose.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// This method returns the index to the managed item
        /// with the specified id.
        /// </summary>
        protected int GetManagedItemIndex(ref Guid itemID)
        {
            int numItems = m_pManagedCollection.Count;
            
            for(int i = 0; i < numItems; ++i)
            {
                IGroupCard iCheck = m_pManagedCollection[i];

                // Matching is by GUID, so if two items share an ID, the first one found wins.
                if (GetManagedID(iCheck).Equals(itemID) == true)
                {
                    return i;
                }
            }

            // -1 means no managed item has the ID; callers test for exactly this value.
            return -1;
        }

        /// <summary>
        /// Get the unmanaged collection
        /// </summary>
        /// <returns>pointer to the unmanaged collection</returns>
        public unsafe CjmGroupCardCollection* GetUnmanagedCollection() { return m_pUnmanagedCollection; }

        /// <summary>
        /// This method gets the managed group card given an unmanaged group 
        /// card pointer.
        /// </summary>
        /// <param name="unmanagedItem">unmanaged group card</param>
        /// <returns>managed group card</returns>
		public unsafe IGroupCard GetManagedItem(CjmGroupCard* unmanagedItem)
        {
            int count = m_pManagedCollection.Count;
            for (int index = 0; index < count; ++index)
            {
                IGroupCard managedItem = m_pManagedCollection[index];

                // Matching here is by native pointer identity, not by GUID; null means the pointer
                // has no managed wrapper.
                if (unmanagedItem == GetUnmanagedItem(managedItem))
                {
                    return managedItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Create a managed item given an unmanaged item.
        /// </summary>
        protected abstract unsafe IGroupCard CreateManagedItem(CjmGroupCard *unmanagedItem);

        /// <summary>
        /// Get the unmanaged item from the managed item
        /// </summary>
        protected abstract unsafe CjmGroupCard* GetUnmanagedItem(IGroupCard managedItem);

        /// <summary>
        /// Gets the managed ID from the managed item.
        /// </summary>
        protected abstract ref Guid GetManagedID(IGroupCard managedItem);

        /// <summary>
        /// Gets the unmanaged ID from the unmanaged item.
        /// </summary>
        protected abstract unsafe _GUID* GetUnmanagedID(CjmGroupCard* unmanagedItem);

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying wheter this object is being 
        /// being disposed or finalized</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing == true)
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    // then call our base class's Dispose()
                    base.Dispose(true);
                }
            }
            else
            {
                // then call our base class's Dispose()
                base.Dispose(false);
            }
        }
    }
    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This class provides the managed interface for the group card manager,
    /// which holds the list of group cards.
    /// </summary>
    //////////////////////////////////////////////////////////////////////////////
    internal partial class LAGroupCardManager : LAGroupCardCollection, IGroupCardManager
    {
        #region Member Data

        // Align channel grid
        protected LAChannelGrid m_pChannelGrid;

        // Align managed reference to accessory class
        protected LASetup m_pLASetup;

        // Align unmanaged undo context
        protected unsafe CafcUndoContext* m_pAFCUndoContext;

        // Align async/sync trigger groups
        protected LATriggerGroups m_pAsyncSyncTrigGroups;

        // Custom Trigger groups
        protected LATriggerGroups m_pCustomTrigGroups;

        // Align unmanaged qual group bridge cell
        protected unsafe CnetmAfcBridgeCell* m_pGroupCardManagerBridge;

        // Align events
        protected EventHandler _GroupSelectionChanged;
        protected EventHandler _GroupCollectionUndoRedo;

        #endregion

        /// <summary>
        /// This method updates the state of the managed collection based
        /// on the state of the unmanaged one.
        /// </summary>
        public override unsafe void UpdateManaged()
        {
            // Prime Groups have a limited number of groups to which one can apply the grouping
            // operation. Contrast this with timing groups that can apply the grouping operation
            // on any two groups. When an existing group is removed, and its elements/channels are
            // grouped into a timing group, caching the list of prime groups that are possible creation
            // targets becomes inconsistent with the currently selected group. To prevent this issue,
            // We take the following approach:
            // 1) the list of groups is updated in response to an unmanaged change
            // 2) if any context around Prime groups changes (add/remove of a prime grp, or reset of 
            //    the list), and
            // 3) if the selected group has not yet been enumerated,
            // 4) invalidate the list of prime groups, and allow a new list to be generated when prompted
            // Note: an alternative approach would be to update the list at change time in response to an event that changes the prime
            // list and adding an event for when the selected group has been enumerated, but this method 
            // does not provide for that flexibility, and doesn't have an valid use case to justify additionl 
            // code, here, to differentiate the need of this particular context.         

            LASignalSampler iSampler = m_pLASetup.SignalSampler as LASignalSampler;
            // The reset flag is read before base.UpdateManaged, so it reflects the pending change.
            bool isReset = AFCAPICLR.IsReset(m_pUnmanagedCollection) != 0;         

            if (iSampler != null)
            {
                if (iSampler.IsGroupContext == true)
                {
                    // A reset or any removal while a group context is open can leave that context
                    // pointing at stale groups, so the sampler is told not to show its dialog.
                    if ((isReset == true) || (NumRemovedItems() > 0))
                    {
                        iSampler.CanShowDialog = false;
                    }
                }
            }

            // Every card drops its cached prime group list so it is rebuilt on demand against the
            // updated set of groups.
            int count = m_pManagedCollection.Count;
            for (int index = 0; index < count; ++index)
            {
                // The "as" cast gives null for any card that is not an LAGroupCard, and the next
                // call would then throw.
                LAGroupCard managedItem = m_pManagedCollection[index] as LAGroupCard;
                managedItem.ClearPrimeGroupList();
            }

            base.UpdateManaged();
        }

        /// <summary>
        /// This method updates the bridge cell state when 
        /// bridge cell has been updated.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (bridgeCell == m_pGroupCardManagerBridge)
            {
                // The state is a bit mask: bit 0 signals a selection change and bit 1 an undo or
                // redo, and both can fire in one call.
                UInt32 bridgeCellState = AFCAPICLR.GetBridgeCellState(bridgeCell);
                if ((bridgeCellState & 1u) != 0)
                {
                   raise_GroupSelectionChanged(this, null);

                }
                if ((bridgeCellState & 2u) != 0)
                {
                    raise_GroupCollectionUndoRedo(this, null);
                }
            }
        }

        #region IGroupCardManager Members

        /// <summary>
        /// Property returning the list of group cards.
        /// </summary>
        public virtual ObservableCollection<IGroupCard> GroupCards
        {
            get { return this.m_pManagedCollection; }
        }

        /// <summary>
        /// Returns true if the passed in group is eligible to have prime groups put on it
        /// Eligibility changes over time.
        /// </summary>
        /// <param name="baseGroup">group to be tested for eligibility.</param>
        /// <returns>true if group is eligible to have prime groups.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool CanCreatePrimeGroups(IGroupCard baseGroup)
        {
            // The cast requires every card passed in to be an LAGroupCard and throws otherwise.
            CjmGroupCard* pUnmanagedGroup = ((LAGroupCard) baseGroup).GetAfcGroupCard();

            return AFCAPICLR.CanCreatePrimeGroups(GetAfcGroupCardManager(), pUnmanagedGroup) != 0;
        }

        /// <summary>
        /// This method gets a list of all the group cards that are selected.
        /// </summary>
        public virtual unsafe List<IGroupCard> Selected()
        {
            // Create a list to hold the selected groups
            List<IGroupCard> list = new List<IGroupCard>();

            // Go through the group cards, and add them to the list if they are selected
            int numGroupCards = this.m_pManagedCollection.Count;
            for (int i = 0; i < numGroupCards; ++i)
            {
                LAGroupCard group = this.m_pManagedCollection[i] as LAGroupCard;

                // A card that is not an LAGroupCard stops the whole enumeration with an exception
                // rather than being skipped.
                if (group == null)
                {
                    throw new ArgumentNullException("item", "Group object is null!");
                }

                CjmGroupCard* pAFCGroup = group.GetAfcGroupCard();
                // Cards whose native pointer is already gone are treated as unselected.
                if (pAFCGroup != null)
                {
                    if (AFCAPICLR.IsGroupCardSelected(pAFCGroup) != 0)
                    {
                        list.Add(group);
                    }
                }
            }

            // The list is a new snapshot; later selection changes do not alter it.
            return list;
        }

        /// <summary>
        /// Event to notify selection change in group cards.
        /// </summary>
        public virtual event EventHandler GroupSelectionChanged
        {
            add { _GroupSelectionChanged += value; }
            remove { _GroupSelectionChanged -= value; }
        }

        /// <summary>
        /// This method raises the event GroupSelectionChanged.
        /// </summary>
        public virtual void raise_GroupSelectionChanged(Object sender, EventArgs ea)
        {
            EventHandler ev = _GroupSelectionChanged;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        /// <summary>
        /// Event to notify undo/redo of a group card insert/delete.
        /// </summary>
        public virtual event EventHandler GroupCollectionUndoRedo
        {
            add { _GroupCollectionUndoRedo += value; }
            remove { _GroupCollectionUndoRedo -= value; }
        }

        /// <summary>
        /// This method raises the event GroupCollectionUndoRedo.
        /// </summary>
        public virtual void raise_GroupCollectionUndoRedo(Object sender, EventArgs ea)
        {
            EventHandler ev = _GroupCollectionUndoRedo;
            if (ev != null)
            {
                ev(sender, ea);
            }
        }

        #endregion

        /// <summary>
        /// This method performs cleanup for the managed obejct.
        /// </summary>
        protected override unsafe void CleanUp()
        {
            // Clear the managed objects
            m_pChannelGrid = null;
            m_pLASetup = null;

            m_pAFCUndoContext = null;

            // This manager owns both trigger group sets and disposes them itself.
            if (m_pAsyncSyncTrigGroups != null)
            {
                m_pAsyncSyncTrigGroups.Dispose();
                m_pAsyncSyncTrigGroups = null;
            }
            if (m_pCustomTrigGroups != null)
            {
                m_pCustomTrigGroups.Dispose();
                m_pCustomTrigGroups = null;
            }

            // Remove the bridge cell for UI listeners
            CnetmAfcBridgeCell* pGroupCardManagerBridge = m_pGroupCardManagerBridge;
            if (pGroupCardManagerBridge != null)
            {
                RemoveBridgeCell(pGroupCardManagerBridge);
                m_pGroupCardManagerBridge = null;
            }

            // Clean up via our base class
            base.CleanUp();
        }

        /// <summary>
        /// Create the managed equivalent of the passed in unmanaged item
        /// </summary>
        /// <param name="unmanagedItem">An unmanaged group card item</param>
        /// <returns>A new managed group card item</returns>
        protected override 
        unsafe IGroupCard CreateManagedItem(CjmGroupCard *unmanagedItem)
        {
            return new LAGroupCard(unmanagedItem, m_pChannelGrid, m_pLASetup);
        }

        /// <summary>
        /// Get an unmanaged group card from a managed one
        /// </summary>
        /// <param name="managedItem">The managed group card</param>
        /// <returns>An unmanaged group card item</returns>
        protected override unsafe CjmGroupCard* GetUnmanagedItem(IGroupCard managedItem)
        {
            return ((LAGroupCard)managedItem).GetAfcGroupCard();
        }

        /// <summary>
        /// Get the ID of a managed group card
        /// </summary>
        /// <param name="managedItem">The managed group card</param>
        /// <returns>The ID of the group card</returns>
        protected override ref Guid GetManagedID(IGroupCard managedItem)
        {
            return ref ((LAGroupCard)managedItem).GetID();
        }

        protected void ValidateGroupCardPosition(int position)
        {
            // Count itself is accepted as a position so an insert can go at the end; for example
            // with 3 cards the positions 0 to 3 pass.
            if (position > m_pManagedCollection.Count || position < 0)
            {
                throw new ArgumentOutOfRangeException("pos", "Position is out of range");
            }
        }

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        /// <param name="disposing">value specifying wheter this object is being 
        /// being disposed or finalized</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
           "Microsoft.Design", 
           "CA1063:ImplementIDisposableCorrectly", 
           Justification = "We are using this override to call a locking Update operation prior to disposing..."), 
        MethodImpl(MethodImplOptions.Synchronized)]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // No local CleanUp call is made here, since the base Dispose calls the overridden
            // CleanUp; calling it here as well would run cleanup twice.
            if (disposing == true)
            {
                // then call our base class's Dispose(), which performs the cleanup
                base.Dispose(true);
            }
            else
            {
                // then call our base class's Dispose()
                base.Dispose(false);
            }
        }
    }
}
