using System;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class ChannelThresholds
    {
        /// <summary>
        /// The instrument's probe set, which holds the default threshold and the supported range.
        /// </summary>
        protected unsafe void* GetProbeSet()
        {
            return Module1.CjmInstrument_GetProbeSet(m_instr);
        }
    }
}
