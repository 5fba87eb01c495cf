// Stands in for the maker's system-services assembly: the Zalrotor.LogicAnalyzer.NetSystem namespace.
using System;
using System.Diagnostics;

namespace Zalrotor.LogicAnalyzer.NetSystem
{
    /// <summary>The application log: each entry goes to the trace listeners.</summary>
    public static class Log
    {
        public static void LogException(Exception e)
        {
            Trace.WriteLine(e.ToString(), "Exception");
        }
    }
}
