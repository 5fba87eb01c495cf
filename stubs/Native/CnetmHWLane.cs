// Stands in for the native host application: the native half of a hardware lane proxy.
using System.Runtime.InteropServices;

/// <summary>352 bytes, as the host allocates it (Module1.epb).</summary>
[StructLayout(LayoutKind.Explicit, Size = 352)]
public unsafe struct CnetmHWLane
{
    [FieldOffset(0)] public CafcCell m_cell;

    /// <summary>The lane's state as the native lane list shows it.</summary>
    public enum LaneStatus
    {
    }
}

internal unsafe partial class Module1
{
    /// <summary>Constructor of the native lane proxy: an unset cell.</summary>
    internal static CnetmHWLane* epg(CnetmHWLane* self)
    {
        *self = default(CnetmHWLane);
        return self;
    }
}
