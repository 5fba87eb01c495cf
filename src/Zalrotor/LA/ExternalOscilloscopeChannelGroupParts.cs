/*
 * Writes a channel group's name and time offset to its native scope channel. Each write runs
 * inside a global transaction that is closed even if the write throws.
 */
using System;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LA
{
	unsafe internal partial class ExternalOscilloscopeChannelGroup
	{
		/// <summary>
		/// Writes the group name to the native channel under a transaction.
		/// </summary>
		private void SetAfcName(string name)
		{
			// Without a native group there is nothing to write, so the call fails before a
			// transaction is opened.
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
				// Runs after a throwing write as well, so the transaction opened above is always
				// closed.
				Module1.GblEndTransaction();
			}
		}

		string IChannelGroup.Name
		{
			// The getter returns the cached m_channelGroupName, while the setter goes through the
			// class's own Name property.
			get { return m_channelGroupName; }
			set { Name = value; }
		}

		private void SetAfcTimeOffset(decimal timeOffset)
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
