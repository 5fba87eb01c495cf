// Stands in for the native host application: the repetitive-save settings of a run.

public unsafe struct CsmRepetitiveSave
{
    /// <summary>Which records a repetitive save writes.</summary>
    public enum SaveType
    {
        currentRecord,
        allRecords,
        firstRecord,
        recordSelection,
        recordSelectAll,
    }
}
