using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LA
{
	internal partial class SearchPacket
	{
        /// <summary>
        /// Whether every group belongs to the packet's data source (is one of its channel
        /// grouping's groups).
        /// </summary>
        protected bool AreDataSourceGroups(IChannelGroup[] groups)
        {
            if (m_dataSource == null)
            {
                return false;
            }
            ChannelGrouping grouping = m_dataSource.GetChannelGroupingObject() as ChannelGrouping;
            if (grouping == null)
            {
                return false;
            }
            ArrayList sourceGroups = grouping.Groups;
            foreach (IChannelGroup group in groups)
            {
                if (group == null || !sourceGroups.Contains(group))
                {
                    return false;
                }
            }
            return true;
        }
    }

    unsafe internal partial class PacketEvent
    {
        /// <summary>
        /// A packet event of the clause's module; a packet given later must come from the same data
        /// source.
        /// </summary>
        public PacketEvent(int indexOfEvent, SearchClause searchClause)
            : base(searchClause, FCEventTypes.PACKET_EVENT, indexOfEvent)
        {
            m_dataSource = searchClause.GetModuleSearch().GetModule() as IStandardDataSource;
            m_sidebandDefs = new PacketSidebandDef[0];
            m_contentChangedDelegate = new EventHandler(OnPacketContentChanged);
            m_groupsChangedDelegate = new EventHandler(OnPacketGroupsChanged);
        }

        /// <summary>
        /// Copies the packet's content and mask to the native event.
        /// </summary>
        protected void SetAfcPacketContent()
        {
            if (m_packet != null)
            {
                Module1.CcmFSEventProperties_SetPacketContent(GetAfcEvent(), m_packet.Content, m_packet.Mask);
            }
        }

        /// <summary>
        /// Copies the packet's symbol layout to the native event.
        /// </summary>
        protected void SetAfcSymbolGroups()
        {
            if (m_packet != null)
            {
                IChannelGroup[] groups = m_packet.SymbolGroups;
                Module1.CcmFSEventProperties_SetPacketSymbols(GetAfcEvent(), (groups != null) ? groups.Length : 0, m_packet.BitsPerSymbol);
            }
        }
    }
}
