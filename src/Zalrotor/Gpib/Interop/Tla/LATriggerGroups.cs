/*
 * Keeps a managed observable collection of group cards in step with an unmanaged group card
 * collection, matching items on each side by Guid. TriggerGroupListCell is abstract: subclasses
 * supply how to create a managed item from a native one and how to read native items and IDs on
 * each side. UpdateManaged picks between a full rebuild, a single removal, a single addition, or a
 * combined pass wrapped in BeginReset and EndReset. LATriggerGroups builds LAGroupCard items that
 * share a channel grid and setup, and exposes the collection as GroupCards.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalrotor.Gpib;
using Zalrotor.Gpib.Interop.Tla.Core.ITriggerGroupCard_Interface;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer;
using Zalrotor.WinMEF;


namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace ITriggerGroupCard_Interface
		{
			internal abstract partial class TriggerGroupListCell : TpiProxyCell
			{
				#region Class Members

				/// <summary>
				/// UpdateManaged and NumAddedItems dereference this without a null check, so it
				/// must be set before they are called.
				/// </summary>
				protected unsafe CjmGroupCards* m_pUnmanagedCollection;
				protected ObservableCollection<IGroupCard> m_pManagedCollection;
				protected unsafe CafcLinkCell* m_pLinkCell;
				/// <summary>
				/// When true, Reset disposes the managed items. When false, it only clears them
				/// from the collection.
				/// </summary>
				protected bool m_ownsChildren;

				#endregion

				#region ListCell Overrides

				protected abstract unsafe IGroupCard CreateManagedItem( CjmTriggerGroupCard* unmanagedItem );

				protected abstract unsafe CjmTriggerGroupCard* GetUnmanagedItem( IGroupCard managedItem );

				protected abstract ref System.Guid GetManagedID( IGroupCard managedItem );

				protected abstract unsafe _GUID* GetUnmanagedID( CjmTriggerGroupCard* unmanagedItem );

				#endregion

				#region Methods

				private void DisposeManaged()
				{
					CleanUp();
				}

				public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
				{
				}

				/// <summary>
				/// Picks the cheapest update. If one card was added and none removed, the counts
				/// are 0 and 1, so only UpdateAddedItems runs and no reset is raised. Two
				/// additions, or a mix of additions and removals, take the else branch. So do zero
				/// changes, which runs both passes inside a reset.
				/// </summary>
				public virtual unsafe void UpdateManaged()
				{
					// If everything has changed, just blow everything away.
					if( ( m_pUnmanagedCollection->GetModifiedBitFlags() & 
						JmModified.JmModifiedEverything ) != 0 )
					{
						Reset();
					}
					else
					{
						int RemovedItems = NumRemovedItems();
						int AddedItems = NumAddedItems();
						if( RemovedItems == 1 && AddedItems == 0 )
						{
							UpdateRemovedItems();
						}
						else if( RemovedItems == 0 && AddedItems == 1 )
						{
							UpdateAddedItems();
						}
						else
						{
							// Batches both passes into one reset notification instead of one per
							// change.
							m_pManagedCollection.BeginReset();
							UpdateRemovedItems();
							UpdateAddedItems();
							m_pManagedCollection.EndReset();
						}
					}
				}

				/// <summary>
				/// Linear search that compares native pointers through GetUnmanagedItem. Returns
				/// null when no managed item wraps the pointer.
				/// </summary>
				public unsafe IGroupCard GetManagedItem( CjmTriggerGroupCard* unmanagedItem )
				{
					int count = m_pManagedCollection.Count;
					for( int i = 0 ; i < count ; ++i )
					{
						IGroupCard managedItem = m_pManagedCollection[i];
						if( unmanagedItem == GetUnmanagedItem( managedItem ) )
							return managedItem;
					}
					return null;
				}
				
				protected void Reset()
				{
					//Within this region, do not raise a reset event for every call to Add, Remove and Clear
					m_pManagedCollection.BeginReset();
					if( m_ownsChildren )
					{
						RemoveAndDestroyAll();
					}
					else
						RemoveAll();
					
					// Initialize repopulates the collection after it has been emptied.
					Initialize();
					m_pManagedCollection.EndReset();
				}

				protected void RemoveAll()
				{
					m_pManagedCollection.Clear();
				}

				/// <summary>
				/// Walks from the end so RemoveAt does not shift indexes not yet visited. Each item
				/// is removed before it is disposed, so the collection never holds a disposed item.
				/// </summary>
				protected void RemoveAndDestroyAll()
				{
					m_pManagedCollection.BeginReset();
					for( int i = m_pManagedCollection.Count - 1 ; i >= 0 ; --i )
					{
						IDisposable pItem = m_pManagedCollection[i] as IDisposable;
						m_pManagedCollection.RemoveAt( i );
						if( pItem != null )
							pItem.Dispose();
					}
					m_pManagedCollection.EndReset();
				}

				/// <summary>
				/// Counts managed items whose Guid has no native counterpart. The pass only counts
				/// and changes nothing.
				/// </summary>
				protected int NumRemovedItems()
				{
					// Loop over our managed list and look for items that aren't in the 
					// unmanaged list.
					int numRemoved = 0;
					int count = m_pManagedCollection.Count;
					for( int i = 0 ; i < count ; ++i )
					{
						// Get the managed item.
						IGroupCard managedItem = m_pManagedCollection[i];

						// Get its ID.
						ref System.Guid id = ref GetManagedID( managedItem );
						if( GetUnmanagedItemIndex( ref id ) == -1 )
							++numRemoved;
					}

					return numRemoved;
				}

				/// <summary>
				/// Counts native items whose Guid has no managed counterpart. Each native _GUID is
				/// read by reinterpreting its pointer as System.Guid, which relies on the two
				/// sharing the same 16-byte layout.
				/// </summary>
				protected unsafe int NumAddedItems()
				{
					// Loop over our unmanaged list and look for items that aren't in 
					// the managed list.
					int numAdded = 0;
					int count = (int)m_pUnmanagedCollection->Count();
					for( int i = 0 ; i < count ; ++i )
					{
						// Get the unmanaged item.
						CjmTriggerGroupCard* unmanagedItem = 
							( CjmTriggerGroupCard* )m_pUnmanagedCollection->GetAt( i );

						// Get its ID.
						System.Guid id = *( System.Guid* )GetUnmanagedID( unmanagedItem );
						if( GetManagedItemIndex( ref id ) == -1 )
							++numAdded;
					}
					return numAdded;
				}

				/// <summary>
				/// Walks backward so removals keep earlier indexes valid. Each removed item is
				/// disposed whatever the value of m_ownsChildren.
				/// </summary>
				protected void UpdateRemovedItems()
				{
					// Loop over our managed list and look for items that aren't in the 
					// unmanaged list.
					for( int i = m_pManagedCollection.Count - 1 ; i >=0 ; --i )
					{
						// Get the managed item.
						IGroupCard managedItem = m_pManagedCollection[i];

						// Get its ID.
						ref System.Guid id = ref GetManagedID( managedItem );
						if( GetUnmanagedItemIndex( ref id ) == -1 )
						{
							m_pManagedCollection.RemoveAt( i );
							if( managedItem is IDisposable )
								(managedItem as IDisposable).Dispose();
						}
					}
				}
				
				// Returns -1 if the item with itemID is not found.
				protected int GetManagedItemIndex( ref System.Guid itemID )
				{
					// Linear scan, so NumAddedItems costs native count times managed count
					// comparisons.
					int count = m_pManagedCollection.Count;
					for( int i = 0 ; i < count ; ++i )
					{
						IGroupCard managedItem = m_pManagedCollection[i];
						if( GetManagedID( managedItem ).Equals( itemID ) )
							return i;
					}
					return -1;
				}

				/// <summary>
				/// Same try/finally pattern as the sampler: base.Dispose(true) runs even if CleanUp
				/// throws.
				/// </summary>
				protected override void Dispose( bool disposing )
				{
					if( disposing )
					{
						try
						{
							DisposeManaged();
						}
						finally
						{
							base.Dispose( true );
						}
					}
					else
						base.Dispose( false );
				}

				/// <summary>
				/// Returns the raw native collection pointer.
				/// </summary>
				public unsafe CjmGroupCards* GetUnmanagedCollection()
				{
					return m_pUnmanagedCollection;
				}

				#endregion
			}

			internal partial class LATriggerGroups : TriggerGroupListCell
			{
				#region Class Members

				/// <summary>
				/// Passed into every LAGroupCard that CreateManagedItem builds, and cleared in
				/// CleanUp.
				/// </summary>
				protected LASetup m_pLASetup;
				protected LAChannelGrid m_pChannelGrid;

				#endregion 

				#region Methods

				public virtual ObservableCollection<IGroupCard> GroupCards
				{
					get { return m_pManagedCollection; }
				}

				public unsafe IGroupCard GetManagedGroup( CjmTriggerGroupCard* pUnmanagedGroup )
				{
					return GetManagedItem( pUnmanagedGroup );
				}

				/// <summary>
				/// Drops the shared references before the base cleanup runs.
				/// </summary>
				protected override void CleanUp()
				{
					m_pChannelGrid = null;
					m_pLASetup = null;
					base.CleanUp();
				}

				#endregion

				#region ListCell Overrides

				/// <summary>
				/// Casts the trigger group card pointer to CjmGroupCard* before wrapping it.
				/// </summary>
				protected override unsafe IGroupCard CreateManagedItem( CjmTriggerGroupCard* unmanagedItem )
				{
					return new LAGroupCard( ( CjmGroupCard* )unmanagedItem, m_pChannelGrid, m_pLASetup );
				}

				/// <summary>
				/// Returns the ID by reference from the LAGroupCard. Because of the as-cast, every
				/// item in the collection must be an LAGroupCard.
				/// </summary>
				protected override ref System.Guid GetManagedID( IGroupCard managedItem )
				{
					return ref ( managedItem as LAGroupCard ).GetID();
				}

				#endregion
			}
		}
	}
}
