// Stands in for the native host application: the acquisition storage of an LA instrument.
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The layout the code reads: +128 the acquire-mode enum cell, +132 the storage-mode enum cell
/// (both kept as 32-bit pointers). The stand-in adds +136 the samples-per-channel cell, +140 the
/// list cell of supported acquire modes (its value is a bit set, bit n for mode n), +144 the list
/// cell of supported samples per channel, and +152/+160 the smallest and largest entry of that list.
/// For the trigger program: +168 the initial start/stop cell (JmStartStopStore, 32-bit pointer),
/// +172 the storage modes the hardware refuses (bit n for mode n), +176 the storage event array.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 184)]
public unsafe struct CjmStorage
{
    [FieldOffset(128)] internal int m_pAcqModeCell;
    [FieldOffset(132)] internal int m_pStorageModeCell;
    [FieldOffset(136)] internal int m_pNumSamplesPerChannelCell;
    [FieldOffset(140)] internal int m_pSupportedModesListCell;
    [FieldOffset(144)] internal int m_pSamplesPerChannelListCell;
    [FieldOffset(152)] internal long m_llMinSamples;
    [FieldOffset(160)] internal long m_llMaxSamples;
    [FieldOffset(168)] internal int m_pStartStopCell;
    [FieldOffset(172)] internal int m_refusedStorageModes;
    [FieldOffset(176)] internal jj* m_pEventArray;

    public int pJmAcqMode => m_pAcqModeCell;
    public CafcCell* pNumSamplesPerChannelAFCCell => (CafcCell*)m_pNumSamplesPerChannelCell;
    public CafcCell* pJm_AcquisitionSupportedModesList => (CafcCell*)m_pSupportedModesListCell;
    public CafcCell* pJm_AcquisitionSamplesPerChannelList => (CafcCell*)m_pSamplesPerChannelListCell;
}

internal unsafe partial class Module1
{
    /// <summary>Creates a storage with its cells: the given acquire mode, no supported modes yet.</summary>
    internal static CjmStorage* NewCjmStorage(JmStorageAcqMode mode)
    {
        CjmStorage* s = NativeNew<CjmStorage>();
        s->m_pAcqModeCell = (int)NewCell((long)mode);
        s->m_pStorageModeCell = (int)NewCell(0);
        s->m_pNumSamplesPerChannelCell = (int)NewCell(0);
        s->m_pSupportedModesListCell = (int)NewCell(0);
        s->m_pSamplesPerChannelListCell = (int)NewCell(0);
        return s;
    }

    /// <summary>Largest number of samples per channel the storage offers.</summary>
    internal static long fzn(CjmStorage* self)
    {
        return self->m_llMaxSamples;
    }

    /// <summary>Smallest number of samples per channel the storage offers.</summary>
    internal static long fzm(CjmStorage* self)
    {
        return self->m_llMinSamples;
    }

    /// <summary>Replaces the list of supported samples per channel and tells its watchers.</summary>
    internal static void CjmStorage_SetSamplesPerChannelList(CjmStorage* self, long[] samples)
    {
        long min = 0, max = 0;
        for (int i = 0; i < samples.Length; i++)
        {
            if (i == 0 || samples[i] < min) min = samples[i];
            if (i == 0 || samples[i] > max) max = samples[i];
        }
        self->m_llMinSamples = min;
        self->m_llMaxSamples = max;
        CafcCell* list = (CafcCell*)self->m_pSamplesPerChannelListCell;
        list->m_value = samples.Length;
        CafcCell_NotifyWatchers(list, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    /// <summary>1 when the storage lists the mode as one it can be switched to, else 0.</summary>
    internal static int gia(CjmStorage* self, JmStorageAcqMode mode)
    {
        long bits = CafcCell_GetValue((CafcCell*)self->m_pSupportedModesListCell);
        return (bits & (1L << (int)mode)) != 0 ? 1 : 0;
    }

    /// <summary>The native acquire mode as the SDK names it.</summary>
    internal static AcquireModeValue djr(JmStorageAcqMode mode)
    {
        return mode == JmStorageAcqMode.JmStorageAcqModeViolation ? AcquireModeValue.amViolation : AcquireModeValue.amNormal;
    }

    /// <summary>The SDK acquire mode as the native storage names it.</summary>
    internal static JmStorageAcqMode djt(AcquireModeValue mode)
    {
        return mode == AcquireModeValue.amViolation ? JmStorageAcqMode.JmStorageAcqModeViolation : JmStorageAcqMode.JmStorageAcqModeNormal;
    }

    /// <summary>The storage's trigger part: the start/stop cell and the event array, made on first use.</summary>
    internal static jj* CjmStorage_GetEventArray(CjmStorage* self)
    {
        if (self->m_pEventArray == null)
            self->m_pEventArray = NewTriggerResourceArray();
        return self->m_pEventArray;
    }

    internal static CafcCell* CjmStorage_GetStorageModeCell(CjmStorage* self)
    {
        if (self->m_pStorageModeCell == 0)
            self->m_pStorageModeCell = (int)NewCell(0);
        return (CafcCell*)self->m_pStorageModeCell;
    }

    internal static CafcCell* CjmStorage_GetStartStopCell(CjmStorage* self)
    {
        if (self->m_pStartStopCell == 0)
            self->m_pStartStopCell = (int)NewCell(0);
        return (CafcCell*)self->m_pStartStopCell;
    }

    /// <summary>Stores the storage mode unless the hardware refuses it; false when refused.</summary>
    internal static bool CjmStorage_SetStorageMode(CjmStorage* self, JmStorageMode mode)
    {
        if ((self->m_refusedStorageModes & (1 << (int)mode)) != 0)
            return false;
        CafcCell_SetValue(CjmStorage_GetStorageModeCell(self), (long)mode);
        return true;
    }

    internal static void CjmStorage_SetStartStop(CjmStorage* self, JmStartStopStore store)
    {
        CafcCell_SetValue(CjmStorage_GetStartStopCell(self), (long)store);
    }
}
