using System;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LA
{
	unsafe internal partial class ExternalOscilloscopeChannelGroup
	{
		/// <summary>
		/// Attaches the group to its native scope channel, reads the channel's name, width and
		/// time offset, and watches the channel for later changes.
		/// </summary>
		public void AfcSystemChannelGroup(CxmChannel* pChannel)
		{
			if (m_pGroupBridge != null)
			{
				RemoveBridgeCell(m_pGroupBridge);
				m_pGroupBridge = null;
			}
			m_pGroup = pChannel;
			if (pChannel != null)
			{
				m_pGroupBridge = AddBridgeCell((CafcCell*)pChannel, CxTPIconstants.AFC_STATE_PRIORITY);
			}
			SyncFromChannel();
		}

		public CxmChannel* AfcChannelGroup()
		{
			return m_pGroup;
		}

		public override void Update(CnetmAfcBridgeCell* bridgeCell)
		{
			if (!IsGarbage && bridgeCell != null && bridgeCell == m_pGroupBridge)
			{
				SyncFromChannel();
			}
		}

		/// <summary>
		/// Refreshes the cached name, width and offset from the native channel and raises the
		/// change events for the values that differ.
		/// </summary>
		private void SyncFromChannel()
		{
			CxmChannel* pChannel = m_pGroup;
			if (pChannel == null)
			{
				return;
			}
			string name = Module1.CxmChannel_GetName(pChannel);
			m_numberOfBits = (short)Module1.CxmChannel_GetWidth(pChannel);
			decimal offset = Module1.CxmChannel_GetTimeOffset(pChannel);
			if (name != m_channelGroupName)
			{
				m_channelGroupName = name;
				NetRoot.RaiseEvent(_NameChanged, this, new ObjectEventArgs(this));
			}
			if (offset != m_timeOffset)
			{
				m_timeOffset = offset;
				NetRoot.RaiseEvent(_TimeOffsetChanged, this, new ObjectEventArgs(this));
			}
		}

		/// <summary>
		/// Writes the group name to the native channel under a transaction; the cached name and
		/// NameChanged follow from the channel's change notice.
		/// </summary>
		private void GroupName(string name)
		{
			if (m_pGroup == null)
			{
				throw new InvalidOperationException("The channel group has no scope channel.");
			}
			try
			{
				Module1.GblBeginTransaction(0, 0);
				Module1.CxmChannel_SetName(m_pGroup, name);
			}
			finally
			{
				Module1.GblEndTransaction();
			}
		}

		string IChannelGroup.Name
		{
			get { return m_channelGroupName; }
			set { Name = value; }
		}

		private void Offset(decimal timeOffset)
		{
			if (m_pGroup == null)
			{
				throw new InvalidOperationException("The channel group has no scope channel.");
			}
			try
			{
				Module1.GblBeginTransaction(0, 0);
				Module1.CxmChannel_SetTimeOffset(m_pGroup, timeOffset);
			}
			finally
			{
				Module1.GblEndTransaction();
			}
		}
	}
}
