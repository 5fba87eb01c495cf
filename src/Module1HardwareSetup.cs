/*
 * Connects native hardware-setup, timebase, list-view, archive and status-message structures to
 * their managed counterparts, mostly by reading fields at fixed byte offsets from a native
 * pointer. The hardware-setup entry points get a managed setup through epp or epq and forward the
 * call to it. When no setup is found they return 0, false or null, or do nothing. EnableSHMode and
 * EnableLanes rebuild native pointer arrays from managed proxy arrays, and the matching Get
 * methods return those same arrays, so the Enable call must run first for the lists to be current.
 * The list-view helpers share one pattern: a counter at offset 88 decides whether UpdateManaged
 * runs on the GCHandle target stored at offset 96.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

internal partial class Module1
{
    /// <summary>
    /// Rebuilds the native timebase list from the managed setup's proxies, then rebinds the setup's
    /// cell to its IHWSetup.
    /// </summary>
    internal unsafe static void EnableSHMode(CnetmHWSetup* pThisHW)
    {
        // This is the array GetHardwareTimebases returns. It is emptied first so that repeated
        // calls never keep entries from an earlier build.
        CPtrArray* array = (CPtrArray*)((nint)pThisHW + 176);
        CPtrArray_SetSize(array, 0, -1);
        // With no managed setup the array stays empty and the cell association is left as it was.
        HWSetup hardwareSetup = epp(pThisHW);
        if (hardwareSetup != null)
        {
            HWTimebase[] timebaseProxies = hardwareSetup.TimebaseProxies;
            if (timebaseProxies != null)
            {
                // Null proxies and proxies without a native timebase are skipped, so the array can
                // be shorter than TimebaseProxies. For example, three proxies with one null give
                // two entries.
                for (int i = 0; i < timebaseProxies.Length; i++)
                {
                    HWTimebase timebaseProxy = timebaseProxies[i];
                    if (timebaseProxy != null)
                    {
                        CnetmHWTimebase* cnetmHWTimebase = timebaseProxy.GetCnetmHWTimebase();
                        if (cnetmHWTimebase != null)
                        {
                            // The index is the element count read from offset 8 of the array, so
                            // each call appends after the last entry and grows the array as
                            // needed.
                            CPtrArray_SetAtGrow(array, *(int*)((nint)array + 8), cnetmHWTimebase);
                        }
                    }
                }
            }
            Zalrotor.LogicAnalyzer.Serial.IHWSetup iHWSetup = hardwareSetup.GetIHWSetup();
            if (iHWSetup != null)
            {
                // Any existing association for the cell at offset 88 is removed before the new one
                // is added, so the cell ends up mapped to this IHWSetup.
                CafcCell* cell = (CafcCell*)((nint)pThisHW + 88);
                CellMapper.RemoveAssociation(cell);
                CellMapper.AddAssociation(cell, iHWSetup);
            }
        }
    }

    /// <summary>
    /// Resets only the trigger of timebase 0 through IDefault. If the setup, timebase 0 or its
    /// trigger is null, nothing happens.
    /// </summary>
    internal unsafe static void EnableExternalReset(CnetmHWSetup* pThisHW)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup hardwareSetup = epq(pThisHW);
        if (hardwareSetup != null)
        {
            Zalrotor.LogicAnalyzer.Serial.IHWTimebase iHWTimebase = hardwareSetup.Timebases[0];
            if (iHWTimebase != null)
            {
                Zalrotor.LogicAnalyzer.Common.IDataSourceTrigger trigger = iHWTimebase.Trigger;
                if (trigger != null)
                {
                    ((Zalrotor.LogicAnalyzer.Common.IDefault)trigger).Default();
                }
            }
        }
    }

    /// <summary>
    /// Returns the pointer array at offset 176, which holds whatever EnableSHMode last built.
    /// </summary>
    internal unsafe static jo* GetHardwareTimebases(CnetmHWSetup* pThisHW)
    {
        return (jo*)((nint)pThisHW + 176);
    }

    /// <summary>
    /// Returns the native instrument only when the setup's ArmTarget is a Module. Any other arm
    /// target type, or no setup, gives null.
    /// </summary>
    internal unsafe static CcmInstrument* GetInstrument(CnetmHWSetup* pThisHW)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup hardwareSetup = epq(pThisHW);
        if (hardwareSetup != null)
        {
            Module module = hardwareSetup.ArmTarget as Module;
            if (module != null)
            {
                return module.GetCommonInstrument();
            }
        }
        return null;
    }

    /// <summary>
    /// Sets Poll only when the setup also implements IAppComm. Otherwise the call has no effect,
    /// and IsPollEnabled then reports false.
    /// </summary>
    internal unsafe static void EnablePolling(CnetmHWSetup* pThisHW, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
        Zalrotor.LogicAnalyzer.Serial.IAppComm iAppComm = epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm;
        if (iAppComm != null)
        {
            iAppComm.Poll = enable;
        }
    }

    /// <summary>
    /// Marshalled as a one-byte bool. It is false when there is no setup or the setup is not an
    /// IAppComm.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsPollEnabled(CnetmHWSetup* pThisHW)
    {
        return (epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm)?.Poll ?? false;
    }

    /// <summary>
    /// The signal number is truncated to a byte before the enum cast, so only its low 8 bits count:
    /// 257 becomes InternalSignals value 1.
    /// </summary>
    internal unsafe static void ClearSignalIn(CnetmHWSetup* pThisHW, int signalNum)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup hardwareSetup = epq(pThisHW);
        if (hardwareSetup != null)
        {
            hardwareSetup.ClearSignalIn((Zalrotor.LogicAnalyzer.Serial.InternalSignals)((byte)signalNum));
        }
    }

    /// <summary>
    /// Applies the same byte truncation as ClearSignalIn, here to the output signal.
    /// </summary>
    internal unsafe static void ClearSignalOut(CnetmHWSetup* pThisHW, int signalNum)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup hardwareSetup = epq(pThisHW);
        if (hardwareSetup != null)
        {
            hardwareSetup.ClearSignalOut((Zalrotor.LogicAnalyzer.Serial.InternalSignals)((byte)signalNum));
        }
    }

    /// <summary>
    /// Returns 1 only when an IAppComm setup exists and its HardwareSetupDirty flag is false. A
    /// missing setup reads as not programmed (0).
    /// </summary>
    internal unsafe static int IsProgrammed(CnetmHWSetup* pThisHW)
    {
        int result = 0;
        Zalrotor.LogicAnalyzer.Serial.IAppComm iAppComm = epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm;
        if (iAppComm != null && !((Zalrotor.LogicAnalyzer.TpiNet.IHWSetupDirty)iAppComm).HardwareSetupDirty)
        {
            result = 1;
        }
        return result;
    }

    internal unsafe static void SetProgrammed(CnetmHWSetup* pThisHW, int programmed)
    {
        Zalrotor.LogicAnalyzer.Serial.IAppComm iAppComm = epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm;
        if (iAppComm != null)
        {
            // Any non-zero value marks the setup clean and only 0 marks it dirty. For example,
            // programmed = 2 sets HardwareSetupDirty to false.
            bool hardwareSetupDirty = programmed == 0;
            ((Zalrotor.LogicAnalyzer.TpiNet.IHWSetupDirty)iAppComm).HardwareSetupDirty = hardwareSetupDirty;
        }
    }

    /// <summary>
    /// This, SendSetupToHW and PreAcq each forward only to an IAppComm setup. Any other setup
    /// ignores the call.
    /// </summary>
    internal unsafe static void PreSendSetupToHW(CnetmHWSetup* pThisHW)
    {
        (epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm)?.PreSendSetupToHW();
    }

    internal unsafe static void SendSetupToHW(CnetmHWSetup* pThisHW)
    {
        (epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm)?.SendSetupToHW();
    }

    /// <summary>
    /// The native name PreAcq maps to the managed SetupForAcq.
    /// </summary>
    internal unsafe static void PreAcq(CnetmHWSetup* pThisHW)
    {
        (epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm)?.SetupForAcq();
    }

    /// <summary>
    /// Writes *nSigArm only when an IAppComm exists. Otherwise the caller's value is left
    /// unchanged, so the caller should initialise it.
    /// </summary>
    internal unsafe static void GetStatusSigArm(CnetmHWSetup* pThisHW, int* nSigArm)
    {
        Zalrotor.LogicAnalyzer.Serial.IAppComm iAppComm = epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm;
        if (iAppComm != null)
        {
            *nSigArm = iAppComm.GetStatusSigArm();
        }
    }

    /// <summary>
    /// Resets the whole setup through IDefault, while EnableExternalReset resets only the trigger
    /// of timebase 0.
    /// </summary>
    internal unsafe static void Default(CnetmHWSetup* pThisHW)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWSetup hardwareSetup = epq(pThisHW);
        if (hardwareSetup != null)
        {
            ((Zalrotor.LogicAnalyzer.Common.IDefault)hardwareSetup).Default();
        }
    }

    /// <summary>
    /// Reports true whenever epq finds a setup, without looking at the setup itself.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool UsesExternalReset(CnetmHWSetup* pThisHW)
    {
        return epq(pThisHW) != null;
    }

    /// <summary>
    /// Uses the same byte truncation of signalNum as ClearSignalIn and returns false when no setup
    /// exists.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool UsesSignalIn(CnetmHWSetup* pThisHW, int signalNum)
    {
        return epq(pThisHW)?.UsesSignalIn((Zalrotor.LogicAnalyzer.Serial.InternalSignals)((byte)signalNum)) ?? false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool UsesSignalOut(CnetmHWSetup* pThisHW, int signalNum)
    {
        return epq(pThisHW)?.UsesSignalOut((Zalrotor.LogicAnalyzer.Serial.InternalSignals)((byte)signalNum)) ?? false;
    }

    /// <summary>
    /// Returns false both when no setup exists and when the setup is not an IAppComm.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsArmTarget(CnetmHWSetup* pThisHW)
    {
        return (epq(pThisHW) as Zalrotor.LogicAnalyzer.Serial.IAppComm)?.IsArmTarget ?? false;
    }

    /// <summary>
    /// Any non-zero searchForward counts as forward. The method returns 1 when SetupSearch accepts
    /// the search, and 0 when it refuses or no setup exists.
    /// </summary>
    internal unsafe static int Search(CnetmHWSetup* pThisHW, CcmModuleSearch* pSearchDef, int searchForward, long blockSize)
    {
        HWSetup hardwareSetup = epp(pThisHW);
        if (hardwareSetup != null)
        {
            if (hardwareSetup.SetupSearch(pSearchDef, searchForward != 0, blockSize))
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Passes the sample pointer to the managed search and translates its result into a native
    /// status.
    /// </summary>
    internal unsafe static SearchStatus SearchWait(CnetmHWSetup* pThisHW, long* sample)
    {
        HWSetup hardwareSetup = epp(pThisHW);
        if (hardwareSetup == null)
        {
            return SearchStatus.SearchFail;
        }
        switch (hardwareSetup.Search(sample))
        {
            case HWSearch.ResultType.Success:
                return SearchStatus.SearchSuccess;
            case HWSearch.ResultType.FailEndBlock:
                return SearchStatus.NoMoreData;
            case HWSearch.ResultType.FailEndAcq:
                return SearchStatus.SearchFailAcqEnded;
            // Any result other than the three above, including one added to HWSearch.ResultType
            // later, becomes SearchFail.
            default:
                return SearchStatus.SearchFail;
        }
    }

    /// <summary>
    /// Reports not busy when there is no managed setup.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsBusy(CnetmHWSetup* pThisHW)
    {
        bool isBusy = false;
        HWSetup hardwareSetup = epp(pThisHW);
        if (hardwareSetup != null)
        {
            isBusy = hardwareSetup.IsBusy;
        }
        return isBusy;
    }

    /// <summary>
    /// Allocates 372 bytes for a CnetmHWTimebase and runs its constructor in place.
    /// </summary>
    internal unsafe static CObject* CnetmHWTimebase_CreateObject()
    {
        CnetmHWTimebase* timebase = (CnetmHWTimebase*)@new(372u);
        bool constructed = false;
        CnetmHWTimebase* result;
        try
        {
            result = (timebase != null) ? CnetmHWTimebase_CnetmHWTimebase(timebase) : null;
            constructed = true;
        }
        finally
        {
            // If the constructor throws, constructed is still false, so dbf and the block are
            // passed to ___CxxCallUnwindDelDtor before the exception continues. If @new returns
            // null, null is returned without any construction.
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), timebase);
            }
        }
        return (CObject*)result;
    }

    /// <summary>
    /// Returns the runtime class from CcmHardware_GetThisClass instead of a separate one.
    /// </summary>
    internal unsafe static CRuntimeClass* CnetmHWTimebase_GetThisClass()
    {
        return CcmHardware_GetThisClass();
    }

    /// <summary>
    /// The native timebase pointer itself is the cell key. Any associated object that is not an
    /// HWTimebase gives null.
    /// </summary>
    internal unsafe static HWTimebase GetHardwareTimebase(CnetmHWTimebase* unmanagedProxy)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)unmanagedProxy) as HWTimebase;
    }

    /// <summary>
    /// Returns null when no HWTimebase is associated with the native proxy.
    /// </summary>
    internal unsafe static Zalrotor.LogicAnalyzer.Serial.IHWTimebase GetIHWTimebase(CnetmHWTimebase* unmanagedProxy)
    {
        HWTimebase hardwareTimebase = GetHardwareTimebase(unmanagedProxy);
        if (hardwareTimebase != null)
        {
            return hardwareTimebase.GetIHWTimebase();
        }
        return null;
    }

    internal unsafe static void CnetmHWTimebase_RemoveAll(jq* pThisHWTimebase)
    {
        CPtrArray_RemoveAll((CPtrArray*)pThisHWTimebase);
    }

    /// <summary>
    /// Rebuilds the lane pointer array at offset 88 of the timebase the same way EnableSHMode
    /// builds the timebase array: clear it, then append each non-null native lane of LaneProxies in
    /// order.
    /// </summary>
    internal unsafe static void EnableLanes(CnetmHWTimebase* pThisTimebase)
    {
        CPtrArray* array = (CPtrArray*)((nint)pThisTimebase + 88);
        CPtrArray_SetSize(array, 0, -1);
        HWTimebase hardwareTimebase = GetHardwareTimebase(pThisTimebase);
        if (hardwareTimebase != null)
        {
            HWLane[] laneProxies = hardwareTimebase.LaneProxies;
            if (laneProxies != null)
            {
                for (int i = 0; i < laneProxies.Length; i++)
                {
                    HWLane hWLane = laneProxies[i];
                    if (hWLane != null)
                    {
                        CnetmHWLane* cnetmHWLane = hWLane.GetCnetmHWLane();
                        if (cnetmHWLane != null)
                        {
                            // The count at offset 8 is the append position, so lanes keep the
                            // order of LaneProxies minus any skipped entries.
                            CPtrArray_SetAtGrow(array, *(int*)((nint)array + 8), cnetmHWLane);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the array that EnableLanes fills.
    /// </summary>
    internal unsafe static jq* GetHardwareLanes(CnetmHWTimebase* pThisTimebase)
    {
        return (jq*)((nint)pThisTimebase + 88);
    }

    /// <summary>
    /// Returns 0 when no managed timebase exists.
    /// </summary>
    internal unsafe static int GetSampleWidth(CnetmHWTimebase* pThisTimebase)
    {
        return GetIHWTimebase(pThisTimebase)?.SampleWidth ?? 0;
    }

    /// <summary>
    /// Returns 0 when no managed timebase exists. Otherwise the depth comes from the timebase's
    /// IMemoryDepth interface.
    /// </summary>
    internal unsafe static long GetMemoryDepth(CnetmHWTimebase* pThisTimebase)
    {
        Zalrotor.LogicAnalyzer.Serial.IHWTimebase iHWTimebase = GetIHWTimebase(pThisTimebase);
        if (iHWTimebase != null)
        {
            return ((Zalrotor.LogicAnalyzer.TpiNet.IMemoryDepth)iHWTimebase).MemoryDepth;
        }
        return 0L;
    }

    internal unsafe static void RemoveAll(jr* list)
    {
        CPtrArray_RemoveAll((CPtrArray*)list);
    }

    /// <summary>
    /// When the lock count at offset 88 is zero, recovers the GCHandle stored as an int at offset
    /// 96 and calls UpdateManaged on its HWListControlMask target. While the count is non-zero it
    /// only sets the byte at offset 92 to 1 and skips the update.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(kn* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControlMask)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Raises the lock count at offset 88 that ListCleanupProcHWMask checks. Each call adds one, so
    /// nested locks stack.
    /// </summary>
    internal unsafe static void LockListUpdate(kn* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the GCHandle stored as an int in the first field, then zeroes the field so the freed
    /// handle value does not stay there.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewMask_FreeHandle(kp* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Applies the same lock-gated update as the kn overload, here for an HWListControl target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(jx* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControl)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the jx list, read by the overload above.
    /// </summary>
    internal unsafe static void LockListUpdate(jx* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees and zeroes the handle the same way as HWListViewMask_FreeHandle.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListView_FreeHandle(kg* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// This and the next method both forward to CObArray_RemoveAll on the pointer they receive.
    /// </summary>
    internal unsafe static void CnetmHWLaneThresholdArray_RemoveAll(lo* pThis)
    {
        CObArray_RemoveAll((CObArray*)pThis);
    }

    internal unsafe static void CnetmHWConfigArray_RemoveAll(ln* pThis)
    {
        CObArray_RemoveAll((CObArray*)pThis);
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an HWListControlMask2 target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(jv* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControlMask2)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the jv list.
    /// </summary>
    internal unsafe static void LockListUpdate(jv* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees and zeroes the handle the same way as the other FreeHandle helpers.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewMask2_FreeHandle(kf* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an HWListControlMaskPair target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(lk* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControlMaskPair)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the lk list.
    /// </summary>
    internal unsafe static void LockListUpdate(lk* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewMaskPair_FreeHandle(lq* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an HWListControlMaskSingle target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(ky* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControlMaskSingle)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the ky list.
    /// </summary>
    internal unsafe static void LockListUpdate(ky* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewMaskSingle_FreeHandle(ld* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// When bit 0 of the archive field at offset 24 is clear, writes the element count from offset
    /// 8. When the bit is set, reads a count and resizes the array to it.
    /// </summary>
    internal unsafe static void CnetmOid32ArrayThreshArray_Serialize(lz* pThis, CArchive* ar)
    {
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            CArchive_WriteCount(ar, (uint)(*(int*)((nint)pThis + 8)));
        }
        else
        {
            // On load the resize must happen before the elements are serialized, because the
            // buffer pointer at offset 4 and the count at offset 8 are read only afterwards and
            // the elements are read straight into that buffer.
            uint count = CArchive_ReadCount(ar);
            CcmOid32ArrayThreshArray_SetSize(pThis, (int)count, -1);
        }
        CcmOid32ArrayThreshArray_SerializeElements(ar, (JmStorageAcqMode*)(*(int*)((nint)pThis + 4)), *(int*)((nint)pThis + 8));
    }

    /// <summary>
    /// Moves nCount 4-byte elements as raw bytes. A count of 0 is accepted even with a null buffer,
    /// because neither loop runs.
    /// </summary>
    internal unsafe static void CcmOid32ArrayThreshArray_SerializeElements(CArchive* ar, JmStorageAcqMode* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            uint remaining = (uint)nCount;
            JmStorageAcqMode* elements = pElements;
            while (remaining > 0)
            {
                // Chunks are capped at 536870911 elements, so chunk * 4 is at most 2,147,483,644
                // bytes and fits both the uint size and the int cast used to advance the pointer.
                // For example, 10 elements go out as one 40-byte chunk.
                uint chunk = ((536870911u > remaining) ? remaining : 536870911u);
                CArchive_WriteHuge(ar, elements, chunk * 4u);
                remaining -= chunk;
                // Advances the pointer past the bytes just written.
                elements = (JmStorageAcqMode*)((int)(chunk * 4u) + (nint)elements);
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            JmStorageAcqMode* elements = pElements;
            while (remaining > 0)
            {
                uint chunk = ((536870911u > remaining) ? remaining : 536870911u);
                uint chunkBytes = chunk * 4u;
                // A read that returns fewer bytes than requested raises an archive exception with
                // code 3.
                if (CArchive_ReadHuge(ar, elements, chunkBytes) != chunkBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    break;
                }
                remaining -= chunk;
                // Advances past the bytes just read, the same way the write loop does.
                elements = (JmStorageAcqMode*)((int)(chunk * 4u) + (nint)elements);
            }
        }
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an HWListSortable target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(kr* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListSortable)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the kr list.
    /// </summary>
    internal unsafe static void LockListUpdate(kr* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewSortable_FreeHandle(kv* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// This and the next two methods clear their arrays by forwarding to CafcArrayCell_RemoveAll or
    /// CafcByteArray_RemoveAll.
    /// </summary>
    internal unsafe static void CnetmOidInfoCookieArray_RemoveAll(fp* pThis)
    {
        CafcArrayCell_RemoveAll((CafcArrayCell*)pThis);
    }

    internal unsafe static void CnetmOid32PairArray_RemoveAll(fq* pThis)
    {
        CafcArrayCell_RemoveAll((CafcArrayCell*)pThis);
    }

    internal unsafe static void CnetmUserNameList_RemoveAll(fr* pThis)
    {
        CafcByteArray_RemoveAll((CafcByteCell*)pThis);
    }

    /// <summary>
    /// Appends at the current count read from offset 8 and returns that index. The first add to an
    /// empty array returns 0 and the next returns 1.
    /// </summary>
    internal unsafe static int CnetmHWTimebaseArray_Add(mg* pThis, CjmSignalSamplerTreeNode* newElement)
    {
        int index = *(int*)((nint)pThis + 8);
        CcmHardwareArray_SetAtGrow(pThis, index, newElement);
        return index;
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an HWListControlMaskMinSize target.
    /// </summary>
    internal unsafe static void ListCleanupProcHWMask(me* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((HWListControlMaskMinSize)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the me list.
    /// </summary>
    internal unsafe static void LockListUpdate(me* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void HWListViewMaskMinSize_FreeHandle(mh* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an OidListControl target.
    /// </summary>
    internal unsafe static void ListCleanupProcOID(la* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((OidListControl)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the la list.
    /// </summary>
    internal unsafe static void LockListUpdate(la* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void OidListView_FreeHandle(le* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Applies the same lock-gated update, here for an OidListControlOnlyOne target.
    /// </summary>
    internal unsafe static void ListCleanupProcOnlyOne(lu* pSender)
    {
        if (*(int*)((nint)pSender + 88) == 0)
        {
            IntPtr intPtr = new IntPtr(*(int*)((nint)pSender + 96));
            GCHandle handle = (GCHandle)intPtr;
            ((OidListControlOnlyOne)handle.Target).UpdateManaged();
        }
        else
        {
            *(sbyte*)((nint)pSender + 92) = 1;
        }
    }

    /// <summary>
    /// Lock counter for the lu list.
    /// </summary>
    internal unsafe static void LockListUpdate(lu* pSender)
    {
        *(int*)((nint)pSender + 88) = *(int*)((nint)pSender + 88) + 1;
    }

    /// <summary>
    /// Frees the stored handle, then clears the field.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void OidListViewOnlyOne_FreeHandle(lw* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);
        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Follows LAConfig to LASetupObject to UndoRedoObject to UndoContext. The result is null when
    /// any link is missing or the undo object is not an UndoRedo.
    /// </summary>
    internal unsafe static CafcUndoContext* GetManagedUndoContext(CnetmLAConfig* lAConfig)
    {
        UndoRedo undoRedo = null;
        Zalrotor.LogicAnalyzer.TpiNet.ILASetup iLASetup = null;
        LAConfig laConfig = CellMapper.GetAssociatedObject((CafcCell*)lAConfig) as LAConfig;
        if (laConfig != null)
        {
            iLASetup = laConfig.LASetupObject;
        }
        if (iLASetup != null)
        {
            undoRedo = iLASetup.UndoRedoObject as UndoRedo;
        }
        CafcUndoContext* undoContext = null;
        if (undoRedo != null)
        {
            undoContext = undoRedo.UndoContext;
        }
        return undoContext;
    }

    /// <summary>
    /// Returns GUID_NULL when the instrument has no status-message service. Otherwise it converts
    /// the null-terminated native text to a string and returns the new message's id in native form.
    /// </summary>
    internal unsafe static _GUID CnetmStatusMessages_PostInformationMessage(CjmInstrument* pInst, sbyte* text)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages == null)
        {
            return GUID_NULL;
        }
        string message = new string(text);
        Guid value = iStatusMessages.PostInformationMessage(message);
        return ToNativeGuid(ref value);
    }

    /// <summary>
    /// Maps the native message type through GetMessageTypeValue before creating the message. The
    /// same GUID_NULL fallback applies.
    /// </summary>
    internal unsafe static _GUID CnetmStatusMessages_CreateMessage(CjmInstrument* pInst, CnetmStatusMessages.StatusMessageType type, sbyte* text)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages == null)
        {
            return GUID_NULL;
        }
        Zalrotor.LogicAnalyzer.TpiNet.MessageTypeValue messageType = GetMessageTypeValue(type);
        string message = new string(text);
        Guid value = iStatusMessages.CreateMessage(messageType, message);
        return ToNativeGuid(ref value);
    }

    /// <summary>
    /// Converts the native GUID to the managed message id. With no service the call does nothing.
    /// </summary>
    internal unsafe static void CnetmStatusMessages_AddAckButton(CjmInstrument* pInst, _GUID* msgID)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages != null)
        {
            Guid messageID = ConvertGuid(msgID);
            iStatusMessages.AddAckButton(messageID);
        }
    }

    /// <summary>
    /// A null pCallback gives a button with a null callback. Otherwise an LAStatusCallback wraps
    /// the native callback, and its InvokeButton is passed as the delegate.
    /// </summary>
    internal unsafe static void CnetmStatusMessages_AddButton(CjmInstrument* pInst, _GUID* msgID, sbyte* text, CnetmStatusCallback* pCallback)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages != null)
        {
            Guid messageID = ConvertGuid(msgID);
            string buttonLabel = new string(text);
            Zalrotor.LogicAnalyzer.TpiNet.StatusMsgActionCallbackDelegate buttonCallback = null;
            if (pCallback != null)
            {
                buttonCallback = new LAStatusCallback(pCallback).InvokeButton;
            }
            iStatusMessages.AddButton(messageID, buttonLabel, buttonCallback);
        }
    }

    /// <summary>
    /// Works like AddButton, but the wrapper's InvokeProgress becomes the progress callback.
    /// </summary>
    internal unsafe static void CnetmStatusMessages_AddProgressBar(CjmInstrument* pInst, _GUID* msgID, CnetmStatusCallback* pCallback)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages != null)
        {
            Guid messageID = ConvertGuid(msgID);
            Zalrotor.LogicAnalyzer.TpiNet.ProgressBarCallbackDelegate progressCallback = null;
            if (pCallback != null)
            {
                progressCallback = new LAStatusCallback(pCallback).InvokeProgress;
            }
            iStatusMessages.AddProgressBar(messageID, progressCallback);
        }
    }

    /// <summary>
    /// Shows the message with the converted id, or does nothing when the instrument has no service.
    /// </summary>
    internal unsafe static void CnetmStatusMessages_ShowMessage(CjmInstrument* pInst, _GUID* msgID)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages != null)
        {
            Guid messageID = ConvertGuid(msgID);
            iStatusMessages.ShowMessage(messageID);
        }
    }

    /// <summary>
    /// Removes the message with the converted id, or does nothing when the instrument has no
    /// service.
    /// </summary>
    internal unsafe static void CnetmStatusMessages_RemoveMessage(CjmInstrument* pInst, _GUID* msgID)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages != null)
        {
            Guid messageID = ConvertGuid(msgID);
            iStatusMessages.RemoveMessage(messageID);
        }
    }

    /// <summary>
    /// Returns the managed bool as the native 1 or 0. It also returns 0 when no service exists, so
    /// a missing service reads as not shown.
    /// </summary>
    internal unsafe static int CnetmStatusMessages_IsMessageShown(CjmInstrument* pInst, _GUID* msgID)
    {
        Zalrotor.LogicAnalyzer.TpiNet.IStatusMessages iStatusMessages = GetStatusMessages(pInst);
        if (iStatusMessages == null)
        {
            return 0;
        }
        Guid messageID = ConvertGuid(msgID);
        return iStatusMessages.IsMessageShown(messageID) ? 1 : 0;
    }

    /// <summary>
    /// Reports false for every frame.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsChopperStarted(CnetvLASetupFrame* pThisFrame)
    {
        return false;
    }

    /// <summary>
    /// The managed SetupWindow is keyed by the cell embedded at offset 336 of the frame, not by the
    /// frame pointer itself.
    /// </summary>
    internal unsafe static Zalrotor.LA.SetupWindow.SetupWindow GetFrameManagedObject(CnetvLASetupFrame* frame)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)((nint)frame + 336)) as Zalrotor.LA.SetupWindow.SetupWindow;
    }

    /// <summary>
    /// Uses the same allocate-and-construct pattern as CnetmHWTimebase_CreateObject, here with a
    /// 616-byte block.
    /// </summary>
    internal unsafe static CObject* CnetvLASetupFrame_CreateObject()
    {
        CnetvLASetupFrame* frame = (CnetvLASetupFrame*)@new(616u);
        bool constructed = false;
        CnetvLASetupFrame* result;
        try
        {
            result = (frame != null) ? CnetvLASetupFrame_CnetvLASetupFrame(frame) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), frame);
            }
        }
        return (CObject*)result;
    }

    /// <summary>
    /// Returns the runtime class from CnetwSetupFrame_GetThisClass.
    /// </summary>
    internal unsafe static CRuntimeClass* CnetvLASetupFrame_GetThisClass()
    {
        return CnetwSetupFrame_GetThisClass();
    }

    internal unsafe static AFX_MSGMAP* GetMessageMap(CnetvLASetupFrame* pThisFrame)
    {
        return CnetvLASetupFrame_GetMessageMap();
    }

    /// <summary>
    /// Returns 0 without touching the frame.
    /// </summary>
    internal unsafe static int CnetvLASetupFrame_SetupChopper(CnetvLASetupFrame* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Returns the runtime class from CnetwSetupView_GetThisClass.
    /// </summary>
    internal unsafe static CRuntimeClass* CnetvLASetupView_GetThisClass()
    {
        return CnetwSetupView_GetThisClass();
    }

    internal unsafe static AFX_MSGMAP* GetMessageMap(CnetvLASetupView* pThisView)
    {
        return CnetwSetupView_GetMessageMap();
    }

    /// <summary>
    /// Forwards to the two-argument overload, passing the value at offset 184 as a uint.
    /// </summary>
    internal unsafe static void PreSubclassWindow(CnetvLASetupView* pThisView)
    {
        PreSubclassWindow(pThisView, (uint)(*(int*)((nint)pThisView + 184)));
    }

    /// <summary>
    /// Stores the dialog pointer as an int at offset 88, where
    /// CnetvWinSHViolationControl_RequestProperties reads it. It then builds the managed control
    /// from this native object and the int at offset 92. The association is added only after
    /// CreateControl returns, so if CreateControl throws, no mapping is made.
    /// </summary>
    internal unsafe static void SetControlLink(CnetvWinSHViolationControl* pThis, CDialog* pWnd, CRect rect, int nCtrlType)
    {
        *(int*)((nint)pThis + 88) = (int)pWnd;
        CWinSHViolationControl control = new CWinSHViolationControl(pThis, *(int*)((nint)pThis + 92));
        control.CreateControl((CWnd*)pWnd, rect, nCtrlType);
        CellMapper.AddAssociation((CafcCell*)pThis, control);
    }

    internal unsafe static void CnetvWinSHViolationControl_RequestProperties(CnetvWinSHViolationControl* pThis)
    {
        // Passes the dialog pointer saved by SetControlLink together with 0, so SetControlLink
        // must run first.
        GetSHViolationUserModuleList(*(int*)((nint)pThis + 88), 0);
    }

    internal unsafe static void WinUnsubclass(Microsoft.VisualC.MFC.ml* pThisWnd)
    {
        CWnd_WinUnsubclass((CWnd*)pThisWnd);
    }

    /// <summary>
    /// Calls the ANSI Win32 CopyFileA, so both names are null-terminated byte strings. A non-zero
    /// bFailIfExists makes the copy fail when the target exists, and the result is non-zero on
    /// success.
    /// </summary>
    internal unsafe static int CopyFile(sbyte* lpExistingFileName, sbyte* lpNewFileName, int bFailIfExists)
    {
        return CopyFileA(lpExistingFileName, lpNewFileName, bFailIfExists);
    }
}
