using System;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class SampleClockDefinition
    {
        /// <summary>
        /// Builds the clock event of an expression from its first native event.
        /// An event the native definition leaves undefined gives null, which ends
        /// the expression.
        /// </summary>
        protected unsafe ClockExpressionEvent CreateClockEvent(CjmClockExpressionEvent* pEvent)
        {
            if (pEvent == null || Module1.CjmClockExpressionEvent_IsDefined(pEvent) == 0)
            {
                return null;
            }
            return new ClockExpressionEvent(Module1.CjmClockExpressionEvent_GetChannelName(pEvent),
                Module1.CjmClockExpressionEvent_GetValue(pEvent), true);
        }

        /// <summary>
        /// Builds a qualifier event from a native event after the first one. An
        /// undefined qualifier gives null and is left out of the expression.
        /// </summary>
        protected unsafe ClockExpressionEvent CreateQualEvent(CjmClockExpressionEvent* pEvent)
        {
            if (pEvent == null || Module1.CjmClockExpressionEvent_IsDefined(pEvent) == 0)
            {
                return null;
            }
            return new ClockExpressionEvent(Module1.CjmClockExpressionEvent_GetChannelName(pEvent),
                Module1.CjmClockExpressionEvent_GetValue(pEvent), false);
        }
    }
}
