// Stands in for the native host application: the data-compare settings of its object model.

public unsafe struct CcmCompareData
{
    /// <summary>Where the compare starts in the reference data.</summary>
    public enum ComparePoint
    {
    }
}
