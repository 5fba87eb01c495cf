// Stands in for the native host application: one channel (bit) of an LA instrument.
using System.Runtime.InteropServices;

/// <summary>
/// A cell (its string is the user name; its watchers are told of each change), then (stand-in
/// layout) +24 the hardware-name cell, +32 the offset in picoseconds, +40 the offset in sample
/// clock ticks; +148 the polarity flag cell (non-zero: inverted) and +152 the compare-enable flag
/// cell, both kept as 32-bit pointers where the bridge reads them.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 160)]
public unsafe struct CjmChannel
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pHardwareNameCell;
    [FieldOffset(32)] internal long m_llPicoSecondsOffset;
    [FieldOffset(40)] internal long m_llTicksOffset;
    [FieldOffset(148)] internal int m_pPolarityFlag;
    [FieldOffset(152)] internal int m_pCompareFlag;
}

internal unsafe partial class Module1
{
    internal static CjmChannel* NewCjmChannel(string hardwareName, string userName)
    {
        CjmChannel* self = NativeNew<CjmChannel>();
        self->m_pHardwareNameCell = (int)NewCell(0);
        CafcCell_SetString((CafcCell*)self->m_pHardwareNameCell, hardwareName);
        CafcCell_SetString(&self->m_cell, userName);
        self->m_pPolarityFlag = (int)NewCell(0);
        self->m_pCompareFlag = (int)NewCell(1);
        return self;
    }

    /// <summary>The value of a flag cell, given as the 32-bit pointer the channel keeps.</summary>
    internal static int ReadFlag(int pFlagCell)
    {
        return pFlagCell != 0 ? (int)CafcCell_GetValue((CafcCell*)pFlagCell) : 0;
    }

    /// <summary>Sets a flag cell; the channel's watchers are told.</summary>
    internal static void CjmChannel_WriteFlag(CjmChannel* self, int pFlagCell, bool value)
    {
        CafcCell* flag = (CafcCell*)pFlagCell;
        if (flag->m_value == (value ? 1 : 0))
            return;
        CafcCell_SetValue(flag, value ? 1 : 0);
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static string CjmChannel_GetName(CjmChannel* self)
    {
        return CafcCell_GetString(&self->m_cell) ?? "";
    }

    internal static void CjmChannel_SetName(CjmChannel* self, string name)
    {
        CafcCell_SetString(&self->m_cell, name);
    }

    internal static string CjmChannel_GetHardwareName(CjmChannel* self)
    {
        return CafcCell_GetString((CafcCell*)self->m_pHardwareNameCell) ?? "";
    }

    internal static long CjmChannel_GetOffset(CjmChannel* self, bool picoSeconds)
    {
        return picoSeconds ? self->m_llPicoSecondsOffset : self->m_llTicksOffset;
    }

    /// <summary>Sets the channel's offset in picoseconds or ticks; the channel's watchers are told.</summary>
    internal static void CjmChannel_SetOffset(CjmChannel* self, long offset, bool picoSeconds)
    {
        if (picoSeconds)
        {
            if (self->m_llPicoSecondsOffset == offset)
                return;
            self->m_llPicoSecondsOffset = offset;
        }
        else
        {
            if (self->m_llTicksOffset == offset)
                return;
            self->m_llTicksOffset = offset;
        }
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }
}
