/*
 * Holds a search packet's match pattern and the event that feeds that pattern to the search.
 * SearchPacket validates and stores content and mask byte arrays plus symbol channel groups, and
 * raises ContentChanged or SymbolGroupsChanged after each update. PacketEvent keeps one current
 * packet, subscribed through cached delegates, so a content change calls SetAfcPacketContent and a
 * group change calls SetAfcSymbolGroups. Replacing the packet moves those subscriptions to the new
 * packet and raises PacketChanged.
 */
using System;

using Zalrotor.LogicAnalyzer.Common; 
using Zalrotor.LogicAnalyzer.TpiNet;


namespace Zalrotor.LA 
{
	internal partial class SearchPacket : MarshalByRefObject, ISearchPacket
	{
	    protected IStandardDataSource m_dataSource;

        protected byte[] m_content;
        protected byte[] m_mask;

        protected IChannelGroup[] m_symbolGroups;
		protected int m_bitsPerSymbol;

        public IStandardDataSource DataSource
        {
            get{return m_dataSource;}
        }

        public IChannelGroup[] SymbolGroups
        {
            get { return m_symbolGroups; }
        }

        public int BitsPerSymbol
        {
            get { return m_bitsPerSymbol; }
        }

        public byte[] Content
        {
            get { return m_content; }
        }

        public byte[] Mask
        {
            get { return m_mask; }
        }

        public event EventHandler ContentChanged;
	    protected virtual void raise_ContentChanged(object sender, EventArgs e)
	    {
            // With no subscribers the event field is null and nothing is raised.
            if (ContentChanged != null) ContentChanged(sender, e);
	    }
        public event EventHandler SymbolGroupsChanged;
	    protected virtual void raise_SymbolGroupsChanged(object sender, EventArgs e)
	    {
            if (SymbolGroupsChanged != null) SymbolGroupsChanged(sender, e);
	    }

        /// <summary>
        /// Both arrays must be non-null and equal in length, because each mask byte pairs with the
        /// content byte at the same index; for example, 4 content bytes with 3 mask bytes throw
        /// ArgumentException. The arrays are stored by reference, so later edits by the caller
        /// change the packet without raising ContentChanged.
        /// </summary>
        public void SetContent(byte[] content, byte[] mask)
        {
             if (content == null) throw new ArgumentNullException("content");
            if (mask == null) throw new ArgumentNullException("mask");
            if (content.Length != mask.Length) throw new ArgumentException("The content and mask arrays must be the same length.");

            m_content = content;
            m_mask = mask;

            raise_ContentChanged(this, EventArgs.Empty);
        }

        public void SetSymbolGroups(IChannelGroup[] groups, int bitsPerSymbol)
        {
            if (groups == null) throw new ArgumentNullException("groups");
            // Every group must pass AreDataSourceGroups; when it returns false nothing is stored
            // and no event is raised.
            if (!AreDataSourceGroups(groups)) throw new ArgumentException("Not all groups in 'groups' are from the correct data source.");

            m_symbolGroups = groups;
            m_bitsPerSymbol = bitsPerSymbol;

            raise_SymbolGroupsChanged(this, EventArgs.Empty);
        }
    }

    unsafe internal partial class PacketEvent : SearchEvent, IPacketEvent
    {
        #region data
        protected ISearchPacket m_packet;
        protected PacketSidebandDef[] m_sidebandDefs;

        // cached data for convenience.
        protected IStandardDataSource m_dataSource;
        protected LogicOperator m_logicOp;

        // Optimization so that .NET doesn't have to realloc the callback delegate 
        // everytime during the communication.
        protected EventHandler m_contentChangedDelegate;
        /// <summary>
        /// Held in fields so the -= in the Packet setter removes the exact delegate instances that
        /// += added.
        /// </summary>
        protected EventHandler m_groupsChangedDelegate;
        #endregion

        #region ISearchEvent implementation
        public ISearchPacket Packet
        {
            get{return m_packet;}
            set
            {
                // The packet's data source must be the very object this event caches;
                // ReferenceEquals rejects a distinct but equal data source.
                if (value == null) throw new ArgumentNullException();
                if (!object.ReferenceEquals(m_dataSource, value.DataSource)) throw new ArgumentException("Invalid data source for this packet event.");
				ISearchPacket origPacket = m_packet;
                // Unsubscribing the old packet first stops its later changes from reaching this
                // event. Assigning the same packet again unsubscribes and then resubscribes,
                // leaving one subscription per event, and still raises PacketChanged.
                if (origPacket != null)
                {
                    origPacket.ContentChanged -= m_contentChangedDelegate;
                    m_packet.SymbolGroupsChanged -= m_groupsChangedDelegate;
                }

				m_packet = value;
                value.ContentChanged += m_contentChangedDelegate;
                m_packet.SymbolGroupsChanged += m_groupsChangedDelegate;

                // Raised only after the new packet's subscriptions are in place.
                raise_PacketChanged(this, EventArgs.Empty);
            }
        }

        public PacketSidebandDef[] SidebandDefs
        {
            get{return m_sidebandDefs;}
        }

        public event EventHandler PacketChanged;
        protected virtual void raise_PacketChanged(object sender, EventArgs e)
        {
            if (PacketChanged != null) PacketChanged(sender, e);
        }
        public event EventHandler SidebandDefsChanged;
        protected virtual void raise_SidebandDefsChanged(object sender, EventArgs e)
        {
            if (SidebandDefsChanged != null) SidebandDefsChanged(sender, e);
        }

        #endregion

		public override void Update(CnetmAfcBridgeCell * bridgeCell) 
		{ 
		} 

        protected void OnPacketContentChanged(object sender, EventArgs e)
        {
            SetAfcPacketContent();
        }

        protected void OnPacketGroupsChanged(object sender, EventArgs e)
        {
            SetAfcSymbolGroups();
        }

        protected CcmFSEventPacket.SidebandSample SidebandSample(Zalrotor.LogicAnalyzer.Common.SidebandDefLocation sbDefLoc)
        {
            // AFTER_PACKET maps to sampling at the packet end, BEFORE_PACKET to the beginning, and
            // any other location to PACKET_SIDEBAND_SAMPLE_NONE.
            switch (sbDefLoc)
            {
                case SidebandDefLocation.SIDEBAND_DEF_LOCATION_AFTER_PACKET:
                    return CcmFSEventPacket.SidebandSample.PACKET_SIDEBAND_SAMPLE_END;
                case SidebandDefLocation.SIDEBAND_DEF_LOCATION_BEFORE_PACKET:
                    return CcmFSEventPacket.SidebandSample.PACKET_SIDEBAND_SAMPLE_BEGIN;
                default:
                    return CcmFSEventPacket.SidebandSample.PACKET_SIDEBAND_SAMPLE_NONE;
            }
        }
    }
}
