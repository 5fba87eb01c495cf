// Stands in for the SDK assembly: the data-window part of the Zalrotor.LogicAnalyzer.Common namespace.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    /// <summary>A data window of the application (listing, waveform, plug-in window).</summary>
    public interface IDataWindow
    {
    }
}
