namespace Zalrotor.LogicAnalyzer
{
    using System;
    using Zalrotor.LogicAnalyzer.TpiNet;
    using Zalrotor.WinMEF;

    internal partial class LAChannelGrid
    {
        /// <summary>
        /// Mirrors the rows of the native channel grid and makes the capture, input and trigger
        /// channel sets. The grid owns its rows, and a link cell keeps them in line with the
        /// native rows. The native grid is the setup instrument's.
        /// </summary>
        public unsafe LAChannelGrid(LASetup pLASetup)
        {
            m_pLASetup = pLASetup;
            CjmChannelGrid* pGrid = Module1.CjmInstrument_GetChannelGrid(pLASetup.GetInstrument());
            m_pUnmanagedCollection = (CjmGridRowCollection*)pGrid->m_pRows;
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<LinkGridRowList>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));

            if (pGrid->m_pCaptureChannels != 0)
            {
                m_pCaptureChannels = new LACaptureChannels(pLASetup, (CjmCaptureChannels*)pGrid->m_pCaptureChannels);
            }
            if (pGrid->m_pInputChannels != 0)
            {
                m_pInputChannels = new LAInputChannels(pLASetup, (CjmChannelGridCellArray*)pGrid->m_pInputChannels);
            }
            if (pGrid->m_pAsyncSyncTrigChannels != 0)
            {
                m_pAsyncSyncTrigChannels = new LATriggerChannels(pLASetup, (CjmTriggerChannelCells*)pGrid->m_pAsyncSyncTrigChannels);
            }
            if (pGrid->m_pCustomTrigChannels != 0)
            {
                m_pCustomTrigChannels = new LATriggerChannels(pLASetup, (CjmTriggerChannelCells*)pGrid->m_pCustomTrigChannels);
            }
        }

        /// <summary>
        /// The managed channel cell of the grid for a native channel cell, or null when no row
        /// holds it.
        /// </summary>
        public unsafe IChannelCell GetChannelCell(CjmChannelGridCell* pUnmanagedCell)
        {
            for (int i = 0; i < m_pManagedCollection.Count; ++i)
            {
                IChannelCell cell = (m_pManagedCollection[i] as RowInfo).GetChannelCell(pUnmanagedCell);
                if (cell != null)
                {
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// The trigger channel set (async/sync or custom) that holds the native trigger channel
        /// cell, or null.
        /// </summary>
        protected unsafe LATriggerChannels GetTriggerChannels(CjmTriggerChanGridCell* pUnmanagedCell)
        {
            if (m_pAsyncSyncTrigChannels != null && m_pAsyncSyncTrigChannels.GetManagedItem(pUnmanagedCell) != null)
            {
                return m_pAsyncSyncTrigChannels;
            }
            if (m_pCustomTrigChannels != null && m_pCustomTrigChannels.GetManagedItem(pUnmanagedCell) != null)
            {
                return m_pCustomTrigChannels;
            }
            return null;
        }
    }
}
