using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.Gpib.Interop.Tla.Core.ITriggerGroupCard_Interface;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class LAGroupCardManager
    {
        #region Member Data

        // Align unmanaged group card manager
        protected unsafe CjmGroupCardManager* m_pAFCGroupCardManager;

        #endregion

        /// <summary>
        /// Mirrors the group cards of the setup instrument's group card manager and makes the
        /// async/sync and custom trigger group sets. The manager owns its cards, a link cell keeps
        /// them in line with the native cards, and a bridge cell on the manager raises the
        /// selection and undo/redo events.
        /// </summary>
        public unsafe LAGroupCardManager(LASetup pLASetup, LAChannelGrid pChannelGrid)
        {
            m_pLASetup = pLASetup;
            m_pChannelGrid = pChannelGrid;
            CjmGroupCardManager* pManager = Module1.CjmInstrument_GetGroupCardManager(pLASetup.GetInstrument());
            m_pAFCGroupCardManager = pManager;
            m_pUnmanagedCollection = (CjmGroupCardCollection*)pManager->m_pGroupCards;
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<CjmLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
            m_pGroupCardManagerBridge = AddBridgeCell((CafcCell*)pManager);

            if (pManager->m_pAsyncSyncTrigGroups != 0)
            {
                m_pAsyncSyncTrigGroups = new LATriggerGroups((CjmGroupCards*)pManager->m_pAsyncSyncTrigGroups, pChannelGrid, pLASetup);
            }
            if (pManager->m_pCustomTrigGroups != 0)
            {
                m_pCustomTrigGroups = new LATriggerGroups((CjmGroupCards*)pManager->m_pCustomTrigGroups, pChannelGrid, pLASetup);
            }
        }

        /// <summary>
        /// The native group card manager this proxy stands for.
        /// </summary>
        public unsafe CjmGroupCardManager* GetAfcGroupCardManager()
        {
            return m_pAFCGroupCardManager;
        }

        /// <summary>
        /// Get the ID of an unmanaged group card
        /// </summary>
        protected override unsafe _GUID* GetUnmanagedID(CjmGroupCard* unmanagedItem)
        {
            return &unmanagedItem->m_id;
        }
    }
}
