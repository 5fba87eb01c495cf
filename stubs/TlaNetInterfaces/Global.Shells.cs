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

public enum ClockType
{
    Custom,
}

public enum OptionOrSelectionType
{
    Actual,
    Name,
}
