// Stands in for the native host application: the group card manager of an LA setup.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header (its watchers are told with bit 0 on a selection change and bit 1
/// on an undo or redo of a card insert/delete), +24 the group cards (CjmGroupCardCollection*), +28
/// the async/sync trigger groups and +32 the custom trigger groups (CjmGroupCards*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct CjmGroupCardManager
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pGroupCards;
    [FieldOffset(28)] internal int m_pAsyncSyncTrigGroups;
    [FieldOffset(32)] internal int m_pCustomTrigGroups;
}

internal static unsafe partial class AFCAPICLR
{
    /// <summary>Non-zero when the manager holds the card and prime groups may be created on it.</summary>
    internal static int CanCreatePrimeGroups(CjmGroupCardManager* pManager, CjmGroupCard* pGroupCard)
    {
        CafcArrayCell* pCards = (CafcArrayCell*)pManager->m_pGroupCards;
        for (int i = 0; i < pCards->GetSize(); i++)
        {
            if (pCards->GetAt(i) == pGroupCard)
                return pGroupCard->m_bCanHavePrimeGroups != 0 ? 1 : 0;
        }
        return 0;
    }
}
