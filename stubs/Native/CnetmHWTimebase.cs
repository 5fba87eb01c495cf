// Stands in for the native host application: the native half of a serial module's timebase proxy.
using System.Runtime.InteropServices;

/// <summary>372 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 372)]
public unsafe struct CnetmHWTimebase
{
    [FieldOffset(0)] public CafcCell m_cell;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: an empty lane list.</summary>
    internal static CnetmHWTimebase* CnetmHWTimebase_CnetmHWTimebase(CnetmHWTimebase* self)
    {
        *self = default(CnetmHWTimebase);
        return self;
    }
}
