/*
 * Keeps an observable managed list of channel cells in step with an unmanaged array of capture
 * grid cells, matching items on each side by GUID. UpdateManaged is the entry point. When the
 * unmanaged array flags a wholesale change, it rebuilds through Reset. Otherwise it counts managed
 * items whose GUID has vanished and unmanaged items with no managed partner, and handles a lone
 * removal or addition directly. Derived classes supply item creation and the mapping between each
 * side's items and IDs; LACaptureChannels supplies the IDs and exposes the list and a name lookup.
 * Disposal runs CleanUp before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalrotor.WinMEF;
using ManagedCollection = System.Collections.Generic.List<Zalrotor.LogicAnalyzer.TpiNet.IChannelCell>;

namespace Zalrotor.LogicAnalyzer.TpiNet
{

    unsafe abstract internal partial class ChannelCells
        : TpiProxyCell
    {
        // Unmanaged Object References
        protected CjmChannelGridCellArray* m_pUnmanagedCollection;
        /// <summary>
        /// Managed side of the mirror, which Cells exposes; each entry should share its GUID with
        /// one element of m_pUnmanagedCollection.
        /// </summary>
        protected ObservableCollection<IChannelCell>   m_pManagedCollection;


        protected  ChannelCellsLinkCell*               m_pLinkCell;

        /// <summary>
        /// Chosen in Reset: when set, existing managed items are disposed as they are removed;
        /// otherwise they are only dropped from the list.
        /// </summary>
        protected  bool m_ownsChildren;

        // Class methods
        protected abstract IChannelCell CreateManagedItem(CjmCaptureGridCell* unmanagedItem);

        /// <summary>
        /// Maps a managed item back to its unmanaged cell; GetManagedItem matches on the returned
        /// pointer, not on GUIDs.
        /// </summary>
        protected abstract CjmCaptureGridCell* GetUnmanagedItem(IChannelCell managedItem);
        
        /// <summary>
        /// Yields the item's identity by reference; NumRemovedItems, UpdateRemovedItems and
        /// GetManagedItemIndex compare it against unmanaged IDs.
        /// </summary>
        protected abstract ref Guid GetManagedID(IChannelCell managedItem);

        /// <summary>
        /// Returns a pointer to the raw unmanaged GUID; callers convert it with
        /// ManagedInterop.ManagedGuid before comparing.
        /// </summary>
        protected abstract _GUID* GetUnmanagedID(CjmCaptureGridCell* unmanagedItem);

        /// <summary>
        /// Bridge notifications are ignored here; the managed list changes only when UpdateManaged
        /// or Reset is called.
        /// </summary>
        public override void Update(CnetmAfcBridgeCell* e)
        {
        }

        public virtual void UpdateManaged()
        {
            // A non-zero changedArray flag skips the per-item diff entirely and rebuilds the whole
            // managed list.
            if (m_pUnmanagedCollection->bitFlags.changedArray != 0)
            {
                this.Reset();
            }
            else
            {
                int nRemoved = NumRemovedItems();
                int nAdded = NumAddedItems();

                // Example: managed {A,B,C} against unmanaged {A,C} gives nRemoved 1, nAdded 0, so
                // only the removal pass runs. Against unmanaged {A,C,D} it gives 1 and 1, which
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
                    // Any other mix, including 0 and 0, runs both passes between BeginReset and
                    // EndReset, with removals first.
                    m_pManagedCollection.BeginReset();
                    UpdateRemovedItems();
                    UpdateAddedItems();
                    m_pManagedCollection.EndReset();
                }
            }
        }

        public CjmChannelGridCellArray* GetUnmanagedCollection()
        {
            return m_pUnmanagedCollection;
        }

        protected void Reset()
        {
            // The clear and the rebuild sit in one BeginReset/EndReset bracket.
            m_pManagedCollection.BeginReset();

            if (m_ownsChildren)
                RemoveAndDestroyAll();
            else
                RemoveAll();

            // Initialize runs only after the list has been emptied, so it starts from zero items.
            Initialize();

            m_pManagedCollection.EndReset();
        }

        protected void RemoveAll()
        {
            m_pManagedCollection.Clear();
        }

        protected void RemoveAndDestroyAll()
        {
            m_pManagedCollection.BeginReset();

            // Remove and dispose single cell
            for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
            { 
                // Walking from the end keeps lower indexes valid after RemoveAt. Each item is
                // taken out of the list before it is disposed.
                IDisposable disposableItem = m_pManagedCollection[i] as IDisposable;
                m_pManagedCollection.RemoveAt(i);
                if (disposableItem != null)
                    disposableItem.Dispose();
            }

            m_pManagedCollection.EndReset();
        }

        /// <summary>
        /// Counts managed items whose GUID has no unmanaged match; the nested lookup costs managed
        /// count times unmanaged count comparisons.
        /// </summary>
        protected int NumRemovedItems()
        {
            int nRemoved = 0;
            int nItems = m_pManagedCollection.Count;
            for (int item = 0; item < nItems; ++item)
            {
                IChannelCell managedItem = m_pManagedCollection[item];
                Guid itemID = GetManagedID(managedItem);
                if (GetUnmanagedItemIndex(ref itemID) == -1)
                    ++nRemoved;
            }
            return nRemoved;
        }

        /// <summary>
        /// Mirror of NumRemovedItems: counts unmanaged items, up to NumActualItems, whose GUID has
        /// no managed match.
        /// </summary>
        protected int NumAddedItems()
        {
            int nAdded = 0;
            int nItems = CafcArrayCell.get_NumActualItems((CafcArrayCell*)m_pUnmanagedCollection);
            for (int unmanagedItem = 0; unmanagedItem < nItems; ++unmanagedItem)
            {
                CjmCaptureGridCell* unmanagedCell = ((CjmCaptureGridCell*)CafcArrayCell.get_ItemAt((CafcArrayCell*)m_pUnmanagedCollection, unmanagedItem));
                Guid itemID = ManagedInterop.ManagedGuid(GetUnmanagedID(unmanagedCell));
                if (GetManagedItemIndex(ref itemID) == -1)
                    ++nAdded;
            }
            return nAdded;
        }

        protected void UpdateRemovedItems()
        {
            // Iterates backwards so RemoveAt does not shift items still to be visited; every
            // removed item that is IDisposable is disposed.
            for (int i = m_pManagedCollection.Count - 1; i >= 0; --i)
            {
                IChannelCell managedItem = m_pManagedCollection[i];
                Guid itemID = GetManagedID(managedItem);
                if (GetUnmanagedItemIndex(ref itemID) == -1)
                {
                    m_pManagedCollection.RemoveAt(i);
                    IDisposable disposableItem = managedItem as IDisposable;
                    if (disposableItem != null)
                        disposableItem.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Linear search that returns the first index whose GUID equals itemID, or -1 when there is
        /// none, including on an empty list.
        /// </summary>
        protected int GetManagedItemIndex(ref Guid itemID)
        {
            int itemCount = m_pManagedCollection.Count;
            for (int item = 0; item < itemCount; ++item)
            {
                IChannelCell managedItem = m_pManagedCollection[item];
                if (GetManagedID(managedItem).Equals(itemID))
                {
                    return item;
                }
            }
            return -1;
        }

        /// <summary>
        /// CleanUp runs inside try so base disposal still happens if it throws; the finalizer path
        /// (disposing false) skips CleanUp.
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
        /// Matches by pointer identity through GetUnmanagedItem and returns null when no managed
        /// item wraps that cell.
        /// </summary>
        public IChannelCell GetManagedItem(CjmCaptureGridCell* unmanagedItem)
        {
            int itemCount = m_pManagedCollection.Count;
            for (int item = 0; item < itemCount; ++item)
            {
                IChannelCell managedItem = m_pManagedCollection[item];
                if (unmanagedItem == GetUnmanagedItem(managedItem))
                {
                    return managedItem;
                }
            }
            return null;
        }
    }

    unsafe internal partial class LACaptureChannels
        : ChannelCells
    {
        protected CjmCaptureChannels* m_pCaptureChannels;
        protected LASetup             m_pLASetup;

        public virtual ObservableCollection<IChannelCell> Cells
        {
            get
            {
                return m_pManagedCollection;
            }
        }

        /// <summary>
        /// Uses string ==, so the match is exact and case-sensitive. A null name or no match
        /// returns null, null entries are skipped, and the first match wins.
        /// </summary>
        public  IChannelCell FindChannelByName(string pChanName)
        {
            if (pChanName == null)
                return null;

            int numChannels = m_pManagedCollection.Count;
            for (int chanNum = 0; chanNum < numChannels; chanNum++)
            {
                IChannelCell pChannelCell = m_pManagedCollection[chanNum];
                if (pChannelCell != null && pChannelCell.Name == pChanName)
                    return pChannelCell;
            }

            return null;
        }

        /// <summary>
        /// Drops the setup reference, then lets the base class finish its cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            m_pLASetup = null;

            base.CleanUp();
        }
        
        protected override ref Guid GetManagedID(IChannelCell managedItem)
        {
            // Casts with as to LAChannelCell and returns a reference to that cell's stored GUID.
            return ref (managedItem as LAChannelCell).GetID();
        }

        protected override _GUID* GetUnmanagedID(CjmCaptureGridCell* unmanagedItem)
        {
            // Address of the __id field inside the unmanaged item; it is valid only while that
            // item exists.
            return &unmanagedItem->__id;
        }

        /// <summary>
        /// No extra cleanup here: base.Dispose(true) runs ChannelCells.Dispose, which calls the
        /// overridden CleanUp above.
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
