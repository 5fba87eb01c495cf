using System;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// The input channel cells of the channel grid (the channels that feed clocks and qualifiers),
    /// mirrored from the native cell array.
    /// </summary>
    unsafe internal partial class LAInputChannels
        : ChannelCells
    {
        protected LASetup m_pLASetup;

        /// <summary>
        /// Mirrors the native input channel cells. The collection owns its cell wrappers, and a
        /// link cell keeps them in line with the native cells.
        /// </summary>
        public LAInputChannels(LASetup pLASetup, CjmChannelGridCellArray* pInputCells)
        {
            m_pLASetup = pLASetup;
            m_pUnmanagedCollection = pInputCells;
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<ChannelCellsLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
        }

        public virtual ObservableCollection<IChannelCell> Cells
        {
            get
            {
                return m_pManagedCollection;
            }
        }

        protected override void CleanUp()
        {
            m_pLASetup = null;

            base.CleanUp();
        }

        protected override IChannelCell CreateManagedItem(CjmCaptureGridCell* unmanagedItem)
        {
            return new LAChannelCell(m_pLASetup, (CjmChannelGridCell*)unmanagedItem);
        }

        protected override CjmCaptureGridCell* GetUnmanagedItem(IChannelCell managedItem)
        {
            return (CjmCaptureGridCell*)(managedItem as LAChannelCell).GetAfcChannelCell();
        }

        protected override ref Guid GetManagedID(IChannelCell managedItem)
        {
            return ref (managedItem as LAChannelCell).GetID();
        }

        protected override _GUID* GetUnmanagedID(CjmCaptureGridCell* unmanagedItem)
        {
            return &unmanagedItem->__id;
        }
    }
}
