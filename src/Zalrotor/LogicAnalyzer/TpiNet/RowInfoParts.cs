using System;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe internal partial class RowInfo
    {
        /// <summary>
        /// The native row this wrapper stands for.
        /// </summary>
        protected CjmGridRow* m_pGridRow;

        /// <summary>
        /// Mirrors the cells of a native grid row. The row owns its cell wrappers, and a link cell
        /// keeps them in line with the native cells.
        /// </summary>
        public RowInfo(LASetup pLASetup, CjmGridRow* pGridRow)
        {
            m_pLASetup = pLASetup;
            m_pGridRow = pGridRow;
            m_undoRedo = pLASetup.UndoRedoObject as UndoRedo;
            m_rowID = ManagedInterop.ManagedGuid(&pGridRow->m_TrigGuid);
            m_pUnmanagedCollection = (CjmGridCellArray*)pGridRow->m_pCells;
            m_ownsChildren = true;
            Initialize();
            m_pLinkCell = Module1.NewLinkCell<GridCellsLinkCell>((CafcCell*)m_pUnmanagedCollection, UpdateManaged);
            RegisterTpiChildCell(Module1.GetLinkCellProxy(m_pLinkCell));
        }

        /// <summary>
        /// The native row this wrapper stands for.
        /// </summary>
        public CjmGridRow* GetAfcGridRow()
        {
            return m_pGridRow;
        }

        /// <summary>
        /// The first channel cell of the row with the given hardware name, or null.
        /// </summary>
        public IChannelCell FindChannelByHwName(string pChanHwName)
        {
            if (pChanHwName == null)
                return null;

            int numChannels = m_pManagedCollection.Count;
            for (int chanNum = 0; chanNum < numChannels; chanNum++)
            {
                LAChannelCell pChannelCell = m_pManagedCollection[chanNum] as LAChannelCell;
                if (pChannelCell != null && pChannelCell.HwName == pChanHwName)
                    return pChannelCell;
            }

            return null;
        }

        /// <summary>
        /// The managed channel cell of the row for a native channel cell, or null.
        /// </summary>
        public IChannelCell GetChannelCell(CjmChannelGridCell* pUnmanagedCell)
        {
            return GetManagedItem((CjmGridCell*)pUnmanagedCell) as IChannelCell;
        }

        /// <summary>
        /// Channel cells of the row become channel cell wrappers; the other cells plain grid cells.
        /// </summary>
        protected override IGridCell CreateManagedItem(CjmGridCell* unmanagedItem)
        {
            if (unmanagedItem->m_cell.m_kind == CjmGridCell.KindChannel)
            {
                return new LAChannelCell(m_pLASetup, (CjmChannelGridCell*)unmanagedItem);
            }
            return new GridCell(m_pLASetup, unmanagedItem);
        }
    }
}
