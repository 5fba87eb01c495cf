// Stands in for the native host application: a trigger group (the items of its group card) and a trigger channel (known by its ID).
using System.Runtime.InteropServices;

/// <summary>Read as the CjmGroupCardItemCollection of the card: one item per channel, the MSB first.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmTriggerGroup
{
    [FieldOffset(0)] internal CjmGroupCardItemCollection m_items;
}

/// <summary>Read as the channel's ID (a _GUID).</summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public unsafe struct CjmTriggerChannel
{
    [FieldOffset(0)] internal _GUID m_id;
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The channel's bit in the group: the last item is bit 0, the first the MSB; -1 when the group
    /// does not hold the channel.
    /// </summary>
    internal static long GetChannelBitPosition(CjmTriggerGroup* pGroup, CjmTriggerChannel* pChannel)
    {
        CafcArrayCell* items = &pGroup->m_items.m_array;
        int count = items->GetSize();
        for (int i = 0; i < count; i++)
        {
            CjmGroupCardItem* item = (CjmGroupCardItem*)items->GetAt(i);
            if (AFCAPICLR.ToNETGuid(&item->m_guidChannels) == AFCAPICLR.ToNETGuid(&pChannel->m_id))
                return count - 1 - i;
        }
        return -1;
    }
}
