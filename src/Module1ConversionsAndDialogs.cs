/*
 * Translates values and calls between native window, array and archive objects and the managed
 * logic-analyzer components. Enum converters map each value one-to-one and send unlisted values to
 * a fixed fallback. Accessors read fields at fixed byte offsets: a window handle at 32, an array's
 * data pointer at 4 and its element count at 8. Other helpers forward to native routines or to
 * managed singletons on NetRoot, and return a default when a singleton is missing. The plug-in
 * dialog initializers reparent a managed user control into the native dialog's window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TlaPlugInInfra;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class Module1 {
// Static Functions

  internal static Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType AfxGetMatchType (CcmSymbolTable.MatchType matchType) {
    // The result starts as noMatch, so any matchType other than the three listed falls through the
    // switch and is returned as noMatch.
    Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType tpiMatchType = Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType.noMatch;
    switch (matchType) {
      case CcmSymbolTable.MatchType.exact:
        tpiMatchType = Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType.exact;
        break;
      case CcmSymbolTable.MatchType.startWith:
        tpiMatchType = Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType.startWith;
        break;
      case CcmSymbolTable.MatchType.contains:
        tpiMatchType = Zalrotor.LogicAnalyzer.TpiNet.SymbolNameMatchType.contains;
        break;
    }
    return tpiMatchType;
  }

  /// <summary>
  /// Maps the five known save types one-to-one and sends anything else to unknown. The reverse
  /// overload below maps unknown to currentRecord, so unknown does not survive a round trip.
  /// </summary>
  internal static Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions AfxGetRepSaveOptions (CsmRepetitiveSave.SaveType afcSaveType) {
    Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions tpiSaveOptions;
    switch (afcSaveType) {
      case CsmRepetitiveSave.SaveType.currentRecord:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.currentRecord;
        break;
      case CsmRepetitiveSave.SaveType.allRecords:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.allRecords;
        break;
      case CsmRepetitiveSave.SaveType.firstRecord:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.firstRecord;
        break;
      case CsmRepetitiveSave.SaveType.recordSelection:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.recordSelection;
        break;
      case CsmRepetitiveSave.SaveType.recordSelectAll:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.recordSelectAll;
        break;
      default:
        tpiSaveOptions = Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.unknown;
        break;
    }
    return tpiSaveOptions;
  }

  /// <summary>
  /// Despite its name, this converts RepetitiveSaveOptions back into a SaveType, the reverse of
  /// AfxGetRepSaveOptions.
  /// </summary>
  internal static CsmRepetitiveSave.SaveType AfxGetMatchType (Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions repSaveOptions) {
    CsmRepetitiveSave.SaveType csm;
    switch (repSaveOptions) {
      case Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.currentRecord:
        csm = CsmRepetitiveSave.SaveType.currentRecord;
        break;
      case Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.recordSelection:
        csm = CsmRepetitiveSave.SaveType.recordSelection;
        break;
      case Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.allRecords:
        csm = CsmRepetitiveSave.SaveType.allRecords;
        break;
      case Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.recordSelectAll:
        csm = CsmRepetitiveSave.SaveType.recordSelectAll;
        break;
      case Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSaveOptions.firstRecord:
        csm = CsmRepetitiveSave.SaveType.firstRecord;
        break;
      // unknown and any unlisted option become currentRecord, so the caller always gets a usable
      // save type.
      default:
        csm = CsmRepetitiveSave.SaveType.currentRecord;
        break;
    }
    return csm;
  }

  /// <summary>
  /// Only element 0 of the shared clipboard array is examined. It is returned when it is an
  /// ILAMeasurement; a null array, an empty array or a first item of another type gives null.
  /// </summary>
  internal static Zalrotor.LogicAnalyzer.TpiNet.ILAMeasurement AfxGetMeasurementMT () {
    object[] objArray;
    Zalrotor.LogicAnalyzer.TpiNet.ILAMeasurement iLAMeasurement = null;
    objArray = Zalrotor.LogicAnalyzer.TpiNet.TpiNetClipboard.Data;
    // The length check keeps the index from throwing on an empty array.
    if (null != objArray && objArray.GetLength(0) > 0) {
      iLAMeasurement = objArray[0] as Zalrotor.LogicAnalyzer.TpiNet.ILAMeasurement;
    }
    return iLAMeasurement;
  }

  /// <summary>
  /// Works like AfxGetMeasurementMT but accepts the first clipboard item only when it is an
  /// IDragDropTriggerProgram.
  /// </summary>
  internal static Zalrotor.LogicAnalyzer.TpiNet.IDragDropTriggerProgram AfxGetDragDropTriggerProgramMT () {
    object[] objArray;
    Zalrotor.LogicAnalyzer.TpiNet.IDragDropTriggerProgram iDragDropTriggerProgram = null;
    objArray = Zalrotor.LogicAnalyzer.TpiNet.TpiNetClipboard.Data;
    if (null != objArray && objArray.GetLength(0) > 0) {
      iDragDropTriggerProgram = objArray[0] as Zalrotor.LogicAnalyzer.TpiNet.IDragDropTriggerProgram;
    }
    return iDragDropTriggerProgram;
  }

  /// <summary>
  /// stopModuleTrigger maps to triggerDisabled and startModuleTrigger to triggerEnabled; every
  /// other value, such as noModuleTrigger, maps to triggerOff.
  /// </summary>
  internal static Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue AfxModuleTrigToTA (ImModuleTrigger trigger) {
    if (ImModuleTrigger.stopModuleTrigger == trigger) {
      return Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue.triggerDisabled;
    }
    Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue triggerValue;
    if (ImModuleTrigger.startModuleTrigger != trigger) {
      triggerValue = Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue.triggerOff;
    } else {
      triggerValue = Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue.triggerEnabled;
    }
    return triggerValue;
  }

  /// <summary>
  /// The reverse mapping: triggerEnabled to start, triggerDisabled to stop, and anything else,
  /// including triggerOff, to noModuleTrigger. The three values therefore survive a round trip
  /// through both overloads.
  /// </summary>
  internal static ImModuleTrigger AfxModuleTrigToTA (Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue trigger) {
    if (Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue.triggerEnabled == trigger) {
      return ImModuleTrigger.startModuleTrigger;
    }
    ImModuleTrigger immoduleTrigger;
    if (Zalrotor.LogicAnalyzer.Serial.InstrumentTriggerValue.triggerDisabled != trigger) {
      immoduleTrigger = ImModuleTrigger.noModuleTrigger;
    } else {
      immoduleTrigger = ImModuleTrigger.stopModuleTrigger;
    }
    return immoduleTrigger;
  }

  /// <summary>
  /// Rebuilds a Guid from the 16 bytes of a native GUID. Bytes 0 to 3 are read as one uint, bytes 4
  /// to 5 and 6 to 7 as ushorts in the machine's byte order, and bytes 8 to 15 are passed one by
  /// one. The pointer must address 16 readable bytes.
  /// </summary>
  internal static unsafe System.Guid SystemGuidFromSerial (_GUID* guid) {
    byte* bytes = (byte*)guid;
    return new System.Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
  }

  /// <summary>
  /// Only the four clock signals have system counterparts; every other internal signal becomes
  /// sigUnknown.
  /// </summary>
  internal static SystemSignal AfxInternalSignalsToTA (Zalrotor.LogicAnalyzer.Serial.InternalSignals sig) {
    SystemSignal sys;
    switch (sig) {
      case Zalrotor.LogicAnalyzer.Serial.InternalSignals.clockA:
        sys = SystemSignal.sigClockA;
        break;
      case Zalrotor.LogicAnalyzer.Serial.InternalSignals.clockB:
        sys = SystemSignal.sigClockB;
        break;
      case Zalrotor.LogicAnalyzer.Serial.InternalSignals.clockC:
        sys = SystemSignal.sigClockC;
        break;
      case Zalrotor.LogicAnalyzer.Serial.InternalSignals.clockD:
        sys = SystemSignal.sigClockD;
        break;
      default:
        sys = SystemSignal.sigUnknown;
        break;
    }
    return sys;
  }

  /// <summary>
  /// The int at byte 4 of the creation info holds a GCHandle stored as an integer. It is turned
  /// back into a handle and freed, and the slot is zeroed to mark that it no longer holds a live
  /// handle.
  /// </summary>
  internal static unsafe void CControlCreationInfoExFreeHandle (Microsoft.VisualC.MFC.CControlCreationInfoEx* creationInfo) {
    GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)creationInfo + 4));
    handle.Free();
    *(int*)((byte*)creationInfo + 4) = 0;
  }

  /// <summary>
  /// The control-site pointer is read at offset 84 when the int at offset 176 is 1, and at offset
  /// 168 otherwise. The control found through that site is treated as a PolarityButton. State gets
  /// nActivity cast to PolarityState, and Inverse is set from bInvert.
  /// </summary>
  internal static unsafe void CWinActivityCtrl_SetActivity (CWinActivityCtrl* pNativeTarget, int nActivity, int bInvert) {
    Microsoft.VisualC.MFC.CWinFormsControlSite* controlSite;
    System.Windows.Forms.Control control;
    // For example, a flag of 1 reads the site at offset 84, while 0 or any other value reads it at
    // offset 168.
    int siteOffset = (*(int*)((byte*)pNativeTarget + 176) == 1) ? 84 : 168;

    controlSite = (Microsoft.VisualC.MFC.CWinFormsControlSite*)*(int*)((byte*)pNativeTarget + siteOffset);
    control = null;
    if (controlSite != null) {
      control = dky(controlSite);
    }
    ((Zalrotor.LogicAnalyzer.Controls.PolarityButton)control).State = (Zalrotor.LogicAnalyzer.Controls.PolarityButton.PolarityState)nActivity;

    // Only exactly 1 counts as inverted, so a bInvert of 2 sets Inverse to false.
    bool inverse = bInvert == 1;
    // The site pointer is read again from the same offset before the second property is set.
    controlSite = (Microsoft.VisualC.MFC.CWinFormsControlSite*)*(int*)((byte*)pNativeTarget + siteOffset);
    control = null;
    if (controlSite != null) {
      control = dky(controlSite);
    }
    ((Zalrotor.LogicAnalyzer.Controls.PolarityButton)control).Inverse = inverse;
  }

  internal static unsafe void CcfActControlSizeCSize (Microsoft.VisualC.MFC.PolarityButtonWnd* @this) {
    CWndDelete((CWnd*)@this);
  }

  internal static unsafe void CcfActControlSizeCSmall (Microsoft.VisualC.MFC.PolaritySmallButtonWnd* @this) {
    CWndDelete((CWnd*)@this);
  }

  /// <summary>
  /// Copies the managed PolarityButton.ControlSize into the native CSize, width in the first int
  /// and height in the int at offset 4. For example, a 40 by 20 size gives cx 40 and cy 20. The
  /// same pointer is returned so the caller can use it as its result.
  /// </summary>
  internal static unsafe CSize* PolarityButtonSize_get (CSize* pNativeTarget) {
    System.Drawing.Size controlSize = Zalrotor.LogicAnalyzer.Controls.PolarityButton.ControlSize;
    *(int*)((byte*)pNativeTarget + 4) = controlSize.Height;
    *(int*)pNativeTarget = controlSize.Width;
    return pNativeTarget;
  }

  /// <summary>
  /// Same as PolarityButtonSize_get, but the size comes from PolaritySmallButton.SmallControlSize.
  /// </summary>
  internal static unsafe CSize* PolaritySmallButtonSize_get (CSize* pNativeTarget) {
    System.Drawing.Size smallControlSize = Zalrotor.LogicAnalyzer.Controls.PolaritySmallButton.SmallControlSize;
    *(int*)((byte*)pNativeTarget + 4) = smallControlSize.Height;
    *(int*)pNativeTarget = smallControlSize.Width;
    return pNativeTarget;
  }

  /// <summary>
  /// Returns the element pointer stored at offset 96 as it stands, so an unset field comes back as
  /// null.
  /// </summary>
  internal static unsafe CcmElement* CnetvActivityCtrl_GetElement (CnetvActivityCtrl* pNativeTarget) {
    return (CcmElement*)*(int*)((byte*)pNativeTarget + 96);
  }

  /// <summary>
  /// The compare state is kept in a byte cell, and its raw byte is reinterpreted as a
  /// CompareStatus.
  /// </summary>
  internal static unsafe CompareStatus CcmDataCompareState_GetCompareStatus (CcmDataCompareState* pNativeTarget) {
    return (CompareStatus)CafcByteCell_Value((CafcByteCell*)pNativeTarget);
  }

  internal static unsafe Zalrotor.LogicAnalyzer.NetComponents.DataCompareCtrl ccmWinControl_DataCompareCtrl_get (CWinDataCompareCtrl* pNativeTarget) {
    // The site pointer lives at offset 84. Without a site the control stays null, and the cast
    // then yields a null DataCompareCtrl.
    Microsoft.VisualC.MFC.CWinFormsControlSite* controlSite = (Microsoft.VisualC.MFC.CWinFormsControlSite*)*(int*)((byte*)pNativeTarget + 84);
    System.Windows.Forms.Control control = null;
    if (controlSite != null) {
      control = dky(controlSite);
    }
    return (Zalrotor.LogicAnalyzer.NetComponents.DataCompareCtrl)control;
  }

  internal static unsafe void CcfExtDataCompareMenuWnd (Microsoft.VisualC.MFC.DataCompareMenuWnd* @this) {
    CWndDelete((CWnd*)@this);
  }

  internal static unsafe void CompareStatusImageListDeleter (CompareStatusImageList* @this) {
    CPtrArrayDelete((CPtrArray*)@this);
  }

  internal static unsafe void CcdExtDataCompareWnd (Microsoft.VisualC.MFC.DataCompareWnd* @this) {
    CWndDelete((CWnd*)@this);
  }

  /// <summary>
  /// Chooses a bitmap index for a status: noMatch gives 1, match gives 2, and every other status
  /// gives 0.
  /// </summary>
  internal static unsafe int CnetvDataCompareCtrl_CsmDataCompareState (CnetvDataCompareCtrl* pNativeTarget, CompareStatus eCompareStatus) {
    int bitmapMapping = 0;
    switch (eCompareStatus) {
      case CompareStatus.noMatch:
        bitmapMapping = 1;
        break;
      case CompareStatus.match:
        bitmapMapping = 2;
        break;
    }
    return bitmapMapping;
  }

  internal static unsafe CWinDataCompareCtrl.delegate_proxy_type CnmCompareStatusChangeWrapper (msclr.delegate_map.@internal.DataCompareDelegateProxyFactory* proxyFactory, CWinDataCompareCtrl* pNativeTarget) {
    // The factory keeps a GCHandle at offset 4. The proxy is created on the first call, bound to
    // that call's pNativeTarget and stored in the handle. Later calls return that same proxy
    // whatever target they pass.
    GCHandle proxyHandle = (GCHandle)new IntPtr(*(int*)((byte*)proxyFactory + 4));
    if (proxyHandle.Target == null) {
      proxyHandle.Target = new CWinDataCompareCtrl.delegate_proxy_type(pNativeTarget);
    }
    return (CWinDataCompareCtrl.delegate_proxy_type)proxyHandle.Target;
  }

  [System.Diagnostics.DebuggerStepThrough()]
  internal static unsafe void CcymCTConfigDelete (CTConfigHandleHolder* @this) {
    // The holder's first int is a GCHandle. It is freed and the int zeroed so the holder no longer
    // refers to it.
    GCHandle handle = (GCHandle)new IntPtr(*(int*)@this);
    handle.Free();
    *(int*)@this = 0;
  }

  [System.Diagnostics.DebuggerStepThrough()]
  internal static unsafe void CcymHWSetupDelete (HWSetupHandleHolder* @this) {
    // Same release as CcymCTConfigDelete, applied to the hardware-setup holder.
    GCHandle handle = (GCHandle)new IntPtr(*(int*)@this);
    handle.Free();
    *(int*)@this = 0;
  }

  internal static unsafe int TrcPrintAppendMenu (CMenu* menu, uint nFlags, uint nIDNewItem, sbyte* lpszNewItem) {
    // The menu's native handle sits at offset 4 of the CMenu. AppendMenuA returns nonzero when the
    // item was added.
    return AppendMenuA((HMENU__*)*(int*)((byte*)menu + 4), nFlags, nIDNewItem, lpszNewItem);
  }

  internal static unsafe int SendMessage (HWND__* hWnd, uint Msg, uint wParam, int lParam) {
    return SendMessageA(hWnd, Msg, wParam, lParam);
  }

  internal static unsafe CRuntimeClass* CnetvDataSourcePlugInDlg_GetRuntimeClass () {
    // The data-source dialog reports the system-window plug-in dialog's runtime class rather than
    // a class of its own.
    return CnetvSysWindowPlugInDlg_GetThisClass();
  }

  internal static unsafe AFX_MSGMAP* CnetvDataSourcePlugInDlg_GetMessageMap (CnetvDataSourcePlugInDlg* pNativeTarget) {
    return CnetvDataSourcePlugInDlg_GetThisMessageMap();
  }

  internal static unsafe int CcfDataSourceTriggerPlugInDlgInitDlg (CnetvDataSourcePlugInDlg* pNativeTarget) {
    System.Windows.Forms.UserControl userControl;
    DataSourcePlugIn plugIn;
    // The plug-in cell pointer is stored at offset 136. When it is zero there is nothing to embed,
    // and the dialog still reports success.
    uint systemId = (uint)*(int*)((byte*)pNativeTarget + 136);
    if (systemId == 0u) {
      return 1;
    }
    // The chained as-casts give null for a cell with no PlugInProxy, or for a proxy of another
    // plug-in kind, and such cases are skipped quietly.
    plugIn = (CellMapper.GetAssociatedObject((CafcCell*)systemId) as PlugInProxy) as DataSourcePlugIn;
    if (plugIn != null) {
      userControl = plugIn.SystemWindowControl;
      if (userControl != null) {
        // CreateControl makes sure the managed window exists before Handle is read and handed to
        // SetParent.
        userControl.CreateControl();
        IntPtr controlHandle = userControl.Handle;
        // The control becomes a child of the dialog window, whose handle is read at offset 32. The
        // dialog is then sent message 295 with wParam 196611.
        SetParent((HWND__*)controlHandle.ToPointer(), (HWND__*)*(int*)((byte*)pNativeTarget + 32));
        SendMessageA((HWND__*)*(int*)((byte*)pNativeTarget + 32), 295u, 196611u, 0);
      }
    }
    // Every path returns 1, whether a control was embedded or not.
    return 1;
  }

  internal static unsafe void CnetvDataSourcePlugInDlg_BDataExchange (CnetvDataSourcePlugInDlg* pNativeTarget, CDataExchange* pDX) {
    // Both derived dialogs forward data exchange to the system-window dialog's routine, which in
    // turn forwards to the shared dialog.
    CnetvSysWindowPlugInDlgDoDataExchange((CnetvSysWindowPlugInDlg*)pNativeTarget, pDX);
  }

  internal static unsafe CRuntimeClass* CnetvDataWindowPlugInDlg_GetRuntimeClass () {
    return CnetvSysWindowPlugInDlg_GetThisClass();
  }

  internal static unsafe AFX_MSGMAP* CnetvDataWindowPlugInDlg_GetMessageMap (CnetvDataWindowPlugInDlg* pNativeTarget) {
    return CnetvDataWindowPlugInDlg_GetThisMessageMap();
  }

  /// <summary>
  /// Mirrors CcfDataSourceTriggerPlugInDlgInitDlg, except that the cell pointer is read at offset
  /// 140 and the plug-in must be a DataWindowPlugIn.
  /// </summary>
  internal static unsafe int CcfDataWindowPlugInDlgInitDlg (CnetvDataWindowPlugInDlg* pNativeTarget) {
    System.Windows.Forms.UserControl userControl;
    DataWindowPlugIn plugIn;
    uint systemId = (uint)*(int*)((byte*)pNativeTarget + 140);
    if (systemId == 0u) {
      return 1;
    }
    plugIn = (CellMapper.GetAssociatedObject((CafcCell*)systemId) as PlugInProxy) as DataWindowPlugIn;
    if (plugIn != null) {
      userControl = plugIn.SystemWindowControl;
      if (userControl != null) {
        userControl.CreateControl();
        IntPtr controlHandle = userControl.Handle;
        SetParent((HWND__*)controlHandle.ToPointer(), (HWND__*)*(int*)((byte*)pNativeTarget + 32));
        SendMessageA((HWND__*)*(int*)((byte*)pNativeTarget + 32), 295u, 196611u, 0);
      }
    }
    return 1;
  }

  internal static unsafe void CnetvDataWindowPlugInDlg_BDataExchange (CnetvDataWindowPlugInDlg* pNativeTarget, CDataExchange* pDX) {
    CnetvSysWindowPlugInDlgDoDataExchange((CnetvSysWindowPlugInDlg*)pNativeTarget, pDX);
  }

  internal static unsafe CRuntimeClass* CnetvSysWindowPlugInDlg_GetRuntimeClass () {
    // The system-window plug-in dialog reports CcdSharedDialog's runtime class.
    return CcdSharedDialog_GetThisClass();
  }

  internal static unsafe AFX_MSGMAP* CnetvSysWindowPlugInDlg_GetMessageMap (CnetvSysWindowPlugInDlg* pNativeTarget) {
    return CnetvSysWindowPlugInDlg_GetThisMessageMap();
  }

  /// <summary>
  /// The body is empty, so a system close request routed here has no effect.
  /// </summary>
  internal static unsafe void CcfNoEscapeDialogOnSysClose (CnetvSysWindowPlugInDlg* @this) {
  }

  internal static unsafe void CnetvSysWindowPlugInDlgDoDataExchange (CnetvSysWindowPlugInDlg* pNativeTarget, CDataExchange* pDX) {
    CcdSharedDialog_DoDataExchange((CcdSharedDialog*)pNativeTarget, pDX);
  }

  internal static unsafe void CcfSysWindowPlugInDlgOnSysCommand (CnetvSysWindowPlugInDlg* pNativeTarget, uint nID, int lParam) {
    // nID and lParam are not passed on; the helper is always called with true.
    CcfSysWindowPlugInDlgCallAfcOnSysCommand(pNativeTarget, true);
  }

  internal static unsafe int CcfRunTLASystemIfNeeded (CnetvTLAFrameDlg* @this) {
    // If the user cancels the open check, 0 is returned and no update starts.
    if (new TLAFrameDlg.TLAFrameDlg().CanTLASystemOpen((int)TlaProgramId, "", true) == DialogResult.Cancel) {
      return 0;
    }
    BeltaraVRAPI.CRemoteAPI cRemoteAPI = new BeltaraVRAPI.CRemoteAPI();
    if (cRemoteAPI == null) {
      return 0;
    }
    // Starts the update with "vxi", then polls every 500 ms until it is no longer active and waits
    // a further 500 ms. The calling thread is blocked the whole time, with no upper bound on the
    // wait.
    cRemoteAPI.BeltaraVStartRmUpdate("vxi");
    while (cRemoteAPI.BeltaraVIsRMUPdateActive()) {
      Sleep(500u);
    }
    Sleep(500u);
    return 1;
  }

  internal static unsafe int CnetvTLAFrameDlg_RunTLAUpdateRMLib (CnetvTLAFrameDlg* pNativeTarget) {
    // Returns the int flag at offset 16 of the frame dialog unchanged.
    return *(int*)((byte*)pNativeTarget + 16);
  }

  internal static void CcfRunTLAUpdateRMLib (int showProgress) {
    TLAFrameDlg.TLAFrameDlg runTLA = new TLAFrameDlg.TLAFrameDlg();
    // Any nonzero showProgress means the progress display is requested.
    runTLA.UpdateVisaRM((int)TlaProgramId, showProgress != 0);
  }

  internal static unsafe LASeries CjmConfig_LASeries (CjmConfig* pNativeTarget) {
    // The config holds a pointer to a byte cell at offset 244, and that cell's value is cast to
    // LASeries.
    return (LASeries)CafcByteCell_Value((CafcByteCell*)*(int*)((byte*)pNativeTarget + 244));
  }

  internal static unsafe void SigAssignment_Delete (SigAssignment* @this) {
    // Only the string member at offset 12 is destroyed; the object's other fields are left alone.
    CStringDelete((ATL.CAtlString*)((byte*)@this + 12));
  }

  internal static unsafe int ModuleNameArrayAppend (IntArray* @this, int* newElement) {
    // The new element goes at the current size read from offset 8, and SetAtGrow extends the array
    // to hold it. For example, with size 3 it is written at index 3 and 3 is returned.
    int index = *(int*)((byte*)@this + 8);
    ModuleNameArray_SetAtGrow(@this, index, newElement);
    return index;
  }

  internal static unsafe int ModuleNameArrayAppend (IntArray* @this, IntArray* src) {
    // Appending an array to itself is rejected before any resize, so that src is never modified
    // while it is being copied from.
    if (@this == src) {
      AfxThrowInvalidArgException();
    }
    // The result is the index of the first appended element. For example, sizes 3 and 2 give a new
    // size of 5, copies into indexes 3 and 4, and a return value of 3.
    int oldSize = *(int*)((byte*)@this + 8);
    ModuleNameArray_SetSize(@this, oldSize + *(int*)((byte*)src + 8), -1);
    int count = *(int*)((byte*)src + 8);
    int* source = (int*)*(int*)((byte*)src + 4);
    // The destination pointer is taken after SetSize, because resizing may move @this's buffer.
    int* target = (int*)*(int*)((byte*)@this + 4) + oldSize;
    // With nothing to copy the null checks are skipped, so an empty source with no buffer is
    // accepted.
    if (count != 0) {
      if (target == null || source == null) {
        AfxThrowInvalidArgException();
      }
      do {
        count = count - 1;
        *target = *source;
        target++;
        source++;
      } while (count != 0);
    }
    return oldSize;
  }

  internal static unsafe void ModuleNameArrayReadWrite (RegisterBlockArray* @this, CArchive* ar) {
    // Bit 0 of the archive's mode at offset 24 marks loading. When storing, the element count is
    // written; when loading, it is read and the array is resized before any element arrives, so
    // the buffer is large enough.
    if ((*(int*)((byte*)ar + 24) & 1) == 0) {
      CArchive_WriteCount(ar, (uint)*(int*)((byte*)@this + 8));
    } else {
      uint count = CArchive_ReadCount(ar);
      RegisterBlockArray_SetSize(@this, (int)count, -1);
    }
    // The data pointer and size are read only after the possible resize, so loading fills the new
    // buffer.
    ModuleNameArrayReadWriteCCymDriver_RegisterBlock(ar, (CcymModuleDriver.RegisterBlock*)*(int*)((byte*)@this + 4), *(int*)((byte*)@this + 8));
  }

  /// <summary>
  /// Each RegisterBlock is moved as 8 raw bytes, in chunks of at most 268435455 elements. That cap
  /// keeps chunk * 8, at most 2147483640, within both uint and int, so the byte count and the
  /// pointer advance cannot overflow.
  /// </summary>
  internal static unsafe void ModuleNameArrayReadWriteCCymDriver_RegisterBlock (CArchive* ar, CcymModuleDriver.RegisterBlock* pElements, int nCount) {
    // A nonzero count with a null buffer is rejected; a count of zero with a null buffer is
    // accepted.
    if (nCount != 0 && pElements == null) {
      AfxThrowInvalidArgException();
    }
    uint remaining = (uint)nCount;
    CcymModuleDriver.RegisterBlock* registerBlock = pElements;
    uint chunk;
    if ((*(int*)((byte*)ar + 24) & 1) == 0) {
      while (remaining > 0u) {
        chunk = (remaining < 268435455u) ? remaining : 268435455u;
        CArchive_Write(ar, registerBlock, chunk * 8u);
        remaining = remaining - chunk;
        registerBlock = (CcymModuleDriver.RegisterBlock*)((byte*)registerBlock + (int)(chunk * 8u));
      }
    } else {
      while (remaining > 0u) {
        chunk = (remaining < 268435455u) ? remaining : 268435455u;
        // A short read raises an archive exception with code 3, so partially filled elements are
        // not passed back as success.
        if (CArchive_Read(ar, registerBlock, chunk * 8u) != chunk * 8u) {
          AfxThrowArchiveException(3, 0);
          break;
        }
        remaining = remaining - chunk;
        registerBlock = (CcymModuleDriver.RegisterBlock*)((byte*)registerBlock + (int)(chunk * 8u));
      }
    }
  }

  /// <summary>
  /// The body is empty, so this delete overload frees nothing.
  /// </summary>
  internal static unsafe void delete (void* size, void* place) {
  }

  internal static unsafe void CccLogicProductDescriptionInfoDataArrayDelete (ProductDescriptionInfoDataArray* @this) {
    CObArrayDelete((CObArray*)@this);
  }

  internal static unsafe int GblDefaultColor (ATL.CAtlString* colorScheme, sbyte* colorName) {
    // The color map pointer is taken from offset 4 of the current module state, and the name is
    // looked up within the given scheme.
    return CddColorMap_Lookup(*(int*)((byte*)AfxGetModuleState() + 4), colorScheme, colorName);
  }

  internal static unsafe int CsmRunControlGetState (CsmRunControl* pNativeTarget) {
    // The run state is one data field of the composite cell, selected by SM_RUN_STATE.
    return CafcCompositeCell_Data((CafcCompositeCell*)pNativeTarget, SM_RUN_STATE);
  }

  internal static unsafe SmInstrument CsmInstrumentGetInstrumentType (CsmInstrument* pNativeTarget) {
    // The instrument type is kept in the composite cell's flags under SM_INSTRUMENT_TYPE.
    return (SmInstrument)CafcCompositeCell_Flags((CafcCompositeCell*)pNativeTarget, SM_INSTRUMENT_TYPE);
  }

  internal static unsafe int CsmInstrumentGetAllotmentLeft (CsmInstrument* pNativeTarget) {
    // Returns the int at offset 248 as the remaining allotment, without any lookup.
    return *(int*)((byte*)pNativeTarget + 248);
  }

  internal static unsafe int CsmModuleGetSlotWidth (CsmModule* pNativeTarget) {
    return CafcCompositeCell_Flags((CafcCompositeCell*)pNativeTarget, SM_MODULE_SLOT_WIDTH);
  }

  internal static unsafe int CsmInterprobeSectionContainsCard (CsmInterprobe* pNativeTarget, int card) {
    // Any section number above 0 counts as containing the card; 0 or a negative value yields 0.
    return CsmInterprobeGetSectionFromCard(pNativeTarget, card) > 0 ? 1 : 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool GblArraysCompare (ATL.CAtlString* str1, ATL.CAtlString* str2) {
    return CddCString_CompareNoCase(str1, CddCString_Operator_ACString((ATL.CSimpleString*)str2)) == 0;
  }

  internal static unsafe int ModuleArrayAppend (ModuleArray* @this, CsmModule* newElement) {
    // Appends at the current size read from offset 8 and returns that index, as
    // ModuleNameArrayAppend does.
    int index = *(int*)((byte*)@this + 8);
    CfaCObArray_SetAtGrow((CObArray*)@this, index, (CObject*)newElement);
    return index;
  }

  internal static unsafe ATL.CAtlString* CccStringArrayOperatorIndex (CStringArray* @this, int nIndex) {
    // Valid indexes run from 0 to size minus 1. Each element is 4 bytes, so index 2 lies 8 bytes
    // past the data pointer. An out-of-range index throws an invalid-argument exception.
    if (nIndex >= 0 && nIndex < *(int*)((byte*)@this + 8)) {
      return (ATL.CAtlString*)(*(int*)((byte*)@this + 4) + nIndex * 4);
    }
    AfxThrowInvalidArgException();
    return null;
  }

  internal static unsafe int CcwWndIsIconic (CWnd* window) {
    // The native window handle is read at offset 32 of the CWnd.
    return IsIconic((HWND__*)*(int*)((byte*)window + 32));
  }

  internal static unsafe void GblListenerPointerArrayDelete (ListenerPointerArray* @this) {
    CPtrArrayDelete((CPtrArray*)@this);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool DifferentString (ATL.CAtlString* str1, ATL.CAtlString* str2) {
    return CddCString_CompareNoCase(str1, CddCString_Operator_ACString((ATL.CSimpleString*)str2)) != 0;
  }

  internal static unsafe void ModuleArrayDelete (ModuleObArray* @this) {
    CObArrayDelete((CObArray*)@this);
  }

  internal static unsafe AFX_MSGMAP* CnetdLockWindowsDialog_GetMessageMap (CnetdLockWindowsDialog* pNativeTarget) {
    return CnetdLockWindowsDialog_GetThisMessageMap();
  }

  /// <summary>
  /// Switching to center stores 1 in the field at offset 132 and disables items 1411 and 1409.
  /// Message 241 is then sent with 0 to item 1407 and with 1 to item 1408.
  /// CnetdLockWindowsDialogSwitchToAbove performs the reverse of each step.
  /// </summary>
  internal static unsafe void CnetdLockWindowsDialogSwitchToCenter (CnetdLockWindowsDialog* @this) {
    *(int*)((byte*)@this + 132) = 1;
    CWnd_EnableWindow(CnetdWindow_GetDlgItem((CWnd*)@this, 1411), 0);
    CWnd_EnableWindow(CnetdWindow_GetDlgItem((CWnd*)@this, 1409), 0);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1407) + 32), 241u, 0u, 0);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1408) + 32), 241u, 1u, 0);
  }

  internal static unsafe void CnetdLockWindowsDialogSwitchToAbove (CnetdLockWindowsDialog* @this) {
    *(int*)((byte*)@this + 132) = 0;
    CWnd_EnableWindow(CnetdWindow_GetDlgItem((CWnd*)@this, 1411), 1);
    CWnd_EnableWindow(CnetdWindow_GetDlgItem((CWnd*)@this, 1409), 1);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1407) + 32), 241u, 1u, 0);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1408) + 32), 241u, 0u, 0);
  }

  /// <summary>
  /// Stores 0 in the field at offset 136 and sends message 241 with 1 to item 1646 and with 0 to
  /// item 1648. The normal-window switch below reverses both the field value and the pair.
  /// </summary>
  internal static unsafe void CnetdLockWindowsDialogSwitchCenterWindowCtrls (CnetdLockWindowsDialog* @this) {
    *(int*)((byte*)@this + 136) = 0;
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1646) + 32), 241u, 1u, 0);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1648) + 32), 241u, 0u, 0);
  }

  internal static unsafe void CnetdLockWindowsDialogSwitchNormalWindowCtrls (CnetdLockWindowsDialog* @this) {
    *(int*)((byte*)@this + 136) = 1;
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1648) + 32), 241u, 1u, 0);
    SendMessageA((HWND__*)*(int*)((byte*)CnetdWindow_GetDlgItem((CWnd*)@this, 1646) + 32), 241u, 0u, 0);
  }

  internal static unsafe void CddDialogOnOK (CnetdLockWindowsDialog* @this) {
    CDialog_OnOK((CDialog*)@this);
  }

  internal static unsafe void CcfWindowInvalidate (CWnd* window, int bErase) {
    // A null rectangle marks the whole client area for repainting; bErase chooses whether the
    // background is erased.
    InvalidateRect((HWND__*)*(int*)((byte*)window + 32), null, bErase);
  }

  internal static unsafe int CcwComboBoxSetCurSel (CComboBox* comboBox, int nSelect) {
    // The return value is the selected index, or an error value when nSelect is out of range.
    return SendMessageA((HWND__*)*(int*)((byte*)comboBox + 32), CB_SETCURSEL, (uint)nSelect, 0);
  }

  internal static unsafe AFX_MSGMAP* CnetdWindowNameCheck_GetMessageMap (CnetdWindowNameCheck* pNativeTarget) {
    return CnetdWindowNameCheck_GetThisMessageMap();
  }

  internal static unsafe int CnetdWindowNameCheck_IsChecked (CnetdWindowNameCheck* pNativeTarget) {
    // Returns the stored flag at offset 136, which may hold any int SetCheck was given.
    return *(int*)((byte*)pNativeTarget + 136);
  }

  /// <summary>
  /// The raw value is stored, so passing 5 keeps 5 in the field. The check box, item 1412 when
  /// present, gets message 241 with 1 for any nonzero value and 0 for zero.
  /// </summary>
  internal static unsafe void CnetdWindowNameCheck_SetCheck (CnetdWindowNameCheck* pNativeTarget, int @checked) {
    *(int*)((byte*)pNativeTarget + 136) = @checked;
    CButton* centerCheck = (CButton*)CnetdWindow_GetDlgItem((CWnd*)pNativeTarget, 1412);
    if (centerCheck != null) {
      uint checkState = (*(int*)((byte*)pNativeTarget + 136) == 0) ? 0u : 1u;
      SendMessageA((HWND__*)*(int*)((byte*)centerCheck + 32), 241u, checkState, 0);
    }
  }

  internal static BackgroundTaskManager GetBackgroundTaskManager () {
    TlaSystem tla;
    // Follows NetRoot's plug-in support object to its system and then to the task manager; a
    // missing link at any step gives null.
    TlaPlugInSupport tlaPlugInObject = NetRoot.TlaPlugInSupportObject;
    if (tlaPlugInObject != null) {
      tla = tlaPlugInObject.System as TlaSystem;
      if (tla != null) {
        return tla.BgTaskManager;
      }
    }
    return null;
  }

  internal static void AbortDownload () {
    // Does nothing when no background task manager is available.
    BackgroundTaskManager taskManager = GetBackgroundTaskManager();
    if (taskManager != null) {
      taskManager.Abort();
    }
  }

  internal static unsafe CRuntimeClass* CnetdLockWindowsDialog_GetRuntimeClass () {
    return CcdDialog_GetRuntimeClass();
  }

  internal static unsafe int CnetmLockWindowsManager_GetLockCenterPositions (CnetmLockWindowsManager* pNativeTarget) {
    // Defaults to locked, so native callers see 1 when no lock manager exists.
    bool lockCenters = true;
    LockWindowsManager lockWindowsManagerObject = NetRoot.LockWindowsManagerObject;
    if (lockWindowsManagerObject != null) {
      lockCenters = lockWindowsManagerObject.LockCenterPositions;
    }
    return lockCenters ? 1 : 0;
  }

  internal static unsafe void CnetmLockWindowsManager_SetLockCenterPositions (CnetmLockWindowsManager* pNativeTarget, int lockCenters) {
    bool lockCenterPositions;
    LockWindowsManager lockWindowsManagerObject = NetRoot.LockWindowsManagerObject;
    // Any nonzero lockCenters means true. Without a lock manager the value is dropped.
    lockCenterPositions = true;
    if (lockCenters == 0) lockCenterPositions = false;
    if (lockWindowsManagerObject != null) lockWindowsManagerObject.LockCenterPositions = lockCenterPositions;
  }

  internal static unsafe void CnetmLockWindowsManager_UnlockAllWindows (CnetmLockWindowsManager* pNativeTarget) {
    NetRoot.LockWindowsManagerObject?.UnlockAllWindows();
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool DifferentString (ATL.CAtlString* str1, sbyte* psz2) {
    // Same case-insensitive test as the other DifferentString overload, but against a plain
    // null-terminated string.
    return CddCString_CompareNoCase(str1, psz2) != 0;
  }

  internal static unsafe void CnetmPathUtilLoadPathCellsArrayDelete (LoadPathCellsArray* @this) {
    CafcArrayCellDelete((CafcArrayCell*)@this);
  }

  /// <summary>
  /// Each native path type maps to the managed one of the same meaning; any unlisted value becomes
  /// UnknownFile.
  /// </summary>
  internal static PathUtils.PathType PathTypeFromCcm (CnetmPathUtils.PathType type) {
    PathUtils.PathType pathType;
    switch (type) {
      case CnetmPathUtils.PathType.pathSystemModuleFile:
        pathType = PathUtils.PathType.SystemModuleFile;
        break;
      case CnetmPathUtils.PathType.pathTriggerFile:
        pathType = PathUtils.PathType.TriggerFile;
        break;
      case CnetmPathUtils.PathType.pathLASignalSetupFile:
        pathType = PathUtils.PathType.LaSignalSetupFile;
        break;
      case CnetmPathUtils.PathType.pathSymbolFile:
        pathType = PathUtils.PathType.SymbolFile;
        break;
      case CnetmPathUtils.PathType.pathFilterDefFile:
        pathType = PathUtils.PathType.FilterDefFile;
        break;
      case CnetmPathUtils.PathType.pathSearchDefFile:
        pathType = PathUtils.PathType.SearchDefFile;
        break;
      case CnetmPathUtils.PathType.pathDataExportFile:
        pathType = PathUtils.PathType.DataExportFile;
        break;
      case CnetmPathUtils.PathType.pathStatisticsFile:
        pathType = PathUtils.PathType.StatisticsFile;
        break;
      case CnetmPathUtils.PathType.pathRepetitiveSaveFile:
        pathType = PathUtils.PathType.RepetitiveSaveFile;
        break;
      case CnetmPathUtils.PathType.pathRepetitiveExeFile:
        pathType = PathUtils.PathType.RepetitiveExeFile;
        break;
      case CnetmPathUtils.PathType.pathVisaStub:
        pathType = PathUtils.PathType.VisaStub;
        break;
      case CnetmPathUtils.PathType.pathLogFiles:
        pathType = PathUtils.PathType.LogFiles;
        break;
      case CnetmPathUtils.PathType.pathProblemReports:
        pathType = PathUtils.PathType.ProblemReports;
        break;
      case CnetmPathUtils.PathType.pathFirmwareLogs:
        pathType = PathUtils.PathType.FirmwareLogs;
        break;
      case CnetmPathUtils.PathType.pathSystemSupportFiles:
        pathType = PathUtils.PathType.SystemSupportFiles;
        break;
      case CnetmPathUtils.PathType.pathSystemFiles:
        pathType = PathUtils.PathType.SystemFiles;
        break;
      case CnetmPathUtils.PathType.pathTLAInstallPath:
        pathType = PathUtils.PathType.TLAInstallPath;
        break;
      case CnetmPathUtils.PathType.pathSerialPath:
        pathType = PathUtils.PathType.SerialPath;
        break;
      default:
        pathType = PathUtils.PathType.UnknownFile;
        break;
    }
    return pathType;
  }

  internal static PathUtils.PathFlavor PathFlavorFromCcm (CnetmPathUtils.PathFlavor flavor) {
    PathUtils.PathFlavor pathFlavor;
    switch (flavor) {
      case CnetmPathUtils.PathFlavor.pflLoad:
        pathFlavor = PathUtils.PathFlavor.Load;
        break;
      case CnetmPathUtils.PathFlavor.pflSave:
        pathFlavor = PathUtils.PathFlavor.Save;
        break;
      // Any flavor other than save is treated as load.
      default:
        pathFlavor = PathUtils.PathFlavor.Load;
        break;
    }
    return pathFlavor;
  }

  internal static unsafe void CnetmPathUtilCellDelete (CnetmPathUtilCell* @this) {
    CafcStringCellDelete((CafcStringCell*)@this);
  }

  internal static unsafe void CnetmPathUtilLATriggerArrayCellDelete (CnetmPathUtilLATriggerArrayCell* @this) {
    CafcArrayCellDelete((CafcArrayCell*)@this);
  }

  internal static unsafe CRuntimeClass* CnetmPathUtilLATriggerArrayCell_GetRuntimeClass () {
    return CafcArrayCell_GetThisClass();
  }

  internal static unsafe CnetmPathUtilLATriggerCell* CnetmPathUtilLATriggerArrayCell_Get (CnetmPathUtilLATriggerArrayCell* pNativeTarget, int index) {
    // Returns the array cell's element at index, cast to the trigger cell type, with bounds
    // handling left to CafcArrayCell_GetAt.
    return (CnetmPathUtilLATriggerCell*)CafcArrayCell_GetAt((CafcArrayCell*)pNativeTarget, index);
  }

  internal static unsafe void CnetmPathUtilLATriggerCellDelete (CnetmPathUtilLATriggerCell* @this) {
    CafcStringCellDelete((CafcStringCell*)@this);
  }

  internal static unsafe CnetmHWSetup* CreateHWSetupObjects (sbyte* firmwareID, CsmInstrument* systemInst, CcymConfig* config) {
    HWSetup hwSetup;
    // The firmware ID is read as a null-terminated string. The native setup pointer is returned
    // only when the serial manager exists and produced a HWSetup; otherwise the result is null.
    SerialManager serialManagerObject = NetRoot.SerialManagerObject;
    if (serialManagerObject != null) {
      hwSetup = serialManagerObject.CreateHWSetupObjects(new string(firmwareID), systemInst, config);
      if (hwSetup != null) {
        return hwSetup.GetCnetmHWSetup();
      }
    }
    return null;
  }

  internal static unsafe CnetmPlugIn* CreateModuleConfigObjects (sbyte* firmwareID, CsmInstrument* systemInst, CnetmHWSetup* hwSetup) {
    // The native setup must map back to a managed HWSetup before the serial manager is asked. A
    // null pointer, an unmapped setup, a missing manager or no plug-in all return null.
    if (hwSetup != null) {
      PlugIn plugIn;
      SerialManager serialManagerObject;
      HWSetup managedSetup = CellMapper.GetAssociatedObject((CafcCell*)hwSetup) as HWSetup;
      if (managedSetup != null) {
        serialManagerObject = NetRoot.SerialManagerObject;
        if (serialManagerObject != null) {
          plugIn = serialManagerObject.CreateModuleConfigObjects(new string(firmwareID), systemInst, managedSetup);
          if (plugIn != null) {
            return plugIn.GetAfcPlugIn();
          }
        }
      }
    }
    return null;
  }

  internal static void DeleteAllSerialObjects () {
    // Has no effect when no serial manager exists.
    SerialManager serialManagerObject = NetRoot.SerialManagerObject;
    if (serialManagerObject != null) {
      serialManagerObject.DeleteAllSerialObjects();
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsLoadCompatibleFwID (sbyte* firmwareID1, sbyte* firmwareID2) {
    SerialManager serialManagerObject;
    bool compatible = false;
    serialManagerObject = NetRoot.SerialManagerObject;
    // Both IDs must be non-null and a manager must exist; otherwise the IDs are reported as
    // incompatible.
    if (serialManagerObject != null && firmwareID1 != null && firmwareID2 != null) {
      compatible = serialManagerObject.IsLoadCompatibleFwID(new string(firmwareID1), new string(firmwareID2));
    }
    return compatible;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool CompatibleModules (CsmModule* module1, CsmModule* module2) {
    SerialManager serialManagerObject;
    bool compatible = false;
    serialManagerObject = NetRoot.SerialManagerObject;
    // A null module or a missing manager makes the result false without asking the manager.
    if (serialManagerObject != null && module1 != null && module2 != null) {
      compatible = serialManagerObject.CompatibleModules(module1, module2);
    }
    return compatible;
  }

  internal static void BlockDataWindowsChanged ([MarshalAs(UnmanagedType.U1)] bool isBlocked) {
    // Has no effect when no TlaSystem is available.
    TlaSystem tla = TlaSystem.GetGCSystem();
    if (tla != null) {
      tla.BlockDataWindowsChanged(isBlocked);
    }
  }

}
