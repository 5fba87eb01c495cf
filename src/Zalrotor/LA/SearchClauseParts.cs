/*
 * Builds one clause of a module search and the events inside it. Each event is constructed with
 * its index and added to the clause's list at that same index, so the managed list follows the
 * native order. Only then are its arguments set. Time arguments are converted from seconds to
 * femtoseconds before they go to the native side, while sample numbers are passed as whole
 * numbers.
 */
using System.Collections;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LA
{
	unsafe internal partial class SearchClause
	{
		/// <summary>
		/// Creates the native clause in the module search at the index (-1 appends).
		/// </summary>
		private void Initialize (int clauseIndex)
		{
			// The event list is created here, and CleanUp does nothing while this list is null.
			m_searchEvents = new ArrayList ();
			m_pAFCsearchClause = Module1.CcmModuleSearchEx_AddClause (m_pAFCmoduleSearch, clauseIndex);
		}

		/// <summary>
		/// Disposes the clause's events; the native clause goes with its module search.
		/// </summary>
		public void CleanUp ()
		{
			if (m_searchEvents != null)
			{
				// Events that are not IDisposable are left as they are, and the list is emptied
				// either way.
				foreach (object item in m_searchEvents)
				{
					System.IDisposable ev = item as System.IDisposable;
					if (ev != null)
					{
						ev.Dispose ();
					}
				}
				m_searchEvents.Clear ();
			}
		}

		public ModuleSearch GetModuleSearch ()
		{
			return m_moduleSearch;
		}

		/// <summary>
		/// Sets the clause's test condition and its arguments (times, in femtoseconds natively).
		/// </summary>
		internal void SetTestCondition (SearchClauseTestCondition condition, int nArgs, decimal arg1, decimal arg2)
		{
			// Both arguments are converted whatever nArgs is.
			Module1.CcmSearchClauseEx_SetCondition (m_pAFCsearchClause, (int)condition, nArgs,
				Module1.Seconds_ToFemtoseconds (arg1), Module1.Seconds_ToFemtoseconds (arg2));
		}

		#region Event creation by index
		/// <summary>
		/// Keeps the event at the index of the clause's list (-1 or past the end appends), where
		/// the native event was placed too.
		/// </summary>
		private T AddEvent<T> (int indexOfEvent, T searchEvent) where T : SearchEvent
		{
			// With 2 events, index 5 or -1 appends at position 2, and index 2 appends too. Index 1
			// inserts and moves the old second event to position 2.
			if (indexOfEvent < 0 || indexOfEvent > m_searchEvents.Count)
			{
				m_searchEvents.Add (searchEvent);
			}
			else
			{
				m_searchEvents.Insert (indexOfEvent, searchEvent);
			}
			return searchEvent;
		}

		private static Radix ToAfcRadix (GroupRadix radix)
		{
			// Maps the six radices one to one, and any other value throws ArgumentException. The
			// group creators call this before AddEvent, so an unsupported radix leaves the event
			// list unchanged.
			switch (radix)
			{
				case GroupRadix.GROUPRADIX_BINARY: return Radix.BINARY_RADIX;
				case GroupRadix.GROUPRADIX_OCTAL: return Radix.OCTAL_RADIX;
				case GroupRadix.GROUPRADIX_HEX: return Radix.HEX_RADIX;
				case GroupRadix.GROUPRADIX_DECIMAL: return Radix.DECIMAL_RADIX;
				case GroupRadix.GROUPRADIX_ASCII: return Radix.ASCII_RADIX;
				case GroupRadix.GROUPRADIX_SYMBOL: return Radix.SYMBOL_RADIX;
				default:
					throw new System.ArgumentException ("The radix is not supported in a search.", "radix");
			}
		}

		private IAnythingEvent CreateAnythingEvent (int indexOfEvent)
		{
			return AddEvent (indexOfEvent, new AnythingEvent (indexOfEvent, this));
		}

		private IGroupEvent CreateGroupEvent (int indexOfEvent, IChannelGroup channelGroup, GroupEventOperator groupOperator,
			string value, GroupRadix radix, bool matchCase)
		{
			Radix afcRadix = ToAfcRadix (radix);
			GroupEvent ev = AddEvent (indexOfEvent, new GroupEvent (indexOfEvent, this));
			// The single-value form passes no second value and keeps matchCase as given.
			ev.SetGroupArgs (channelGroup, (int)groupOperator, value, null, afcRadix, matchCase);
			return ev;
		}

		private IGroupEvent CreateGroupEvent (int indexOfEvent, IChannelGroup channelGroup, GroupEventOperator groupOperator,
			string value1, string value2, GroupRadix radix)
		{
			Radix afcRadix = ToAfcRadix (radix);
			GroupEvent ev = AddEvent (indexOfEvent, new GroupEvent (indexOfEvent, this));
			// A range uses both values and never matches case.
			ev.SetGroupArgs (channelGroup, (int)groupOperator, value1, value2, afcRadix, false);
			return ev;
		}

		private IGroupEvent CreateGroupEvent (int indexOfEvent, IChannelGroup channelGroup, GroupEventOperator groupOperator,
			string value, GroupRadix radix)
		{
			// Forwards with matchCase false.
			return CreateGroupEvent (indexOfEvent, channelGroup, groupOperator, value, radix, false);
		}

		private IGroupEvent CreateGroupEvent (int indexOfEvent, IChannelGroup channelGroup, GroupEventOperator groupOperator)
		{
			GroupEvent ev = AddEvent (indexOfEvent, new GroupEvent (indexOfEvent, this));
			// With no value given, the native event gets null values and the hex radix.
			ev.SetGroupArgs (channelGroup, (int)groupOperator, null, null, Radix.HEX_RADIX, false);
			return ev;
		}

		private IGroupEvent CreateGroupEvent (int indexOfEvent, IChannelGroup channelGroup)
		{
			// Uses operator 0, the enum's zero value; the channel overload below does the same.
			return CreateGroupEvent (indexOfEvent, channelGroup, (GroupEventOperator)0);
		}

		private IChannelEvent CreateChannelEvent (int indexOfEvent, IChannelBit channelBit, ChannelEventOperator channelOperator)
		{
			ChannelEvent ev = AddEvent (indexOfEvent, new ChannelEvent (indexOfEvent, this));
			ev.SetChannelArgs (channelBit, (int)channelOperator);
			return ev;
		}

		private IChannelEvent CreateChannelEvent (int indexOfEvent, IChannelBit channelBit)
		{
			return CreateChannelEvent (indexOfEvent, channelBit, (ChannelEventOperator)0);
		}

		private ISampleEvent CreateSampleEvent (int indexOfEvent, SampleEventOperator sampleOperator,
			decimal timeDurationMin, decimal timeDurationMax)
		{
			SampleEvent ev = AddEvent (indexOfEvent, new SampleEvent (indexOfEvent, this));
			// Two time bounds in seconds, converted to femtoseconds, with an offset argument of 0.
			ev.SetSampleArgs (sampleOperator, 2, Module1.Seconds_ToFemtoseconds (timeDurationMin),
				Module1.Seconds_ToFemtoseconds (timeDurationMax), 0);
			return ev;
		}

		private ISampleEvent CreateSampleEvent (int indexOfEvent, SampleEventOperator sampleOperator, decimal timeDuration)
		{
			SampleEvent ev = AddEvent (indexOfEvent, new SampleEvent (indexOfEvent, this));
			// One duration, so the argument count is 1 and the second bound is 0.
			ev.SetSampleArgs (sampleOperator, 1, Module1.Seconds_ToFemtoseconds (timeDuration), 0, 0);
			return ev;
		}

		private ISampleEvent CreateSampleEvent (int indexOfEvent, SampleEventOperator sampleOperator,
			decimal sampleMin, decimal sampleMax, OffsetTypes offset)
		{
			SampleEvent ev = AddEvent (indexOfEvent, new SampleEvent (indexOfEvent, this));
			// Sample numbers are not times. decimal.ToInt64 drops the fraction toward zero, so
			// 10.9 becomes 10, and a value outside the long range throws OverflowException.
			ev.SetSampleArgs (sampleOperator, 2, decimal.ToInt64 (sampleMin), decimal.ToInt64 (sampleMax), (int)offset);
			return ev;
		}

		private ISampleEvent CreateSampleEvent (int indexOfEvent, SampleEventOperator sampleOperator,
			decimal sample, OffsetTypes offset)
		{
			SampleEvent ev = AddEvent (indexOfEvent, new SampleEvent (indexOfEvent, this));
			// One sample number with its offset type, and a second bound of 0.
			ev.SetSampleArgs (sampleOperator, 1, decimal.ToInt64 (sample), 0, (int)offset);
			return ev;
		}

		private ISampleEvent CreateSampleEvent (int indexOfEvent)
		{
			// Added with no SetSampleArgs call; the timestamp and packet creators below do the
			// same for their own kinds.
			return AddEvent (indexOfEvent, new SampleEvent (indexOfEvent, this));
		}

		private ITimestampEvent CreateTimestampEvent (int indexOfEvent, TimestampEventOperator timestampOperator,
			decimal timestampMin, decimal timestampMax, OffsetTypes offset)
		{
			TimestampEvent ev = AddEvent (indexOfEvent, new TimestampEvent (indexOfEvent, this));
			// Timestamps, unlike sample numbers, are converted from seconds to femtoseconds.
			ev.SetTimestampArgs ((int)timestampOperator, 2, Module1.Seconds_ToFemtoseconds (timestampMin),
				Module1.Seconds_ToFemtoseconds (timestampMax), (int)offset);
			return ev;
		}

		private ITimestampEvent CreateTimestampEvent (int indexOfEvent, TimestampEventOperator timestampOperator,
			decimal timestamp, OffsetTypes offset)
		{
			TimestampEvent ev = AddEvent (indexOfEvent, new TimestampEvent (indexOfEvent, this));
			ev.SetTimestampArgs ((int)timestampOperator, 1, Module1.Seconds_ToFemtoseconds (timestamp), 0, (int)offset);
			return ev;
		}

		private ITimestampEvent CreateTimestampEvent (int indexOfEvent)
		{
			return AddEvent (indexOfEvent, new TimestampEvent (indexOfEvent, this));
		}

		private Zalrotor.LogicAnalyzer.TpiNet.IPacketEvent CreatePacketEventObject (int indexOfEvent)
		{
			return AddEvent (indexOfEvent, new PacketEvent (indexOfEvent, this));
		}
		#endregion Event creation by index
	}
}
