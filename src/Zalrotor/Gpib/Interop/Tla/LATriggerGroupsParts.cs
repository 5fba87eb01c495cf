using System;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace ITriggerGroupCard_Interface
		{
			internal partial class LATriggerGroups
			{
				/// <summary>
				/// Mirrors the native trigger group cards. The set owns its cards, and a link cell
				/// keeps them in line with the native cards.
				/// </summary>
				public unsafe LATriggerGroups( CjmGroupCards* pGroupCards, LAChannelGrid pChannelGrid, LASetup pLASetup )
				{
					m_pLASetup = pLASetup;
					m_pChannelGrid = pChannelGrid;
					m_pUnmanagedCollection = pGroupCards;
					m_ownsChildren = true;
					Initialize();
					m_pLinkCell = Module1.NewLinkCell<CafcLinkCell>( ( CafcCell* )pGroupCards, UpdateManaged );
					RegisterTpiChildCell( Module1.GetLinkCellProxy( m_pLinkCell ) );
				}

				protected override unsafe CjmTriggerGroupCard* GetUnmanagedItem( IGroupCard managedItem )
				{
					return ( CjmTriggerGroupCard* )( managedItem as LAGroupCard ).GetAfcGroupCard();
				}

				protected override unsafe _GUID* GetUnmanagedID( CjmTriggerGroupCard* unmanagedItem )
				{
					return &unmanagedItem->m_id;
				}
			}
		}
	}
}
