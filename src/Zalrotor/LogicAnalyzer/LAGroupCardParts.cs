namespace Zalrotor.LogicAnalyzer
{
    using System;
    using System.Collections.Generic;
    using Zalrotor.LogicAnalyzer.TpiNet;
    using Zalrotor.WinMEF;

    internal partial class LAGroupCard
    {
        // The native group card this proxy stands for.
        protected unsafe CjmGroupCard* m_pAFCGroupCard;

        /// <summary>
        /// Mirrors the items of a native group card, its edits going into the setup's undo context;
        /// each item is coupled with its channel cell in the channel grid. The card owns its items,
        /// a link cell keeps them in line with the native items, and a bridge cell on the card
        /// raises the name, definition and polarity events.
        /// </summary>
        public unsafe LAGroupCard(CjmGroupCard* pGroupCard, LAChannelGrid pChannelGrid, LASetup pLASetup)
        {
            m_pAFCGroupCard = pGroupCard;
            m_pChannelGrid = pChannelGrid;
            m_pLASetup = pLASetup;
            bool initialized = false;
            try
            {
                UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
                m_pAFCUndoContext = pUndoRedo.UndoContext;
                m_groupCardID = AFCAPICLR.ToNETGuid(&pGroupCard->m_id);
                m_pUnmanagedCollection = (CjmGroupCardItemCollection*)pGroupCard->m_pItems;
                m_ownsChildren = true;
                Initialize();
                m_pLinkCell = Module1.NewLinkCell<LinkGroupCardItemList>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
                RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
                m_pUnmanagedCollectionBridgeCell = AddBridgeCell((CafcCell*)pGroupCard);
                if (pGroupCard->m_pThumbnail != 0)
                {
                    m_pThumbNailCell = new SamplerThumbnailCell(pLASetup, (CjmGridCell*)pGroupCard->m_pThumbnail);
                }
                initialized = true;
            }
            finally
            {
                // A half-built card does not keep its cells.
                if (!initialized)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// The native group card this proxy stands for.
        /// </summary>
        public unsafe CjmGroupCard* GetAfcGroupCard()
        {
            return m_pAFCGroupCard;
        }

        /// <summary>
        /// True when the native card may not be changed.
        /// </summary>
        public virtual unsafe bool IsReadOnly
        {
            get
            {
                return ((CafcCell*)m_pAFCGroupCard)->IsReadOnly();
            }
        }

        /// <summary>
        /// The group definition (the channel names, each followed by a comma); setting it writes
        /// the native definition cell under a transaction.
        /// </summary>
        public virtual unsafe string GroupDefinition
        {
            get
            {
                return Module1.CafcCell_GetString((CafcCell*)m_pAFCGroupCard->m_pDefinition);
            }
            set
            {
                OnSetGroupDefinition(value);
            }
        }

        /// <summary>
        /// Takes the given items out of the native card under a transaction; the link cell then
        /// removes their managed items.
        /// </summary>
        public virtual unsafe void Remove(List<IGroupCardItem> items)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("Read only group cannot be modified.");
            }
            Module1.GblSetUndoContext(m_pAFCUndoContext);
            Module1.GblBeginTransaction(0, 0);
            try
            {
                CafcArrayCell* pItems = (CafcArrayCell*)m_pUnmanagedCollection;
                for (int i = 0; i < items.Count; ++i)
                {
                    CjmGroupCardItem* pItem = GetUnmanagedItem(items[i]);
                    for (int index = 0; index < pItems->GetSize(); ++index)
                    {
                        if (pItems->GetAt(index) == pItem)
                        {
                            Module1.CafcArrayCell_RemoveAt(pItems, index);
                            break;
                        }
                    }
                }
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        protected unsafe void OnSetGroupDefinition(string definition)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("Read only group cannot be modified.");
            }
            Module1.GblSetUndoContext(m_pAFCUndoContext);
            Module1.GblBeginTransaction(0, 0);
            try
            {
                Module1.CafcCell_SetString((CafcCell*)m_pAFCGroupCard->m_pDefinition, definition);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
    }
}
