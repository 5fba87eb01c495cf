// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet namespace.
using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public interface IBackgroundTask
    {
        void Abort();
    }

    public interface ITlaPlugInSupport
    {
    }

    public interface ILAMeasurement
    {
    }

    public interface ILDM
    {
        bool AddMeasurement(ILAMeasurement measurement);
        Type[] GetSupportedMeasurements();
        bool RemoveMeasurement(ILAMeasurement measurement);
    }
}
