// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.PlugIn that the bridge names.
using System;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.PlugIn
{
    public interface IPlugInSizeEstimate
    {
        long GetSerializedSize();
    }

    public interface ISaveData
    {
        long GetDataSize();
        System.IO.Stream SavedDataStream { get; set; }
    }
}
