// Stands in for the native host application: a channel group of an LA instrument.
using System.Runtime.InteropServices;

/// <summary>The signal information of a group: how many channels it holds.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct CjmSignalInfo
{
    public uint uiNumChans;
}

/// <summary>
/// A cell (its string is the group name; its watchers are told of each change), then (stand-in
/// layout) +24 the signal information, +28 the bits-assigned cell (a string), +32 the member
/// channels in bit order (a CPtrArray of CjmChannel*).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public unsafe struct CjmChannelGroup
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] public CjmSignalInfo xSignalInfo;
    [FieldOffset(28)] internal int m_pBitsAssignedCell;
    [FieldOffset(32)] internal CPtrArray m_channels;
}

internal unsafe partial class Module1
{
    internal static CjmChannelGroup* NewCjmChannelGroup(string name)
    {
        CjmChannelGroup* self = NativeNew<CjmChannelGroup>();
        CafcCell_SetString(&self->m_cell, name);
        self->m_pBitsAssignedCell = (int)NewCell(0);
        return self;
    }

    /// <summary>Appends a channel as the group's next bit; the group's watchers are told.</summary>
    internal static void CjmChannelGroup_AddChannel(CjmChannelGroup* self, CjmChannel* channel)
    {
        CPtrArray_SetAtGrow(&self->m_channels, self->m_channels.m_nSize, channel);
        self->xSignalInfo.uiNumChans = (uint)self->m_channels.m_nSize;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>The channel of the given bit of the group, or null past its last bit.</summary>
    internal static CjmChannel* GetChannelGroupBit(CcmChannelGroup* group, short bitNumber)
    {
        CjmChannelGroup* self = (CjmChannelGroup*)group;
        if (bitNumber < 0 || bitNumber >= self->m_channels.m_nSize)
            return null;
        return (CjmChannel*)CPtrArray_GetAt(&self->m_channels, bitNumber);
    }

    internal static string CjmChannelGroup_GetName(CjmChannelGroup* self)
    {
        return CafcCell_GetString(&self->m_cell) ?? "";
    }

    internal static void CjmChannelGroup_SetName(CjmChannelGroup* self, string name)
    {
        CafcCell_SetString(&self->m_cell, name);
    }

    internal static string CjmChannelGroup_GetBitsAssigned(CjmChannelGroup* self)
    {
        return CafcCell_GetString((CafcCell*)self->m_pBitsAssignedCell) ?? "";
    }

    /// <summary>Stores the bits-assigned text; the group's watchers are told.</summary>
    internal static void CjmChannelGroup_SetBitsAssigned(CjmChannelGroup* self, string bits)
    {
        CafcCell_SetString((CafcCell*)self->m_pBitsAssignedCell, bits);
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
