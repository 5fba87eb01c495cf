using System;
using System.Collections;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The system object handed to plug-ins (ITlaPlugInSupport.System). It stands for the host's
/// system model: it owns the run control, the background task manager and the symbol files
/// loaded through it, and it reports the data windows and data sources. The host blocks the
/// collection-changed notifications while it rebuilds the system (load, default), and they are
/// raised once when it unblocks.
/// </summary>
unsafe internal partial class TlaSystem : TpiProxyCell, ITlaSystem, IDefault
{
    #region Fields
    private CsmSystemModel* m_afcSystem;

    private ZalrotorLogicAnalyzer.TlaRunControl m_runControl;

    private BackgroundTaskManager m_bgTaskManager;

    private List<SymbolFile> m_symbolFiles;

    private bool m_dataWindowsBlocked;
    private bool m_dataWindowsChangedPending;
    private bool m_dataSourcesBlocked;
    private bool m_dataSourcesChangedPending;
    private bool m_saveInProgress;

    // The managed windows of the host's data views, by view, in the order of the system's array.
    private List<KeyValuePair<IntPtr, TpiProxyCell>> m_nativeWindows = new List<KeyValuePair<IntPtr, TpiProxyCell>>();
    private CnetmAfcBridgeCell* m_dataWindowArrayBridge;

    private CollectionChangedHandler m_plugInWindowsChangedHandler;
    private CollectionChangedHandler m_plugInSourcesChangedHandler;
    private PlugInManager m_plugInManager;
    #endregion

    #region Constructor, destructor, disposal
    public TlaSystem(CsmSystemModel* system)
    {
        m_afcSystem = system;
        m_symbolFiles = new List<SymbolFile>();
        m_bgTaskManager = new BackgroundTaskManager();
        if (system != null)
        {
            m_runControl = new ZalrotorLogicAnalyzer.TlaRunControl(system);
            // The modules come first: the windows' elements look up the modules their data is from.
            if (system->m_pMainArray != null)
                m_instrumentArrayBridge = AddBridgeCell(system->m_pMainArray);
            SynchModules(false);
            m_dataWindowArrayBridge = AddBridgeCell((CafcCell*)Module1.CsmSystemModel_DataWindowArray(system));
            SynchNativeWindows(false);
        }

        // Plug-in windows and sources are part of the system's collections: their list changes
        // are passed on as the system's own.
        m_plugInWindowsChangedHandler = new CollectionChangedHandler(HandleWindowsChanged);
        m_plugInSourcesChangedHandler = new CollectionChangedHandler(HandleSourcesChanged);
        m_plugInManager = NetRoot.PlugInManagerObject;
        if (m_plugInManager != null)
        {
            m_plugInManager.DataWindowPlugInsChanged += m_plugInWindowsChangedHandler;
            m_plugInManager.DataSourcePlugInsChanged += m_plugInSourcesChangedHandler;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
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

    private void CleanUp()
    {
        if (m_plugInManager != null)
        {
            m_plugInManager.DataWindowPlugInsChanged -= m_plugInWindowsChangedHandler;
            m_plugInManager.DataSourcePlugInsChanged -= m_plugInSourcesChangedHandler;
            m_plugInManager = null;
        }
        foreach (KeyValuePair<IntPtr, TpiProxyCell> entry in m_nativeWindows)
        {
            entry.Value.Dispose();
        }
        m_nativeWindows.Clear();
        foreach (KeyValuePair<IntPtr, Zalrotor.LogicAnalyzer.Module> entry in m_modules)
        {
            DisposeModule(entry.Value);
        }
        m_modules.Clear();
        if (m_symbolFiles != null)
        {
            foreach (SymbolFile file in m_symbolFiles)
            {
                file.Dispose();
            }
            m_symbolFiles.Clear();
        }
        if (m_runControl != null)
        {
            m_runControl.Dispose();
            m_runControl = null;
        }
        if (m_bgTaskManager != null)
        {
            m_bgTaskManager.Dispose();
            m_bgTaskManager = null;
        }
        m_afcSystem = null;
    }
    #endregion

    #region Bridge methods
    /// <summary>
    /// The system object of the running bridge, or null before start-up and after shut-down.
    /// </summary>
    public static TlaSystem GetGCSystem()
    {
        Zalrotor.LogicAnalyzer.TlaPlugInInfra.TlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
        if (support == null)
            return null;
        return support.System as TlaSystem;
    }

    public CsmSystemModel* AfcSystemModel()
    {
        return m_afcSystem;
    }

    public BackgroundTaskManager BgTaskManager
    {
        get { return m_bgTaskManager; }
    }

    /// <summary>True while the host writes the system file.</summary>
    public bool IsSaveSystemInProgress
    {
        get { return m_saveInProgress; }
    }

    public void SaveSystemInProgress(bool inProgress)
    {
        m_saveInProgress = inProgress;
    }

    /// <summary>
    /// While blocked, data-window changes are only remembered; unblocking raises one
    /// DataWindowsChanged if anything changed in between.
    /// </summary>
    public void BlockDataWindowsChanged(bool isBlocked)
    {
        m_dataWindowsBlocked = isBlocked;
        if (!isBlocked && m_dataWindowsChangedPending)
        {
            m_dataWindowsChangedPending = false;
            NetRoot.RaiseEvent(DataWindowsChanged, this, new SystemCollectionEventArgs(null, true));
        }
    }

    public void BlockDataSourcesChanged(bool isBlocked)
    {
        m_dataSourcesBlocked = isBlocked;
        if (!isBlocked && m_dataSourcesChangedPending)
        {
            m_dataSourcesChangedPending = false;
            NetRoot.RaiseEvent(DataSourcesChanged, this, new SystemCollectionEventArgs(null, true));
        }
    }

    /// <summary>
    /// A symbol file already loaded through the system, matched by path without regard to case.
    /// </summary>
    public ISymbolFile FindSymbolFile(string fileName)
    {
        if (fileName == null)
            return null;
        foreach (SymbolFile file in m_symbolFiles)
        {
            if (string.Compare(file.FilePath, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                return file;
        }
        return null;
    }

    /// <summary>
    /// Loads a symbol file (or returns the one already loaded) and keeps it for the life of the
    /// system: a pattern file when the host's table is a pattern table (bit_table_type 2), a
    /// range file otherwise. Returns null when the host has no symbol table for the file.
    /// </summary>
    public ISymbolFile LoadSymbolFile(string fileName, bool preventUnload)
    {
        ISymbolFile found = FindSymbolFile(fileName);
        if (found != null)
            return found;
        CcmSymbolTable* table = Module1.CcmSymbolTable_Load(fileName);
        if (table == null)
            return null;
        SymbolFile file;
        if (table->bit_table_type == 2)
            file = new PatternSymbolFile(fileName, preventUnload);
        else
            file = new RangeSymbolFile(fileName, preventUnload);
        m_symbolFiles.Add(file);
        return file;
    }

    /// <summary>
    /// Called by the host when the system is defaulted.
    /// </summary>
    public void RaiseDefaulted()
    {
        NetRoot.RaiseEvent(Defaulted, this, EventArgs.Empty);
    }
    #endregion

    #region ITlaSystem Members
    /// <summary>
    /// A new search engine for a plug-in, over a search definition of the given name; the
    /// plug-in adds module searches to it and disposes it when done.
    /// </summary>
    public ISearchEngine CreateSearchEngine(string name)
    {
        return new SearchEngine(name);
    }

    /// <summary>
    /// A new correlator for a plug-in; the plug-in adds the sources to merge and disposes it when
    /// done.
    /// </summary>
    public ICorrelator CreateCorrelator()
    {
        return new Zalrotor.LogicAnalyzer.TLAApplication.TlaCorrelator();
    }

    public ITlaRunControl RunControl
    {
        get { return m_runControl; }
    }

    /// <summary>
    /// The data windows of the system that plug-ins can reach.
    /// </summary>
    public ArrayList DataWindows
    {
        get
        {
            ArrayList windows = new ArrayList();
            foreach (KeyValuePair<IntPtr, TpiProxyCell> entry in m_nativeWindows)
            {
                IDataWindow nativeWindow = entry.Value as IDataWindow;
                if (nativeWindow != null)
                    windows.Add(nativeWindow);
            }
            PlugInManager manager = NetRoot.PlugInManagerObject;
            if (manager != null)
            {
                foreach (IDataWindowPlugIn plugIn in manager.GetDataWindowPlugIns())
                {
                    IDataWindow window = plugIn as IDataWindow;
                    if (window != null)
                        windows.Add(window);
                }
            }
            return windows;
        }
    }

    /// <summary>
    /// The data sources of the system that plug-ins can reach.
    /// </summary>
    public IDataSource[] DataSources
    {
        get
        {
            List<IDataSource> sources = new List<IDataSource>();
            foreach (KeyValuePair<IntPtr, Zalrotor.LogicAnalyzer.Module> entry in m_modules)
            {
                sources.Add(entry.Value);
            }
            PlugInManager manager = NetRoot.PlugInManagerObject;
            if (manager != null)
            {
                foreach (IDataSourcePlugIn plugIn in manager.GetDataSourcePlugIns())
                {
                    IDataSource source = plugIn as IDataSource;
                    if (source != null)
                        sources.Add(source);
                }
            }
            return sources.ToArray();
        }
    }

    public event CollectionChangedHandler DataWindowsChanged;

    public event CollectionChangedHandler DataSourcesChanged;
    #endregion

    #region IDefault Members
    /// <summary>
    /// Returns the whole system to its default setup (through the host, on its thread); the
    /// listeners hear of it through Defaulted.
    /// </summary>
    public void Default()
    {
        NetRoot.Dispatch(new DefaultDelegate(OnDefault));
    }

    private delegate void DefaultDelegate();

    private void OnDefault()
    {
        if (m_afcSystem != null)
        {
            Module1.CsmSystemModel_Default(m_afcSystem);
        }
        RaiseDefaulted();
    }

    public event EventHandler Defaulted;
    #endregion

    #region Handlers
    /// <summary>The host added or removed data windows: the managed windows follow.</summary>
    public override void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (bridgeCell != null && bridgeCell == m_dataWindowArrayBridge)
        {
            SynchNativeWindows(true);
        }
        else if (bridgeCell != null && bridgeCell == m_instrumentArrayBridge)
        {
            SynchModules(true);
        }
    }

    /// <summary>
    /// Makes a listing or waveform window for each data view new in the system's array and
    /// disposes the ones whose view is gone; each change is announced when asked to.
    /// </summary>
    private void SynchNativeWindows(bool notify)
    {
        CafcArrayCell* array = Module1.CsmSystemModel_DataWindowArray(m_afcSystem);
        List<KeyValuePair<IntPtr, TpiProxyCell>> current = new List<KeyValuePair<IntPtr, TpiProxyCell>>();
        List<TpiProxyCell> added = new List<TpiProxyCell>();
        int count = Module1.fcg(array);
        for (int i = 0; i < count; i++)
        {
            CsmDataView* view = (CsmDataView*)Module1.fcf(array, i);
            if (view == null)
                continue;
            int at = m_nativeWindows.FindIndex(e => e.Key == (IntPtr)view);
            if (at >= 0)
            {
                current.Add(m_nativeWindows[at]);
                m_nativeWindows.RemoveAt(at);
                continue;
            }
            TpiProxyCell window = Module1.CsmDataView_IsWaveform(view)
                ? (TpiProxyCell)new ZalrotorLogicAnalyzer.WaveformWindow(this, view)
                : new ListingWindow(this, view);
            current.Add(new KeyValuePair<IntPtr, TpiProxyCell>((IntPtr)view, window));
            added.Add(window);
        }
        List<KeyValuePair<IntPtr, TpiProxyCell>> removed = m_nativeWindows;
        m_nativeWindows = current;

        foreach (KeyValuePair<IntPtr, TpiProxyCell> entry in removed)
        {
            if (notify)
                HandleWindowsChanged(this, new SystemCollectionEventArgs(entry.Value, false));
            entry.Value.Dispose();
        }
        if (notify)
        {
            foreach (TpiProxyCell window in added)
                HandleWindowsChanged(this, new SystemCollectionEventArgs(window, true));
        }
    }

    private void HandleWindowsChanged(object sender, SystemCollectionEventArgs args)
    {
        if (m_dataWindowsBlocked)
        {
            m_dataWindowsChangedPending = true;
            return;
        }
        NetRoot.RaiseEvent(DataWindowsChanged, this, args);
    }

    private void HandleSourcesChanged(object sender, SystemCollectionEventArgs args)
    {
        if (m_dataSourcesBlocked)
        {
            m_dataSourcesChangedPending = true;
            return;
        }
        NetRoot.RaiseEvent(DataSourcesChanged, this, args);
    }
    #endregion
}
