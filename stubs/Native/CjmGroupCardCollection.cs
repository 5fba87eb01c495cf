// Stands in for the native host application: the group cards of a setup, an array cell.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell (+24 the flags, +28 the items, +32 the count) of CjmGroupCard.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmGroupCardCollection
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
    [FieldOffset(24)] public uint m_nFlags;
}

internal static unsafe partial class AFCAPICLR
{
    /// <summary>Non-zero when the collection was rebuilt as a whole since the last update.</summary>
    internal static int IsReset(CjmGroupCardCollection* pCollection)
    {
        return (pCollection->m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0 ? 1 : 0;
    }
}
