// Stands in for the SDK assembly: global types that the bridge names.

public enum AnalysisStopReason
{
    Completed,
    Error,
    SHVCompleted,
    SHVError,
    SHVUserStopped,
    UserStopped,
}

/// <summary>How an LA clock clocks; its clocking-style cell holds the value (the sampling mode's numbering).</summary>
public enum ClockType
{
    Custom = 2,
}

public enum OptionOrSelectionType
{
    Actual,
    Name,
}
