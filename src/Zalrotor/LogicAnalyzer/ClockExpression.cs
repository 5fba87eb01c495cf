using System;
using System.Collections.Generic;

namespace Zalrotor.LogicAnalyzer
{
    ///////////////////////////////////////////////////////////////////////////
    ///
    /// <summary>
    /// One term of a sample clock definition: a channel and the edge (for the
    /// clock event) or the level (for a qualifier event) it is tested for.
    /// </summary>
    ///
    ///////////////////////////////////////////////////////////////////////////
    internal class ClockExpressionEvent
    {
        #region Member Data

        protected string m_channelName;
        protected int m_value;
        protected bool m_isClockEvent;

        #endregion

        public ClockExpressionEvent(string channelName, int value, bool isClockEvent)
        {
            m_channelName = channelName;
            m_value = value;
            m_isClockEvent = isClockEvent;
        }

        /// <summary>
        /// Name of the channel the event tests.
        /// </summary>
        public virtual string ChannelName
        {
            get { return m_channelName; }
        }

        /// <summary>
        /// The edge of a clock event or the level of a qualifier event, as the
        /// native definition codes it.
        /// </summary>
        public virtual int Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// True for the first event of an expression (the clock edge), false for
        /// the qualifiers that follow it.
        /// </summary>
        public virtual bool IsClockEvent
        {
            get { return m_isClockEvent; }
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    ///
    /// <summary>
    /// One clock expression of a sample clock definition: a clock event
    /// followed by its qualifier events.
    /// </summary>
    ///
    ///////////////////////////////////////////////////////////////////////////
    internal class ClockExpression : IDisposable
    {
        #region Member Data

        protected List<ClockExpressionEvent> m_events;

        #endregion

        public ClockExpression(List<ClockExpressionEvent> events)
        {
            m_events = events;
        }

        /// <summary>
        /// The events of the expression, the clock event first.
        /// </summary>
        public virtual List<ClockExpressionEvent> Events
        {
            get { return m_events; }
        }

        /// <summary>
        /// Drops the events; SampleClockDefinition disposes an expression when it
        /// rebuilds its definition.
        /// </summary>
        public void Dispose()
        {
            if (m_events != null)
            {
                m_events.Clear();
                m_events = null;
            }
        }
    }
}
