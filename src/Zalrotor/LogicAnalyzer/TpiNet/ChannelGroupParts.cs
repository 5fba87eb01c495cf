using System;
using System.Collections;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	unsafe internal partial class ChannelGroup
	{
		/// <summary>
		/// The bits of this group, taken from the all-bits list in the group's bit order.
		/// </summary>
		private void BuildChannelBitArrayList()
		{
			m_GroupChannelBits.Clear();
			if (m_pGroup == null)
			{
				return;
			}
			int count = (int)m_pGroup->xSignalInfo.uiNumChans;
			for (short bit = 0; bit < count; bit++)
			{
				LAChannelBit channelBit = GetChannelBit(Module1.GetChannelGroupBit((CcmChannelGroup*)m_pGroup, bit));
				if (channelBit != null)
				{
					m_GroupChannelBits.Add(channelBit);
				}
			}
			SyncFromGroup();
		}

		/// <summary>
		/// Refreshes the cached name and bits-assigned text, raising the events of those that
		/// changed.
		/// </summary>
		private void SyncFromGroup()
		{
			string name = Module1.CjmChannelGroup_GetName(m_pGroup);
			if (name != m_channelGroupName)
			{
				m_channelGroupName = name;
				NetRoot.RaiseEvent(NameChanged, this, new Common.ObjectEventArgs(this));
			}
			string bits = Module1.CjmChannelGroup_GetBitsAssigned(m_pGroup);
			if (bits != m_bitsAssigned)
			{
				m_bitsAssigned = bits;
				NetRoot.RaiseEvent(BitsAssignedChanged, this, new Common.ObjectEventArgs(this));
			}
		}

		public override void Update(CnetmAfcBridgeCell* bridgeCell)
		{
			if (!IsGarbage && bridgeCell != null && bridgeCell == m_pGroupBridge)
			{
				SetChannelBitEvents();
			}
		}

		private void CheckWritable()
		{
			if (IsGarbage || m_pGroup == null)
			{
				throw new InvalidOperationException("Object has been disposed.");
			}
		}

		/// <summary>
		/// Writes the group name to the native group under a transaction; the cache and
		/// NameChanged follow from the group's change notice.
		/// </summary>
		private void SetAfcName(string name)
		{
			CheckWritable();
			try
			{
				Module1.GblBeginTransaction(0, 0);
				Module1.CjmChannelGroup_SetName(m_pGroup, name);
			}
			finally
			{
				Module1.GblEndTransaction();
			}
		}

		public void OnSetBitsAssigned(string bits)
		{
			if (m_readOnlySetup)
			{
				throw new InvalidOperationException("Instrument Setup is Read-only");
			}
			CheckWritable();
			try
			{
				Module1.GblBeginTransaction(0, 0);
				Module1.CjmChannelGroup_SetBitsAssigned(m_pGroup, bits);
			}
			finally
			{
				Module1.GblEndTransaction();
			}
		}

		#region Common.IChannelGroup readers
		string Common.IChannelGroup.Name
		{
			get { return m_channelGroupName; }
			set { Name = value; }
		}

		string Common.IChannelGroup.BitsAssigned
		{
			get { return m_bitsAssigned; }
			set { BitsAssigned = value; }
		}
		#endregion
	}
}
