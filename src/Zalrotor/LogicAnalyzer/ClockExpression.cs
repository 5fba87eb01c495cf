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
