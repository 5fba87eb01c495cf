using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LA
{
    unsafe internal partial class SearchEvent
    {
        /// <summary>
        /// Creates the native event of the type in the clause's native clause, at the index (-1
        /// appends).
        /// </summary>
        protected SearchEvent(SearchClause searchClause, FCEventTypes eventType, int indexOfEvent)
            : base(AFC_STATE_PRIORITY)
        {
            if (searchClause == null)
            {
                throw new System.ArgumentNullException("searchClause");
            }

            m_searchClause = searchClause;
            m_AFCevent = Module1.CcmSearchClauseEx_AddEvent(searchClause.GetAfcSearchClause(), indexOfEvent, eventType);
        }
    }

    unsafe internal partial class GroupEvent
    {
        /// <summary>
        /// Sets what the group must show: the group, the operator, the value(s) in the radix, and
        /// whether case matters (for ASCII values).
        /// </summary>
        internal void SetGroupArgs(IChannelGroup channelGroup, int groupOperator, string value1, string value2, Radix radix, bool matchCase)
        {
            m_pChannelGroup = channelGroup;
            ChannelGroup group = channelGroup as ChannelGroup;
            Module1.CcmFSEventProperties_SetGroup(GetAfcEvent(), group != null ? group.AfcChannelGroup() : null);
            Module1.CcmFSEventProperties_SetOperator(GetAfcEvent(), groupOperator);
            Module1.CcmFSEventProperties_SetValues(GetAfcEvent(), value1, value2, radix, matchCase);
        }

        private static Radix AfcGetAttribRadix(CcmFSEventProperties* pEvent)
        {
            return Module1.CcmFSEventProperties_GetRadix(pEvent);
        }

        private static DataCompare AfcGetAttribCompareState(CcmFSEventProperties* pEvent)
        {
            return Module1.CcmFSEventProperties_GetCompareState(pEvent);
        }

        private static LimitTypes AfcGetAttribLowerLimitUseCase(CcmFSEventProperties* pEvent)
        {
            return Module1.CcmFSEventProperties_GetLowerLimitUseCase(pEvent);
        }

        /// <summary>
        /// A group event can be searched only when it names a group: 1 if so, 0 if not.
        /// </summary>
        public int ValidateViolationData()
        {
            return (m_pChannelGroup != null) ? 1 : 0;
        }

        /// <summary>
        /// The flags are left as they are; 1 when the event names a group, 0 when not.
        /// </summary>
        public int ValidateDataCompare(int* p_bDataCompareEnabled, int* p_bValidDataCompareRange)
        {
            return (m_pChannelGroup != null) ? 1 : 0;
        }
    }

    unsafe internal partial class ChannelEvent
    {
        /// <summary>
        /// Sets the channel and what it must show.
        /// </summary>
        internal void SetChannelArgs(IChannelBit channelBit, int channelOperator)
        {
            m_pChannelBit = channelBit;
            LAChannelBit bit = channelBit as LAChannelBit;
            Module1.CcmFSEventProperties_SetChannel(GetAfcEvent(), bit != null ? bit.AfcChannelBit() : null);
            Module1.CcmFSEventProperties_SetOperator(GetAfcEvent(), channelOperator);
        }

        /// <summary>
        /// A channel event can be searched only when it names a channel: 1 if so, 0 if not.
        /// </summary>
        public int ValidateViolationData()
        {
            return (m_pChannelBit != null) ? 1 : 0;
        }

        /// <summary>
        /// Channel events do not compare data, so the flags are left as they are; 1 when the
        /// event names a channel, 0 when not.
        /// </summary>
        public int ValidateDataCompare(int* p_bDataCompareEnabled, int* p_bValidDataCompareRange)
        {
            return (m_pChannelBit != null) ? 1 : 0;
        }
    }

    unsafe internal partial class SampleEvent
    {
        /// <summary>
        /// Sets the operator and its arguments (one or two; sample counts or durations in
        /// femtoseconds) with the offset type they are taken from.
        /// </summary>
        internal void SetSampleArgs(SampleEventOperator sampleOperator, int nArgs, long arg1, long arg2, int offsetType)
        {
            m_eSampleEventOp = sampleOperator;
            Module1.CcmFSEventProperties_SetOperator(GetAfcEvent(), (int)sampleOperator);
            Module1.CcmFSEventProperties_SetArgs(GetAfcEvent(), nArgs, arg1, arg2, offsetType);
        }
    }

    unsafe internal partial class TimestampEvent
    {
        /// <summary>
        /// Sets the operator and its timestamp(s), in femtoseconds, with the offset type.
        /// </summary>
        internal void SetTimestampArgs(int timestampOperator, int nArgs, long arg1, long arg2, int offsetType)
        {
            Module1.CcmFSEventProperties_SetOperator(GetAfcEvent(), timestampOperator);
            Module1.CcmFSEventProperties_SetArgs(GetAfcEvent(), nArgs, arg1, arg2, offsetType);
        }
    }
}
