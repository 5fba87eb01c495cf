using Zalrotor.LogicAnalyzer.Common;

internal partial class ScopeAcquisitionData
{
    /// <summary>
    /// The acquisition of a scope instrument: it follows the instrument and is valid while the
    /// instrument reports data that can be processed.
    /// </summary>
    public unsafe ScopeAcquisitionData(CcmInstrument* instrument)
        : this()
    {
        TrackInstrument(instrument);
    }

    /// <summary>A reader of the scope records of the module's instrument.</summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        return AdoptRecordAccess(new ScopeRecordAccess());
    }
}
