// Stands in for the native host application: the native half of a serial module's hardware setup proxy.
using System.Runtime.InteropServices;

/// <summary>
/// The offsets the bridge reads: +88 the setup cell mapped to the plug-in's IHWSetup, +176 the
/// timebase list (GetHardwareTimebases). The named cells are the ones HWSetup marks changed.
/// 724 bytes, as the host allocates it.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 724)]
public unsafe struct CnetmHWSetup
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(88)] public CafcCell fSetup;
    [FieldOffset(120)] public CafcCell fDefaultTimebase;
    [FieldOffset(144)] public CafcCell fArmTarget;
    [FieldOffset(176)] public CPtrArray fTimebaseList;
    [FieldOffset(200)] public CafcCell fInstrumentTriggerAbbrev;
    [FieldOffset(224)] public CafcCell fIsBusy;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: an empty timebase list and unset cells.</summary>
    internal static CnetmHWSetup* epr(CnetmHWSetup* self)
    {
        *self = default(CnetmHWSetup);
        return self;
    }

    internal static CnetmHWSetup* ConstructCnetmHWSetup(CnetmHWSetup* self)
    {
        return epr(self);
    }

    /// <summary>
    /// Binds the native setup to its managed proxy: rebuilds the timebase list from the proxies and
    /// each timebase's lane list, then tells the watchers of the list that it changed.
    /// </summary>
    internal static void bind_ccm_module_setup(CnetmHWSetup* self)
    {
        if (self == null)
            return;
        EnableSHMode(self);
        CPtrArray* timebases = &self->fTimebaseList;
        for (int i = 0; i < timebases->m_nSize; i++)
        {
            CnetmHWTimebase* timebase = (CnetmHWTimebase*)CPtrArray_GetAt(timebases, i);
            if (timebase != null)
                EnableLanes(timebase);
        }
        CafcCell_NotifyWatchers((CafcCell*)timebases, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
