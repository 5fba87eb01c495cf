// Stands in for the SDK assembly: the module types of Zalrotor.LogicAnalyzer.TpiNet that the bridge names.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>How an LA module clocks its acquisition.</summary>
    public enum ClockModeValue
    {
        cmInternal,
        cmExternal,
        cmCustom,
    }

    /// <summary>Tells that a repetitive run stopped, and after how many iterations.</summary>
    public class RepetitiveStopEventArgs : EventArgs
    {
        private readonly int m_iterations;

        public RepetitiveStopEventArgs(int iterations)
        {
            m_iterations = iterations;
        }

        public int Iterations
        {
            get { return m_iterations; }
        }
    }

    public delegate void RepetitiveStopHandler(object sender, RepetitiveStopEventArgs e);
}
