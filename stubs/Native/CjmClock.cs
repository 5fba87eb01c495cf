// Stands in for the native host application: the clock of an LA instrument and its synchronous clocks.
using System.Runtime.InteropServices;

/// <summary>
/// An LA clock, kept as 32-bit pointers: +0 the clocking-style cell (its value the ClockType in
/// use), +4 the clocking-style info cell (whether custom clocking is offered), +8 the asynchronous
/// clock, +12 the synchronous clock, +16 the custom clock.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CjmClock
{
    [FieldOffset(0)] internal int m_pClockingStyle;
    [FieldOffset(4)] internal int m_pClockingStyleInfo;
    [FieldOffset(8)] internal int m_pAsyncClock;
    [FieldOffset(12)] internal int m_pSyncClock;
    [FieldOffset(16)] internal int m_pCustomClockPtr;

    public CjmCustomClock* m_pCustomClock => (CjmCustomClock*)m_pCustomClockPtr;

    public ClockType GetClockType()
    {
        return (ClockType)((CafcCell*)m_pClockingStyle)->m_value;
    }

    public CafcCell* RAfxGet_m_pClockingStyle() => (CafcCell*)m_pClockingStyle;
    public CafcStatusInfoCell* RAfxGet_m_pClockingStyleInfo() => (CafcStatusInfoCell*)m_pClockingStyleInfo;
    public CjmAsyncClock* RAfxGet_m_pAsyncClock() => (CjmAsyncClock*)m_pAsyncClock;
    public CjmSyncClock* RAfxGet_m_pSyncClock() => (CjmSyncClock*)m_pSyncClock;
}

/// <summary>
/// The synchronous clock: +0 which of its two clocks is in use, +4 the single and +8 the complex
/// synchronous clock, +16 the smallest setup-plus-hold window (picoseconds).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct CjmSyncClock
{
    public enum SyncClockType
    {
        eSingleSyncClock,
        eComplexSyncClock,
    }

    [FieldOffset(0)] internal SyncClockType m_eType;
    [FieldOffset(4)] internal int m_pSingleSyncClock;
    [FieldOffset(8)] internal int m_pComplexSyncClock;
    [FieldOffset(16)] internal long m_llMinSetupPlusHoldWidth;

    public SyncClockType RAfxGet_m_eType() => m_eType;
    public CjmSingleSyncClock* RAfxGet_m_pSingleSyncClock() => (CjmSingleSyncClock*)m_pSingleSyncClock;
    public CjmComplexSyncClock* RAfxGet_m_pComplexSyncClock() => (CjmComplexSyncClock*)m_pComplexSyncClock;
    public long RAfxGet_m_llMinSetupPlusHoldWidth() => m_llMinSetupPlusHoldWidth;
}

/// <summary>
/// The single synchronous clock, cells kept as 32-bit pointers: +0 SUT clock rate, +4 DDR status,
/// +8 DDR status info (whether DDR is offered), +12 LA maximum data rate, +16 clock channel, +20 the
/// sample points; +24 the names of the channels that can clock (a CStringArray).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 44)]
public unsafe struct CjmSingleSyncClock
{
    [FieldOffset(0)] internal int m_pSUTClockRate;
    [FieldOffset(4)] internal int m_pDDRStatus;
    [FieldOffset(8)] internal int m_pDDRStatusInfo;
    [FieldOffset(12)] internal int m_pLAMaxDataRate;
    [FieldOffset(16)] internal int m_pClockChannel;
    [FieldOffset(20)] internal int m_pSampleOffset;
    [FieldOffset(24)] public CStringArray M_clockChannelArray;

    public CafcCell* RAfxGet_m_pSUTClockRate() => (CafcCell*)m_pSUTClockRate;
    public CafcBooleanCell* RAfxGet_m_pDDRStatus() => (CafcBooleanCell*)m_pDDRStatus;
    public CafcStatusInfoCell* RAfxGet_m_pDDRStatusInfo() => (CafcStatusInfoCell*)m_pDDRStatusInfo;
    public CafcCell* RAfxGet_m_pLAMaxDataRate() => (CafcCell*)m_pLAMaxDataRate;
    public CafcCell* RAfxGet_m_pClockChannel() => (CafcCell*)m_pClockChannel;
    public CjmSingleSyncSamplePts* M_sampleOffset => (CjmSingleSyncSamplePts*)m_pSampleOffset;
}

/// <summary>The sample points of a single synchronous clock: an array cell of CjmUISamplePoint.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmSingleSyncSamplePts
{
    [FieldOffset(0)] internal CafcArrayCell m_array;

    /// <summary>The number of sample points.</summary>
    public int AfxCCached()
    {
        return m_array.GetSize();
    }

    public CjmUISamplePoint* AfxCPSingleSyncSamplePts(int nIndex)
    {
        return (CjmUISamplePoint*)m_array.GetAt(nIndex);
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// A clock with its cells: the given clocking style, custom clocking offered or not, the custom
    /// clock of that name the support package defines (none when null; see NewCjmCustomClock), an
    /// asynchronous clock, and a synchronous clock whose single clock may clock on the given channels.
    /// </summary>
    internal static CjmClock* NewCjmClock(int clockingStyle, bool customOffered, string customClock, string[] clockChannels,
        int customFeatures = 0, params (string name, string[] selections)[] customOptions)
    {
        CjmClock* c = NativeNew<CjmClock>();
        c->m_pClockingStyle = (int)NewCell(clockingStyle);
        c->m_pClockingStyleInfo = (int)NewCell(customOffered ? 1 : 0);
        c->m_pAsyncClock = (int)NativeNew<CjmAsyncClock>();
        if (customClock != null)
            c->m_pCustomClockPtr = (int)NewCjmCustomClock(customClock, customFeatures, customOptions);

        CjmSingleSyncClock* single = NativeNew<CjmSingleSyncClock>();
        single->m_pSUTClockRate = (int)NewCell(0);
        single->m_pDDRStatus = (int)NewCell(0);
        single->m_pDDRStatusInfo = (int)NewCell(0);
        single->m_pLAMaxDataRate = (int)NewCell(0);
        single->m_pClockChannel = (int)NewCell(0);
        single->m_pSampleOffset = (int)NativeNew<CjmSingleSyncSamplePts>();
        for (int i = 0; i < clockChannels.Length; i++)
        {
            int psz = (int)NativeString(clockChannels[i]);
            CArray_SetAtGrow(&single->M_clockChannelArray, i, &psz, 4);
        }

        CjmSyncClock* sync = NativeNew<CjmSyncClock>();
        sync->m_eType = CjmSyncClock.SyncClockType.eSingleSyncClock;
        sync->m_pSingleSyncClock = (int)single;
        sync->m_pComplexSyncClock = (int)NativeNew<CjmComplexSyncClock>();
        c->m_pSyncClock = (int)sync;
        return c;
    }
}
