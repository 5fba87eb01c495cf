// Stands in for the native host application: enumerations of its object model that the bridge reads from cells.

/// <summary>The result of setting a cell's value.</summary>
public enum AfcSetValue
{
    AFC_VALUE_UNCHANGED,
    AFC_VALUE_CHANGED,
    AFC_VALUE_READ_ONLY,
}

/// <summary>The condition of a search clause.</summary>
public enum SearchCond
{
}

/// <summary>How a search event's value is offset from its base.</summary>
public enum FCBaseOffsetType
{
}

/// <summary>The storage mode of an LA module's acquisition memory.</summary>
public enum JmStorageMode
{
}
