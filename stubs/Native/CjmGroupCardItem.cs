// Stands in for the native host application: an item (one channel) of an LA group card.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header, whose value is the item's selected state (non-zero when
/// selected); +24 the ID of the channel the item stands for.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmGroupCardItem
{
    [FieldOffset(0)] internal CafcCell m_state;
    [FieldOffset(24)] public _GUID m_guidChannels;
}

internal static unsafe partial class AFCAPICLR
{
    internal static int GetGroupCardItemState(CjmGroupCardItem* pItem)
    {
        return (int)Module1.CafcCell_GetValue(&pItem->m_state);
    }
}
