// Stands in for the SDK: the Zalrotor.LogicAnalyzer.TpiNet types the bridge's native glue reads.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// Marks an ILAMeasurement class with what it measures: the kind of elements (0 for channel
    /// groups and channels) and how many groups and channels it needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class LAMeasurementAttribute : Attribute
    {
        public int MeasuredElementsType { get; set; }

        public int NoOfChannelGroups { get; set; }

        public int NoOfChannels { get; set; }
    }
}
