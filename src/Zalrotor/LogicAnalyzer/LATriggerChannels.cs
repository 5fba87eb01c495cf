using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zalrotor.LogicAnalyzer
{
    ///  <exclude />

    /// <summary>
    ///  Abstract class which defines functionality for managing a cell collection. Provides management of .NetLogicAnalyzer.dll model 
    ///    objects to interface with .NetLogicAnalyzerTpi.dll view objects.
    /// </summary>
    internal abstract partial class ProxyCollection : TpiProxyCell
    {
        /// <summary> 
        ///  A pointer to the unmanaged cell collection, for example a CAFC trigger collection. 
        /// </summary>
        protected unsafe CafcColTriggerLineCells* m_pUnmanagedCollection;

        /// <summary> 
        ///  The managed collection. 
        /// </summary>
        protected ObservableCollection<IChannelCell> m_pManagedCollection;

        /// <summary> 
        ///  Associated bridge cell. 
        /// </summary>
        protected unsafe TriggerChannelsLinkCell* m_pLinkCell;

        /// <summary> 
        ///  If true, when the collection is deleted the associated unmanaged items will be deleted. 
        /// </summary>
        protected bool m_ownsChildren = false;

        /// <summary>
        ///  Abstract function to build managed equivalents of an unmanaged collection items. 
        /// </summary>
        /// <param name="unmanagedItem"> CJM trigger.</param>
        /// <returns>  A TpiProxyCell representing a wrapper for a CJM abstraction. </returns>
        protected abstract unsafe IChannelCell CreateManagedItem(CjmTriggerChanGridCell* unmanagedItem);

        /// <summary>
        ///  Abstract function to get the unmanaged item of the specified managed item. 
        /// </summary>
        /// <param name="managedItem"> Managed item.</param>
        /// <returns> The unmanaged cell. </returns>
        protected abstract unsafe CjmTriggerChanGridCell* GetUnmanagedItem(IChannelCell managedItem);

        /// <summary>
        ///  Abstract function to get a managed item's ID.
        /// </summary>
        /// <param name="managedItem"> Managed item.</param>
        /// <returns> The unique CJM ID for the unmanaged cell in the collection. </returns>
        protected abstract ref Guid GetManagedID(IChannelCell managedItem);

        /// <summary>
        ///  Abstract function to get an unmanaged item's ID.
        /// </summary>
        /// <param name="unmanagedItem">CJM trigger.</param>
        /// <returns> The unique CJM ID for the unmanaged cell in the collection. </returns>
        protected abstract unsafe _GUID* GetUnmanagedID(CjmTriggerChanGridCell* unmanagedItem);

        /// <summary>
        ///  Cleans up the collection in preparation for being destroyed. 
        /// </summary>
        private void Destroy()
        {
            CleanUp();
        }

        /// <summary>
        ///  Handles an update of a bridge cell. Does nothing at this level.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* e)
        {
        }

        /// <summary>
        ///  Updates managed collection, can be used to force UI update for SH and HOLD.
        /// </summary>
        public virtual unsafe void UpdateManaged()
        {
            // When flag bit 16 is set on the unmanaged collection, the incremental diff is skipped
            // and the managed list is rebuilt from scratch through Reset.
            if ((m_pUnmanagedCollection->m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0)
            {
                this.Reset();
            }
            else
            {
                int numRemovedItems = 0;
                int numAddedItems = 0;

                //  Count the number of insertions/deletions.
                numRemovedItems = NumRemovedItems();
                // Both counts are taken before any change is made, so the removals done below
                // cannot skew the number of additions.
                numAddedItems = NumAddedItems();

                //  Use some heuristics to update the collection as quickly as possible.
                if (numRemovedItems == 1 && numAddedItems == 0)
                {
                    //  Exactly one item was removed. Just update the removed item.
                    UpdateRemovedItems();
                }
                else if (numRemovedItems == 0 && numAddedItems == 1)
                {
                    //  Exactly one item was added. Just update the new added item.
                    UpdateAddedItems();
                }
                else
                {
                    //  Something more base happened.
                    m_pManagedCollection.BeginReset();

                    // Removals run before additions. UpdateAddedItems then compares against a
                    // managed list that holds only the surviving items.
                    UpdateRemovedItems();
                    UpdateAddedItems();
                    // Begin/EndReset wrap the multi-item path, so views get one reset notification
                    // and not one event per insert or remove.
                    m_pManagedCollection.EndReset();
                }
            }
        }

        /// <summary>
        ///  Retrieves a managed item based on unmanaged one.
        /// </summary>
        /// <param name="unmanagedItem"> CJM trigger.</param>
        /// <returns> The managed wrapper cell. 0 if not found. </returns>
        public unsafe IChannelCell GetManagedItem(CjmTriggerChanGridCell* unmanagedItem)
        {
            // This is a linear search by pointer identity through GetUnmanagedItem. It returns
            // null when the unmanaged cell has no wrapper, including when the list is empty.
            int i, count = m_pManagedCollection.Count;
            for (i = 0; i < count; i++)
            {
                IChannelCell channelCell = m_pManagedCollection[i];
                if (unmanagedItem == this.GetUnmanagedItem(channelCell))
                    return channelCell;
            }
            return null;
        }

        /// <summary>
        ///  Complete removes all items in the current managed collection and re-builds the new one. 
        /// </summary>
        protected void Reset()
        {
            // RemoveAndDestroyAll also calls BeginReset and EndReset, so in the owning case these
            // calls nest inside this pair.
            m_pManagedCollection.BeginReset();

            // Wrappers are disposed only when this collection owns its children. Otherwise they
            // are just dropped from the list.
            if (m_ownsChildren)
                RemoveAndDestroyAll();
            else
                this.RemoveAll();

            // Initialize refills the list from the unmanaged collection before EndReset, so views
            // never observe the empty state in between.
            Initialize();
            m_pManagedCollection.EndReset();
        }

        /// <summary>
        ///  Removes all items from the collection.  
        /// </summary>
        protected void RemoveAll()
        {
            m_pManagedCollection.Clear();
        }

        /// <summary>
        ///  Removes and destroys all cells in the collection.  
        /// </summary>
        protected void RemoveAndDestroyAll()
        {
            m_pManagedCollection.BeginReset();
            // The loop walks backwards so RemoveAt(i) does not shift the indices still to be
            // visited.
            for (int i = m_pManagedCollection.Count - 1; i >= 0; i--)
            {
                IDisposable cell = m_pManagedCollection[i] as IDisposable;
                // Each cell is taken out of the list before it is disposed, so the collection
                // never holds a disposed cell.
                m_pManagedCollection.RemoveAt(i);
                if (cell != null)
                    cell.Dispose();
            }
            m_pManagedCollection.EndReset();
        }

        /// <summary>
        ///  Calculates number of items that have been removed from the unmanaged collection.  
        /// </summary>
        /// <returns> Number of items removed.</returns>
        protected int NumRemovedItems()
        {
            int i;
            int numRemovedItems = 0;
            int count = m_pManagedCollection.Count;
            for (i = 0; i < count; i++)
            {
                IChannelCell lastManagedItem = m_pManagedCollection[i];
                Guid managedID = GetManagedID(lastManagedItem);
                // A managed item counts as removed when its ID is no longer found among the
                // unmanaged items. Matching is by Guid, not by pointer.
                if (GetUnmanagedItemIndex(ref managedID) == -1)
                    numRemovedItems++;
            }
            return numRemovedItems;
        }

        /// <summary>
        ///  Calculates number of items that have been added to the unmanaged collection.  
        /// </summary>
        /// <returns> Number of items added.</returns>
        protected unsafe int NumAddedItems()
        {
            int i;
            int numAddedItems = 0;
            // The trigger collection is read through its array-cell view to get its size and
            // items. GetSize bounds the loop, so an empty collection yields 0.
            int count = ((CafcArrayCell*)m_pUnmanagedCollection)->GetSize();
            for (i = 0; i < count; i++)
            {
                CjmTriggerChanGridCell* unmanagedItem = (CjmTriggerChanGridCell*) (((CafcArrayCell*)m_pUnmanagedCollection)->GetAt(i));
                // The unmanaged _GUID is reinterpreted as a System.Guid so it can be compared with
                // managed IDs. This relies on both having the same 16-byte layout.
                Guid unmanagedID = *(Guid*)GetUnmanagedID(unmanagedItem);
                // An unmanaged item counts as added when no managed wrapper carries its ID. This
                // scan is O(n) per item, so the whole count is O(n²).
                if (GetManagedItemIndex(ref unmanagedID) == -1)
                    numAddedItems++;
            }
            return numAddedItems;
        }

        /// <summary>
        ///  Updates items removed from unmanaged collection. 
        /// </summary>
        protected void UpdateRemovedItems()
        {
            // The loop runs in reverse for the same reason as RemoveAndDestroyAll: removing at i
            // leaves the earlier indices valid.
            for (int i = m_pManagedCollection.Count - 1; i >= 0; i--)
            {
                IChannelCell lastManagedItem = m_pManagedCollection[i];
                Guid managedID = GetManagedID(lastManagedItem);
                if (GetUnmanagedItemIndex(ref managedID) == -1)
                {
                    // The item is detached first and disposed afterwards, so change handlers see a
                    // live item being removed.
                    m_pManagedCollection.RemoveAt(i);

                    IDisposable lastManagedItemDisposable = lastManagedItem as IDisposable;
                    if (lastManagedItemDisposable != null)
                        lastManagedItemDisposable.Dispose();
                }
            }
        }

        /// <summary>
        ///  Returns the index of the ID in the managed collection.
        /// </summary>
        /// <param name="itemID"> GUID for the item.</param>
        /// <returns> Index of the ID. -1 if not found. </returns>
        protected int GetManagedItemIndex(ref Guid itemID)
        {
            int i, count = m_pManagedCollection.Count;
            for (i = 0; i < count; i++)
            {
                IChannelCell managedCell = m_pManagedCollection[i];
                // The first match wins. If two managed items share an ID, only the lower index is
                // ever returned.
                if (this.GetManagedID(managedCell).Equals(itemID))
                    return i;
            }

            return -1;
        }

        /// <summary>
        ///  Override which causes unmanaged resources to be freed, inside the Dispose function.
        /// </summary>
        /// <param name="disposing"> Whether or not to dispose Managed resources.</param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Managed cleanup through Destroy runs only on the disposing path. The finally block
            // makes sure base.Dispose runs even if CleanUp throws.
            if (disposing)
            {
                try
                {
                    Destroy();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #region Debug Functions

        /// <summary>
        ///  Returns a pointer to the associated unmanaged collection. 
        /// </summary>
        /// <returns> The unmanaged CJM cell collection. </returns>
        public unsafe CafcColTriggerLineCells* GetUnmanagedCollection()
        {
            return m_pUnmanagedCollection;
        }
        #endregion Debug Functions
    }

    /// <summary>
    ///  Class which manages a unmanaged CAFC trigger cell collection, and provides the managed equivalent cell collection object 
    ///  for the view layer. All modifications to the managed collection are automatically applied to the underlying unmanaged collection.
    /// </summary>
    internal partial class LATriggerChannels : ProxyCollection
    {
        /// <summary> 
        ///  A pointer to the actual CJM trigger channel cells. 
        /// </summary>
        protected unsafe CjmTriggerChannelCells* m_pTriggerChannels;

        /// <summary>
        /// This reference is cleared in CleanUp, so it is null once the collection has been
        /// disposed.
        /// </summary>
        protected LASetup m_pLASetup;

        #region Constructor and Destructor

        /// <summary>
        ///  Destroys the collection. 
        /// </summary>
        private void Destroy()
        { }

        #endregion Constructor and Destructor

        #region Public Properties and Methods

        /// <summary>
        ///  The trigger channels collection which the trigger settings view interface access. 
        /// </summary>
        public virtual ObservableCollection<IChannelCell> Cells
        {
            get { return m_pManagedCollection; }
        }

        /// <summary>
        ///  Searches for channel in the collection. 
        /// </summary>
        /// <param name="pChanName"> Name of the channel to search for.</param>
        /// <returns> The channel, null if not found.</returns>
        public IChannelCell FindChannelByName(string pChanName)
        {
            // A null name returns null straight away instead of matching cells whose Name is null.
            if (pChanName == null)
                return null;

            int i, size = this.m_pManagedCollection.Count;
            for (i = 0; i < size; i++)
            {
                IChannelCell channel = this.m_pManagedCollection[i];
                // Null entries are skipped. Names are compared with ordinal, case-sensitive string
                // equality, and the first match is returned.
                if ((channel != null) && (channel.Name == pChanName))
                    return channel;
            }

            return null;
        }

        #endregion Public Properties and Methods

        #region Overridden Methods

        /// <summary>
        ///  Cleans up the collection in preparation for being destroyed.
        /// </summary>
        protected override void CleanUp()
        {
            // The setup reference is dropped before base cleanup runs, so the base never reaches
            // the setup through this object.
            this.m_pLASetup = null;
            base.CleanUp();
        }

        /// <summary>
        ///  Gets a managed item's ID.
        /// </summary>
        /// <param name="managedItem"> Managed channel cell.</param>
        /// <returns> The unique CJM ID. </returns>
        protected override ref Guid GetManagedID(IChannelCell managedItem)
        {
            // Every managed item must be an LAChannelCell. Any other IChannelCell makes the "as"
            // cast yield null, and the call then throws NullReferenceException.
            return ref (managedItem as LAChannelCell).GetID();
        }

        /// <summary>
        ///  Gets an unmanaged item's ID.
        /// </summary>
        /// <param name="unmanagedItem"> Unmanaged trigger channel grid cell.</param>
        /// <returns> The unique CJM ID. </returns>
        protected override unsafe _GUID* GetUnmanagedID(CjmTriggerChanGridCell* unmanagedItem)
        {
            // This returns the address of the ID inside the unmanaged cell, so the pointer is only
            // valid while that cell is alive.
            return &unmanagedItem->m_id;
        }

        /// <summary>
        ///  Override which causes unmanaged resources to be freed, inside the Dispose function.
        /// </summary>
        /// <param name="disposing"> Whether or not to dispose Managed resources.</param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // LATriggerChannels.Destroy is private and separate from
                    // ProxyCollection.Destroy. The base's own Destroy still runs when base.Dispose
                    // is reached.
                    Destroy();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
        #endregion Overridden Methods
    }
}
