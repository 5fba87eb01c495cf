// Stands in for the native host application: a channel of an external oscilloscope.
using System.Runtime.InteropServices;

/// <summary>A cell (its watchers are told of each change), then +32 the channel's time offset.</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CxmChannel
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(32)] internal decimal m_timeOffset;
}

/// <summary>The constants of the external-oscilloscope proxies.</summary>
internal static class CxTPIconstants
{
    /// <summary>The priority the proxies watch their cells with, the same as the other proxies'.</summary>
    internal const int AFC_STATE_PRIORITY = TpiProxyCell.AFC_STATE_PRIORITY;
}

internal unsafe partial class Module1
{
    internal static void CxmChannel_SetName(CxmChannel* self, string name)
    {
        CafcCell_SetString(&self->m_cell, name);
    }

    internal static void CxmChannel_SetTimeOffset(CxmChannel* self, decimal offset)
    {
        if (self->m_timeOffset == offset)
            return;
        self->m_timeOffset = offset;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
