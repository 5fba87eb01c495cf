using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class LATriggerChannels
    {
        /// <summary>
        ///  Mirrors the native trigger channel cells. The collection owns its cell wrappers, and a
        ///  link cell keeps them in line with the native cells.
        /// </summary>
        public unsafe LATriggerChannels(LASetup pLASetup, CjmTriggerChannelCells* pTriggerChannels)
        {
            m_pLASetup = pLASetup;
            m_pTriggerChannels = pTriggerChannels;
            m_pUnmanagedCollection = pTriggerChannels->GetCells();
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<TriggerChannelsLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
        }

        protected override unsafe IChannelCell CreateManagedItem(CjmTriggerChanGridCell* unmanagedItem)
        {
            return new LAChannelCell(m_pLASetup, (CjmChannelGridCell*)unmanagedItem);
        }

        protected override unsafe CjmTriggerChanGridCell* GetUnmanagedItem(IChannelCell managedItem)
        {
            return (CjmTriggerChanGridCell*)(managedItem as LAChannelCell).GetAfcChannelCell();
        }
    }
}
