using System;
using System.Collections.Generic;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    unsafe internal partial class GridCell
    {
        /// <summary>
        /// The native grid cell this wrapper stands for.
        /// </summary>
        public CjmGridCell* GetAfcGridCell()
        {
            return m_pGridCell;
        }
    }

    unsafe internal partial class LAChannelCell
    {
        /// <summary>
        /// Wraps a native channel cell of the grid. A bridge cell watches the channel cell, so a
        /// change to its name reaches NameChanged.
        /// </summary>
        public LAChannelCell(LASetup pLASetup, CjmChannelGridCell* pChannelCell)
            : base(pLASetup, (CjmGridCell*)pChannelCell)
        {
            bool initialized = false;
            try
            {
                m_pChannelGridCellBridge = AddBridgeCell((CafcCell*)pChannelCell);
                m_pInputCells = new List<IGridCell>();
                initialized = true;
            }
            finally
            {
                // A half-built cell does not keep its bridge cell.
                if (!initialized)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// The native channel cell this wrapper stands for.
        /// </summary>
        public CjmChannelGridCell* GetAfcChannelCell()
        {
            return (CjmChannelGridCell*)m_pGridCell;
        }

        /// <summary>
        /// The user name of the channel; setting it writes the native cell under a transaction.
        /// </summary>
        public virtual string Name
        {
            get
            {
                CjmChannelGridCell* pCell = GetAfcChannelCell();
                if (pCell == null)
                    return null;
                return Module1.CafcCell_GetString((CafcCell*)pCell);
            }
            set
            {
                OnSetName(value);
            }
        }

        /// <summary>
        /// The hardware name of the channel, fixed by the probe it belongs to.
        /// </summary>
        public virtual string HwName
        {
            get
            {
                CjmChannelGridCell* pCell = GetAfcChannelCell();
                if (pCell == null || pCell->m_pHwName == 0)
                    return null;
                return new string((sbyte*)pCell->m_pHwName);
            }
        }

        protected void OnSetName(string name)
        {
            CjmChannelGridCell* pCell = GetAfcChannelCell();
            if (pCell == null)
                throw new ObjectDisposedException("LAChannelCell");

            Module1.GblSetUndoContext(m_undoRedo.UndoContext);
            Module1.GblBeginTransaction(0, 0);
            try
            {
                Module1.CafcCell_SetString((CafcCell*)pCell, name);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        public override void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (bridgeCell == m_pChannelGridCellBridge)
            {
                raise_NameChanged(this, null);
            }
        }
    }
}
