/*
 * Connects native frames, views and cells with the managed plug-in layer. Most exports take a
 * native pointer and find the matching managed object, either through a NetRoot singleton or a
 * CellMapper association, then forward the call; when that object is absent they return null,
 * false or 0. Saving a system file goes through three passes over the same save-info array: ean
 * stores the plug-in type names, ead the serialized states and dzw the data sizes. ean and ead use
 * WriteSavedBlock and ReadSavedBlock; dzw writes its lengths directly. A plug-in frame keeps its
 * form, menu and command-id table in CellMapper slots at offsets 336, 424 and 512. efc fills those
 * slots, efo rebuilds a native popup from MenuStrip items just before it opens, and efp runs the
 * item chosen by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TpiNet = Zalrotor.LogicAnalyzer.TpiNet;

internal partial class Module1
{
    internal static unsafe CRuntimeClass* duf() { return fel(); }
    /// <summary>
    /// dun, duo and the list exports from dxp on each cast their list to CPtrList and pass it to
    /// flt, so all these list types share one routine and rely on the list being usable as a
    /// CPtrList.
    /// </summary>
    internal static unsafe void dun(CRuntimeClassList* list) { flt((CPtrList*)list); }
    internal static unsafe void duo(CnetmPlugInList* list) { flt((CPtrList*)list); }
    /// <summary>
    /// Reads the element at nIndex of the save-info array through fcf, treating the array as a
    /// CafcArrayCell; dxd and the save routines below read elements the same way.
    /// </summary>
    internal static unsafe CnetmPlugInSaveInfo* dvl(CnetmPlugInSaveInfoArray* saveInfos, int nIndex) { return (CnetmPlugInSaveInfo*)fcf((CafcArrayCell*)saveInfos, nIndex); }

    /* Exports */
    #region Exports
    internal static void dvo() { NetRoot.InitializeNetObjects(); }
    internal static void dvp() { NetRoot.DestroyNetObjects(); }
    internal static void dvq() { NetRoot.CleanUpCellMapper(); }
    internal static void dvr() { NetRoot.GarbageCollect(); }
    internal static unsafe CnetmLockWindowsManager* dvs()
    {
        // A native caller gets null, not an exception, while LockWindowsManagerObject is null, so
        // the unmanaged side has to test the returned pointer.
        return (NetRoot.LockWindowsManagerObject != null) ? NetRoot.LockWindowsManagerObject.GetUnmanagedCounterpart() : null;
    }
    /// <summary>
    /// dvt and dvu follow the same rule: null comes back whenever the corresponding NetRoot object
    /// is null, otherwise its native no-GC counterpart.
    /// </summary>
    internal static unsafe CnetmPlugInManager* dvt() { return NetRoot.PlugInManagerObject != null ? NetRoot.PlugInManagerObject.NoGCManager : null; }
    internal static unsafe CnetmUserNameManager* dvu() { return NetRoot.UserNameManagerObject != null ? NetRoot.UserNameManagerObject.NoGCNameManager : null; }
    internal static void dvv() { NetRoot.ResetNetObjects(); }
    /// <summary>
    /// The native message pointer and type are passed through unchanged, and ShowMessage's result
    /// goes back as the return value.
    /// </summary>
    internal static unsafe int dvx(sbyte* msg, int nType) { return NetRoot.ShowMessage(msg, nType); }
    /// <summary>
    /// new string(sbyte*) copies the native null-terminated text into a managed string before the
    /// call, so the native buffer only has to stay valid until this line runs.
    /// </summary>
    internal static unsafe void dvy(sbyte* moduleName, [MarshalAs(UnmanagedType.U1)] bool bTriggerContext) { NetRoot.DuplicateModuleConfiguration(new string(moduleName), bTriggerContext); }
    /// <summary>
    /// With no plug-in support object the selected-instrument event is simply not raised; no error
    /// reaches the native caller.
    /// </summary>
    internal static void dvz() { if (NetRoot.TlaPlugInSupportObject != null) { NetRoot.TlaPlugInSupportObject.RaiseSelectedInstrumentChangedEvent(); } }
    #endregion Exports
    internal static unsafe CRuntimeClass* dwb() { return ffu(); }

    /* Helper functions */
    internal static void duc([MarshalAs(UnmanagedType.U1)] bool isBlocked)
    {
        // GetGCSystem may return null, in which case the block flag is dropped silently; otherwise
        // the flag is passed through unchanged.
        TlaSystem tlaSystem = TlaSystem.GetGCSystem();
        if (tlaSystem != null)
            tlaSystem.BlockDataSourcesChanged(isBlocked);
    }

    internal static void due([MarshalAs(UnmanagedType.U1)] bool inProgress)
    {
        // Same null handling as duc: without a system object the in-progress flag is not recorded
        // anywhere.
        TlaSystem tlaSystem = TlaSystem.GetGCSystem();
        if (tlaSystem != null)
            tlaSystem.SaveSystemInProgress(inProgress);
    }
    
    /* Plug-in manager methods */

    internal static unsafe void dwg(CnetmPlugInManager* manager)
    {
        // Most methods in this section ignore the native manager pointer and act on
        // NetRoot.PlugInManagerObject, doing nothing when it is null; dxd is the exception and
        // reads its save infos from the pointer itself.
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
             mgr.DiscoverPlugIns();
        }
    }

    internal static unsafe void dwh(CnetmPlugInManager* manager)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
             mgr.CreateAutomaticPlugIns();
        }
    }

    internal static unsafe void dwi(CnetmPlugInManager* manager, CRuntimeClassList* typeList)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Convert runs only when the type array is non-empty, so an empty result leaves
            // typeList exactly as the caller passed it in.
            Type[] plugInTypes = mgr.GetTypes();
            int count = plugInTypes.GetLength(0);
            if(0 < count)
            {
                mgr.Convert(plugInTypes, typeList);
            }
        }
    }
    
    internal static unsafe void dwj(CnetmPlugInManager* manager, CRuntimeClassList* typeList)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Same rule as dwi, applied to the generic types: nothing is converted into typeList
            // when there are none.
            Type[] genericTypes = mgr.GetGenericTypes();
            int count = genericTypes.GetLength(0);
            if (0 < count)
            {
                mgr.Convert(genericTypes, typeList);
            }
        }
    }

    internal static unsafe int dwk(CnetmPlugInManager* manager)
    {
        int count = 0;
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Returns the number of generic types, or 0 without a manager. dwj converts the same
            // array, so a 0 here means dwj adds nothing to its list.
            Type[] genericTypes = mgr.GetGenericTypes();
            count = genericTypes.GetLength(0);
        }
        return count;
    }
   
    internal static unsafe void dwl(CnetmPlugInManager* manager, CRuntimeClassList* typeList)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Data window types follow the same pattern: Convert is called only for a non-empty
            // array.
            Type[] dwTypes = mgr.GetDataWindowTypes();
            int count = dwTypes.GetLength(0);
            if (0 < count)
            {
                mgr.Convert(dwTypes, typeList);
            }
        }
    }
    
    internal static unsafe void dwm(CnetmPlugInManager* manager, CRuntimeClassList* typeList)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Data source types follow the same pattern as dwl.
            Type[] dsTypes = mgr.GetDataSourceTypes();
            int count = dsTypes.GetLength(0);
            if(0 < count)
            {
                mgr.Convert(dsTypes, typeList);
            }
        }
    }

    internal static unsafe int dwn(CnetmPlugInManager* manager)
    {
        int count = 0;
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            // Counts the same array that dwm converts, so the count matches what dwm would add; 0
            // without a manager.
            Type[] dsTypes = mgr.GetDataSourceTypes();
            count = dsTypes.GetLength(0);
        }
        return count;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dwo(CnetmPlugInManager* manager, sbyte* assemblyQualifiedPlugInName, [MarshalAs(UnmanagedType.U1)] bool initFromUI)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        bool created = false;
        // A missing manager or a null name pointer gives false without any call. Otherwise djj
        // turns the native name into a string, and the result is true exactly when CreatePlugIn
        // returns a non-null object.
        if (mgr != null && assemblyQualifiedPlugInName != null)
        {
            string name = djj(assemblyQualifiedPlugInName);
            if (null != mgr.CreatePlugIn(name, initFromUI))
            {
                created = true;
            }
        }
        return created;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dwp(CnetmPlugInManager* manager, sbyte* plugInName)
    {
        // Succeeds only when dwq finds a plug-in for the name; that plug-in is then handed to dgk.
        // With no match nothing is called and false is returned.
        CnetmPlugIn* plugIn = dwq(manager, plugInName);
        if (plugIn != null)
        {
            dgk(plugIn);
            return true;
        }
        return false;
    }
    
    internal static unsafe void dwt(CnetmPlugInManager* manager)
    {

        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            mgr.DeleteAllPlugIns();
        }
    }

    internal static unsafe void dxb(CnetmPlugInManager* manager)
    {

        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            mgr.LoadPlugInIcons();
        }
    }

    internal static unsafe long dxd(CnetmPlugInManager* manager, SmSaveContent saveType)
    {
        // Adds up, over the save infos whose array pointer sits at byte offset 120 of the native
        // manager, each plug-in's serialized size and, unless saveType is sm_savecontent_none, its
        // data size. Example: one plug-in reporting 100 and 400 gives 100 for none and 500 for any
        // other save type.
        long size = 0;

        // fcg is evaluated on every pass, so the loop bound is read from the native array each
        // iteration rather than cached.
        for (int n = 0; n < fcg((CafcArrayCell*)*(int*)((byte*)manager + 120)); n++)
        {
            Zalrotor.LogicAnalyzer.PlugIn.IPlugIn plugIn = null;
            Zalrotor.LogicAnalyzer.PlugIn.ISaveData saveData = null;
            Zalrotor.LogicAnalyzer.PlugIn.IPlugInSizeEstimate sizeEstimate = null;

            CnetmPlugInSaveInfo* saveInfo = (CnetmPlugInSaveInfo*)fcf((CafcArrayCell*)*(int*)((byte*)manager + 120), n);
            if (saveInfo != null)
            {
                // Slot 120 of a save info holds its proxy cell. A null save info, a null cell, or
                // a cell with no PlugInProxy association leaves plugIn null, and that entry adds
                // nothing to the total.
                CnetmPlugInProxyCell* cell = (CnetmPlugInProxyCell*)*(int*)((byte*)saveInfo + 120);
                global::PlugInProxy proxy = null;
                if (cell != null)
                {
                    proxy = CellMapper.GetAssociatedObject((CafcCell*)cell) as global::PlugInProxy;
                }

                if (proxy != null)
                {
                    plugIn = proxy.GetPlugInInstance() as Zalrotor.LogicAnalyzer.PlugIn.IPlugIn;
                }
            }
            if (plugIn != null)
            {
                // A plug-in may implement either interface, both or neither; each one it
                // implements contributes its own part to size.
                sizeEstimate = plugIn as Zalrotor.LogicAnalyzer.PlugIn.IPlugInSizeEstimate;
                saveData = plugIn as Zalrotor.LogicAnalyzer.PlugIn.ISaveData;
            }

            // Both calls share one try block. If GetSerializedSize throws, GetDataSize is skipped
            // for that plug-in; if GetDataSize throws, the serialized size already added is kept.
            // The loop then goes on with the next save info either way.
            try
            {
                if (sizeEstimate != null)
                {
                    size += sizeEstimate.GetSerializedSize();
                }
                
                if (saveData != null && SmSaveContent.sm_savecontent_none != saveType)
                {
                    size += saveData.GetDataSize();                    
                }
            }
            catch (Exception)
            {
                // Don't let misbehaving plug-ins cause trouble.
            }
        }
        return size;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dxe(CnetmPlugInManager* manager, CsmInstrument* instrument)
    {
        // Returns true as soon as a serializable data window has a Module data source whose system
        // instrument is this very instrument pointer. A null window array gives false, and windows
        // whose type is not marked serializable are never inspected.
        Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn[] windows = NetRoot.PlugInManagerObject.GetDataWindowPlugIns();
        if (windows == null)
        {
            return false;
        }
        for (int i = 0; i < windows.Length; ++i)
        {
            Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn window = windows[i];
            if (null != window && window.GetType().IsSerializable)
            {
                // The hard cast throws InvalidCastException for a data window plug-in that does
                // not also implement IDataWindow.
                Zalrotor.LogicAnalyzer.Common.IDataSource[] sources = ((Zalrotor.LogicAnalyzer.Common.IDataWindow)window).GetDataSources();
                if (sources != null)
                {
                    for (int j = 0; j < sources.Length; j++)
                    {
                        // Sources that are not Modules cannot match and are passed over; the test
                        // compares native instrument pointers, not instrument contents.
                        Zalrotor.LogicAnalyzer.Module source = sources[j] as Zalrotor.LogicAnalyzer.Module;
                        if (source != null && source.GetSystemInstrument() == instrument)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

     [return: MarshalAs(UnmanagedType.U1)]
     internal static unsafe bool dxg(CnetmPlugInManager* manager, CnetmDataWindowPlugIn* window, CnetmDataSourcePlugIn* source)
     {
        if (window != null && source != null)
         {
            // The chained as-casts give null when the cell has no association, when the
            // association is not a PlugInProxy, or when the proxy is not the expected window or
            // source subtype; any of these gives false.
            TpiNet.DataWindowPlugIn dataWindowPlugIn = CellMapper.GetAssociatedObject((CafcCell*)window) as global::PlugInProxy as TpiNet.DataWindowPlugIn;
            global::DataSourcePlugIn dataSourcePlugIn = CellMapper.GetAssociatedObject((CafcCell*)source) as global::PlugInProxy as global::DataSourcePlugIn;
            if (null != dataSourcePlugIn && null != dataWindowPlugIn)
            {
                Zalrotor.LogicAnalyzer.Common.IDataSource[] sources = dataWindowPlugIn.GetDataSources();
                if (null != sources)
                {
                    
                    // IDataSource[] converts to IList<object> through array covariance, and
                    // Contains compares the source plug-in's instance with each data source using
                    // Equals.
                    return (sources as IList<object>).Contains(dataSourcePlugIn.GetPlugInInstance());
                }
            }
            return false; 
         }
        return false;
     }
 
     [return: MarshalAs(UnmanagedType.U1)]
     internal static unsafe bool dxg(CnetmPlugInManager* manager, CnetmDataWindowPlugIn* window, CsmInstrument* source)
     {
        if (window != null && source != null)
         {
             // Same check as dxe but for one given window: true when any of its Module sources
             // belongs to the instrument pointer passed as source, false for an unmapped window or
             // null source list.
             TpiNet.DataWindowPlugIn wnd = CellMapper.GetAssociatedObject((CafcCell*)window) as global::PlugInProxy as TpiNet.DataWindowPlugIn;
             if (wnd != null)
             {
                 Zalrotor.LogicAnalyzer.Common.IDataSource[] sources = wnd.GetDataSources();
                 if (null == sources)
                    return false;
                 
                 for (int i = 0; i < sources.Length; ++i)
                 {
                     Zalrotor.LogicAnalyzer.Module module = sources[i] as Zalrotor.LogicAnalyzer.Module;
                     if (module != null && module.GetSystemInstrument() == source)
                         return true;
                 }       
             }
             return false;
         }
        return false;
     }
     internal static unsafe void dxh(CnetmPlugInManager* manager)
     {
        NetRoot.PlugInManagerObject.PostLoadCreatePlugIns();
     }
     internal static unsafe CnetmPlugInRunControl* dxi(CnetmPlugInManager* manager)
     {
        // Follows manager, then its run controller, then the controller's native cell, and returns
        // null at the first missing link.
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        global::PlugInRunControl runCtrl =  null;
        CnetmPlugInRunControl* run = null;
        if (mgr != null)
            runCtrl = mgr.PlugInRunController;
        if(runCtrl != null)
            run = runCtrl.PlugInRunControlCell;
        return run;
    }
     [return: MarshalAs(UnmanagedType.U1)]
     internal static unsafe bool dxj(CnetmPlugInManager* manager)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            return mgr.IsUsingSystemFile();
        }
        return false;
     }

     internal static unsafe void dxk(CnetmPlugInManager* manager)
     {

         global::PlugInManager mgr = NetRoot.PlugInManagerObject;
         if (mgr != null)
         {
             mgr.CloseSavedDataStreams();
         }
     }

     internal static unsafe void dxl(CnetmPlugInManager* manager, CafcArchive* archive)
     {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            mgr.ReconnectSavedDataStreams(archive);
        }
     }

     internal static unsafe void dxp(CnetmProtocolList* list) { flt((CPtrList*)list); }
     internal static unsafe void dxr(CnetmOutputPipeList* list) { flt((CPtrList*)list); }
     internal static unsafe void dxt(CnetmParallelProtocolList* list) { flt((CPtrList*)list); }
     internal static unsafe void dxv(CnetmPipedProtocolList* list) { flt((CPtrList*)list); }
     internal static unsafe void dxx(CnetmPublishedInterfaceList* list) { flt((CPtrList*)list); }
     internal static unsafe void dxz(CnetmPublishedDataWindowList* list) { flt((CPtrList*)list); }

    internal static unsafe void dyb(CnetmPlugInIxyList* list) { flt((CPtrList*)list); }
    internal static unsafe void dyc(CnetmDeltaTimeList* list) { flt((CPtrList*)list); }
    internal static unsafe void dyd(CnetmPublishedIxyList* list) { flt((CPtrList*)list); }
    internal static unsafe void dye(CnetmPlugInDeltaTimeList* list) { flt((CPtrList*)list); }
    internal static unsafe void dyf(CnetmPublishedDeltaTimeList* list) { flt((CPtrList*)list); }
    internal static unsafe void dyg(CnetmPublishedDataWindowsList* list) { flt((CPtrList*)list); }
    /// <summary>
    /// The save-info array is released through foj as an array cell, not through flt like the
    /// pointer lists above.
    /// </summary>
    internal static unsafe void dyh(CnetmPlugInSaveInfoArray* saveInfos) { foj((CafcArrayCell*)saveInfos); }
 
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dyr(CnetmPlugInRunControl* runControl)
     {
         // Each run-control export maps the native cell back to its managed PlugInRunControl
         // through CellMapper. When no association exists, the boolean queries answer false and
         // the actions do nothing.
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         if (runCtrl != null)
         {
             return runCtrl.PlugInRunEnabled();
         }
         return false;
     }

     /// <summary>
     /// The native side passes seconds since 1970-01-01 as a 32-bit int, and this turns it into a
     /// UTC DateTime. Multiplying by TimeSpan.TicksPerSecond first widens the value to long, so
     /// the tick arithmetic cannot overflow. For example, date = 86400 gives 1970-01-02 00:00 UTC,
     /// and a negative value gives a time before 1970.
     /// </summary>
     internal static unsafe void dys(CnetmPlugInRunControl* runControl, int date)
     {
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         DateTime epoch = new DateTime(1970,1,1);
         long ticks = epoch.Ticks + date*TimeSpan.TicksPerSecond;
         DateTime acqStartTime = new DateTime(ticks, DateTimeKind.Utc);

         // Without a controller the start time computed above is simply discarded.
         if (runCtrl != null)
         {
             runCtrl.PrepareForRun(acqStartTime);
         }
     }

     internal static unsafe void dyt(CnetmPlugInRunControl* runControl)
      {
          global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
          if (runCtrl != null)
          {
              runCtrl.ReadyPlugIns();
          }
      }

     [return: MarshalAs(UnmanagedType.U1)]
     internal static unsafe bool dyu(CnetmPlugInRunControl* runControl)
    {
        // A missing controller reads as not ready.
        global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
        if (runCtrl != null)
        {
            return runCtrl.ArePlugInsReady();
        }
        return false;
    }

     internal static unsafe void dyv(CnetmPlugInRunControl* runControl)
     {
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         if (runCtrl != null)
         {
             runCtrl.PostRunCleanUp();
         }
     }

     internal static unsafe void dyw(CnetmPlugInRunControl* runControl)
     {
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         if (runCtrl != null)
         {
             runCtrl.StartPlugInsBefore();
         }
     }

     internal static unsafe void dyx(CnetmPlugInRunControl* runControl)
     {
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         if (runCtrl != null)
         {
             runCtrl.StartPlugInsAfter();
         }
     }

     [return: MarshalAs(UnmanagedType.U1)]
     internal static unsafe bool dyy(CnetmPlugInRunControl* runControl)
    {
        // Likewise, a missing controller reads as not complete.
        global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
        if (runCtrl != null)
        {
            return runCtrl.ArePlugInsComplete();
        }
        return false;
    }

     internal static unsafe void dyz(CnetmPlugInRunControl* runControl)
     {
         global::PlugInRunControl runCtrl = CellMapper.GetAssociatedObject((CafcCell*)runControl) as global::PlugInRunControl;
         if (runCtrl != null)
         {
             runCtrl.StopPlugIns();
         }
     }


    internal static unsafe CRuntimeClass* dza() { return ffu(); }
    /// <summary>
    /// dzi and the two dzj overloads keep integer flags in the save info's composite cell under the
    /// keys bfg and bff; dzw skips any save info whose bff flag reads 0.
    /// </summary>
    internal static unsafe void dzi(CnetmPlugInSaveInfo* saveInfo, int isModel) { flp((CafcCompositeCell*)saveInfo, bfg, isModel); }
    internal static unsafe int dzj(CnetmPlugInSaveInfo* saveInfo) { return fdp((CafcCompositeCell*)saveInfo, bff); }
    internal static unsafe void dzj(CnetmPlugInSaveInfo* saveInfo, int isData) { flp((CafcCompositeCell*)saveInfo, bff, isData); }
    /// <summary>
    /// The window-params pointer is stored at byte offset 124 of the save info, next to the proxy
    /// cell at 120 that dxd reads; both are 32-bit pointers.
    /// </summary>
    internal static unsafe CcmWindowParams* dzl(CnetmPlugInSaveInfo* saveInfo) { return (CcmWindowParams*)*(int*)((byte*)saveInfo + 124); }
    internal static unsafe void dzp(CnetmPlugInInstrumentArray* instruments) { ffo((CafcByteCell*)instruments); }
    internal static unsafe CRuntimeClass* dzq() { return frt(); }
    /// <summary>
    /// The data of the plug-ins a system file saves, after their states: storing, for each save
    /// info of the cell (+4) marked with data (dzj), the size the plug-in gives and the bytes it
    /// writes into the archive stream it is handed. Loading, dxl hands each plug-in its block.
    /// </summary>
    internal static unsafe void dzw(CnetmSavePlugInData* saveData, CafcArchive* archive)
    {
        // Only the storing direction does anything here; when loading, the method returns at once
        // and reads nothing from the archive.
        if (!CafcArchive_IsStoring(archive))
        {
            return;
        }
        // The save-info array pointer sits at byte offset 4 of the native save object, the same
        // slot that ead and ean read from their own save objects.
        CafcArrayCell* saveInfos = (CafcArrayCell*)*(int*)((byte*)saveData + 4);
        for (int n = 0; n < fcg(saveInfos); n++)
        {
            CnetmPlugInSaveInfo* saveInfo = (CnetmPlugInSaveInfo*)fcf(saveInfos, n);
            // A save info whose data flag is 0 writes nothing at all, not even a length, so the
            // stored sequence has entries only for flagged save infos.
            if (dzj(saveInfo) == 0)
            {
                continue;
            }
            Zalrotor.LogicAnalyzer.PlugIn.ISaveData data = SavedPlugIn(saveInfo) as Zalrotor.LogicAnalyzer.PlugIn.ISaveData;
            // The length comes from GetDataSize and is written before the plug-in sees the stream.
            // A flagged save info whose plug-in is not ISaveData still gets a 0 length, so each
            // flagged entry has exactly one length.
            CafcArchive_WriteLength(archive, data != null ? data.GetDataSize() : 0);
            if (data != null)
            {
                // The property is set and then cleared straight away, so the plug-in holds the
                // archive stream only during the setter call and the property is null again
                // afterwards.
                data.SavedDataStream = new AfcArchiveStream(archive);
                data.SavedDataStream = null;
            }
        }
    }
    internal static unsafe CRuntimeClass* dzx() { return frt(); }

    /// <summary>
    /// The states of the plug-ins a system file saves, a block for each save info of the cell
    /// (+4): storing, an ISerializable plug-in's state serialized through a PlugInSerializer (an
    /// empty block for any other); loading, the plug-in manager re-creates each saved plug-in with
    /// its state.
    /// </summary>
    internal static unsafe void ead(CnetmSavePlugInState* saveState, CafcArchive* archive)
    {
        // One BinaryFormatter serves every save info. Storing and loading walk the array in the
        // same index order, so on load the array must hold as many save infos as were stored, or
        // blocks are read against the wrong entries.
        CafcArrayCell* saveInfos = (CafcArrayCell*)*(int*)((byte*)saveState + 4);
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        for (int n = 0; n < fcg(saveInfos); n++)
        {
            CnetmPlugInSaveInfo* saveInfo = (CnetmPlugInSaveInfo*)fcf(saveInfos, n);
            if (CafcArchive_IsStoring(archive))
            {
                System.Runtime.Serialization.ISerializable plugIn = SavedPlugIn(saveInfo) as System.Runtime.Serialization.ISerializable;
                // A block is written even for a plug-in that is not ISerializable. An untouched
                // MemoryStream gives a 0-length array, so that block is just a 0 length.
                System.IO.MemoryStream state = new System.IO.MemoryStream();
                if (plugIn != null)
                {
                    formatter.Serialize(state, new PlugInSerializer(plugIn));
                }
                WriteSavedBlock(archive, state.ToArray());
            }
            else
            {
                byte[] state = ReadSavedBlock(archive);
                PlugInSerializer serializer = null;
                // A 0-length block deserializes nothing and CreateSavedPlugIn receives a null
                // serializer; it is still called once for each save info.
                if (state.Length > 0)
                {
                    // The cast throws InvalidCastException if the block holds some other
                    // serialized type.
                    serializer = (PlugInSerializer)formatter.Deserialize(new System.IO.MemoryStream(state));
                }
                NetRoot.PlugInManagerObject.CreateSavedPlugIn(saveInfo, serializer);
            }
        }
    }

    internal static unsafe void eae(CnetmSavePlugInState* saveState, CafcArchive* archive)
    {
        fgf(archive, 100000000000000);
    }
    internal static unsafe CRuntimeClass* eag() { return frt(); }
    internal static unsafe void eam(CcmTestDataCell* testData) { ffs((CafcCompositeCell*)testData); }
    /// <summary>
    /// The types of the plug-ins a system file saves, a block for each save info of the cell (+4):
    /// storing, the assembly-qualified name of the plug-in's type (empty for a save info without a
    /// plug-in); loading, the save info takes back its type name.
    /// </summary>
    internal static unsafe void ean(CnetmSavePlugIn* savePlugIn, CafcArchive* archive)
    {
        // Uses the same offset-4 array and per-index block order as ead; here each block is a type
        // name. Example: a save info without a plug-in stores only a 0 length and loads back as an
        // empty type name.
        CafcArrayCell* saveInfos = (CafcArrayCell*)*(int*)((byte*)savePlugIn + 4);
        for (int n = 0; n < fcg(saveInfos); n++)
        {
            CnetmPlugInSaveInfo* saveInfo = (CnetmPlugInSaveInfo*)fcf(saveInfos, n);
            if (CafcArchive_IsStoring(archive))
            {
                Zalrotor.LogicAnalyzer.PlugIn.IPlugIn plugIn = SavedPlugIn(saveInfo);
                WriteSavedBlock(archive, Encoding.UTF8.GetBytes(plugIn != null ? plugIn.GetType().AssemblyQualifiedName : ""));
            }
            else
            {
                // Encoding.UTF8 on both sides lets the name round-trip, including any non-ASCII
                // characters.
                CnetmPlugInSaveInfo_SetTypeName(saveInfo, Encoding.UTF8.GetString(ReadSavedBlock(archive)));
            }
        }
    }

    /// <summary>The plug-in of a save info's cell (+120), or null when it has no cell.</summary>
    static unsafe Zalrotor.LogicAnalyzer.PlugIn.IPlugIn SavedPlugIn(CnetmPlugInSaveInfo* saveInfo)
    {
        // Unlike dxd, which goes from the cell through CellMapper to a proxy, this asks the
        // plug-in manager for the cell's plug-in, and it dereferences PlugInManagerObject without
        // testing it.
        CnetmPlugInProxyCell* cell = (CnetmPlugInProxyCell*)*(int*)((byte*)saveInfo + 120);
        return cell != null ? NetRoot.PlugInManagerObject.GetPlugIn(cell) : null;
    }

    /// <summary>Stores a block of bytes after its length.</summary>
    static unsafe void WriteSavedBlock(CafcArchive* archive, byte[] bytes)
    {
        // The length is written with CafcArchive_WriteLength, the same call dzw uses, and
        // ReadSavedBlock reads it back with CafcArchive_ReadLength.
        CafcArchive_WriteLength(archive, bytes.Length);
        new AfcArchiveStream(archive).Write(bytes, 0, bytes.Length);
    }

    static unsafe byte[] ReadSavedBlock(CafcArchive* archive)
    {
        // The stream is created with the block length and the array is sized to it, so a 0 length
        // gives an empty array and nothing is read into it.
        long length = CafcArchive_ReadLength(archive);
        byte[] bytes = new byte[length];
        using (AfcArchiveStream stream = new AfcArchiveStream(archive, length))
        {
            stream.Read(bytes, 0, bytes.Length);
        }
        return bytes;
    }
    internal static unsafe CRuntimeClass* eas() { return fsb(); }
    internal static unsafe CRuntimeClass* eaz() { return eeq(); }

    /* Form frame */

    /// <summary>
    /// Hands the form frame set up for a plug-in whose dgj is true the plug-in's primary form; ebc
    /// finds it at slot 336.
    /// </summary>
    internal static unsafe void ebb(CnetvFormFrame* frame, CnetmPlugIn* plugIn)
    {
        // The hard casts require the plug-in cell to map to a PlugInProxy whose instance is an
        // IPlugIn. An unmapped cell leaves plugInProxy null and the next line throws; an
        // association of another type makes this cast throw.
        PlugInProxy plugInProxy = (PlugInProxy)CellMapper.GetAssociatedObject((CafcCell*)plugIn);
        Form form = ((Zalrotor.LogicAnalyzer.PlugIn.IPlugIn)plugInProxy.GetPlugInInstance()).PrimaryForm;
        // The frame's address plus 336 serves as the CellMapper key for the form; efd and efr
        // remove that association.
        CellMapper.AddAssociation((CafcCell*)((byte*)frame + 336), form);
    }

    internal static unsafe Form ebc(CnetvFormFrame* frame)
    {
        // Returns null when nothing is mapped at slot 336 or the mapped object is not a Form.
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 336)) as Form;
    }

    internal static unsafe MainMenu ebd(CnetvFormFrame* frame)
    {
        // Slot 424 holds the frame's menu; the as-cast gives null when that slot holds a MenuStrip
        // instead of a MainMenu.
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 424)) as MainMenu;
    }

    internal static unsafe int ebe(CnetvFormFrame* frame)
    {
        // A missing or disposed form skips the restyling, but fsf is still called and its result
        // returned. Otherwise the form becomes a sizable top-level window shown in the taskbar,
        // and it gets the slot-424 menu when that is a MainMenu.
        Form form = ebc(frame);
        if (form != null && !form.IsDisposed)
        {
            form.TopLevel        = true;
            form.FormBorderStyle = FormBorderStyle.Sizable;
            form.ShowInTaskbar   = true;
            MainMenu menu = ebd(frame);
            if (menu != null)
            {
                form.Menu = menu;
            }
        }
        return fsf((CMDIChildWnd*)frame);
    }

    /* Form view */

    internal static unsafe CObject* ebh()
    {
        // Allocates 176 raw bytes and runs ebp on them. If ebp throws, constructed stays false and
        // the finally block frees the memory through the unwind-delete helper with dbf before the
        // exception propagates. A null allocation returns null without calling ebp.
        CnetvFormView* view = (CnetvFormView*)@new(176u);
        bool constructed = false;
        CnetvFormView* result;
        try
        {
            result = (view != null) ? ebp(view) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), (void*)view);
            }
        }
        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* ebi() { return fsk(); }
    internal static unsafe AFX_MSGMAP* ebl(CnetvFormView* view) { return ebm(); }

    /// <summary>
    /// The view's NetEventHelper is keyed at the view address plus 88. ebu adds it and ebv removes
    /// it; before ebu and after ebv this returns null.
    /// </summary>
    internal static unsafe NetEventHelper ebo(CnetvFormView* view)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)view + 88)) as NetEventHelper;
    }

    internal static unsafe void ebs(CnetvFormView* view, CDC* pDC)
    {
    }

    internal static unsafe void ebu(CnetvFormView* view)
    {
        // A helper is created only when ebn supplies a form. With none, ebo later returns null,
        // ebw returns false and ebv does nothing.
        Form form = ebn(view);
        if (form != null)
        {
            NetEventHelper helper = new NetEventHelper((CView*)view, form);
            CellMapper.AddAssociation((CafcCell*)((byte*)view + 88), helper);
        }
    }

    internal static unsafe void ebv(CnetvFormView* view)
    {
        NetEventHelper helper = ebo(view);
        if (helper != null)
        {
            // Events are unsubscribed first; then the mapping is dropped, so later ebo calls
            // return null.
            helper.UnsubscribeFromEvents();
            CellMapper.RemoveAssociation((CafcCell*)((byte*)view + 88));
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ebw(CnetvFormView* view, [MarshalAs(UnmanagedType.U1)] bool autoDeleteDocument)
    {
        // Returns true only when a helper exists to take the flag; without one the flag is not
        // stored anywhere.
        bool bResult = false;
        NetEventHelper helper = ebo(view);
        if (helper != null)
        {
            helper.SetAutoDeleteDocument(autoDeleteDocument);
            bResult = true;
        }
        return bResult;
    }

    internal static unsafe void eby(CnetvFormView* view)
    {
        const int GWL_STYLE = -16;
        Form form = ebn(view);
        if (form != null && !form.IsDisposed)
        {
            // Reading form.Handle creates the window handle if it does not exist yet, so the style
            // change always has a real window to act on.
            IntPtr handle = form.Handle;
            HWND__* hwnd = (HWND__*)handle.ToPointer();
            // clear the child and popup bits, then make it a popup window
            int style = GetWindowLongA(hwnd, GWL_STYLE) & 0x3FFFFFFF | int.MinValue;
            SetWindowLongA(hwnd, GWL_STYLE, style);
            // SetParent with null detaches the window from its parent, and together with the popup
            // style set above this leaves it a top-level window.
            SetParent(hwnd, null);
            SendMessageA(hwnd, 0x127u, 0x30003u, 0); // call UpdateUIState to update keyboard cues
        }
    }

    internal static unsafe int eca(CnetvFormView* view, CDC* pDC)
    {
        return 1;
    }

    internal static unsafe CRuntimeClass* ecf() { return eeq(); }

    /* Module setup frame and view */

    internal static unsafe AFX_MSGMAP* eci(CnetvModuleSetupFrame* frame) { return ecj(); }

    internal static unsafe CObject* ecq()
    {
        // Same allocate, construct or free pattern as ebh, with 184 bytes and ecw as the
        // constructor.
        CnetvModuleSetupView* view = (CnetvModuleSetupView*)@new(184u);
        bool constructed = false;
        CnetvModuleSetupView* result;
        try
        {
            result = (view != null) ? ecw(view) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), (void*)view);
            }
        }
        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* ecr() { return ebj(); }
    internal static unsafe AFX_MSGMAP* ecu(CnetvModuleSetupView* view) { return ecv(); }

    internal static unsafe CcmInstrument* edg(CnetvModuleSetupView* view)
    {
        // The instrument pointer sits at byte offset 176, inside the 184 bytes that ecq allocates
        // for this view type.
        return *(CcmInstrument**)((byte*)view + 176);
    }

    internal static unsafe CRuntimeClass* edj() { return eeq(); }

    /* Module trigger frame and view */

    internal static unsafe AFX_MSGMAP* edm(CnetvModuleTriggerFrame* frame) { return edn(); }

    internal static unsafe CObject* edu()
    {
        // Same pattern as ebh, with 184 bytes and eea as the constructor.
        CnetvModuleTriggerView* view = (CnetvModuleTriggerView*)@new(184u);
        bool constructed = false;
        CnetvModuleTriggerView* result;
        try
        {
            result = (view != null) ? eea(view) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), (void*)view);
            }
        }
        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* edv() { return ebj(); }
    internal static unsafe AFX_MSGMAP* edy(CnetvModuleTriggerView* view) { return edz(); }

    /* Plug-in frame */

    internal static unsafe CObject* eeo()
    {
        // Same pattern as ebh, with 604 bytes and eey as the constructor; efo reads the frame's
        // menu pointer at offset 600 within these bytes.
        CnetvPlugInFrame* frame = (CnetvPlugInFrame*)@new(604u);
        bool constructed = false;
        CnetvPlugInFrame* result;
        try
        {
            result = (frame != null) ? eey(frame) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), (void*)frame);
            }
        }
        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* eep() { return ftb(); }
    internal static unsafe AFX_MSGMAP* ees(CnetvPlugInFrame* frame) { return eet(); }

    internal static unsafe Form eeu(CnetvPlugInFrame* frame)
    {
        // Reads slot 336 the same way ebc does; efb fills it, and efd or efr clear it.
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 336)) as Form;
    }

    internal static unsafe MainMenu eev(CnetvPlugInFrame* frame)
    {
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 424)) as MainMenu;
    }

    internal static unsafe MenuStrip eew(CnetvPlugInFrame* frame)
    {
        // Slot 424 holds whatever efc found, either a MainMenu read by eev or a MenuStrip read by
        // eew; the getter for the other type returns null.
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 424)) as MenuStrip;
    }

    internal static unsafe Hashtable eex(CnetvPlugInFrame* frame)
    {
        // The table at slot 512 maps command ids to menu items: efc creates it, efk frees ids from
        // it, efi picks unused ids and efp looks items up by id.
        return CellMapper.GetAssociatedObject((CafcCell*)((byte*)frame + 512)) as Hashtable;
    }

    /// <summary>
    /// Hands the plug-in frame the plug-in's primary form as ebb does, before efc moves the form's
    /// menu; eeu finds it at slot 336.
    /// </summary>
    internal static unsafe void efb(CnetvPlugInFrame* frame, CnetmPlugIn* plugIn)
    {
        ebb((CnetvFormFrame*)frame, plugIn);
    }

    internal static unsafe void efc(CnetvPlugInFrame* frame)
    {
        // Needs efb to have stored the form first; without a form only the empty command table is
        // created.
        Form form = eeu(frame);
        if (form != null)
        {
            MainMenu menu = form.Menu;
            if (menu != null)
            {
                // standard behavior: we ignore form.MainMenuStrip
                CellMapper.AddAssociation((CafcCell*)((byte*)frame + 424), menu);
                // the framework will update this menu, we should retain ownership of it.
                form.Menu = null;
            }
            else
            {
                // handle menustrip-based forms
                MenuStrip menuStrip = form.MainMenuStrip;
                if (menuStrip != null)
                {
                    CellMapper.AddAssociation((CafcCell*)((byte*)frame + 424), menuStrip);
                }
            }
        }
        // always create menu hash - do not use framework menu ids
        Hashtable menuHash = new Hashtable();
        CellMapper.AddAssociation((CafcCell*)((byte*)frame + 512), menuHash);
    }

    internal static unsafe void efd(CnetvPlugInFrame* frame)
    {
        // Drops all three frame associations, form, menu and command table; efr drops only the
        // form.
        CellMapper.RemoveAssociation((CafcCell*)((byte*)frame + 336));
        CellMapper.RemoveAssociation((CafcCell*)((byte*)frame + 424));
        CellMapper.RemoveAssociation((CafcCell*)((byte*)frame + 512));
    }

    internal static uint efi(Hashtable table)
    {
        // Returns the lowest id from 55001 to 55100 that is not yet a key, or 0 when the table is
        // null or all 100 ids are taken. Example: with 55001 and 55002 present, 55003 is returned.
        if (table == null)
            return 0u;

        // use 55001 - 55100 range for visualized menus
        const uint CommandMin = 55001u;
        const uint CommandMax = 55100u; // no matter what, don't use more than 100 ids
        uint commandId = CommandMin;
        do
        {
            // Keys are matched as boxed uint, so an id stored in the table as an int would not
            // count as taken.
            if (!table.ContainsKey((object)commandId))
            {
                return commandId;
            }
            commandId++;
        }
        while (commandId <= CommandMax);
        return 0u;
    }

    internal static unsafe void efk(CMenu* pMenu, Hashtable table)
    {
        // Walks the native menu recursively and removes from the table every command id still
        // present in it, so ids of items about to be deleted become free again for efi. The HMENU
        // is read from offset 4 of the CMenu, as egd does.
        if (pMenu != null && table != null)
        {
            int count = GetMenuItemCount((HMENU__*)*(int*)((byte*)pMenu + 4));
            for (int itemIndex = 0; itemIndex < count; ++itemIndex)
            {
                uint nID = GetMenuItemID((HMENU__*)*(int*)((byte*)pMenu + 4), itemIndex);
                // GetMenuItemID returns 0xFFFFFFFF for an item that opens a submenu, so those
                // items are descended into rather than looked up.
                if (nID == uint.MaxValue)
                {
                    // submenu, go down
                    efk(fsu(GetSubMenu((HMENU__*)*(int*)((byte*)pMenu + 4), itemIndex)), table);
                }
                else if (nID > 0u && table.ContainsKey((object)nID))
                {
                    // Id 0, which separators carry, never reaches this line; only ids actually
                    // present in the table are removed.
                    table.Remove((object)nID);
                }
            }
        }
    }

    internal static unsafe void efl(CMenu* pMenu, ToolStripMenuItem item, Hashtable table)
    {
        if (pMenu != null && item != null && table != null)
        {
            // remove those ids that are taken away (calling DeleteMenu does not trigger WM_MENUDROP)
            efk(pMenu, table);

            // remove old items
            int olditemIndex = GetMenuItemCount((HMENU__*)*(int*)((byte*)pMenu + 4)) - 1;
            // Deleting by position from the last item down keeps the remaining positions valid.
            // Example: with three items, positions 2, 1 and 0 are deleted in turn, whereas
            // counting up would skip items as positions shift.
            for (; olditemIndex >= 0; --olditemIndex)
            {
                DeleteMenu((HMENU__*)*(int*)((byte*)pMenu + 4), (uint)olditemIndex, MF_BYPOSITION);
            }
            // add back new ids that are needed
            efm(pMenu, item.DropDownItems, table);
        }
    }

    internal static unsafe void efo(CnetvPlugInFrame* frame, CMenu* pPopupMenu, uint nIndex)
    {
        // Restructure dynamic menu just before showing it
        if (pPopupMenu != null)
        {
            // Only a frame whose slot 424 holds a MenuStripEx gets its popups rebuilt; a MainMenu
            // frame, or one with no menu, is left unchanged.
            TpiNet.MenuStripEx menuStrip = eew(frame) as TpiNet.MenuStripEx;
            if (menuStrip != null)
            {
                ToolStripItemCollection items = menuStrip.Items;
                if (items != null)
                {
                    int itemIndex = (int)nIndex - 2; // the MDI menu and window menu do not have a match
                    // Example: nIndex 3 selects menu-strip item 1. nIndex 0 or 1 gives a negative
                    // index and is skipped, as is any index past the strip's last item.
                    if (itemIndex >= 0 && itemIndex < items.Count)
                    {
                        // Slot 600 holds the frame's CMenu pointer. The popup is rebuilt only when
                        // it is that menu's submenu at nIndex, so any other popup opening at the
                        // same index is left alone.
                        CMenu* frameMenu = (CMenu*)*(int*)((byte*)frame + 600);
                        if (pPopupMenu == fsu(GetSubMenu((HMENU__*)*(int*)((byte*)frameMenu + 4), (int)nIndex)))
                        {
                            Hashtable table = eex(frame);
                            if (table != null)
                            {
                                // InvokeMenuActivate runs before the item is read, so changes the
                                // menu strip makes at activation are already in place when efl
                                // copies the items.
                                menuStrip.InvokeMenuActivate();
                                ToolStripMenuItem item = items[itemIndex] as ToolStripMenuItem;
                                if (item != null)
                                    efl(pPopupMenu, item, table);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs a chosen command of the plug-in's menus: the item efm recorded under the id performs
    /// its click. An id that is not in the table does nothing.
    /// </summary>
    internal static unsafe void efp(CnetvPlugInFrame* frame, uint nID)
    {
        Hashtable table = eex(frame);
        if (table != null)
        {
            ToolStripMenuItem item = table[(object)nID] as ToolStripMenuItem;
            if (item != null)
                item.PerformClick();
        }
    }

    internal static unsafe void efr(CnetvPlugInFrame* frame)
    {
        // Forgets only the form; the menu and command table stay mapped until efd removes them.
        CellMapper.RemoveAssociation((CafcCell*)((byte*)frame + 336));
    }

    internal static unsafe void efs(CnetvPlugInFrame* frame)
    {
        efz(frame);
    }

    internal static unsafe int efw(CnetvPlugInFrame* frame, tagCREATESTRUCTA* cs)
    {
        *(int*)((byte*)cs + 32) &= ~0x8000; // avoid addition of document title (FWS_ADDTOTITLE)
        return fsr((CMDIChildWnd*)frame, cs);
    }

    internal static unsafe void efy(CnetvPlugInFrame* frame, uint nID, int lParam)
    {
        if ((nID & 0xFFF0u) == 0xF060u) // SC_CLOSE
        {
            // nID is masked to drop its low four bits before the compare, as WM_SYSCOMMAND
            // requires. A close on a form without a control box is swallowed: the form is not
            // closed and the command is not passed on to fsp.
            Form form = eeu(frame);
            if (form != null && form.ControlBox)
            {
                efz(frame);
            }
        }
        else
        {
            // All other system commands go to fsp unchanged.
            fsp((CcvFrame*)frame, nID, lParam);
        }
    }

    internal static unsafe void efz(CnetvPlugInFrame* frame)
    {
        // Closing goes through the managed form, so its FormClosing handlers can cancel it;
        // nothing happens when no form is mapped at slot 336.
        Form form = eeu(frame);
        if (form != null)
        {
            form.Close();
        }
    }

    internal static unsafe int egb(CnetvPlugInFrame* frame)
    {
        return 1;
    }

    internal static unsafe HMENU__* egd(CMenu* menu)
    {
        // Null-safe read of the HMENU kept at offset 4 of a CMenu, the same field that efk, efl
        // and efo read directly.
        return (menu == null) ? null : (HMENU__*)*(int*)((byte*)menu + 4);
    }

    /* Plug-in setup and trigger views */

    internal static unsafe void ege(CnetvPlugInSetupView* view)
    {
    }

    internal static unsafe void egf(CnetvPlugInSetupView* view)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool egg(CnetvPlugInSetupView* view, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        // Reports false whatever value show has.
        return false;
    }

    internal static unsafe CObject* egh()
    {
        CnetvPlugInSetupView* view = (CnetvPlugInSetupView*)@new(184u);
        bool constructed = false;
        CnetvPlugInSetupView* result;
        try
        {
            result = (view != null) ? egl(view) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&dbf), (void*)view);
            }
        }
        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* egi() { return ecs(); }

    internal static unsafe void ego(CnetvPlugInTriggerView* view)
    {
    }
}
