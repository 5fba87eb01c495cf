/*
 * Glue between native MFC objects and managed components for a logic-analyzer user interface,
 * reading native fields at fixed byte offsets. Many methods read a pointer from a native object,
 * forward to a helper when it is non-zero, and otherwise return a fixed default. Array accessors
 * check an index against a stored count before computing an element address. Drag-and-drop
 * handlers check for a clipboard format before calling the shared measurable-view handlers.
 * Compare-setup dialog methods translate between combo-box rows and compare points and enable
 * groups of controls. Group-value-control wrappers reach a managed combo box through a COM
 * pointer, and factories build native objects while releasing memory if construction fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Serial;

unsafe partial class Module1
{

    internal static void egp(CnetvPlugInTriggerView* self)
    {
    }

    internal static bool egq(CnetvPlugInTriggerView* self, bool f)
    {
        return false;
    }

    /// <summary>
    /// Allocates a 184-byte block and runs egv on it. If egv throws, dbf releases the block before
    /// the exception is rethrown, so a half-built view is not left allocated. A null allocation
    /// returns null without calling egv.
    /// </summary>
    internal static CObject* egr()
    {
        CnetvPlugInTriggerView* view = (CnetvPlugInTriggerView*)@new(184u);
        if (view != null)
        {
            try
            {
                return (CObject*)egv(view);
            }
            catch
            {
                dbf(view);
                throw;
            }
        }
        return null;
    }

    internal static CRuntimeClass* egs()
    {
        return edw();
    }

    /// <summary>
    /// The deskew forwarders from here on read a 32-bit pointer at offset 160 of the manager. A
    /// zero pointer returns a default without calling the helper: status 22 for the
    /// status-returning methods, -1 in ehn, and 0 for the long conversions.
    /// </summary>
    internal static JmAutoDeskewStatus egz(CjmAutoDeskewManager* self, JmTimeRange* range)
    {
        // The field is read as a signed int and widened to uint, so the layout assumes 32-bit
        // pointers.
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fux(manager, range);
        }
        return (JmAutoDeskewStatus)22;
    }

    internal static JmAutoDeskewStatus eha(CjmAutoDeskewManager* self, sbyte* chanName)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fuw(manager, chanName);
        }
        return (JmAutoDeskewStatus)22;
    }

    internal static JmAutoDeskewStatus ehb(CjmAutoDeskewManager* self, sbyte* chanName)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fuv(manager, chanName);
        }
        return (JmAutoDeskewStatus)22;
    }

    internal static void ehc(CjmAutoDeskewManager* self)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            fuu(manager, 1);
        }
    }

    /// <summary>
    /// Unlike the offset-160 forwarders, ehk and ehl use the pointer at offset 132. ehk passes the
    /// window by value and ehl passes it by pointer.
    /// </summary>
    internal static JmAutoDeskewStatus ehk(CjmAutoDeskewManager* self, sbyte* chanName, JmTimeRange violationWindow)
    {
        uint dpSetup = (uint)(*(int*)((nint)self + 132));
        if (dpSetup != 0)
        {
            return fut(dpSetup, chanName, violationWindow);
        }
        return (JmAutoDeskewStatus)22;
    }

    internal static JmAutoDeskewStatus ehl(CjmAutoDeskewManager* self, sbyte* chanName, JmTimeRange* violationWindow)
    {
        uint dpSetup = (uint)(*(int*)((nint)self + 132));
        if (dpSetup != 0)
        {
            return fus(dpSetup, chanName, violationWindow);
        }
        return (JmAutoDeskewStatus)22;
    }

    internal static int ehn(CjmAutoDeskewManager* self, sbyte* chanName)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fuq(manager, chanName);
        }
        return -1;
    }

    /// <summary>
    /// A missing manager returns 0, which callers cannot tell apart from a real conversion result
    /// of 0.
    /// </summary>
    internal static long ehp(CjmAutoDeskewManager* self, long picoseconds, long skew)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fup(manager, picoseconds, skew);
        }
        return 0;
    }

    /// <summary>
    /// When the manager pointer is zero, neither output is written, so callers must initialize
    /// numerator and denominator themselves.
    /// </summary>
    internal static void ehq(CjmAutoDeskewManager* self, long* numerator, long* denominator)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            fuo(manager, numerator, denominator);
        }
    }

    internal static long ehs(CjmAutoDeskewManager* self, long skew)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return fum(manager, skew);
        }
        return 0;
    }

    internal static long eht(CjmAutoDeskewManager* self, long skew)
    {
        uint manager = (uint)(*(int*)((nint)self + 160));
        if (manager != 0)
        {
            return ful(manager, skew);
        }
        return 0;
    }

    /// <summary>
    /// The array keeps its data pointer at offset 4 and its count at offset 8, with 16-byte
    /// elements. For example, index 2 in an array of 5 returns data + 32. A negative index or one
    /// at or beyond the count goes to AfxThrowInvalidArgException, and the null return is reached
    /// only if that call returns.
    /// </summary>
    internal static JmTimeRange* ehv(ja* self, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)self + 8))
        {
            return (JmTimeRange*)(*(int*)((nint)self + 4) + nIndex * 16);
        }
        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// Appends by passing the current count as the target index to eid. With 3 elements, the new
    /// element goes to index 3 and 3 is returned.
    /// </summary>
    internal static int ehw(ja* self, JmTimeRange newElement)
    {
        int index = *(int*)((nint)self + 8);
        eid(self, index, newElement);
        return index;
    }

    internal static int eie(CcmDataBuffer* self)
    {
        return *(int*)((nint)self + 40);
    }

    internal static SearchCond eik(CcmSearchClause2* self)
    {
        // fbg turns the int field at offset 132 into the returned value. The same pattern is used
        // for the other enum getters below.
        return (SearchCond)fbg(*(int*)((nint)self + 132));
    }

    /// <summary>
    /// Fills a search-parameter block by timestamp, writing direction at 0, timestamp at 8 and the
    /// flags at 20 to 32. It does not touch the start-sample field at 16 or the instrument field at
    /// 40. The buffer pointer is stored as a 32-bit int.
    /// </summary>
    internal static CcmSearchParams* eip(CcmSearchParams* self, int p_bDirection, long p_nFromTimestamp, int p_nMaxSamples, int p_bSetSearchLimit, int p_bSkipStartSample, int p_bSearchTransitions, CcmSample* p_pFoundSampleBuffer)
    {
        *(int*)self = p_bDirection;
        *(long*)((nint)self + 8) = p_nFromTimestamp;
        *(int*)((nint)self + 20) = p_nMaxSamples;
        *(int*)((nint)self + 24) = p_bSetSearchLimit;
        *(int*)((nint)self + 28) = p_bSkipStartSample;
        *(int*)((nint)self + 32) = p_bSearchTransitions;
        *(int*)((nint)self + 36) = (int)p_pFoundSampleBuffer;
        return self;
    }

    /// <summary>
    /// Overload keyed by start sample: it writes offset 16 and the instrument at 40 but leaves the
    /// timestamp at 8 unwritten. The returned self allows chained use.
    /// </summary>
    internal static CcmSearchParams* eip(CcmSearchParams* self, int p_bDirection, CcmInstrument* p_nInstrument, int p_nStartSample, int p_nMaxSamples, int p_bSetSearchLimit, int p_bSkipStartSample, int p_bSearchTransitions, CcmSample* p_pFoundSampleBuffer)
    {
        *(int*)self = p_bDirection;
        *(int*)((nint)self + 16) = p_nStartSample;
        *(int*)((nint)self + 20) = p_nMaxSamples;
        *(int*)((nint)self + 24) = p_bSetSearchLimit;
        *(int*)((nint)self + 28) = p_bSkipStartSample;
        *(int*)((nint)self + 32) = p_bSearchTransitions;
        *(int*)((nint)self + 36) = (int)p_pFoundSampleBuffer;
        *(int*)((nint)self + 40) = (int)p_nInstrument;
        return self;
    }

    internal static SearchCondition eis(CcmFSEventProperties* self)
    {
        return (SearchCondition)fbg(*(int*)((nint)self + 172));
    }

    internal static Radix eit(CcmFSEventProperties* self)
    {
        return (Radix)fbg(*(int*)((nint)self + 220));
    }

    internal static FCBaseOffsetType eiu(CcmFSEventProperties* self)
    {
        return (FCBaseOffsetType)fbg(*(int*)((nint)self + 216));
    }

    internal static int eja(CcmSampleRange* self)
    {
        return fbu(*(int*)((nint)self + 144));
    }

    /// <summary>
    /// The waveform drag handlers call fyb to check that the data object offers the clipboard
    /// format stored as a ushort at offset 408. If it does not, the effect stays 0 and the shared
    /// handler is skipped.
    /// </summary>
    internal static uint ejb(CwvWaveformView* self, COleDataObject* dataObject, uint keyState, CPoint point)
    {
        int effect = 0;
        if (fyb(dataObject, *(ushort*)((nint)self + 408), 0) != 0)
        {
            effect = (int)fya((CcvMeasurableView*)self, dataObject, keyState, point);
        }
        return (uint)effect;
    }

    internal static uint ejc(CwvWaveformView* self, COleDataObject* pDataObject, uint dwKeyState, CPoint point)
    {
        int effect = 0;
        if (fyb(pDataObject, *(ushort*)((nint)self + 408), 0) != 0)
        {
            effect = (int)fxz((CcvMeasurableView*)self, pDataObject, dwKeyState, point);
        }
        return (uint)effect;
    }

    internal static int ejd(CwvWaveformView* self, COleDataObject* pDataObject, uint dropEffect, CPoint point)
    {
        int effect = 0;
        if (fyb(pDataObject, *(ushort*)((nint)self + 408), 0) != 0)
        {
            effect = fxy((CcvMeasurableView*)self, pDataObject, dropEffect, point);
        }
        return effect;
    }

    /// <summary>
    /// Delegates to the shared measurable-view handler with no format check, so it runs even when
    /// the other handlers skipped the data object.
    /// </summary>
    internal static void eje(CwvWaveformView* self)
    {
        fxx((CcvMeasurableView*)self);
    }

    /// <summary>
    /// The listing-view handlers mirror the waveform ones, but read the clipboard format at offset
    /// 400.
    /// </summary>
    internal static uint ejf(ClvListingView* self, COleDataObject* dataObject, uint keyState, CPoint point)
    {
        int effect = 0;
        if (fyb(dataObject, *(ushort*)((nint)self + 400), 0) != 0)
        {
            effect = (int)fya((CcvMeasurableView*)self, dataObject, keyState, point);
        }
        return (uint)effect;
    }

    internal static uint ejg(ClvListingView* self, COleDataObject* pDataObject, uint dwKeyState, CPoint point)
    {
        int effect = 0;
        if (fyb(pDataObject, *(ushort*)((nint)self + 400), 0) != 0)
        {
            effect = (int)fxz((CcvMeasurableView*)self, pDataObject, dwKeyState, point);
        }
        return (uint)effect;
    }

    internal static int ejh(ClvListingView* self, COleDataObject* pDataObject, uint dropEffect, CPoint point)
    {
        int effect = 0;
        if (fyb(pDataObject, *(ushort*)((nint)self + 400), 0) != 0)
        {
            effect = fxy((CcvMeasurableView*)self, pDataObject, dropEffect, point);
        }
        return effect;
    }

    internal static void eji(ClvListingView* self)
    {
        fxx((CcvMeasurableView*)self);
    }

    /// <summary>
    /// Registers a new managed wrapper under the cell embedded at offset 116. A null self maps to
    /// cell 0 rather than to address 116. ejk undoes this registration.
    /// </summary>
    internal static void ejj(CsdTlaExplorer* self)
    {
        NetTlaExplorer association = new NetTlaExplorer(self);
        nint cell;
        if (self != null)
        {
            cell = (nint)self + 116;
        }
        else
        {
            cell = 0;
        }
        CellMapper.AddAssociation((CafcCell*)cell, association);
    }

    /// <summary>
    /// Events are unsubscribed while the association still exists, and only then is the association
    /// removed. The object is found through the mapper, so reversing the order would leave it
    /// subscribed and unreachable.
    /// </summary>
    internal static void ejk(CsdTlaExplorer* self)
    {
        nint cell;
        if (self != null)
        {
            cell = (nint)self + 116;
        }
        else
        {
            cell = 0;
        }
        object obj = CellMapper.GetAssociatedObject((CafcCell*)cell);
        if (obj is NetTlaExplorer)
        {
            ((NetTlaExplorer)obj).UnsubscribeFromEvents();
        }
        nint cell2;
        if (self != null)
        {
            cell2 = (nint)self + 116;
        }
        else
        {
            cell2 = 0;
        }
        CellMapper.RemoveAssociation((CafcCell*)cell2);
    }

    internal static JmStorageAcqMode ejn(CjmStorage* self)
    {
        return (JmStorageAcqMode)fbg(*(int*)((nint)self + 128));
    }

    internal static AfcSetValue ejs(jg* self, CcmCompareData.ComparePoint val)
    {
        // The compare point is narrowed to a byte before being stored in the byte cell.
        return fbg((CafcByteCell*)self, (byte)val);
    }

    internal static int ejx(CcmDataBuffer* self)
    {
        return *(int*)((nint)self + 20);
    }

    internal static int ejy(CcmDataBuffer* self)
    {
        return *(int*)((nint)self + 24);
    }

    internal static byte* ejz(CjmMuxMap* self)
    {
        return (byte*)(*(int*)((nint)self + 64));
    }

    internal static int eka(CjmProbeSet* self)
    {
        return fcg(*(int*)((nint)self + 148));
    }

    internal static int ekf(CjmTriggerState* self)
    {
        return fcg(*(int*)((nint)self + 136));
    }

    /// <summary>
    /// Same append pattern as ehw, but for 64-bit elements.
    /// </summary>
    internal static int eki(ji* self, long newElement)
    {
        int index = *(int*)((nint)self + 8);
        ekn(self, index, newElement);
        return index;
    }

    /// <summary>
    /// Works like ehv with 8-byte elements: index 3 returns data + 24. An out-of-range index goes
    /// to AfxThrowInvalidArgException.
    /// </summary>
    internal static long* ekj(ji* self, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)self + 8))
        {
            return (long*)(*(int*)((nint)self + 4) + nIndex * 8);
        }
        AfxThrowInvalidArgException();
        return null;
    }

    internal static void eko(CMapPtrToPtr* self, void* key, void* newValue)
    {
        *(int*)gbf(self, key) = (int)newValue;
    }

    internal static CjmTriggerResource* ekp(jj* self, int nIndex)
    {
        return (CjmTriggerResource*)fcf((CafcArrayCell*)self, nIndex);
    }

    internal static JmStorageMode eks(CjmStorage* self)
    {
        return (JmStorageMode)fbg(*(int*)((nint)self + 132));
    }

    internal static sbyte* ekt(CjmWordRecognizer* self)
    {
        return fax((ATL.bb*)((nint)self + 272));
    }

    /// <summary>
    /// Returns 1 only when the int at offset 132 is not 1 and fgy reports false for the string at
    /// offset 272. Otherwise it returns 0.
    /// </summary>
    internal static int eku(CjmWordRecognizer* self)
    {
        if (*(int*)((nint)self + 132) != 1 && !fgy((ATL.bb*)((nint)self + 272)))
        {
            return 1;
        }
        return 0;
    }

    internal static CcmCompareData.ComparePoint eli(CnetvLACompareSetup* self)
    {
        // The default 3 is kept when CB_GETCURSEL returns -1 for no selection, or any row other
        // than 0 to 2.
        var comparePoint = (CcmCompareData.ComparePoint)3;
        // Reads the current selection of the combo box whose handle is at offset 668.
        switch (SendMessageA(*(int*)((nint)self + 668), CB_GETCURSEL, 0u, 0))
        {
            case 0:
                comparePoint = (CcmCompareData.ComparePoint)2;
                break;
            case 1:
                comparePoint = (CcmCompareData.ComparePoint)1;
                break;
            case 2:
                comparePoint = 0;
                break;
        }
        return comparePoint;
    }

    internal static void elj(CnetvLACompareSetup* self, CcmCompareData.ComparePoint val)
    {
        // Maps each compare point to a row: 0 to row 3, 1 to row 2, 2 to row 0, and 3 to row 1.
        var row = -1;
        switch (val)
        {
            case 0:
                row = 3;
                break;
            case (CcmCompareData.ComparePoint)1:
                row = 2;
                break;
            case (CcmCompareData.ComparePoint)2:
                row = 0;
                break;
            case (CcmCompareData.ComparePoint)3:
                row = 1;
                break;
        }
        // An unknown value leaves row at -1, which clears the selection. This writes to the handle
        // at offset 584 while the reader uses 668.
        SendMessageA(*(int*)((nint)self + 584), CB_SETCURSEL, (uint)row, 0);
    }

    /// <summary>
    /// Reads the managed check box through the WinForms control site at offset 844 and applies its
    /// state to eight controls. The second group is enabled only when the box is checked and the
    /// combo at offset 500 returns something other than row 0, which includes -1 for no selection.
    /// Control 5125 appears in both lists, so its final state comes from the second block.
    /// </summary>
    internal static void elq(CnetvLACompareSetup* self)
    {
        Microsoft.VisualC.MFC.CWinFormsControlSite* site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((nint)self + 844));
        int enable = (((System.Windows.Forms.CheckBox)(site != null ? dky(site) : null)).Checked ? 1 : 0);
        foh(fhz((CWnd*)self, 5130), enable);
        foh(fhz((CWnd*)self, 5131), enable);
        foh(fhz((CWnd*)self, 5122), enable);
        foh(fhz((CWnd*)self, 5132), enable);
        foh(fhz((CWnd*)self, 5125), enable);
        foh(fhz((CWnd*)self, 5133), enable);
        foh(fhz((CWnd*)self, 5142), enable);
        foh(fhz((CWnd*)self, 5134), enable);
        if (SendMessageA(*(int*)((nint)self + 500), CB_GETCURSEL, 0u, 0) != 0 && enable != 0)
        {
            foh((CWnd*)((nint)self + 636), 1);
            foh(fhz((CWnd*)self, 5125), 1);
            foh(fhz((CWnd*)self, 5129), 1);
            foh(fhz((CWnd*)self, 5140), 1);
            foh(fhz((CWnd*)self, 5141), 1);
        }
        else
        {
            foh((CWnd*)((nint)self + 636), 0);
            foh(fhz((CWnd*)self, 5125), 0);
            foh(fhz((CWnd*)self, 5129), 0);
            foh(fhz((CWnd*)self, 5140), 0);
            foh(fhz((CWnd*)self, 5141), 0);
        }
    }

    internal static void elx(CnetvLACompareSetup* self, CDataExchange* pDX)
    {
        // The base dialog exchange runs first. Each DDX_Control then binds a dialog ID to a member
        // window, placed 84 bytes apart starting at offset 132.
        fhv((CcdSharedDialog*)self, pDX);
        DDX_Control(pDX, 5146, (CWnd*)((nint)self + 132));
        DDX_Control(pDX, 5147, (CWnd*)((nint)self + 216));
        DDX_Control(pDX, 5130, (CWnd*)((nint)self + 300));
        DDX_Control(pDX, 5132, (CWnd*)((nint)self + 384));
        DDX_Control(pDX, 5122, (CWnd*)((nint)self + 468));
        DDX_Control(pDX, 5134, (CWnd*)((nint)self + 552));
        DDX_Control(pDX, 5127, (CWnd*)((nint)self + 636));
    }

    internal static AFX_MSGMAP* ely(CnetvLACompareSetup* self)
    {
        return elz();
    }

    /// <summary>
    /// Each handler below performs its own update and then calls els to refresh the dialog, except
    /// emk.
    /// </summary>
    internal static void emb(CnetvLACompareSetup* self)
    {
        elp(self, 0);
        els(self);
    }

    internal static void eme(CnetvLACompareSetup* self)
    {
        emm(self, 5125, CM_CMP_START_SAMPLE);
        els(self);
    }

    internal static void emf(CnetvLACompareSetup* self)
    {
        emm(self, 5129, CM_CMP_COUNT);
        els(self);
    }

    internal static void emg(CnetvLACompareSetup* self)
    {
        emm(self, 5133, CM_CMP_ALI_START_OFFSET);
        els(self);
    }

    internal static void emh(CnetvLACompareSetup* self)
    {
        elr(self, 0);
        els(self);
    }

    internal static void emj(CnetvLACompareSetup* self)
    {
        elt(self);
        els(self);
    }

    internal static void emk(CnetvLACompareSetup* self)
    {
        // Unlike the other handlers, emk calls fhr on the window before elt, then finishes with
        // foe on the dialog and does not call els.
        fhr((CWnd*)self);
        elt(self);
        foe((CDialog*)self);
    }

    internal static void emn(CnetvLACompareSetup* self, tagNMHDR* pNMHDR, int* pResult)
    {
        // The int is read 16 bytes into the notification, which is past the 12-byte NMHDR on
        // 32-bit. It is passed with the control ID and compare constant to eml, and the result is
        // set to 0.
        eml(self, 5125, CM_CMP_START_SAMPLE, *(int*)((nint)pNMHDR + 16));
        els(self);
        *pResult = 0;
    }

    internal static void emo(CnetvLACompareSetup* self, tagNMHDR* pNMHDR, int* pResult)
    {
        eml(self, 5129, CM_CMP_COUNT, *(int*)((nint)pNMHDR + 16));
        els(self);
        *pResult = 0;
    }

    internal static void emp(CnetvLACompareSetup* self, tagNMHDR* pNMHDR, int* pResult)
    {
        eml(self, 5133, CM_CMP_ALI_START_OFFSET, *(int*)((nint)pNMHDR + 16));
        els(self);
        *pResult = 0;
    }

    internal static void emr(CnetvLACompareSetup* self)
    {
        // Posts message 869 to the window handle at offset 32. Posting is asynchronous, so the
        // handler runs after the current message returns.
        PostMessageA(*(int*)((nint)self + 32), 869u, 0u, 0);
    }

    internal static int emv(CnetvLACompareSetup* self)
    {
        return *(int*)((nint)self + 752);
    }

    /// <summary>
    /// The GCHandle value comes from offset 4. The first call creates and caches a proxy for
    /// pNativeTarget. Later calls return that cached proxy even if a different target is passed.
    /// </summary>
    internal static CnetvLACompareSetup.delegate_proxy_type emw(msclr.delegate_map.@internal.gk* self, CnetvLACompareSetup* pNativeTarget)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)((nint)self + 4));
        if (handle.Target == null)
        {
            handle.Target = new CnetvLACompareSetup.delegate_proxy_type(pNativeTarget);
        }
        return (CnetvLACompareSetup.delegate_proxy_type)handle.Target;
    }

    internal static Zalrotor.LogicAnalyzer.Controls.CheckBox emy(Microsoft.VisualC.MFC.gj* self)
    {
        // The control site is at offset 80. A null site returns null instead of dereferencing.
        Microsoft.VisualC.MFC.CWinFormsControlSite* site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((nint)self + 80));
        return (Zalrotor.LogicAnalyzer.Controls.CheckBox)(site != null ? dky(site) : null);
    }

    /// <summary>
    /// The trigger forwarders return 0 when enj finds no plug-in. Otherwise they return the plug-in
    /// helper's result.
    /// </summary>
    internal static int eng(CcmDragDropTriggerSetup* self, CcmElement* pElement, ATL.i* sReason)
    {
        var result = 0;
        CnetmTriggerPlugIn* plugIn = enj(self);
        if (plugIn != null)
        {
            result = diw(plugIn, pElement, sReason);
        }
        return result;
    }

    internal static int enh(CcmDragDropTriggerSetup* self, CcmElement* pElement, CcvMeasurableView.ChannelValue nChannelValue, CcmTimestamp* timestamp)
    {
        var result = 0;
        CnetmTriggerPlugIn* plugIn = enj(self);
        if (plugIn != null)
        {
            result = diy(plugIn, pElement, nChannelValue, timestamp);
        }
        return result;
    }

    internal static int eni(CcmDragDropTriggerSetup* self, CcmElement* pElement, CcvMeasurableView.ChannelValue nChannelValue, ATL.i* sToolTip, CcmTimestamp* timestamp)
    {
        var result = 0;
        CnetmTriggerPlugIn* plugIn = enj(self);
        if (plugIn != null)
        {
            result = diz(plugIn, pElement, nChannelValue, sToolTip, timestamp);
        }
        return result;
    }

    /// <summary>
    /// Reports 1 whenever a drag-drop trigger program object exists. The self argument is not used.
    /// </summary>
    internal static int enk(CcmDragDropTriggerSetup* self)
    {
        if (AfxGetDragDropTriggerProgramMT() is null)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// The measurement forwarders follow the same pattern through ens, returning 0 when there is no
    /// plug-in.
    /// </summary>
    internal static int eno(CcmMeasurementSetup* self, CcmElement* pElement)
    {
        var result = 0;
        CnetmLADataMeasurementPlugIn* plugIn = ens(self);
        if (plugIn != null)
        {
            result = dff(plugIn, pElement);
        }
        return result;
    }

    internal static int enp(CcmMeasurementSetup* self, CcmElement* pElement, CcmTimestamp* timestamp, int bIsTimestampValid, CcvMeasurableView.ChannelValue nChannelValue)
    {
        var result = 0;
        CnetmLADataMeasurementPlugIn* plugIn = ens(self);
        if (plugIn != null)
        {
            result = dfg(plugIn, pElement, timestamp, bIsTimestampValid, nChannelValue);
        }
        return result;
    }

    internal static int enq(CcmMeasurementSetup* self, dy* aSelectedElements, dx* aElementValues)
    {
        var result = 0;
        CnetmLADataMeasurementPlugIn* plugIn = ens(self);
        if (plugIn != null)
        {
            result = dfk(plugIn, aSelectedElements, aElementValues);
        }
        return result;
    }

    /// <summary>
    /// Returns 1 only when an attribute exists, MeasuredElementsType is 0, and groups plus channels
    /// is positive. For example, 0 groups and 2 channels return 1, while 0 and 0 return 0.
    /// </summary>
    internal static int enu(CcmMeasurementSetup* self)
    {
        var measurementAttribute = dkq();
        if (measurementAttribute is not null)
        {
            if (measurementAttribute.MeasuredElementsType == 0 && measurementAttribute.NoOfChannelGroups + measurementAttribute.NoOfChannels > 0)
            {
                return 1;
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Both outputs are zeroed first, so a missing attribute reports 0 groups and 0 channels.
    /// </summary>
    internal static void env(CcmMeasurementSetup* self, int* nGroups, int* nChannels)
    {
        *nGroups = 0;
        *nChannels = 0;
        var measurementAttribute = dkq();
        if (measurementAttribute is not null)
        {
            *nChannels = measurementAttribute.NoOfChannels;
            *nGroups = measurementAttribute.NoOfChannelGroups;
        }
    }

    internal static int enw(CcmMeasurementSetup* self)
    {
        if (AfxGetMeasurementMT() is null)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Turns a COM pointer into its managed object. A null pointer returns null without calling
    /// Marshal, and an object of another type also gives null because of the as cast.
    /// </summary>
    internal static GroupValueControlEx enx(IUnknown* pComIFace)
    {
        if (pComIFace == null)
        {
            return null;
        }
        return Marshal.GetObjectForIUnknown((IntPtr)pComIFace) as GroupValueControlEx;
    }

    /// <summary>
    /// The group-value wrappers read the COM pointer at offset 92 on every call. When no control is
    /// found they return 0, -1 or nothing instead of failing.
    /// </summary>
    internal static int eod(CutGroupValueCtrl* self, ATL.i* sValue)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (!(groupValueControlEx is null))
        {
            groupValueControlEx.BinaryValue = new string(fax((ATL.bb*)sValue));
            return 1;
        }
        return 0;
    }

    internal static int eoe(CutGroupValueCtrl* self, Radix nRadix, CcmSymbolTable* pSymTab)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is null)
        {
            return 0;
        }
        Zalrotor.LogicAnalyzer.TpiNet.ISymbolFile symbolFile = null;
        // The symbol radix needs a symbol table; without one the call fails with 0 and the radix
        // stays as it was.
        if (nRadix == Radix.SYMBOL_RADIX)
        {
            if (pSymTab == null)
            {
                return 0;
            }
            var tlaSystem = NetRoot.TlaPlugInSupportObject.System as TlaSystem;
            symbolFile = tlaSystem.FindSymbolFile(new string(fax((ATL.bb*)((nint)pSymTab + 120))));
            if (symbolFile is null)
            {
                symbolFile = tlaSystem.LoadSymbolFile(new string(fax((ATL.bb*)((nint)pSymTab + 120))), true);
            }
        }
        groupValueControlEx.SetRadix(dkd(nRadix), symbolFile);
        return 1;
    }

    internal static void eog(CutGroupValueCtrl* self, sbyte* sText)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            ((ComboBox)groupValueControlEx).Text = new string(sText);
        }
    }

    internal static int eoh(CutGroupValueCtrl* self)
    {
        // Null propagation returns 0 when the control or its text is missing.
        return ((ComboBox)enx((IUnknown*)(*(int*)((nint)self + 92))))?.Text?.Length ?? 0;
    }

    internal static void eoi(CutGroupValueCtrl* self, int nChannelCnt)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            groupValueControlEx.NoOfChannels = nChannelCnt;
        }
    }

    internal static void eoj(CutGroupValueCtrl* self)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            groupValueControlEx.ResetContent();
        }
    }

    internal static int eok(CutGroupValueCtrl* self)
    {
        return ((ComboBox)enx((IUnknown*)(*(int*)((nint)self + 92))))?.Items?.Count ?? 0;
    }

    internal static int eol(CutGroupValueCtrl* self)
    {
        // A missing control gives -1, the same value WinForms uses for no selection.
        return ((ComboBox)enx((IUnknown*)(*(int*)((nint)self + 92))))?.SelectedIndex ?? (-1);
    }

    internal static int eom(CutGroupValueCtrl* self, int nIndex)
    {
        // -1 is accepted to clear the selection, and the upper bound is the current item count. A
        // successful clear also returns -1, so callers cannot tell it apart from a failure.
        if (nIndex >= -1 && nIndex < eok(self))
        {
            var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
            if (groupValueControlEx is not null)
            {
                ((ComboBox)groupValueControlEx).SelectedIndex = nIndex;
                return nIndex;
            }
        }
        return -1;
    }

    internal static int eon(CutGroupValueCtrl* self, int nStartIndex, sbyte* sItem)
    {
        if (nStartIndex >= -1 && nStartIndex < eok(self) && sItem != null)
        {
            var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
            if (groupValueControlEx is not null)
            {
                // WinForms searches the items after nStartIndex and wraps around. A start of -1
                // searches from the first item. The result is -1 when nothing matches or the
                // arguments are rejected.
                return ((ComboBox)groupValueControlEx).FindStringExact(new string(sItem), nStartIndex);
            }
        }
        return -1;
    }

    /// <summary>
    /// result is written only when both the control and its Graphics exist; otherwise the caller's
    /// CSize is returned unchanged. The Graphics is disposed in finally, even if measuring throws.
    /// </summary>
    internal static CSize* eoo(CutGroupValueCtrl* self, CSize* result, ATL.i* strText)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            var graphics = ((Control)groupValueControlEx).CreateGraphics();

            try
            {
                if (graphics is not null)
                {
                    // ToSize truncates the fractional parts, so a measured 42.7 by 13.2 becomes 42
                    // by 13.
                    System.Drawing.Size size = graphics.MeasureString(new string(fax((ATL.bb*)strText)), ((Control)groupValueControlEx).Font).ToSize();
                    *(int*)result = size.Width;
                    *(int*)((nint)result + 4) = size.Height;
                }
            }
            finally
            {
                graphics?.Dispose();
            }
        }
        return result;
    }

    internal static void eop(CutGroupValueCtrl* self, int bEnable)
    {
        // The native window is enabled or disabled first, then the managed control is set to
        // match. Any non-zero bEnable means enabled.
        foh((CWnd*)self, bEnable);
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            ((Control)groupValueControlEx).Enabled = bEnable != 0;
        }
    }

    internal static int eor(CutGroupValueCtrl* self)
    {
        var groupValueControlEx = enx((IUnknown*)(*(int*)((nint)self + 92)));
        if (groupValueControlEx is not null)
        {
            if (!((Control)groupValueControlEx).Visible)
            {
                return 0;
            }
            return 1;
        }
        return 0;
    }

    internal static CObject* epb()
    {
        // Same factory pattern as egr, with a 352-byte block constructed by epg.
        CnetmHWLane* lane = (CnetmHWLane*)@new(352u);
        if (lane != null)
        {
            try
            {
                return (CObject*)epg(lane);
            }
            catch
            {
                dbf(lane);
                throw;
            }
        }
        return null;
    }

    internal static CRuntimeClass* epc()
    {
        return fel();
    }

    /// <summary>
    /// Uses the proxy pointer itself as the cell key, with no offset, unlike the explorer's offset
    /// 116. The as cast yields null for a missing or differently typed association.
    /// </summary>
    internal static HWLane epe(CnetmHWLane* unmanagedProxy)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)unmanagedProxy) as HWLane;
    }

    internal static IHWLane epf(CnetmHWLane* unmanagedProxy)
    {
        return epe(unmanagedProxy)?.GetIHWLane();
    }

    /// <summary>
    /// Maps the channel status: Good gives 0, status 1 gives 1, status 2 and NotConnected give 2,
    /// and status 3 gives 3. A missing lane, a missing channel or any other status also gives 3.
    /// </summary>
    internal static CnetmHWLane.LaneStatus epl(CnetmHWLane* self)
    {
        IHWLane lane = epf(self);
        if (lane is not null)
        {
            var channel = lane.PhysicalChannel;
            if (channel is not null)
            {
                switch (channel.Status)
                {
                    case ChannelStatus.Good:
                        return (CnetmHWLane.LaneStatus)0;
                    case (ChannelStatus)1:
                        return (CnetmHWLane.LaneStatus)1;
                    case (ChannelStatus)2:
                    case ChannelStatus.NotConnected:
                        return (CnetmHWLane.LaneStatus)2;
                    case (ChannelStatus)3:
                        return (CnetmHWLane.LaneStatus)3;
                }
            }
        }
        return (CnetmHWLane.LaneStatus)3;
    }

    internal static CObject* epm()
    {
        // Same factory pattern with a 724-byte block constructed by epr.
        CnetmHWSetup* setup = (CnetmHWSetup*)@new(724u);
        if (setup != null)
        {
            try
            {
                return (CObject*)epr(setup);
            }
            catch
            {
                dbf(setup);
                throw;
            }
        }
        return null;
    }

    internal static CRuntimeClass* epn()
    {
        return dho();
    }

    internal static HWSetup epp(CnetmHWSetup* unmanagedProxy)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)unmanagedProxy) as HWSetup;
    }

    internal static IHWSetup epq(CnetmHWSetup* unmanagedProxy)
    {
        return epp(unmanagedProxy)?.GetIHWSetup();
    }

    internal static void ept(jo* self)
    {
        // Treats the object as a CPtrArray and passes it to fed.
        fed((CPtrArray*)self);
    }
}
