// Stands in for the native host application: the system model, the root of the instrument object model.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A composite cell: the cell header, then (stand-in layout) +24 the run control, +32 the first
/// system instrument (the others follow through CsmInstrument's next pointer) and +36 the main
/// instrument array cell, told when instruments are added or removed.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CsmSystemModel
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal CsmRunControl* m_pRunControl;
    [FieldOffset(32)] internal int m_pFirstInstrument;
    [FieldOffset(36)] internal int m_pMainArrayCell;
    /// <summary>The host's data windows and data sources: array cells of the handles (name cells) of each.</summary>
    [FieldOffset(40)] internal int m_pDataWindowArray;
    [FieldOffset(44)] internal int m_pDataSourceArray;

    public CafcCell* m_pMainArray => (CafcCell*)m_pMainArrayCell;

    public CsmInstrument* GetFirstInstrument()
    {
        return (CsmInstrument*)m_pFirstInstrument;
    }

    public CsmInstrument* GetNextInstrument(CsmInstrument* instrument)
    {
        return instrument != null ? (CsmInstrument*)instrument->m_pNext : null;
    }

    /// <summary>The value of one of the system model's numbered fields.</summary>
    public int Getint(int nField)
    {
        fixed (CsmSystemModel* self = &this)
            return Module1.fdp((CafcCompositeCell*)self, nField);
    }

    public CsmRunControl* RunControl()
    {
        return m_pRunControl;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Defaults the system: a run ends as a stop ends it, and the system model's watchers are told.
    /// </summary>
    internal static void CsmSystemModel_Default(CsmSystemModel* system)
    {
        if (system->m_pRunControl != null)
            CsmRunControl_Stop(system->m_pRunControl);
        CafcCell_NotifyWatchers(&system->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>A new system model with its run control, as the host makes one when it starts.</summary>
    internal static CsmSystemModel* NewSystemModel()
    {
        CsmSystemModel* system = NativeNew<CsmSystemModel>();
        system->m_pRunControl = (CsmRunControl*)NewCell(0);
        system->m_pMainArrayCell = (int)NewCell(0);
        return system;
    }

    /// <summary>The array cell of the system's data windows (each item the window's name cell), made on first use.</summary>
    internal static CafcArrayCell* CsmSystemModel_DataWindowArray(CsmSystemModel* system)
    {
        if (system->m_pDataWindowArray == 0)
            system->m_pDataWindowArray = (int)NativeNew<CafcArrayCell>();
        return (CafcArrayCell*)system->m_pDataWindowArray;
    }

    /// <summary>The array cell of the system's data sources (each item the source's name cell), made on first use.</summary>
    internal static CafcArrayCell* CsmSystemModel_DataSourceArray(CsmSystemModel* system)
    {
        if (system->m_pDataSourceArray == 0)
            system->m_pDataSourceArray = (int)NativeNew<CafcArrayCell>();
        return (CafcArrayCell*)system->m_pDataSourceArray;
    }

    /// <summary>Appends a system instrument; the main array's watchers are told.</summary>
    internal static void CsmSystemModel_AddInstrument(CsmSystemModel* system, CsmInstrument* instrument)
    {
        if (system->m_pFirstInstrument == 0)
            system->m_pFirstInstrument = (int)instrument;
        else
        {
            CsmInstrument* last = (CsmInstrument*)system->m_pFirstInstrument;
            while (last->m_pNext != 0)
                last = (CsmInstrument*)last->m_pNext;
            last->m_pNext = (int)instrument;
        }
        CafcCell_NotifyWatchers((CafcCell*)system->m_pMainArrayCell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>Removes a system instrument; the main array's watchers are told.</summary>
    internal static void CsmSystemModel_RemoveInstrument(CsmSystemModel* system, CsmInstrument* instrument)
    {
        if (system->m_pFirstInstrument == (int)instrument)
            system->m_pFirstInstrument = instrument->m_pNext;
        else
        {
            for (CsmInstrument* p = (CsmInstrument*)system->m_pFirstInstrument; p != null; p = (CsmInstrument*)p->m_pNext)
            {
                if (p->m_pNext == (int)instrument)
                {
                    p->m_pNext = instrument->m_pNext;
                    break;
                }
            }
        }
        instrument->m_pNext = 0;
        CafcCell_NotifyWatchers((CafcCell*)system->m_pMainArrayCell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
    }
}

/// <summary>The VXI trigger lines a module can drive or take a signal on.</summary>
public enum VXISignal
{
    vxiClockA,
    vxiClockB,
    vxiClockC,
    vxiClockD,
    vxiNone,
}

/// <summary>
/// The system's signal routing: which modules may arm which, which VXI lines each module can use
/// in and out, and the reservations of the system signals. The reservation cell is told of each
/// new reservation.
/// </summary>
internal unsafe partial class Module1
{
    static readonly System.Collections.Generic.HashSet<(int, string, string)> s_armPairs = new System.Collections.Generic.HashSet<(int, string, string)>();
    static readonly System.Collections.Generic.HashSet<(int, string, VXISignal, bool)> s_signalUses = new System.Collections.Generic.HashSet<(int, string, VXISignal, bool)>();
    static readonly System.Collections.Generic.Dictionary<(int, SystemSignal), (int, int)> s_signalReservations = new System.Collections.Generic.Dictionary<(int, SystemSignal), (int, int)>();
    static readonly System.Collections.Generic.Dictionary<int, System.IntPtr> s_reservationCells = new System.Collections.Generic.Dictionary<int, System.IntPtr>();

    /// <summary>Lets the module named armer arm the instrument named target.</summary>
    internal static void CsmSystemModel_AllowArm(int system, string armer, string target)
    {
        lock (s_armPairs)
            s_armPairs.Add((system, armer.ToUpperInvariant(), target.ToUpperInvariant()));
    }

    /// <summary>Lets the named module take (input) or drive (output) the VXI line.</summary>
    internal static void CsmSystemModel_AllowSignal(int system, string module, VXISignal signal, bool input)
    {
        lock (s_signalUses)
            s_signalUses.Add((system, module.ToUpperInvariant(), signal, input));
    }

    /// <summary>1 when the module named armer may arm the instrument named target.</summary>
    internal static int fjf(int system, sbyte* armer, sbyte* target)
    {
        lock (s_armPairs)
            return s_armPairs.Contains((system, CString_Value(armer).ToUpperInvariant(), CString_Value(target).ToUpperInvariant())) ? 1 : 0;
    }

    /// <summary>1 when the named module can take the signal in.</summary>
    internal static int fje(int system, VXISignal signal, sbyte* module)
    {
        lock (s_signalUses)
            return s_signalUses.Contains((system, CString_Value(module).ToUpperInvariant(), signal, true)) ? 1 : 0;
    }

    /// <summary>1 when the named module can drive the signal out.</summary>
    internal static int fjd(int system, VXISignal signal, sbyte* module)
    {
        lock (s_signalUses)
            return s_signalUses.Contains((system, CString_Value(module).ToUpperInvariant(), signal, false)) ? 1 : 0;
    }

    /// <summary>1 when the signal is free, or already reserved for the same source and destination.</summary>
    internal static int fix(int system, SystemSignal signal, CcmInstrument* source, CcmInstrument* dest)
    {
        if (signal == SystemSignal.sigUnknown)
            return 0;
        lock (s_signalReservations)
        {
            if (!s_signalReservations.TryGetValue((system, signal), out (int, int) holder))
                return 1;
            return holder == ((int)source, (int)dest) ? 1 : 0;
        }
    }

    /// <summary>Reserves the signal for the source and destination when it can; the reservation cell is told.</summary>
    internal static int fiw(int system, SystemSignal signal, CcmInstrument* source, CcmInstrument* dest)
    {
        if (fix(system, signal, source, dest) == 0)
            return 0;
        lock (s_signalReservations)
            s_signalReservations[(system, signal)] = ((int)source, (int)dest);
        CafcCell_NotifyWatchers(CsmSystemModel_GetSignalReservationCell(system), AfcChangeReason.AFC_AFTER_FIELD_EDIT);
        return 1;
    }

    /// <summary>The cell the system tells when its signal reservations change.</summary>
    internal static CafcCell* CsmSystemModel_GetSignalReservationCell(int system)
    {
        lock (s_reservationCells)
        {
            if (!s_reservationCells.TryGetValue(system, out System.IntPtr cell))
                s_reservationCells[system] = cell = (System.IntPtr)NewCell(0);
            return (CafcCell*)cell;
        }
    }
}
