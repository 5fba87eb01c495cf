// Stands in for the native host application: an item (one channel) of an LA group card.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header, whose value is the item's selected state (non-zero when
/// selected); +24 the ID of the channel the item stands for; +40 that channel's grid cell (CjmChannelGridCell*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 44)]
public unsafe struct CjmGroupCardItem
{
    [FieldOffset(0)] internal CafcCell m_state;
    [FieldOffset(24)] public _GUID m_guidChannels;
    [FieldOffset(40)] internal int m_pGridCell;

    /// <summary>The channel grid cell of the channel the item stands for.</summary>
    public CjmChannelGridCell* m_pGrid
    {
        get { return (CjmChannelGridCell*)m_pGridCell; }
    }
}

internal static unsafe partial class AFCAPICLR
{
    internal static int GetGroupCardItemState(CjmGroupCardItem* pItem)
    {
        return (int)Module1.CafcCell_GetValue(&pItem->m_state);
    }
}
