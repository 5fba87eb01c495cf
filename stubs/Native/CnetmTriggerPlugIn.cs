// Stands in for the native host application: the native half of a trigger plug-in (a plug-in cell the host's trigger window uses).
using System.Runtime.InteropServices;

/// <summary>A plug-in cell (CnetmPlugIn) of 292 bytes, as TriggerPlugIn allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 292)]
public unsafe struct CnetmTriggerPlugIn
{
    [FieldOffset(0)] internal CnetmPlugIn m_plugIn;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: a plug-in cell not yet mapped to a managed proxy.</summary>
    internal static CnetmTriggerPlugIn* dit(CnetmTriggerPlugIn* self)
    {
        *self = default(CnetmTriggerPlugIn);
        return self;
    }
}
