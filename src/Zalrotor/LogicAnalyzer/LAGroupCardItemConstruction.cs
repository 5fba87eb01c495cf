using System;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class LAGroupCardItem
    {
        /// <summary>
        /// Wraps the unmanaged group card item for the given channel cell. The item's ID is the ID
        /// of its channel, and a bridge cell watches the item's state.
        /// </summary>
        public unsafe LAGroupCardItem(CjmGroupCardItem* pAFCItem, IChannelCell pChannelCell)
        {
            m_pAFCItem = pAFCItem;
            m_pChannelCell = pChannelCell;

            bool gotThrough = false;
            try
            {
                m_groupCardItemID = AFCAPICLR.ToNETGuid(&pAFCItem->m_guidChannels);
                m_pBridgeCell = AddBridgeCell((CafcCell*)pAFCItem);
                gotThrough = true;
            }
            finally
            {
                // A half-built item does not keep its bridge cell.
                if (gotThrough == false)
                {
                    base.Dispose(true);
                }
            }
        }
    }
}
