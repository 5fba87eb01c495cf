// Stands in for the SDK assembly: global types that the bridge names.
using System;
using Zalrotor.LogicAnalyzer.Common;

public enum AnalysisStopReason
{
    Completed,
    Error,
    SHVCompleted,
    SHVError,
    SHVUserStopped,
    UserStopped,
}

public enum ClockType
{
    Custom,
}

public enum OptionOrSelectionType
{
    Actual,
    Name,
}
