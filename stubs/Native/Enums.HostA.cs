// Stands in for the native host application: the enums of its trigger and acquisition model that Module1 converts.

public enum JmStartStopStore
{
}

public enum JmTrigActionStatus
{
}

public enum JtmClauseType
{
}

/// <summary>The series of a logic-analyzer module, kept in the config's byte cell.</summary>
public enum LASeries : byte
{
}

/// <summary>
/// The kind of an instrument of the system model (its SM_INSTRUMENT_TYPE field); 0 is a field
/// never set.
/// </summary>
public enum SmInstrument
{
    smiLA = 1,
    smiDSO,
    smiExternalOscilloscope,
}
