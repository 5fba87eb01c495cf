// Stands in for the SDK assembly: global setup types that the bridge names.

/// <summary>The state of one sample point of the setup/hold violation sampler.</summary>
public enum SamplePointState
{
    NONE,
    SETUP,
    HOLD,
}
