// Stands in for the native host application: an LA instrument of its object model.
using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// An LA instrument. The stand-in keeps, as 32-bit pointers: +0 its storage, +4 its clock, +8 its
/// auto-deskew object, +12 the user-name cell, +16 the trigger-model cell (its watchers are told,
/// with hint bit 0, when the storage record lengths change), +20 the probe-activity cell, +24 its
/// clock manager, +28 its probe set and +32 the proxy nub its managed proxies are listed on; +36 its
/// channel grid (CjmChannelGrid*), +40 its group card manager (CjmGroupCardManager*) and +44 its
/// signal sampler definition (CjmSignalSamplerDefinition*).
/// For the module objects: +48 its trigger program, +52 the support-package name cell, +60 its
/// channels and +64 its channel groups (CPtrArrays), +68
/// the read-only cell (non-zero while the setup cannot be changed), +72 its display filters
/// (CcmFilters*), +344 the trigger position cell (the percentage of the memory filled after the
/// trigger), +348 its configuration (CnetmLAConfig*, linked to the bridge's LAConfig) and +352
/// the sampling cell (a JmSampleMode, read by the clock mode).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 356)]
public unsafe struct CjmInstrument
{
    [FieldOffset(0)] internal int m_pStorage;
    [FieldOffset(4)] internal int m_pClockPtr;
    [FieldOffset(8)] internal int m_pAutoDeskew;
    [FieldOffset(12)] internal int m_pUserNameCell;
    [FieldOffset(16)] internal int m_pTriggerModelCell;
    [FieldOffset(20)] internal int m_pProbeActivityCell;
    [FieldOffset(24)] internal int m_pClockManager;
    [FieldOffset(28)] internal int m_pProbeSet;
    [FieldOffset(32)] internal int m_pProxyNub;
    [FieldOffset(36)] internal int m_pChannelGrid;
    [FieldOffset(40)] internal int m_pGroupCardManager;
    [FieldOffset(44)] internal int m_pSignalSampler;
    [FieldOffset(48)] internal int m_pTriggerPtr;
    [FieldOffset(52)] internal int m_pSupportPackageCell;
    [FieldOffset(60)] internal int m_pChannels;
    [FieldOffset(64)] internal int m_pGroups;
    [FieldOffset(68)] internal int m_pReadOnlyCell;
    [FieldOffset(72)] internal int m_pFilters;
    [FieldOffset(344)] internal int m_pTriggerPositionCell;
    [FieldOffset(348)] internal int m_pLAConfig;
    [FieldOffset(352)] internal int m_pSampling;

    public int pJmAutoDeskew => m_pAutoDeskew;

    public CjmClock* m_pClock => (CjmClock*)m_pClockPtr;

    public ClockManager* GetClockManager()
    {
        return (ClockManager*)m_pClockManager;
    }
}

internal unsafe partial class Module1
{
    /// <summary>The hint a probe-activity change carries (see ddu).</summary>
    internal const uint dan = 2u;

    internal static CjmChannelGrid* CjmInstrument_GetChannelGrid(CjmInstrument* self)
    {
        return (CjmChannelGrid*)self->m_pChannelGrid;
    }

    internal static CjmGroupCardManager* CjmInstrument_GetGroupCardManager(CjmInstrument* self)
    {
        return (CjmGroupCardManager*)self->m_pGroupCardManager;
    }

    internal static CjmSignalSamplerDefinition* CjmInstrument_GetSignalSampler(CjmInstrument* self)
    {
        return (CjmSignalSamplerDefinition*)self->m_pSignalSampler;
    }

    /// <summary>The instrument's current storage.</summary>
    internal static CjmStorage* fyd(CjmInstrument* self)
    {
        return (CjmStorage*)self->m_pStorage;
    }

    /// <summary>Swaps the instrument's storage (a data file or the player brings its own).</summary>
    internal static void CjmInstrument_SetStorage(CjmInstrument* self, CjmStorage* storage)
    {
        self->m_pStorage = (int)storage;
    }

    internal static CjmClock* CjmInstrument_GetClock(CjmInstrument* self)
    {
        return self->m_pClock;
    }

    internal static CafcCell* CjmInstrument_GetUserNameCell(CjmInstrument* self)
    {
        return (CafcCell*)self->m_pUserNameCell;
    }

    internal static CafcCell* CjmInstrument_GetTriggerModelCell(CjmInstrument* self)
    {
        return (CafcCell*)self->m_pTriggerModelCell;
    }

    internal static CafcCell* CjmInstrument_GetProbeActivityCell(CjmInstrument* self)
    {
        return (CafcCell*)self->m_pProbeActivityCell;
    }

    internal static CtpiProxyNub* CjmInstrument_GetProxyNub(CjmInstrument* self)
    {
        return (CtpiProxyNub*)self->m_pProxyNub;
    }

    internal static ProbeSet* CjmInstrument_GetProbeSet(CjmInstrument* self)
    {
        return (ProbeSet*)self->m_pProbeSet;
    }

    /// <summary>The auto-deskew object behind the instrument's reference to it.</summary>
    internal static CjmAutoDeskew* ges(int pAutoDeskewRef)
    {
        return (CjmAutoDeskew*)pAutoDeskewRef;
    }

    /// <summary>
    /// A new LA instrument as the host builds one: its storage, the given clock and probe set, its
    /// cells, deskew object, group card manager, channel grid and signal sampler definition (a root
    /// node), the module cells (its sampling cell is the clock's clocking style), its clock manager
    /// (naming the support package the module cells hold), and last its configuration, which the
    /// bridge links to an LAConfig.
    /// </summary>
    internal static CjmInstrument* NewCjmInstrument(string userName, CjmClock* clock, ProbeSet* probeSet)
    {
        CjmInstrument* self = NativeNew<CjmInstrument>();
        self->m_pStorage = (int)NewCjmStorage(JmStorageAcqMode.JmStorageAcqModeNormal);
        self->m_pClockPtr = (int)clock;
        self->m_pProbeSet = (int)probeSet;
        self->m_pUserNameCell = (int)NewCell(0);
        CafcCell_SetString((CafcCell*)self->m_pUserNameCell, userName);
        self->m_pTriggerModelCell = (int)NewCell(0);
        self->m_pProbeActivityCell = (int)NewCell(0);
        self->m_pAutoDeskew = (int)NewCjmAutoDeskew(null, null);
        CjmGroupCardManager* cards = NativeNew<CjmGroupCardManager>();
        cards->m_pGroupCards = (int)NativeNew<CjmGroupCardCollection>();
        self->m_pGroupCardManager = (int)cards;
        CjmChannelGrid* grid = NativeNew<CjmChannelGrid>();
        grid->m_pRows = (int)NativeNew<CjmGridRowCollection>();
        self->m_pChannelGrid = (int)grid;
        CjmSignalSamplerDefinition* sampler = NativeNew<CjmSignalSamplerDefinition>();
        sampler->m_pRootNode = (int)NativeNew<CjmSignalSamplerTreeNode>();
        self->m_pSignalSampler = (int)sampler;
        self->m_pSampling = (int)clock->RAfxGet_m_pClockingStyle();
        CjmInstrument_InitModuleCells(self);
        ClockManager* clockManager = NativeNew<ClockManager>();
        clockManager->m_clockModule.m_supportPkgName = (CafcStringCell*)self->m_pSupportPackageCell;
        self->m_pClockManager = (int)clockManager;
        CnetmLAConfig* config = NativeNew<CnetmLAConfig>();
        LAConfig.Create(config, self);
        self->m_pLAConfig = (int)config;
        return self;
    }

    /// <summary>The instrument's deleting destructor: its configuration goes with it.</summary>
    internal static void CjmInstrumentDelete(CjmInstrument* self)
    {
        if (self->m_pLAConfig != 0)
            LAConfig.Destroy((CnetmLAConfig*)self->m_pLAConfig);
        self->m_pLAConfig = 0;
    }

    #region Module objects (LA module, acquire and clock mode, memory depth, channels)
    /// <summary>Gives the instrument the cells and lists the module objects read.</summary>
    internal static void CjmInstrument_InitModuleCells(CjmInstrument* self)
    {
        if (self->m_pSupportPackageCell == 0) self->m_pSupportPackageCell = (int)NewCell(0);
        if (self->m_pChannels == 0) self->m_pChannels = (int)NativeNew<CPtrArray>();
        if (self->m_pGroups == 0) self->m_pGroups = (int)NativeNew<CPtrArray>();
        if (self->m_pReadOnlyCell == 0) self->m_pReadOnlyCell = (int)NewCell(0);
        if (self->m_pSampling == 0) self->m_pSampling = (int)NewCell((long)JmSampleMode.JmSampleAsync);
        if (self->m_pFilters == 0) self->m_pFilters = (int)NewCcmFilters();
        if (self->m_pTriggerPositionCell == 0) self->m_pTriggerPositionCell = (int)NewCell(0);
    }

    /// <summary>The instrument's current setup, where its acquire mode is kept: its storage.</summary>
    internal static CjmStorage* CURR(CjmInstrument* self)
    {
        return fyd(self);
    }

    internal static JmStorageAcqMode STATE(CjmStorage* storage)
    {
        return (JmStorageAcqMode)CafcCell_GetValue((CafcCell*)storage->m_pAcqModeCell);
    }

    internal static void SetSTATE(CjmStorage* storage, int mode)
    {
        CafcCell_SetValue((CafcCell*)storage->m_pAcqModeCell, mode);
    }

    /// <summary>The sampling (clock) mode held by the sampling cell at instrument+352.</summary>
    internal static JmSampleMode SMPL(int pSampling)
    {
        return (JmSampleMode)CafcCell_GetValue((CafcCell*)pSampling);
    }

    internal static void SetSMPL(int pSampling, int mode)
    {
        CafcCell_SetValue((CafcCell*)pSampling, mode);
    }

    internal static AcquireModeValue QQtoNet(JmStorageAcqMode mode)
    {
        switch (mode)
        {
            case JmStorageAcqMode.JmStorageAcqModeNormal:
                return AcquireModeValue.amNormal;
            case JmStorageAcqMode.JmStorageAcqModeViolation:
                return AcquireModeValue.amViolation;
        }
        throw new ArgumentOutOfRangeException("mode", "Unknown acquire mode " + (int)mode + ".");
    }

    internal static int NetToQQ(AcquireModeValue mode)
    {
        switch (mode)
        {
            case AcquireModeValue.amNormal:
                return (int)JmStorageAcqMode.JmStorageAcqModeNormal;
            case AcquireModeValue.amViolation:
                return (int)JmStorageAcqMode.JmStorageAcqModeViolation;
        }
        throw new ArgumentOutOfRangeException("mode", "Unknown acquire mode " + (int)mode + ".");
    }

    internal static ClockModeValue QQtoNet(JmSampleMode mode)
    {
        switch (mode)
        {
            case JmSampleMode.JmSampleAsync:
                return ClockModeValue.cmInternal;
            case JmSampleMode.JmSampleSync:
                return ClockModeValue.cmExternal;
            case JmSampleMode.JmSampleCustom:
                return ClockModeValue.cmCustom;
        }
        throw new ArgumentOutOfRangeException("mode", "Unknown clock mode " + (int)mode + ".");
    }

    internal static int NetToQQ(ClockModeValue mode)
    {
        switch (mode)
        {
            case ClockModeValue.cmInternal:
                return (int)JmSampleMode.JmSampleAsync;
            case ClockModeValue.cmExternal:
                return (int)JmSampleMode.JmSampleSync;
            case ClockModeValue.cmCustom:
                return (int)JmSampleMode.JmSampleCustom;
        }
        throw new ArgumentOutOfRangeException("mode", "Unknown clock mode " + (int)mode + ".");
    }

    /// <summary>The memory depth is the current storage's samples per channel.</summary>
    internal static CafcCell* LAInstrument_MemoryDepthCell(CjmInstrument* self)
    {
        CjmStorage* storage = self != null ? fyd(self) : null;
        return storage != null ? storage->pNumSamplesPerChannelAFCCell : null;
    }

    internal static long LAInstrument_GetMemoryDepth(CjmInstrument* self)
    {
        return CafcCell_GetValue(LAInstrument_MemoryDepthCell(self));
    }

    internal static void LAInstrument_SetMemoryDepth(CjmInstrument* self, long depth)
    {
        CafcCell_SetValue(LAInstrument_MemoryDepthCell(self), depth);
    }

    internal static long LAInstrument_GetMaxMemoryDepth(CjmInstrument* self)
    {
        return fzn(fyd(self));
    }

    internal static CafcCell* LAInstrument_TriggerPositionCell(CjmInstrument* self)
    {
        return (CafcCell*)self->m_pTriggerPositionCell;
    }

    internal static CjmTrigger* LAInstrument_GetTrigger(CjmInstrument* self)
    {
        return (CjmTrigger*)self->m_pTriggerPtr;
    }

    internal static void LAInstrument_SetTrigger(CjmInstrument* self, CjmTrigger* trigger)
    {
        self->m_pTriggerPtr = (int)trigger;
    }

    internal static bool LAInstrument_IsReadOnly(CjmInstrument* self)
    {
        return self->m_pReadOnlyCell != 0 && CafcCell_GetValue((CafcCell*)self->m_pReadOnlyCell) != 0;
    }

    internal static void LAInstrument_SetReadOnly(CjmInstrument* self, bool readOnly)
    {
        CafcCell_SetValue((CafcCell*)self->m_pReadOnlyCell, readOnly ? 1 : 0);
    }

    /// <summary>The loaded support package's name, or null when none is loaded.</summary>
    internal static string LAInstrument_GetSupportPackage(CjmInstrument* self)
    {
        string name = self->m_pSupportPackageCell != 0 ? CafcCell_GetString((CafcCell*)self->m_pSupportPackageCell) : null;
        return string.IsNullOrEmpty(name) ? null : name;
    }

    /// <summary>Loads a support package by name (an empty name unloads it); the cell's watchers are told.</summary>
    internal static void LAInstrument_SetSupportPackage(CjmInstrument* self, string name)
    {
        CafcCell_SetString((CafcCell*)self->m_pSupportPackageCell, name ?? "");
    }

    internal static int LAInstrument_GetChannelCount(CjmInstrument* self)
    {
        return self->m_pChannels != 0 ? ((CPtrArray*)self->m_pChannels)->m_nSize : 0;
    }

    internal static CjmChannel* LAInstrument_GetChannel(CjmInstrument* self, int index)
    {
        return (CjmChannel*)CPtrArray_GetAt((CPtrArray*)self->m_pChannels, index);
    }

    /// <summary>Adds a channel; the instrument's watchers are told that its channels changed.</summary>
    internal static void LAInstrument_AddChannel(CjmInstrument* self, CjmChannel* channel)
    {
        CPtrArray* channels = (CPtrArray*)self->m_pChannels;
        CPtrArray_SetAtGrow(channels, channels->m_nSize, channel);
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    internal static int LAInstrument_GetGroupCount(CjmInstrument* self)
    {
        return self->m_pGroups != 0 ? ((CPtrArray*)self->m_pGroups)->m_nSize : 0;
    }

    internal static CjmChannelGroup* LAInstrument_GetGroup(CjmInstrument* self, int index)
    {
        return (CjmChannelGroup*)CPtrArray_GetAt((CPtrArray*)self->m_pGroups, index);
    }

    internal static void LAInstrument_AddGroup(CjmInstrument* self, CjmChannelGroup* group)
    {
        CPtrArray* groups = (CPtrArray*)self->m_pGroups;
        CPtrArray_SetAtGrow(groups, groups->m_nSize, group);
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }

    internal static CcmFilters* LAInstrument_GetFilters(CjmInstrument* self)
    {
        return (CcmFilters*)self->m_pFilters;
    }
    #endregion
}

/// <summary>How an LA instrument samples: on its own clock, on the system-under-test's clock, or as a support package defines.</summary>
public enum JmSampleMode
{
    JmSampleAsync = 0,
    JmSampleSync = 1,
    JmSampleCustom = 2,
}
