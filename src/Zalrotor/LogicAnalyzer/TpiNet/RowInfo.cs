/*
 * Keeps an observable managed list of grid cells in step with an unmanaged grid cell array,
 * matching items on each side by GUID. UpdateManaged rebuilds everything when the unmanaged array
 * flags a change. Otherwise it diffs the two sides, handling a single removal or addition directly
 * and any other mix inside a BeginReset/EndReset bracket. Removed items are disposed only when the
 * collection owns them. RowInfo is one such collection with its own GUID: it maps items through
 * GridCell and can pick channel cells out of its mixed cells by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalrotor.WinMEF;


using ManagedRowInfo = Zalrotor.LogicAnalyzer.TpiNet.IRowInfo;
using ManagedChannelCell = Zalrotor.LogicAnalyzer.TpiNet.IChannelCell;

using ManagedCollection = System.Collections.Generic.List<Zalrotor.LogicAnalyzer.TpiNet.IGridCell>;


namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe abstract internal partial class GridCells
        : TpiProxyCell
    {
        // Unmanaged Object References
        protected CjmGridCellArray* m_pUnmanagedCollection;
        /// <summary>
        /// Managed side of the mirror, exposed by RowInfo.Cells; it may hold channel cells and
        /// other grid cells together.
        /// </summary>
        protected ObservableCollection<IGridCell> m_pManagedCollection;

        /// <summary>
        /// Link cell to the unmanaged side; it is held here but not read by the methods in this
        /// class.
        /// </summary>
        protected GridCellsLinkCell* m_pLinkCell;

        /// <summary>
        /// Governs disposal: Reset disposes existing items only when it is set, and
        /// UpdateRemovedItems disposes removed items only when it is set.
        /// </summary>
        protected bool m_ownsChildren;

        // Class methods
        protected abstract IGridCell CreateManagedItem(CjmGridCell* unmanagedItem);

        /// <summary>
        /// Maps a managed item back to its unmanaged cell; GetManagedItem matches on this pointer.
        /// </summary>
        protected abstract CjmGridCell* GetUnmanagedItem(IGridCell managedItem);
        
        protected abstract ref Guid GetManagedID(IGridCell managedItem);

        protected abstract _GUID* GetUnmanagedID(CjmGridCell* unmanagedItem);

        /// <summary>
        /// Bridge notifications are ignored; syncing happens through UpdateManaged.
        /// </summary>
        public override void Update(CnetmAfcBridgeCell* e)
        {
        }

        public virtual void UpdateManaged()
        {
            // A non-zero changedArray flag replaces the per-item diff with a full rebuild.
            if ((m_pUnmanagedCollection->bitFlags.changedArray) != 0)
            {
                this.Reset();
            }
            else
            {
                int nRemoved = NumRemovedItems();
                int nAdded = NumAddedItems();

                // Example: managed {A,B} against unmanaged {A} gives 1 removed and 0 added, so
                // only the removal pass runs. Against unmanaged {B,C} it gives 1 and 1, which
                // falls to the bracketed branch.
                if (nRemoved == 1 && nAdded == 0)
                {
                    UpdateRemovedItems();
                }
                else if (nRemoved == 0 && nAdded == 1)
                {
                    UpdateAddedItems();
                }
                else
                {
                    // Covers every other mix, including no change at all, with removals applied
                    // before additions.
                    m_pManagedCollection.BeginReset();
                    UpdateRemovedItems();
                    UpdateAddedItems();
                    m_pManagedCollection.EndReset();
                }
            }
        }

        protected void Reset()
        {
            m_pManagedCollection.BeginReset();

            // Ownership decides whether existing items are disposed or just dropped before
            // Initialize runs.
            if (m_ownsChildren)
                RemoveAndDestroyAll();
            else
                RemoveAll();

            Initialize();

            m_pManagedCollection.EndReset();
        }

        protected void RemoveAll()
        {
            m_pManagedCollection.Clear();
        }

        protected void RemoveAndDestroyAll()
        {
            // Items are removed from the end and disposed only after leaving the list, so indexes
            // below i stay valid.
            m_pManagedCollection.BeginReset();

            // Remove and dispose single cell
            for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
            { 
                IDisposable disposableItem = m_pManagedCollection[i] as IDisposable;
                m_pManagedCollection.RemoveAt(i);
                if (disposableItem != null)
                    disposableItem.Dispose();
            }

            m_pManagedCollection.EndReset();
        }

        /// <summary>
        /// Counts managed items whose GUID has no unmanaged match, comparing every managed item
        /// against every unmanaged item.
        /// </summary>
        protected int NumRemovedItems()
        {
            int nRemoved = 0;
            int nItems = m_pManagedCollection.Count;
            for (int item = 0; item < nItems; ++item)
            {
                IGridCell managedItem = m_pManagedCollection[item];
                Guid itemID = GetManagedID(managedItem);
                if (GetUnmanagedItemIndex(ref itemID) == -1)
                    ++nRemoved;
            }
            return nRemoved;
        }

        /// <summary>
        /// Counts unmanaged items, up to NumActualItems, whose GUID has no managed match.
        /// </summary>
        protected int NumAddedItems()
        {
            int nAdded = 0;
            int nItems = CafcArrayCell.get_NumActualItems((CafcArrayCell*)m_pUnmanagedCollection);
            for (int unmanagedItem = 0; unmanagedItem < nItems; ++unmanagedItem)
            {
                CjmGridCell* unmanagedCell = ((CjmGridCell*)CafcArrayCell.get_ItemAt((CafcArrayCell*)m_pUnmanagedCollection, unmanagedItem));
                Guid itemID = ManagedInterop.ManagedGuid(GetUnmanagedID(unmanagedCell));
                if (GetManagedItemIndex(ref itemID) == -1)
                    ++nAdded;
            }
            return nAdded;
        }

        /// <summary>
        /// Backward iteration keeps RemoveAt from skipping the item that shifts down into the
        /// current slot.
        /// </summary>
        protected void UpdateRemovedItems()
        {
            for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
            {
                IGridCell managedItem = m_pManagedCollection[i];
                Guid itemID = GetManagedID(managedItem);
                if (GetUnmanagedItemIndex(ref itemID) == -1)
                {
                    m_pManagedCollection.RemoveAt(i);
                    IDisposable disposableItem = managedItem as IDisposable;
                    // Removed items are disposed only when this collection owns its children;
                    // otherwise they are only dropped from the list.
                    if (m_ownsChildren && disposableItem != null)
                        disposableItem.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Returns the first index with an equal GUID, or -1 when there is none or the list is
        /// empty.
        /// </summary>
        protected int GetManagedItemIndex(ref Guid itemID)
        {
            int itemCount = m_pManagedCollection.Count;
            for (int item = 0; item < itemCount; ++item)
            {
                IGridCell managedItem = m_pManagedCollection[item];
                if (GetManagedID(managedItem).Equals(itemID))
                {
                    return item;
                }
            }
            return -1;
        }

        /// <summary>
        /// CleanUp runs inside try with base disposal in finally, so base disposal happens even if
        /// cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                try
                {
                    CleanUp();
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

        /// <summary>
        /// Compares unmanaged pointers, not GUIDs, and returns null when no managed item wraps the
        /// cell.
        /// </summary>
        public IGridCell GetManagedItem(CjmGridCell* unmanagedItem)
        {
            int itemCount = m_pManagedCollection.Count;
            for (int item = 0; item < itemCount; ++item)
            {
                IGridCell managedItem = m_pManagedCollection[item];
                if (unmanagedItem == GetUnmanagedItem(managedItem))
                {
                    return managedItem;
                }
            }
            return null;
        }

        public CjmGridCellArray* GetUnmanagedCollection()
        {
            return m_pUnmanagedCollection;
        }
    }

    unsafe internal partial class RowInfo
        : GridCells
            ,IRowInfo
    {
        protected LASetup      m_pLASetup;
        protected UndoRedo     m_undoRedo;
        /// <summary>
        /// This row's own identity, separate from the GUIDs of the cells it holds.
        /// </summary>
        protected Guid         m_rowID;

        public ref Guid GetID()
        {
            return ref m_rowID;
        }

        public virtual ObservableCollection<IGridCell> Cells
        {
            get
            {
                return m_pManagedCollection;
            }
        }

        /// <summary>
        /// Skips entries that are not IChannelCell, and returns the first exact, case-sensitive
        /// name match; a null name or no match returns null.
        /// </summary>
        public IChannelCell FindChannelByName(string pChanName)
        {
            if (pChanName == null)
                return null;

            int numChannels = m_pManagedCollection.Count;
            for (int chanNum = 0; chanNum < numChannels; chanNum++)
            {
                IGridCell pChannelCell = m_pManagedCollection[chanNum];
                IChannelCell pChannel = pChannelCell as IChannelCell;
                if (pChannel != null && pChannel.Name == pChanName)
                    return pChannel;
            }

            return null;
        }

        /// <summary>
        /// Drops the setup and undo/redo references, then lets the base class finish its cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            m_pLASetup = null;
            m_undoRedo = null;
            base.CleanUp();
        }

        /// <summary>
        /// Casts with as to GridCell and asks that cell for its unmanaged pointer.
        /// </summary>
        protected override CjmGridCell* GetUnmanagedItem(IGridCell managedItem)
        {
            return (managedItem as GridCell).GetAfcGridCell();
        }

        /// <summary>
        /// Returns a reference to the GUID stored in the GridCell when it was constructed.
        /// </summary>
        protected override ref Guid GetManagedID(IGridCell managedItem)
        {
            return ref (managedItem as GridCell).GetID();
        }

        /// <summary>
        /// Address of the __id field inside the unmanaged cell; it stays usable only while that
        /// cell exists.
        /// </summary>
        protected override _GUID* GetUnmanagedID(CjmGridCell* unmanagedItem)
        {
            return &unmanagedItem->__id;
        }

        /// <summary>
        /// Adds nothing: base.Dispose(true) already calls the overridden CleanUp through
        /// GridCells.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                try
                {
                    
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

}
