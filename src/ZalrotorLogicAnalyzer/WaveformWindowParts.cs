using System;

using Zalrotor.LogicAnalyzer;

namespace ZalrotorLogicAnalyzer
{
    internal partial class WaveformWindow
    {
        #region Construction
        /// <summary>
        /// A waveform window over the system's view; all it offers comes from the data window
        /// extension below it.
        /// </summary>
        public unsafe WaveformWindow(TlaSystem system, CsmDataView* sysDataView)
            : base(system, sysDataView)
        {
        }
        #endregion Construction
    }
}
