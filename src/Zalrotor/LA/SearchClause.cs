/*
 * Represents one search clause: it holds a list of search events and keeps the AFC pointers of its
 * module search and of its own clause. The constructor caches the module search's AfcModuleSearch
 * pointer when one is given, then runs Initialize with the clause index, and disposes itself if
 * that fails. Every public Create overload forwards to an overload that takes an event index,
 * passing -1, except CreatePacketEvent(int), which passes its own index through.
 * ValidateViolationData and ValidateDataCompare walk the events in list order, ask each group or
 * channel event in turn, and stop at the first one that reports 0.
 */
using System.Collections; 
using System.Windows.Forms; 
using Zalrotor.LogicAnalyzer.TpiNet; 
using Zalrotor.LogicAnalyzer.Common; 
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LA 
{ 
	[System.Runtime.Remoting.Contexts.Synchronization] 
	unsafe internal partial class SearchClause : TpiProxyCell, ISearchClause 
	{ 
		/// <summary>
		/// Holds events of any search event kind; the validation methods act only on GroupEvent and
		/// ChannelEvent entries and skip the rest.
		/// </summary>
		private ArrayList m_searchEvents;
		/// <summary>
		/// Stays a null pointer when the clause is built without a module search.
		/// </summary>
		private CcmModuleSearchEx* m_pAFCmoduleSearch; 
		private ModuleSearch m_moduleSearch; 
		private CcmSearchClauseEx* m_pAFCsearchClause; 

		public SearchClause (int clauseIndex, ModuleSearch moduleSearch) 
		{ 
			m_searchEvents = null; 
			// The clause pointer starts null; GetAfcSearchClause returns whatever it holds at the
			// time of the call.
			m_moduleSearch = moduleSearch; 
			m_pAFCsearchClause = null; 
			bool initializedOK = false; 
			try 
			{ 
				// A null moduleSearch is accepted here, and GetAfcModuleSearch then returns a null
				// pointer.
				if (m_moduleSearch != null) 
				{ 
					m_pAFCmoduleSearch = m_moduleSearch.AfcModuleSearch; 
				} 

				// Initialize runs before initializedOK is set, so an exception from it leaves the
				// flag false and the finally block disposes the clause before the exception
				// propagates.
				Initialize (clauseIndex); 
				initializedOK = true; 
			} 
			finally 
			{ 
				if (!initializedOK) 
				{ 
					Dispose (true); 
				} 
			} 
		} 

		protected override void Dispose (bool disposing) 
		{ 
			if (disposing) 
			{ 
				// Cleanup runs in try so base.Dispose(true) still happens if it throws; the
				// finalizer path reaches only the base.
				try 
				{ 
					UnhookEvents (); 
				} 
				finally 
				{ 
					base.Dispose (true); 
				} 
			} 
			else 
			{ 
				base.Dispose (false); 
			} 
		} 

		private void UnhookEvents () 
		{ 
			CleanUp (); 
		} 

		public ISearchEvent[] SearchEvents 
		{ 
			get 
			{ 
                // Builds a new ISearchEvent array on each call, so callers can't change the list
                // through it; ArrayList.ToArray(Type) throws InvalidCastException if an element
                // isn't an ISearchEvent.
                return m_searchEvents.ToArray(typeof(ISearchEvent)) as ISearchEvent[];
			} 
		} 


		/// <summary>
		/// SearchEvent.GetAfcModuleSearch reaches this pointer through its owning clause.
		/// </summary>
		public CcmModuleSearchEx* GetAfcModuleSearch () 
		{ 
			return m_pAFCmoduleSearch; 
		} 
		public CcmSearchClauseEx* GetAfcSearchClause () 
		{ 
			return m_pAFCsearchClause; 
		} 

        public IAnythingEvent CreateAnythingEvent()
        {
            // Passes -1 as the event index; the group, channel, sample and timestamp overloads
            // below do the same.
            return CreateAnythingEvent( -1 /* indexOfEvent */ );
        }

        public IGroupEvent CreateGroupEvent(
                            IChannelGroup       channelGroup,
                            GroupEventOperator  groupOperator,
                            string              value,
                            GroupRadix          radix,
                            bool                matchCase
                            )
        {
            return CreateGroupEvent(
                           -1 /* indexOfEvent */, 
                           channelGroup,
                           groupOperator,
                           value,
                           radix,
                           matchCase
			               );
        }

        /// <summary>
        /// Takes two values and a radix but, unlike the single-value overload above, no matchCase
        /// flag.
        /// </summary>
        public IGroupEvent CreateGroupEvent(
                            IChannelGroup       channelGroup,
                            GroupEventOperator  groupOperator,
                            string              value1,
                            string              value2,
                            GroupRadix          radix)
        {
            return CreateGroupEvent(
                            -1 /* indexOfEvent */,
                            channelGroup,
                            groupOperator,
                            value1,
                            value2,
                            radix
                            );
        }

        public IGroupEvent CreateGroupEvent(
                            IChannelGroup       channelGroup,
                            GroupEventOperator  groupOperator,
                            string              value,
                            GroupRadix          radix
                            )
        {
            return CreateGroupEvent(
                            -1 /* indexOfEvent */, 
                            channelGroup,
                            groupOperator,
                            value,
                            radix
                            );
        }

        public IGroupEvent CreateGroupEvent(
                            IChannelGroup       channelGroup,
                            GroupEventOperator  groupOperator
                            )
        {
            return CreateGroupEvent(
                            -1 /* indexOfEvent */,
                            channelGroup,
                            groupOperator
                            );
        }

         public IGroupEvent CreateGroupEvent(
                            IChannelGroup       channelGroup
                            )
        {
            return CreateGroupEvent(
                           -1 /* indexOfEvent */,
                           channelGroup
                           );
        }

        public IChannelEvent CreateChannelEvent(
                                IChannelBit         channelBit,
                                ChannelEventOperator    channelOperator
                                )
        {
            return CreateChannelEvent(
                               -1 /* indexOfEvent */,
                               channelBit,
                               channelOperator
                               );
        }

        public IChannelEvent CreateChannelEvent(IChannelBit channelBit)
        {
            return CreateChannelEvent(
                               -1 /* indexOfEvent */,
                               channelBit
                                );
        }

        public ISampleEvent CreateSampleEvent(
                                SampleEventOperator sampleOperator,
                                decimal             timeDurationMin,
                                decimal             timeDurationMax
                                )
        {
            return CreateSampleEvent(
                            -1 /* indexOfEvent */,
                            sampleOperator,
                            timeDurationMin,
                            timeDurationMax
                            );
        }

        public ISampleEvent CreateSampleEvent(
                                SampleEventOperator sampleOperator,
                                decimal             timeDuration
                                )
        {
            return CreateSampleEvent(
                            -1 /* indexOfEvent */,
                            sampleOperator,
                            timeDuration);
        }

        /// <summary>
        /// The sample overloads differ in whether they take one value or a min/max pair and whether
        /// an OffsetTypes is given; each forwards its arguments unchanged after the -1 index.
        /// </summary>
        public ISampleEvent CreateSampleEvent(
                                SampleEventOperator sampleOperator,
                                decimal             sampleMin,
                                decimal             sampleMax,
                                OffsetTypes         offset
                                )
        {
            return CreateSampleEvent(
                            -1,
                            sampleOperator,
                            sampleMin,
                            sampleMax,
                            offset
                            );
        }

        public ISampleEvent CreateSampleEvent(
                                SampleEventOperator sampleOperator,
                                decimal             sample,
                                OffsetTypes         offset
                                )
        {
            return CreateSampleEvent(
                            -1,
                            sampleOperator,
                            sample,
                            offset
                            );
        }

        public ISampleEvent CreateSampleEvent()
        {
            return CreateSampleEvent(
                            -1 /* indexOfEvent */
                           );
        }

        public ITimestampEvent CreateTimestampEvent(
                                    TimestampEventOperator  timestampOperator,
                                    decimal                 timestampMin,
                                    decimal                 timestampMax,
                                    OffsetTypes             offset
                                    )
        {
            return CreateTimestampEvent(
                                -1 /* indexOfEvent */,
                                timestampOperator,
                                timestampMin,
                                timestampMax,
                                offset
                                );
        }

        public ITimestampEvent CreateTimestampEvent(
                                    TimestampEventOperator  timestampOperator,
                                    decimal                 timestamp,
                                    OffsetTypes             offset
                                    )
        {
            return CreateTimestampEvent(
                                -1 /* indexOfEvent */,
                                timestampOperator,
                                timestamp,
                                offset
                                );
        }

        /// <summary>
        /// No-argument form: only the -1 index is forwarded.
        /// </summary>
        public ITimestampEvent CreateTimestampEvent()
        {
            return CreateTimestampEvent(
                            -1 /* indexOfEvent */
                            );
        }

        /// <summary>
        /// Unlike the other Create methods, this overload passes the caller's index to
        /// CreatePacketEventObject instead of -1.
        /// </summary>
        public Zalrotor.LogicAnalyzer.TpiNet.IPacketEvent CreatePacketEvent (int index)
        {
            return CreatePacketEventObject (index);
        }

        public Zalrotor.LogicAnalyzer.TpiNet.IPacketEvent CreatePacketEvent()
        {
            return CreatePacketEventObject(-1);
        }

        /// <summary>
        /// Empty override: a bridge-cell update changes nothing in the clause.
        /// </summary>
        public override void Update (CnetmAfcBridgeCell * bridgeCell) 
		{ 
		} 


        /// <summary>
        /// Function checks the validity of data set for the Search Events.
        /// </summary>
        /// <returns> returns 0 if check not OK, 1 if check OK </returns>
        public int ValidateViolationData()
		{
            // Starts at 1 so a null or empty event list, or one with no group or channel events,
            // counts as valid.
            int returnValue = 1;
            int eventListCount;
            int index;
            GroupEvent groupEv;
            ChannelEvent channelEv;

            // The list is read through a local, and the null check covers a clause whose event
            // list is still null.
            ArrayList eventList = m_searchEvents;
            if (eventList != null)
            {
                // The count is read once before the loop. Each entry is tried as a GroupEvent
                // first and then as a ChannelEvent, and entries of other types leave returnValue
                // unchanged.
                eventListCount = eventList.Count;
                for (index = 0; index < eventListCount; ++index)
                {
                    groupEv = m_searchEvents[index] as GroupEvent;
                    channelEv = m_searchEvents[index] as ChannelEvent;
                    if (groupEv != null)
                    {

                        returnValue = groupEv.ValidateViolationData();

                        // Stops at the first 0. For example, events [anything, group returning 1,
                        // channel returning 0, group] give 0, and the last group is never checked.
                        // Otherwise the result is the value from the last group or channel event
                        // checked.
                        if (returnValue == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (channelEv != null)
                        {
                            returnValue = channelEv.ValidateViolationData();
                            if (returnValue == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Function checks the validity of data compare and data compare range set for the Search Events.
        /// </summary>
        /// <param name="p_bDataCompareEnabled"></param>
        /// <param name="p_bValidDataCompareRange"></param>
        /// <returns> returns 0 if check not OK, 1 if check OK </returns>
        public int ValidateDataCompare(int* p_bDataCompareEnabled, int* p_bValidDataCompareRange)
        {
            // Follows the same walk and early stop as ValidateViolationData. The two pointers are
            // not read here; they are handed unchanged to each group or channel event checked, in
            // list order.
            int returnValue = 1;
            int eventListCount;
            int index;
            GroupEvent groupEv;
            ChannelEvent channelEv;

            ArrayList eventList = m_searchEvents;
            if (eventList != null)
            {
                eventListCount = eventList.Count;
                for (index = 0; index < eventListCount; ++index)
                {
                    groupEv = m_searchEvents[index] as GroupEvent;
                    channelEv = m_searchEvents[index] as ChannelEvent;
                    if (groupEv != null)
                    {

                        returnValue = groupEv.ValidateDataCompare(p_bDataCompareEnabled, p_bValidDataCompareRange);

                        // A 0 from any event ends the walk, so the events after it are never
                        // called with the two pointers.
                        if (returnValue == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (channelEv != null)
                        {
                            returnValue = channelEv.ValidateDataCompare(p_bDataCompareEnabled, p_bValidDataCompareRange);
                            if (returnValue == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

    } 
}
