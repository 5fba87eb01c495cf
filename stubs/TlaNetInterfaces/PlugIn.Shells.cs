// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.PlugIn that the bridge names.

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
