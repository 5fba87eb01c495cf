// Stands in for the native host application: the selection bit of a persistent collection entry.
using System;
using System.Runtime.InteropServices;

internal static class CPersistentCollection
{
    internal const int SelectedBit = 1;

    /// <summary>Non-zero when the flags carry the selected bit.</summary>
    internal static int is_set(int flags)
    {
        return (flags & SelectedBit) != 0 ? 1 : 0;
    }
}
