using System;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe internal partial class LACaptureChannels
    {
        /// <summary>
        /// Mirrors the native capture channel cells. The collection owns its cell wrappers, and a
        /// link cell keeps them in line with the native cells.
        /// </summary>
        public LACaptureChannels(LASetup pLASetup, CjmCaptureChannels* pCaptureChannels)
        {
            m_pLASetup = pLASetup;
            m_pCaptureChannels = pCaptureChannels;
            m_pUnmanagedCollection = pCaptureChannels->GetCells();
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<ChannelCellsLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
        }

        protected override IChannelCell CreateManagedItem(CjmCaptureGridCell* unmanagedItem)
        {
            return new LAChannelCell(m_pLASetup, (CjmChannelGridCell*)unmanagedItem);
        }

        protected override CjmCaptureGridCell* GetUnmanagedItem(IChannelCell managedItem)
        {
            return (CjmCaptureGridCell*)(managedItem as LAChannelCell).GetAfcChannelCell();
        }
    }
}
