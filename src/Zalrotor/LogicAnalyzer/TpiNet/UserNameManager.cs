/*
 * Keeps the user-visible names of data windows and data sources from clashing when compared
 * without regard to case. It reacts to native bridge-cell updates through Update and to plug-in
 * name-change events through its two handlers. Each path empties the shared m_changesIndexes,
 * records which entry changed where that is known, rebuilds the shared name array, and applies
 * name fixes only when AreDuplicateNames finds a clash. Plug-in entries are indexed after the
 * native ones, starting at m_firstPlugInIndex.
 */
using System ;

using Zalrotor.LogicAnalyzer.PlugIn ;
using static Module1 ;

namespace Zalrotor.LogicAnalyzer.TpiNet
{

unsafe internal partial class UserNameManager : TpiProxyCell
{
    #region Fields
    //the index in the changes array stored for the first plug-in
    private int m_firstPlugInIndex;

    private unsafe CsmSystemModel * m_system;

    private unsafe CnetmAfcBridgeCell * m_dataWindowArrayBridge;
    private unsafe CnetmAfcBridgeCell * m_dataSourceArrayBridge;
    /// <summary>
    /// Native manager pointer; CleanUp destroys it, and NoGCNameManager hands it out.
    /// </summary>
    private unsafe CnetmUserNameManager * m_nogcManager;

    //Since names are the same on TLA, resulting in invalid files.
    //The  fix is to add the ID to the duplicate names.
    //but this requires us to find the duplicates.
    //These arrays map the duplicate name to the original
    private unsafe NETBRIDGE * m_windowNameBridges;
    private unsafe NETBRIDGE * m_sourceNameBridges;
    private unsafe HANDLE * m_currentWindowTargets;
    private unsafe HANDLE * m_currentSourceTargets;
    private unsafe CStringArray * m_nameArray;
    //for fast update, a throw-away array of changes
    private unsafe DynIndexArray * m_changesIndexes;

    //event handlers, stored so we can unsub
    private EventHandler m_windowNameHandler;
    /// <summary>
    /// Handlers are kept in fields so the same delegate instances can be subscribed and later
    /// removed.
    /// </summary>
    private EventHandler m_sourceNameHandler;
    private CollectionChangedHandler m_plugInWindowsChangedHandler;
    private CollectionChangedHandler m_plugInSourcesChangedHandler;
    #endregion
    #region Constructor, destructor, disposal
    /// <summary>
    /// The base Dispose runs in a finally block, so it runs even if destroying the native manager
    /// throws; the finalizer path skips native cleanup.
    /// </summary>
    protected override void 
    Dispose(
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        bool disposing)
    {
        if(disposing)
        {
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
    #endregion
    #region Main Methods

    private void 
    CleanUp()
    {
        #line hidden
        MgdNativeMethods.UserNameDestroyManager_Safe_A((IntPtr)m_nogcManager);
        #line default
    }

    
    /// <summary>
    /// The change list is emptied first, so only this notification's change is recorded. A
    /// whole-array bridge resyncs the native list and records no index. Any other cell is looked up
    /// by tag in the window targets and then in the source targets, so a window match wins. A cell
    /// found in neither list changes nothing.
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell * bridgeCell)
    {
        DynIndexArray_SetSize(m_changesIndexes, 0, -1);

        if(bridgeCell == m_dataWindowArrayBridge)
        {
            SynchNativeDataWindows();
            BuildWindowNameList();
            if(AreDuplicateNames())
            {
                FixNames();
                ApplyWindowNameFixes();
            }
        }
        else if(bridgeCell == m_dataSourceArrayBridge)
        {
            SynchNativeDataSources();
            BuildSourceNameList();
            if(AreDuplicateNames())
            {
                FixNames();
                ApplySourceNameFixes();
            }
        }
        else
        {
            int index = 
                IndexOfElement(m_currentWindowTargets, helper.Tag(bridgeCell));
            if(index >= 0)
            {
                DynIndexArray_Add(m_changesIndexes, 
                    m_changesIndexes->count, index);
                BuildWindowNameList();
                if(AreDuplicateNames())
                {
                    FixNames();
                    ApplyWindowNameFixes();
                }
            }
            else
            {
                index = IndexOfElement(
                    m_currentSourceTargets, helper.Tag(bridgeCell));
                if(index >= 0)
                {
                    DynIndexArray_Add(m_changesIndexes, 
                        m_changesIndexes->count, index);
                    BuildSourceNameList();
                    if(AreDuplicateNames())
                    {
                        FixNames();
                        ApplySourceNameFixes();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the pointer that CleanUp destroys, so it must not be used after disposal.
    /// </summary>
    public unsafe CnetmUserNameManager * NoGCNameManager
    {
        get
        {
            return m_nogcManager;
        }
    }
    #endregion
    #region EventHandlers
    private
        unsafe 
        void OnPlugInWindowNameChanged(Object sender, EventArgs args)
    {
        DynIndexArray_SetSize(m_changesIndexes, 0, -1);
        BuildWindowNameList();
        // Example: with m_firstPlugInIndex 5 and the sender third in the plug-in array (index 2),
        // entry 7 is recorded. A sender not in the array adds nothing, but the duplicate check
        // still runs.
        int index = Array.IndexOf(
            NetRoot.PlugInManagerObject.GetDataWindowPlugIns(), sender);
        if(index >= 0)
        {
            DynIndexArray_Add(
                m_changesIndexes, 
                m_changesIndexes->count, m_firstPlugInIndex + index);
        }
        if(AreDuplicateNames())
        {
            FixNames();
            ApplyWindowNameFixes();
        }
    }

    private
        unsafe 
        void OnPlugInSourceNameChanged(Object sender, EventArgs args)
    {
        DynIndexArray_SetSize(m_changesIndexes, 0, -1);
        BuildSourceNameList();
        // Same offset rule as for windows, applied to the data-source plug-in list.
        int index = Array.IndexOf(
            NetRoot.PlugInManagerObject.GetDataSourcePlugIns(), sender);
        if(index >= 0)
        {
            DynIndexArray_Add(
                m_changesIndexes, 
                m_changesIndexes->count, m_firstPlugInIndex + index);
        }
        if(AreDuplicateNames())
        {
            FixNames();
            ApplySourceNameFixes();
        }
    }
    

    #endregion
    #region Helper functions
    /// <summary>
    /// The plug-in arrays are read at call time, so only plug-ins present now are subscribed.
    /// </summary>
    private void 
    SubscribeToPlugIns()
    {
        IDataWindowPlugIn[] windows = 
            NetRoot.PlugInManagerObject.GetDataWindowPlugIns();
        for (int i = 0; i < windows.Length; i++)
        {
            (windows[i]).UserNameChanged += m_windowNameHandler;
        }
        IDataSourcePlugIn[] sources = 
            NetRoot.PlugInManagerObject.GetDataSourcePlugIns();
        for (int i = 0; i < sources.Length; i++)
        {
            (sources[i]).UserNameChanged += m_sourceNameHandler;
        }
    }

    /// <summary>
    /// Removes the stored handler instances from the plug-ins the manager returns at this moment.
    /// </summary>
    private 
        void 
        UnsubscribeFromPlugIns()
    {
        IDataWindowPlugIn[] windows = 
            NetRoot.PlugInManagerObject.GetDataWindowPlugIns();
        for (int i = 0; i < windows.Length; i++)
        {
            (windows[i]).UserNameChanged -= m_windowNameHandler;
        }
        IDataSourcePlugIn[] sources = 
            NetRoot.PlugInManagerObject.GetDataSourcePlugIns();
        for (int i = 0; i < sources.Length; i++)
        {
            (sources[i]).UserNameChanged -= m_sourceNameHandler;
        }
    }
    
    /// <summary>
    /// Compares every pair once, so n names take n(n-1)/2 comparisons, and returns at the first
    /// clash. "Bus" and "bus" count as duplicates; zero or one name gives false.
    /// </summary>
    private
        unsafe 
        bool AreDuplicateNames()
    {
        int count = m_nameArray->count;
        for(int i = 0; i < count; i++)
        {
            for(int j = i+1; j < count; j++)
            {
                if(m_nameArray->get(i)->CompareNoCase(
                    m_nameArray->get(j)->Data()) == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
}

}
