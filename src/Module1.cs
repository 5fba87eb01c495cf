/*
 * Static helpers that link managed plug-in and TPI code to native MFC-style objects, plus enum
 * converters between the TpiNet types and internal ones. The native helpers read fields at fixed
 * byte offsets from raw pointers. The array helpers share one layout: a base pointer at offset 4
 * and an index bound at offset 8, with four-byte elements everywhere except dfq, which uses
 * one-byte elements. Serialization runs dbq and then dbu, and bit 0 of the int at archive offset
 * 24 picks storing or loading. The plug-in cell helpers chain (ddi to dem to dgz, and ddj to den
 * to dha), and each level handles its own embedded cell.
 */
using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;

internal partial class Module1
{
    /// <summary>
    /// Writes a mark's position into *position and returns 1, or writes 0 and returns 0 in two
    /// cases: dau finds no window, or the decimal does not fit in a long.
    /// </summary>
    internal static unsafe int daw(sbyte* dataWindowName, sbyte* markName, long* position)
    {
        IDataWindowMarkAccess access = dau(dataWindowName);
        if (access != null)
        {
            // decimal.ToInt64 truncates toward zero, so a position of 12.9 is stored as 12. Values
            // outside the long range throw OverflowException, which the catch below absorbs.
            decimal markPosition;
            string name = new string(markName);
            // The MarkPosition call is outside the try, so any exception it raises reaches the
            // caller, and *position is left unwritten.
            markPosition = access.MarkPosition(name);
            try
            {
                *position = decimal.ToInt64(markPosition);
                return 1;
            }
            catch (OverflowException)
            {
            }
        }
        *position = 0L;
        return 0;
    }

    /// <summary>
    /// Passes the int at offset 8 to fbd as the index, and returns that same index to the caller.
    /// dbo, dcz, dda and dfp follow the same pattern for other element types.
    /// </summary>
    internal static unsafe int day(CStringArray* _this, ATL.i* newElement)
    {
        // The same field that dcn uses as its exclusive upper bound, so the index handed over is
        // one past the last index dcn accepts.
        int index = *(int*)((nint)_this + 8);
        fbd(_this, index, newElement);
        return index;
    }

    internal static unsafe void daz(CStringArray* _this)
    {
        fbe(_this, 0, -1);
    }

    internal static unsafe void dbf(void* p)
    {
        delete(p);
    }

    internal static unsafe void* dbg(uint nSize)
    {
        return @new(nSize);
    }

    /// <summary>
    /// Raw field read at byte offset 200 of the group object, with no validation.
    /// </summary>
    internal static unsafe int dbh(CcmChannelGroup* _this)
    {
        return *(int*)((nint)_this + 200);
    }

    internal static unsafe CjmChannelInfo* dbl(CjmInstrument* _this)
    {
        return (CjmChannelInfo*)fce((CcmInstrument*)_this);
    }

    /// <summary>
    /// True only when fby returns exactly 0. Any nonzero result, positive or negative, gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dbm(ATL.i* str1, sbyte* psz2)
    {
        return fby(str1, psz2) == 0;
    }

    internal static unsafe int dbo(dz* _this, CcmElement* newElement)
    {
        int index = *(int*)((nint)_this + 8);
        dbt(_this, index, newElement);
        return index;
    }

    /// <summary>
    /// Stores or loads the array through the archive. When bit 0 of the archive flags is clear, it
    /// writes the count. When the bit is set, it reads a count, passes it to dbs, and then moves
    /// the element words in either direction through dbu.
    /// </summary>
    internal static unsafe void dbq(dz* _this, CArchive* ar)
    {
        // Bit 0 of the int at archive offset 24 selects the direction. Clear takes the writing
        // branch, set takes the reading branch.
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            fcj(ar, (uint)(*(int*)((nint)_this + 8)));
        }
        else
        {
            uint count = fci(ar);
            dbs(_this, (int)count, -1);
        }
        dbu(ar, (CcmElement**)*(int*)((nint)_this + 4), *(int*)((nint)_this + 8));
    }

    /// <summary>
    /// Copies nCount four-byte pointer slots between the archive and pElements. Writing uses fcl;
    /// reading uses fck, which must return exactly the requested byte count.
    /// </summary>
    internal static unsafe void dbu(CArchive* ar, CcmElement** pElements, int nCount)
    {
        // A null buffer is accepted only when the count is zero. A nonzero count with no buffer
        // raises an invalid-argument exception.
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            uint remaining = (uint)nCount;
            CcmElement** ptr = pElements;
            if (remaining > 0)
            {
                do
                {
                    uint chunk;
                    // 536870911 times 4 is 2147483644, so each chunk's byte count stays below 2^31
                    // and neither the uint multiply nor the int cast used to advance the pointer
                    // overflows. For example, 600000000 slots go out as 536870911 slots and then
                    // 63129089 slots.
                    if (remaining < 536870911)
                    {
                        chunk = remaining;
                    }
                    else
                    {
                        chunk = 536870911;
                    }
                    fcl(ar, (void*)ptr, chunk * 4);
                    remaining -= chunk;
                    ptr = (CcmElement**)((int)(chunk * 4) + (nint)ptr);
                }
                while (remaining > 0);
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            CcmElement** ptr2 = pElements;
            if (remaining > 0)
            {
                do
                {
                    uint chunk;
                    if (remaining < 536870911)
                    {
                        chunk = remaining;
                    }
                    else
                    {
                        chunk = 536870911;
                    }
                    uint byteCount = chunk * 4;
                    // A short read means the archive ran out of data. Code 3 is raised, and the
                    // return after it ends the loop without copying the remaining chunks.
                    if (fck(ar, (void*)ptr2, byteCount) != byteCount)
                    {
                        AfxThrowArchiveException(3, 0);
                        return;
                    }
                    remaining -= chunk;
                    ptr2 = (CcmElement**)((int)(chunk * 4) + (nint)ptr2);
                }
                while (remaining > 0);
            }
        }
    }

    /// <summary>
    /// Wraps memcpy_s and turns its result codes into exceptions. Results 0 and 80 return normally,
    /// and every other code ends in an exception.
    /// </summary>
    internal static unsafe void dbv(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        switch (memcpy_s(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                return;

            // Code 12 raises a memory exception; codes EINVAL and ERANGE, and any code not listed,
            // raise an invalid-argument exception.
            case 12:
                AfxThrowMemoryException();
                AfxThrowInvalidArgException();
                break;

            case EINVAL:
            case ERANGE:
                AfxThrowInvalidArgException();
                break;
        }
        AfxThrowInvalidArgException();
    }

    /// <summary>
    /// dbx, dby and dbz read named properties of the instrument through fdo and fdp, keyed by the
    /// system path, system filename and enabled constants.
    /// </summary>
    internal static unsafe ATL.i* dbx(CsmInstrument* _this)
    {
        return fdo((CafcCompositeCell*)_this, SM_SYSTEM_PATHNAME);
    }

    internal static unsafe ATL.i* dby(CsmInstrument* _this)
    {
        return fdo((CafcCompositeCell*)_this, SM_SYSTEM_FILENAME);
    }

    internal static unsafe int dbz(CsmInstrument* _this)
    {
        return fdp((CafcCompositeCell*)_this, SM_INSTRUMENT_ENABLED);
    }

    internal static unsafe void dce(ei* _this)
    {
        fdh((CObArray*)_this);
    }

    /// <summary>
    /// Returns the address of slot nIndex, computed as base at offset 4 plus nIndex times 4. Any
    /// index below 0, or not below the bound at offset 8, throws instead. For example, with a bound
    /// of 3, index 2 is accepted and index 3 throws.
    /// </summary>
    internal static unsafe SmInstrument* dch(eh* _this, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)_this + 8))
        {
            return (SmInstrument*)(nIndex * 4 + *(int*)((nint)_this + 4));
        }
        AfxThrowInvalidArgException();
        // Follows a call that throws, so callers only ever get a valid slot address.
        return null;
    }

    /// <summary>
    /// Same bounds check and four-byte slot arithmetic as dch, applied to the string array layout.
    /// </summary>
    internal static unsafe ATL.i* dcn(CStringArray* _this, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)_this + 8))
        {
            return (ATL.i*)(nIndex * 4 + *(int*)((nint)_this + 4));
        }
        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// Reads the pointer stored at offset 4 of the current module state.
    /// </summary>
    internal static unsafe CapApp* GblApp()
    {
        return (CapApp*)*(int*)((nint)AfxGetModuleState() + 4);
    }

    internal static unsafe int dco(CsmModule* _this)
    {
        return fdv((CafcCompositeCell*)_this, SM_MODULE_SLOT_NO);
    }

    /// <summary>
    /// The frame number is cut to its low byte and sign-extended, so a stored 200 comes back as -56
    /// and 255 comes back as -1.
    /// </summary>
    internal static unsafe int dcp(CsmModule* _this)
    {
        return (sbyte)fdv((CafcCompositeCell*)_this, SM_MODULE_FRAME_NO);
    }

    internal static unsafe ATL.i* dcq(CsmModule* _this)
    {
        return fdo((CafcCompositeCell*)_this, SM_MODULE_NOMENCLATURE);
    }

    internal static unsafe ATL.i* dcr(CsmModule* _this)
    {
        return fdo((CafcCompositeCell*)_this, SM_MODULE_SERIAL_NO);
    }

    internal static unsafe ATL.i* dcs(CsmModule* _this)
    {
        return fdo((CafcCompositeCell*)_this, SM_MODULE_SW_VERSION);
    }

    internal static unsafe int dct(CcmDataBuffer* _this)
    {
        return *(int*)((nint)_this + 36);
    }

    internal static unsafe void dcv(en* _this)
    {
        fed((CPtrArray*)_this);
    }

    /// <summary>
    /// Returns the pointer held at offset 12 of the reference without checking it for null.
    /// </summary>
    internal static unsafe CcmSourceBuffer* dcx(CcmSourceBufRef* _this)
    {
        return (CcmSourceBuffer*)*(int*)((nint)_this + 12);
    }

    internal static unsafe int dcz(en* _this, CcmSampleBuffer* newElement)
    {
        int index = *(int*)((nint)_this + 8);
        fef((CPtrArray*)_this, index, (void*)newElement);
        return index;
    }

    internal static unsafe int dda(CObArray* _this, CObject* newElement)
    {
        int index = *(int*)((nint)_this + 8);
        feh(_this, index, newElement);
        return index;
    }

    internal static unsafe void ddc(bg* _this)
    {
        fed((CPtrArray*)_this);
    }

    internal static unsafe CRuntimeClass* ddd()
    {
        return dee();
    }

    /// <summary>
    /// Registers the embedded cell at offset 384 after dem has registered the cells of the base
    /// levels, so registration runs from the innermost level outward.
    /// </summary>
    internal static unsafe void ddi(CnetmAcquisitionPlugIn* _this)
    {
        dem((CnetmDataSourcePlugIn*)_this);
        fen((CafcCell*)_this, (CafcCell*)((nint)_this + 384));
    }

    /// <summary>
    /// Lets den handle the base-level cells first, then passes the offset-384 cell to dhb only when
    /// fem returns non-null for it.
    /// </summary>
    internal static unsafe void ddj(CnetmAcquisitionPlugIn* _this, CafcChangedList* changedList)
    {
        den((CnetmDataSourcePlugIn*)_this, changedList);
        CafcCell* cell = (CafcCell*)((nint)_this + 384);
        if (fem(changedList, cell) != null)
        {
            dhb((CnetmPlugInProxyCell*)_this, cell);
        }
    }

    internal static unsafe CRuntimeClass* ddk()
    {
        return fel();
    }

    /// <summary>
    /// True when few finds the cell pointer at offset 88 in the list at offset 40, searched from
    /// position 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ddr(CnetmAfcBridgeCell* _this)
    {
        bool listed = true;
        if (0 == (nint)few((CObList*)((nint)_this + 40), *(int*)((nint)_this + 88), 0))
        {
            listed = false;
        }
        return listed;
    }

    /// <summary>
    /// Gives the cell at offset 88 only while it is still listed, and null otherwise, so a pointer
    /// that was removed from the list is never returned.
    /// </summary>
    internal static unsafe CafcCell* dds(CnetmAfcBridgeCell* _this)
    {
        int afcCell = 0;
        if (ddr(_this))
        {
            afcCell = *(int*)((nint)_this + 88);
        }
        return (CafcCell*)afcCell;
    }

    /// <summary>
    /// When the reason word at offset 92 is zero, this returns 0 without calling fev. Otherwise fev
    /// combines the reasons with the cell at offset 88. ddv does the same through feu.
    /// </summary>
    internal static unsafe uint ddu(CnetmAfcBridgeCell* _this)
    {
        uint reasons = (uint)(*(int*)((nint)_this + 92));
        uint result;
        if (reasons != 0)
        {
            result = fev(reasons, *(int*)((nint)_this + 88));
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe AfcChangeReason ddv(CnetmAfcBridgeCell* _this)
    {
        uint reasons = (uint)(*(int*)((nint)_this + 92));
        AfcChangeReason result;
        if (reasons != 0)
        {
            result = feu(reasons, *(int*)((nint)_this + 88));
        }
        else
        {
            result = (AfcChangeReason)0;
        }
        return result;
    }

    internal static unsafe void ddx(CSingleLock* _this)
    {
        ffc(_this);
    }

    /// <summary>
    /// Enters the critical section embedded at offset 8. A structured exception with the matching
    /// code becomes an MFC memory exception, and any other exception passes through. The return
    /// value is 1 whenever control gets back here.
    /// </summary>
    internal static unsafe int dea(CCriticalSection* _this)
    {
        try
        {
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)((nint)_this + 8));
        }
        catch when (-1073741801 == Marshal.GetExceptionCode())
        {
            AfxThrowMemoryException();
        }
        return 1;
    }

    /// <summary>
    /// Initializes the embedded critical section. Unlike dea, it reports the matching structured
    /// exception by returning 0 instead of throwing.
    /// </summary>
    internal static unsafe int deb(CCriticalSection* _this)
    {
        try
        {
            InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((nint)_this + 8));
        }
        catch when (-1073741801 == Marshal.GetExceptionCode())
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Fills the four ints of rResult in left, top, right, bottom order from the primary screen
    /// bounds, and returns the same pointer so the call can be used inline.
    /// </summary>
    internal static unsafe CRect* dec(CRect* rResult)
    {
        var rectPrimaryScreen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

        *(int*)rResult = rectPrimaryScreen.Left;
        *(int*)((nint)rResult + 4) = rectPrimaryScreen.Top;
        *(int*)((nint)rResult + 8) = rectPrimaryScreen.Right;
        *(int*)((nint)rResult + 12) = rectPrimaryScreen.Bottom;

        return rResult;
    }

    internal static unsafe CRuntimeClass* ded()
    {
        return dgd();
    }

    /// <summary>
    /// Calls dgz first for the offset-176 cell, then registers this level's cell at offset 292. dew
    /// applies the same two steps to the data window layout.
    /// </summary>
    internal static unsafe void dem(CnetmDataSourcePlugIn* _this)
    {
        dgz((CnetmPlugInProxyCell*)_this);
        fen((CafcCell*)_this, (CafcCell*)((nint)_this + 292));
    }

    /// <summary>
    /// Calls dha, which probes the offset-176 cell and ignores the result, then forwards the
    /// offset-292 cell to dhb if fem returns non-null for it.
    /// </summary>
    internal static unsafe void den(CnetmDataSourcePlugIn* _this, CafcChangedList* changedList)
    {
        dha((CnetmPlugInProxyCell*)_this, changedList);
        CafcCell* cell = (CafcCell*)((nint)_this + 292);
        if (fem(changedList, cell) != null)
        {
            dhb((CnetmPlugInProxyCell*)_this, cell);
        }
    }

    internal static unsafe CRuntimeClass* dep()
    {
        return dgd();
    }

    internal static unsafe void dew(CnetmDataWindowPlugIn* _this)
    {
        dgz((CnetmPlugInProxyCell*)_this);
        fen((CafcCell*)_this, (CafcCell*)((nint)_this + 292));
    }

    internal static unsafe void dex(CnetmDataWindowPlugIn* _this, CafcChangedList* changedList)
    {
        dha((CnetmPlugInProxyCell*)_this, changedList);
        CafcCell* cell = (CafcCell*)((nint)_this + 292);
        if (fem(changedList, cell) != null)
        {
            dhb((CnetmPlugInProxyCell*)_this, cell);
        }
    }

    internal static unsafe CRuntimeClass* dez()
    {
        return dgd();
    }

    /// <summary>
    /// Swaps values 0 and 1 and keeps 2 and 3. Any other input gives 4 rather than throwing.
    /// </summary>
    internal static Zalrotor.LogicAnalyzer.TpiNet.ChannelValue dfe(CcvMeasurableView.ChannelValue nChannelValue)
    {
        Zalrotor.LogicAnalyzer.TpiNet.ChannelValue result = (Zalrotor.LogicAnalyzer.TpiNet.ChannelValue)4;
        switch (nChannelValue)
        {
            case (CcvMeasurableView.ChannelValue)0:
                result = (Zalrotor.LogicAnalyzer.TpiNet.ChannelValue)1;
                break;

            case (CcvMeasurableView.ChannelValue)1:
                result = (Zalrotor.LogicAnalyzer.TpiNet.ChannelValue)0;
                break;

            case (CcvMeasurableView.ChannelValue)2:
                result = (Zalrotor.LogicAnalyzer.TpiNet.ChannelValue)2;
                break;

            case (CcvMeasurableView.ChannelValue)3:
                result = (Zalrotor.LogicAnalyzer.TpiNet.ChannelValue)3;
                break;
        }
        return result;
    }

    internal static unsafe void dfh(dy* _this)
    {
        fdh((CObArray*)_this);
    }

    /// <summary>
    /// Returns 0 when the element is null, when fcn gives null, or when the word at offset 128 is
    /// zero. Otherwise it returns what fco produces from that word and fcm(). fcn is evaluated up
    /// to three times.
    /// </summary>
    internal static unsafe int dfo(CnetmLADataMeasurementPlugIn* _this, CcmElement* pElement)
    {
        if (pElement != null && fcn(pElement) != null && *(int*)((nint)fcn(pElement) + 128) != 0)
        {
            return fco(*(int*)((nint)fcn(pElement) + 128), fcm());
        }
        return 0;
    }

    internal static unsafe int dfp(dy* _this, CcmElement* newElement)
    {
        int index = *(int*)((nint)_this + 8);
        feh((CObArray*)_this, index, (CObject*)newElement);
        return index;
    }

    /// <summary>
    /// Byte-array version of the bounds-checked indexer: the address is the base at offset 4 plus
    /// nIndex, with no scaling.
    /// </summary>
    internal static unsafe byte* dfq(dx* _this, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)_this + 8))
        {
            return (byte*)(*(int*)((nint)_this + 4) + nIndex);
        }
        AfxThrowInvalidArgException();
        return null;
    }

    internal static unsafe CRuntimeClass* dfv()
    {
        return dgd();
    }

    /// <summary>
    /// After dgi runs, associates the embedded cell at offset 88 with the same plug-in instance the
    /// proxy of this cell holds. Nothing is associated when either the proxy or the instance is
    /// missing.
    /// </summary>
    internal static unsafe void dfy(CnetmModuleConfigPlugIn* _this)
    {
        dgi((CnetmPlugIn*)_this);
        object plugInInstance;
        PlugInProxy plugInProxy = CellMapper.GetAssociatedObject((CafcCell*)_this) as PlugInProxy;
        if (plugInProxy != null)
        {
            plugInInstance = plugInProxy.GetPlugInInstance();
            if (plugInInstance != null)
            {
                CellMapper.AddAssociation((CafcCell*)((nint)_this + 88), plugInInstance);
            }
        }
    }

    internal static unsafe CRuntimeClass* dgc()
    {
        return dgu();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dgj(CnetmPlugIn* _this)
    {
        IPlugIn plugInInstance = null;
        PlugInProxy plugInProxy = CellMapper.GetAssociatedObject((CafcCell*)_this) as PlugInProxy;
        if (plugInProxy != null)
        {
            plugInInstance = plugInProxy.GetPlugInInstance() as IPlugIn;
        }
        if (plugInInstance != null)
        {
            int hasPrimaryForm;
            if (null == plugInInstance.PrimaryForm)
            {
                hasPrimaryForm = 0;
            }
            else
            {
                hasPrimaryForm = 1;
            }
            return hasPrimaryForm != 0;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dgm(CnetmPlugIn* _this)
    {
        PlugInProxy plugInProxy = CellMapper.GetAssociatedObject((CafcCell*)_this) as PlugInProxy;
        if (plugInProxy != null)
        {
            int isPlugIn;
            if ((plugInProxy.GetPlugInInstance() as IPlugIn) == null)
            {
                isPlugIn = 0;
            }
            else
            {
                isPlugIn = 1;
            }
            return isPlugIn != 0;
        }
        return false;
    }

    internal static unsafe void dgn(CnetmPlugInProxyCell* _this)
    {
    }

    internal static unsafe CRuntimeClass* dgo()
    {
        return dgu();
    }

    internal static unsafe CRuntimeClass* dgt()
    {
        return dho();
    }

    /// <summary>
    /// Registers the innermost embedded cell at offset 176, which every derived level registers
    /// before its own cell.
    /// </summary>
    internal static unsafe void dgz(CnetmPlugInProxyCell* _this)
    {
        fen((CafcCell*)_this, (CafcCell*)((nint)_this + 176));
    }

    internal static unsafe void dha(CnetmPlugInProxyCell* _this, CafcChangedList* changedList)
    {
        fem(changedList, (CafcCell*)((nint)_this + 176));
    }

    internal static unsafe void dhb(CnetmPlugInProxyCell* _this, CafcCell* pCell)
    {
    }

    internal static unsafe CRuntimeClass* dhc()
    {
        return ffu();
    }

    internal static unsafe void dhm(be* _this)
    {
        ffo((CafcByteCell*)_this);
    }

    internal static unsafe CRuntimeClass* dhn()
    {
        return fel();
    }

    /// <summary>
    /// Passes one fixed 64-bit constant to fgf. The cell itself is never read here.
    /// </summary>
    internal static unsafe void dhv(CnetmSaveRestoreCell* _this, CafcArchive* archive)
    {
        fgf(archive, 100000000000000L);
    }

    /// <summary>
    /// Sets the search preference before starting the update, so the update runs with that
    /// preference already set.
    /// </summary>
    internal static void dhx()
    {
        BeltaraVRAPI.CRemoteAPI cRemoteAPI = new BeltaraVRAPI.CRemoteAPI();
        cRemoteAPI.BeltaraVSetPreferences("SearchGPIB", "1");
        cRemoteAPI.BeltaraVStartRmUpdate("gpib");
    }

    internal static unsafe CRuntimeClass* dhy()
    {
        return dgd();
    }

    /// <summary>
    /// Builds a managed string from a null-terminated 8-bit buffer.
    /// </summary>
    internal static unsafe string djj(sbyte* str)
    {
        return new string(str);
    }

    /// <summary>
    /// Maps 0 to 1, 1 to 2, and 2 to none. Any other option falls back to 1, the same result as 0.
    /// </summary>
    internal static SmSaveContent djm(Zalrotor.LogicAnalyzer.TpiNet.SaveDataOptions option)
    {
        SmSaveContent result = (SmSaveContent)1;
        switch ((int)option)
        {
            case 0:
                result = (SmSaveContent)1;
                break;

            case 1:
                result = (SmSaveContent)2;
                break;

            case 2:
                result = SmSaveContent.sm_savecontent_none;
                break;
        }
        return result;
    }

    /// <summary>
    /// A fixed table from the nine mode values 0 to 8 to status bit types, such as 0 to 6 and 7 to
    /// 8. Unlisted modes return 0, the same result as mode 1.
    /// </summary>
    internal static StatusBitType djo(Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue mode)
    {
        StatusBitType result = 0;
        switch (mode)
        {
            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)0:
                result = (StatusBitType)6;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)1:
                result = (StatusBitType)0;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)2:
                result = (StatusBitType)4;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)3:
                result = (StatusBitType)7;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)4:
                result = (StatusBitType)2;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)5:
                result = (StatusBitType)5;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)6:
                result = (StatusBitType)3;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)7:
                result = (StatusBitType)8;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.StatusBitsModeValue)8:
                result = (StatusBitType)1;
                break;
        }
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool dju(int status)
    {
        int value;
        if (status == 0)
        {
            value = 0;
        }
        else
        {
            value = 1;
        }
        bool result = value != 0;
        return result;
    }

    internal static int djv([MarshalAs(UnmanagedType.U1)] bool status)
    {
        int result;
        if (!status)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Builds a conflict exception from the resource type and action status, and returns null for
    /// statuses 0, 23 and 25, which mean no conflict. Resource types other than 0, 1 and 3, and
    /// unlisted statuses, throw ArgumentException.
    /// </summary>
    internal static TlaTriggerResourceException dka(TriggerResource resType, JmTrigActionStatus actionStatus)
    {
        string szConflictMessage;
        TlaTriggerResourceException result = null;
        // Stays empty except for resource type 3, and is read only in the Action branch below.
        string szFullMessage = "";
        switch ((int)resType)
        {
            case 0:
                szConflictMessage = "The state cannot be added because at least one of its actions conflicts with the current trigger definition.";
                break;

            case 1:
                szConflictMessage = "The clause cannot be added because at least one of its actions conflicts with the current trigger definition.";
                break;

            case 3:
                szConflictMessage = "The specified action conflicts with the current trigger definition.";
                szFullMessage = "The action cannot be added because the trigger clause already has the maximum number of actions possible.";
                break;

            default:
                throw new ArgumentException("Unsupported trigger resource type.");
        }
        switch (actionStatus)
        {
            case (JmTrigActionStatus)0:
            case (JmTrigActionStatus)23:
            case (JmTrigActionStatus)25:
                break;

            case (JmTrigActionStatus)1:
            case (JmTrigActionStatus)7:
            case (JmTrigActionStatus)11:
            case (JmTrigActionStatus)13:
            case (JmTrigActionStatus)14:
            case (JmTrigActionStatus)21:
            case (JmTrigActionStatus)24:
                // Each status group picks one TriggerConflict kind: 1, 7, 11, 13, 14, 21 and 24
                // give 3; 2, 5, 6, 15, 18, 19, 20 and 22 give 1; 16 and 17 give 2.
                result = new TlaTriggerResourceException(szConflictMessage, resType, (TriggerConflict)3);
                break;

            case (JmTrigActionStatus)2:
            case (JmTrigActionStatus)5:
            case (JmTrigActionStatus)6:
            case (JmTrigActionStatus)15:
            case (JmTrigActionStatus)18:
            case (JmTrigActionStatus)19:
            case (JmTrigActionStatus)20:
            case (JmTrigActionStatus)22:
                result = new TlaTriggerResourceException(szConflictMessage, resType, (TriggerConflict)1);
                break;

            case (JmTrigActionStatus)3:
            case (JmTrigActionStatus)4:
            case (JmTrigActionStatus)10:
                // For statuses 3, 4 and 10 only, the Action resource uses the maximum-actions
                // message instead of the conflict message. For example, resource 3 with status 10
                // returns the full message with conflict kind 0.
                if (TriggerResource.Action == resType)
                {
                    result = new TlaTriggerResourceException(szFullMessage, TriggerResource.Action, (TriggerConflict)0);
                    break;
                }
                result = new TlaTriggerResourceException(szConflictMessage, resType, (TriggerConflict)0);
                break;

            case (JmTrigActionStatus)16:
            case (JmTrigActionStatus)17:
                result = new TlaTriggerResourceException(szConflictMessage, resType, (TriggerConflict)2);
                break;

            default:
                throw new ArgumentException("Unknown trigger action status value.");
        }
        return result;
    }

    /// <summary>
    /// Both clause types 0 and 2 map to operator 0, so converting 2 and then back through dkc gives
    /// 0, not 2. Any other clause type throws.
    /// </summary>
    internal static Zalrotor.LogicAnalyzer.TpiNet.LogicOperator dkb(JtmClauseType clauseType)
    {
        switch (clauseType)
        {
            case (JtmClauseType)0:
            case (JtmClauseType)2:
                return 0;

            case (JtmClauseType)1:
                return (Zalrotor.LogicAnalyzer.TpiNet.LogicOperator)1;
        }
        throw new ArgumentException("Illegal JtmClauseType argument.");
    }

    internal static JtmClauseType dkc(Zalrotor.LogicAnalyzer.TpiNet.LogicOperator logicOperator)
    {
        switch ((int)logicOperator)
        {
            case 0:
                return 0;

            case 1:
                return (JtmClauseType)1;
        }
        throw new ArgumentException("Illegal TlaTpiNet::LogicOperator argument.");
    }

    /// <summary>
    /// Swaps Radix 0 and 2, swaps 3 and 4, and keeps 1 and 5. Any other value throws.
    /// </summary>
    internal static Zalrotor.LogicAnalyzer.TpiNet.GroupRadix dkd(Radix afcRadix)
    {
        Zalrotor.LogicAnalyzer.TpiNet.GroupRadix result;
        switch (afcRadix)
        {
            case (Radix)0:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)2;
                break;

            case (Radix)1:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)1;
                break;

            case (Radix)2:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)0;
                break;

            case (Radix)3:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)4;
                break;

            case (Radix)4:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)3;
                break;

            case (Radix)5:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GroupRadix)5;
                break;

            default:
                throw new ArgumentException("Illegal Radix argument.");
        }
        return result;
    }

    /// <summary>
    /// Identity mapping for 0 to 4. Any other value throws an ArgumentException whose message is
    /// only the parameter name; dkf is the exact inverse.
    /// </summary>
    internal static Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType dke(JmStorageMode afcMode)
    {
        Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType result;
        switch (afcMode)
        {
            case (JmStorageMode)0:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)0;
                break;

            case (JmStorageMode)1:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)1;
                break;

            case (JmStorageMode)2:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)2;
                break;

            case (JmStorageMode)3:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)3;
                break;

            case (JmStorageMode)4:
                result = (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)4;
                break;

            default:
                throw new ArgumentException("afcMode");
        }
        return result;
    }

    internal static JmStorageMode dkf(Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType tpiMode)
    {
        JmStorageMode result;
        switch (tpiMode)
        {
            case (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)0:
                result = (JmStorageMode)0;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)1:
                result = (JmStorageMode)1;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)2:
                result = (JmStorageMode)2;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)3:
                result = (JmStorageMode)3;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.GlobalStorageType)4:
                result = (JmStorageMode)4;
                break;

            default:
                throw new ArgumentException("tpiMode");
        }
        return result;
    }

    /// <summary>
    /// Maps 0 and 1 directly and throws for 2. Any value beyond 2 falls through and returns 0.
    /// </summary>
    internal static Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType dkg(JmStartStopStore afcType)
    {
        Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType result = 0;
        switch (afcType)
        {
            case (JmStartStopStore)0:
                result = (Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType)0;
                break;

            case (JmStartStopStore)1:
                result = (Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType)1;
                break;

            case (JmStartStopStore)2:
                throw new ArgumentException();
        }
        return result;
    }

    /// <summary>
    /// Any nonzero type becomes 1, so this inverts dkg only for inputs 0 and 1.
    /// </summary>
    internal static JmStartStopStore dkh(Zalrotor.LogicAnalyzer.TpiNet.StartStopStoreType tpiType)
    {
        int value;
        if (0 != tpiType)
        {
            value = 1;
        }
        else
        {
            value = 0;
        }
        JmStartStopStore result = (JmStartStopStore)value;
        return result;
    }

    /// <summary>
    /// Zero means all four flags, giving 15. Otherwise each input bit sets its own flag, and flag 4
    /// is set only when both low bits are set. For example, 3 gives 1 or 2 or 4, which is 7; 2
    /// gives 2; and 5 gives 1 or 8, which is 9.
    /// </summary>
    internal static RangeSymbolType dki(Zalrotor.LogicAnalyzer.TpiNet.SymbolType tpiSymbolType)
    {
        int rangeSymbols = 0;
        if (tpiSymbolType == (Zalrotor.LogicAnalyzer.TpiNet.SymbolType)0)
        {
            rangeSymbols = 15;
        }
        else
        {
            if ((byte)((int)tpiSymbolType & 1) == 1)
            {
                rangeSymbols = 1;
            }
            if ((byte)((int)tpiSymbolType & 2) == 2)
            {
                rangeSymbols |= 2;
            }
            if ((byte)((int)tpiSymbolType & 3) == 3)
            {
                rangeSymbols |= 4;
            }
            if ((byte)((int)tpiSymbolType & 4) == 4)
            {
                rangeSymbols |= 8;
            }
        }
        return (RangeSymbolType)rangeSymbols;
    }

    /// <summary>
    /// Identity mapping for 0 to 2. Unlisted lookup types fall back to 0 instead of throwing.
    /// </summary>
    internal static CcmSymbolTable.ValToSymLookupType dkj(Zalrotor.LogicAnalyzer.TpiNet.ValueToSymbolLookupType lookupType)
    {
        CcmSymbolTable.ValToSymLookupType result;
        switch (lookupType)
        {
            case (Zalrotor.LogicAnalyzer.TpiNet.ValueToSymbolLookupType)0:
                result = (CcmSymbolTable.ValToSymLookupType)0;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.ValueToSymbolLookupType)1:
                result = (CcmSymbolTable.ValToSymLookupType)1;
                break;

            case (Zalrotor.LogicAnalyzer.TpiNet.ValueToSymbolLookupType)2:
                result = (CcmSymbolTable.ValToSymLookupType)2;
                break;

            default:
                result = (CcmSymbolTable.ValToSymLookupType)0;
                break;
        }
        return result;
    }
}
