// Stands in for the native host application: a group card of an LA setup.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header (its string is the group name, its value the polarity), +24 the
/// card's ID, +40 the trigger description flags (bit 0: selected), +44 the items
/// (CjmGroupCardItemCollection*), +48 the definition cell (its string is the definition), +52 the
/// sampler thumbnail cell (CjmGridCell*, whose value is the sampler diagram type; 0 when the card
/// has none), +56 non-zero when prime groups may be created on the card.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 60)]
public unsafe struct CjmGroupCard
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] public _GUID m_id;
    [FieldOffset(40)] public int m_lTriggerDescFlags;
    [FieldOffset(44)] internal int m_pItems;
    [FieldOffset(48)] internal int m_pDefinition;
    [FieldOffset(52)] internal int m_pThumbnail;
    [FieldOffset(56)] internal int m_bCanHavePrimeGroups;
}

internal static unsafe partial class AFCAPICLR
{
    internal static int IsGroupCardSelected(CjmGroupCard* pGroupCard)
    {
        return CPersistentCollection.is_set(pGroupCard->m_lTriggerDescFlags);
    }
}
