// Stands in for the native host application: its types that the bridge reaches only through pointers or by value.

public unsafe struct AFX_MSGMAP
{
}

public unsafe struct CButton
{
}

public unsafe struct CComboBox
{
}

public unsafe struct CCriticalSection
{
}

/// <summary>
/// Empty in this stub, unlike MFC's CDC, which holds the device-context handles m_hDC and
/// m_hAttribDC.
/// </summary>
public unsafe struct CDC
{
}

public unsafe struct CDataExchange
{
}

public unsafe struct CDialog
{
}

public unsafe struct CMDIChildWnd
{
}

public unsafe struct CObject
{
}

public unsafe struct CRuntimeClassList
{
}

public unsafe struct CSingleLock
{
}

/// <summary>
/// Empty in this stub, so a CSize passed by value carries no width or height. MFC's CSize holds the
/// cx and cy of the Windows SIZE.
/// </summary>
public unsafe struct CSize
{
}

public unsafe struct CTConfigHandleHolder
{
}

public unsafe struct CView
{
}

public unsafe struct CWinActivityCtrl
{
}

public unsafe struct CafcByteCell
{
}

public unsafe struct CafcChangedList
{
}

public unsafe struct CafcLinkCell
{
}

public unsafe struct CafcLongLongCell
{
}

public unsafe struct CafcStringCell
{
}

public unsafe struct CapApp
{
}

public unsafe struct CapFrame
{
}

public unsafe struct CcdSharedDialog
{
}

public unsafe struct CcmChannelGroup
{
}

public unsafe struct CcmDataCompareState
{
}

public unsafe struct CcmFSCModuleProperties
{
}

public unsafe struct CcmFilterClauseDefs
{
}

public unsafe struct CcmFilterEngine
{
}

public unsafe struct CcmSample
{
}

public unsafe struct CcmSampleRange
{
}

public unsafe struct CcmSearchParams
{
}

public unsafe struct CcmSourceBufRef
{
}

public unsafe struct CcmSourceBuffer
{
}

public unsafe struct CcmTestDataCell
{
}

public unsafe struct CcmViewModel
{
}

public unsafe struct CcmWindowParams
{
}

public unsafe struct CcvFrame
{
}

public unsafe struct ChannelCellsLinkCell
{
}

public unsafe struct CjmAsyncClock
{
}

public unsafe struct CjmChannelInfo
{
}

public unsafe struct CjmComplexSyncClock
{
}

public unsafe struct CjmConfig
{
}

public unsafe struct CjmLinkCell
{
}

public unsafe struct CjmMuxMap
{
}

public unsafe struct CjmProbeSet
{
}

public unsafe struct CjmWordRecognizer
{
}

public unsafe struct ClvListingView
{
}

public unsafe struct CnetdLockWindowsDialog
{
}

public unsafe struct CnetdWindowNameCheck
{
}

public unsafe struct CnetmDeltaTimeList
{
}

public unsafe struct CnetmLAConfig
{
}

public unsafe struct CnetmModuleConfigPlugIn
{
}

public unsafe struct CnetmOutputPipeList
{
}

public unsafe struct CnetmParallelProtocolList
{
}

public unsafe struct CnetmPathUtilCell
{
}

public unsafe struct CnetmPathUtilLATriggerArrayCell
{
}

public unsafe struct CnetmPathUtilLATriggerCell
{
}

public unsafe struct CnetmPipedProtocolList
{
}

public unsafe struct CnetmPlugInDeltaTimeList
{
}

public unsafe struct CnetmPlugInInstrumentArray
{
}

public unsafe struct CnetmPlugInIxyList
{
}

public unsafe struct CnetmPlugInList
{
}

public unsafe struct CnetmPlugInSaveInfoArray
{
}

public unsafe struct CnetmProtocolList
{
}

public unsafe struct CnetmPublishedDataWindowList
{
}

public unsafe struct CnetmPublishedDataWindowsList
{
}

public unsafe struct CnetmPublishedDeltaTimeList
{
}

public unsafe struct CnetmPublishedInterfaceList
{
}

public unsafe struct CnetmPublishedIxyList
{
}

public unsafe struct CnetmSaveRestoreCell
{
}

public unsafe struct CnetvActivityCtrl
{
}

public unsafe struct CnetvDataSourcePlugInDlg
{
}

public unsafe struct CnetvDataWindowPlugInDlg
{
}

public unsafe struct CnetvFormFrame
{
}

public unsafe struct CnetvLASetupView
{
}

public unsafe struct CnetvModuleSetupFrame
{
}

public unsafe struct CnetvModuleTriggerFrame
{
}

public unsafe struct CnetvSysWindowPlugInDlg
{
}

public unsafe struct CnetvTLAFrameDlg
{
}

public enum CompareStatus
{
    match,
    noMatch,
}

public unsafe struct CompareStatusImageList
{
}

public unsafe struct CsmInterprobe
{
}

public unsafe struct CsmRunControl
{
}

public unsafe struct CtpiProxyNub
{
}

public unsafe struct CutGroupValueCtrl
{
}

public unsafe struct CwvWaveformView
{
}

public enum DataCompare
{
    DATACOMPARE_DISABLED,
    DATACOMPARE_ENABLED,
}

public enum DvwShvFlagEnum
{
    DVW_FLAG,
    SHV_FLAG,
}

public enum FCEventTypes
{
    ANYTHING_EVENT,
    CHANNEL_EVENT,
    GROUP_EVENT,
    SAMPLE_EVENT,
    TIMESTAMP_EVENT,
    PACKET_EVENT,
}

public unsafe struct GridCellsLinkCell
{
}

public unsafe struct HWSetupHandleHolder
{
}

/// <summary>
/// Empty in this stub, unlike a COM IUnknown object, which starts with a vtable pointer to
/// QueryInterface, AddRef and Release.
/// </summary>
public unsafe struct IUnknown
{
}

public enum ImModuleTrigger
{
    noModuleTrigger,
    startModuleTrigger,
    stopModuleTrigger,
}

public unsafe struct IntArray
{
}

public enum JmAutoDeskewStatus
{
    AutoDeskewOK,
    AutoDeskewProblemWithHardware,
}

public enum JmModified
{
    JmModifiedEverything = 1,
}

public enum LimitTypes
{
    LIMIT_CASE_OFF,
    LIMIT_CASE_ON,
}

public unsafe struct LinkGridRowList
{
}

public unsafe struct LinkGroupCardItemList
{
}

public unsafe struct ListenerPointerArray
{
}

public unsafe struct LoadPathCellsArray
{
}

public unsafe struct ModuleArray
{
}

public unsafe struct ModuleObArray
{
}

public unsafe struct ProductDescriptionInfoDataArray
{
}

public enum Radix
{
    ASCII_RADIX,
    BINARY_RADIX,
    DECIMAL_RADIX,
    HEX_RADIX,
    OCTAL_RADIX,
    SYMBOL_RADIX,
}

public unsafe struct RegisterBlockArray
{
}

public enum SearchStatus
{
    NoMoreData,
    SearchFail,
    SearchFailAcqEnded,
    SearchSuccess,
}

public unsafe struct SigAssignment
{
}

public enum SmSaveContent
{
    sm_savecontent_none,
}

public enum SystemSignal
{
    sigClockA,
    sigClockB,
    sigClockC,
    sigClockD,
    sigUnknown,
}

public enum Timebase
{
    eOFF,
}

public unsafe struct TriggerChannelsLinkCell
{
}

/// <summary>
/// Empty in this stub, unlike the Windows critical section, which holds a lock count, a recursion
/// count, the owning thread and a spin count.
/// </summary>
public unsafe struct _RTL_CRITICAL_SECTION
{
}

[System.Flags]
public enum camValueBits
{
    kElementAdded = 0x1,
    kElementChanged = 0x2,
    kElementOrder = 0x4,
    kElementRemoved = 0x8,
    kElementSetReset = 0x10,
    kFilter = 0x20,
    kName = 0x40,
}

public unsafe struct tagCREATESTRUCTA
{
}

/// <summary>
/// Empty in this stub, unlike the Windows NMHDR, which holds hwndFrom, idFrom and code.
/// </summary>
public unsafe struct tagNMHDR
{
}

public unsafe struct be
{
}

public unsafe struct bg
{
}

public unsafe struct dx
{
}

public unsafe struct dy
{
}

public unsafe struct dz
{
}

public unsafe struct eb
{
}

public unsafe struct eh
{
}

public unsafe struct ei
{
}

public unsafe struct en
{
}

public unsafe struct fp
{
}

public unsafe struct fq
{
}

public unsafe struct fr
{
}

public unsafe struct ja
{
}

public unsafe struct jg
{
}

public unsafe struct ji
{
}

public unsafe struct jo
{
}

public unsafe struct jq
{
}

public unsafe struct jr
{
}

public unsafe struct jv
{
}

public unsafe struct jx
{
}

public unsafe struct kf
{
}

public unsafe struct kg
{
}

public unsafe struct kn
{
}

public unsafe struct kp
{
}

public unsafe struct kr
{
}

public unsafe struct kv
{
}

public unsafe struct ky
{
}

public unsafe struct la
{
}

public unsafe struct ld
{
}

public unsafe struct le
{
}

public unsafe struct lk
{
}

public unsafe struct ln
{
}

public unsafe struct lo
{
}

public unsafe struct lq
{
}

public unsafe struct lu
{
}

public unsafe struct lw
{
}

public unsafe struct lz
{
}

public unsafe struct me
{
}

public unsafe struct mg
{
}

public unsafe struct mh
{
}

namespace ATL
{
    public unsafe struct CSimpleString
    {
    }

    public unsafe struct bb
    {
    }

    public unsafe struct i
    {
    }
}

namespace Microsoft.VisualC.MFC
{
    public unsafe struct CControlCreationInfoEx
    {
    }

    public unsafe struct DataCompareMenuWnd
    {
    }

    public unsafe struct DataCompareWnd
    {
    }

    public unsafe struct PolarityButtonWnd
    {
    }

    public unsafe struct PolaritySmallButtonWnd
    {
    }

    public unsafe struct gj
    {
    }

    public unsafe struct ml
    {
    }
}

namespace msclr.delegate_map.@internal
{
    public unsafe struct DataCompareDelegateProxyFactory
    {
    }

    public unsafe struct gk
    {
    }
}
