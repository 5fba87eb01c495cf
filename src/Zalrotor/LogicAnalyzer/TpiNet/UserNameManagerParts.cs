/*
 * Keeps the user names of data windows and data sources distinct across native objects and
 * plug-ins. Native windows and sources are tracked as arrays of name-cell handles, with one bridge
 * per cell, rebuilt from the system arrays. Plug-ins are watched through their UserNameChanged
 * events. A name list is built with the native names first and the plug-in names after them, and
 * FixNames renumbers duplicates in that list. ApplyNameFixes then writes each changed name back to
 * its cell or plug-in. Building a list sets m_firstPlugInIndex, which the write-back needs, so the
 * list for windows or for sources must be built before its own write-back.
 */
using System ;
using System.Collections.Generic ;

using Zalrotor.LogicAnalyzer.Common ;
using Zalrotor.LogicAnalyzer.PlugIn ;
using static Module1 ;

namespace Zalrotor.LogicAnalyzer.TpiNet
{

unsafe internal partial class UserNameManager
{
    #region Fields
    /// <summary>
    /// Count is the number of entries in use and capacity the number of slots allocated in the
    /// native target and bridge arrays; capacity only grows.
    /// </summary>
    private int m_windowTargetCount;
    private int m_sourceTargetCount;
    private int m_windowTargetCapacity;
    private int m_sourceTargetCapacity;
    //the indexes of m_nameArray whose names FixNames changed
    private List<int> m_fixedIndexes = new List<int>();
    //set while the fixed names are written back, so the notifications they cause fix nothing
    private bool m_applyingFixes;
    #endregion
    #region Constructor, destructor, disposal
    /// <summary>
    /// Watches the names of the system's data windows and data sources (native ones through their
    /// cells, plug-in ones through their UserNameChanged events) and renames duplicates.
    /// </summary>
    public UserNameManager(CsmSystemModel * system)
    {
        m_system = system;
        // The native name array is also handed to the native manager built below, as its second
        // argument.
        m_nameArray = NativeNew<CStringArray>();
        m_changesIndexes = NativeNew<DynIndexArray>();
        m_nogcManager = ConstructUserNameManager(NativeNew<CnetmUserNameManager>(), m_nameArray);

        m_windowNameHandler = new EventHandler(OnPlugInWindowNameChanged);
        m_sourceNameHandler = new EventHandler(OnPlugInSourceNameChanged);
        m_plugInWindowsChangedHandler = new CollectionChangedHandler(OnPlugInWindowsChanged);
        m_plugInSourcesChangedHandler = new CollectionChangedHandler(OnPlugInSourcesChanged);

        // Without a system model no native arrays are watched, and the target counts stay 0.
        if(m_system != null)
        {
            m_dataWindowArrayBridge = AddBridgeCell((CafcCell*)CsmSystemModel_DataWindowArray(m_system));
            m_dataSourceArrayBridge = AddBridgeCell((CafcCell*)CsmSystemModel_DataSourceArray(m_system));
            SynchNativeDataWindows();
            SynchNativeDataSources();
        }

        // Without a plug-in manager, no plug-in is watched.
        PlugInManager manager = NetRoot.PlugInManagerObject;
        if(manager != null)
        {
            manager.DataWindowPlugInsChanged += m_plugInWindowsChangedHandler;
            manager.DataSourcePlugInsChanged += m_plugInSourcesChangedHandler;
            SubscribeToPlugIns();
        }
    }
    #endregion
    #region EventHandlers
    /// <summary>
    /// A plug-in window came or went: its name is watched (or no longer), and a new window whose
    /// name is already used is renamed.
    /// </summary>
    private void OnPlugInWindowsChanged(object sender, SystemCollectionEventArgs args)
    {
        IDataWindowPlugIn window = args.Element as IDataWindowPlugIn;
        if(window != null)
        {
            // Removing the handler first means a window reported as added twice still has one
            // subscription, and a removed window keeps none.
            window.UserNameChanged -= m_windowNameHandler;
            if(args.IsElementAdded)
            {
                window.UserNameChanged += m_windowNameHandler;
                // A new window's name is checked at once, as if it had just changed.
                OnPlugInWindowNameChanged(window, EventArgs.Empty);
            }
        }
    }

    private void OnPlugInSourcesChanged(object sender, SystemCollectionEventArgs args)
    {
        IDataSourcePlugIn source = args.Element as IDataSourcePlugIn;
        if(source != null)
        {
            // Same rule as for windows: at most one subscription, and an added source's name is
            // checked at once.
            source.UserNameChanged -= m_sourceNameHandler;
            if(args.IsElementAdded)
            {
                source.UserNameChanged += m_sourceNameHandler;
                OnPlugInSourceNameChanged(source, EventArgs.Empty);
            }
        }
    }
    #endregion
    #region Helper functions
    /// <summary>
    /// Takes the system's native data windows again: one target handle and one name bridge per
    /// window, in the order of the system's array.
    /// </summary>
    private void SynchNativeDataWindows()
    {
        SynchTargets(CsmSystemModel_DataWindowArray(m_system),
            ref m_currentWindowTargets, ref m_windowNameBridges, ref m_windowTargetCount, ref m_windowTargetCapacity);
    }

    private void SynchNativeDataSources()
    {
        SynchTargets(CsmSystemModel_DataSourceArray(m_system),
            ref m_currentSourceTargets, ref m_sourceNameBridges, ref m_sourceTargetCount, ref m_sourceTargetCapacity);
    }

    private void SynchTargets(CafcArrayCell * array, ref HANDLE * targets, ref NETBRIDGE * bridges, ref int count, ref int capacity)
    {
        // Every old bridge is removed first, so a cell that left the array stops reporting.
        for(int i = 0; i < count; i++)
        {
            if(bridges[i].m_pBridge != 0)
            {
                RemoveBridgeCell((CnetmAfcBridgeCell*)bridges[i].m_pBridge);
                bridges[i].m_pBridge = 0;
            }
        }
        int n = fcg(array);
        // The arrays grow only when more entries are needed. With capacity 4 and 6 entries, both
        // arrays are reallocated at 6. With 3 entries, the old slots are reused and the fourth is
        // ignored, because count becomes 3.
        if(n > capacity)
        {
            capacity = n;
            targets = (HANDLE*)@new((uint)(n * sizeof(HANDLE)));
            bridges = (NETBRIDGE*)@new((uint)(n * sizeof(NETBRIDGE)));
        }
        for(int i = 0; i < n; i++)
        {
            CafcCell * nameCell = (CafcCell*)fcf(array, i);
            // The name cell pointer itself is the handle; a null cell gets no bridge and a bridge
            // entry of 0.
            targets[i].m_value = (int)nameCell;
            bridges[i].m_pBridge = nameCell != null ? (int)AddBridgeCell(nameCell) : 0;
        }
        count = n;
    }

    /// <summary>
    /// The names of the windows: the native windows first, then the plug-in windows from
    /// m_firstPlugInIndex on.
    /// </summary>
    private void BuildWindowNameList()
    {
        List<string> names = NativeNames(m_currentWindowTargets, m_windowTargetCount);
        // This is where the plug-in names start. Windows and sources share this field, so it holds
        // the value of whichever list was built last.
        m_firstPlugInIndex = names.Count;
        IDataWindowPlugIn[] windows = NetRoot.PlugInManagerObject != null ?
            NetRoot.PlugInManagerObject.GetDataWindowPlugIns() : new IDataWindowPlugIn[0];
        for(int i = 0; i < windows.Length; i++)
        {
            names.Add(windows[i].UserName);
        }
        SetNameArray(names);
    }

    private void BuildSourceNameList()
    {
        List<string> names = NativeNames(m_currentSourceTargets, m_sourceTargetCount);
        m_firstPlugInIndex = names.Count;
        IDataSourcePlugIn[] sources = NetRoot.PlugInManagerObject != null ?
            NetRoot.PlugInManagerObject.GetDataSourcePlugIns() : new IDataSourcePlugIn[0];
        for(int i = 0; i < sources.Length; i++)
        {
            names.Add(sources[i].UserName);
        }
        SetNameArray(names);
    }

    private List<string> NativeNames(HANDLE * targets, int count)
    {
        List<string> names = new List<string>();
        for(int i = 0; i < count; i++)
        {
            CafcCell * cell = (CafcCell*)targets[i].m_value;
            // A null cell gives a null name, which SetNameArray stores as an empty string.
            names.Add(cell != null ? CafcCell_GetString(cell) : null);
        }
        return names;
    }

    private void SetNameArray(List<string> names)
    {
        // The native array is sized to the name count before each entry is written.
        fbe(m_nameArray, names.Count, -1);
        for(int i = 0; i < names.Count; i++)
        {
            int psz = (int)NativeString(names[i] ?? "");
            fbd(m_nameArray, i, (ATL.i*)&psz);
        }
    }

    /// <summary>
    /// Gives each duplicate name (case ignored) a number, so all names differ: of two equal names
    /// the one just changed is renamed, else the later one; "Bus" becomes "Bus (2)", or the next
    /// free number.
    /// </summary>
    private void FixNames()
    {
        // The fixed list is emptied before the m_applyingFixes check, so a call during write-back
        // leaves it empty. ApplyNameFixes works from its own copy, so its loop is not affected.
        m_fixedIndexes.Clear();
        if(m_applyingFixes)
        {
            return;
        }
        int count = m_nameArray->count;
        List<string> names = new List<string>();
        for(int i = 0; i < count; i++)
        {
            names.Add(new string(m_nameArray->get(i)->Data()));
        }
        HashSet<int> changed = new HashSet<int>();
        // Indexes in m_changesIndexes mark the entries that have just changed.
        for(int i = 0; i < m_changesIndexes->count; i++)
        {
            changed.Add(m_changesIndexes->get(i));
        }
        for(int i = 0; i < count; i++)
        {
            for(int j = i + 1; j < count; j++)
            {
                if(string.Compare(names[i], names[j], StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }
                // Of an equal pair, the earlier entry is renamed only when it changed and the
                // later one did not.
                int rename = (changed.Contains(i) && !changed.Contains(j)) ? i : j;
                string baseName = names[rename];
                string newName;
                // Numbering starts at 2 and skips any name already in the list, case ignored. For
                // "Bus", "bus" and "Bus (2)" with no changes, the second entry becomes "bus (3)".
                int number = 2;
                do
                {
                    newName = baseName + " (" + number + ")";
                    number++;
                } while(names.Exists(delegate(string s) { return string.Compare(s, newName, StringComparison.OrdinalIgnoreCase) == 0; }));
                // The new name replaces the old one in place, so later pairs are compared against
                // it.
                names[rename] = newName;
                // An index renamed twice is listed only once.
                if(!m_fixedIndexes.Contains(rename))
                {
                    m_fixedIndexes.Add(rename);
                }
            }
        }
        // The native name array gets the full list, fixed names included.
        SetNameArray(names);
    }

    private void ApplyWindowNameFixes()
    {
        IDataWindowPlugIn[] windows = NetRoot.PlugInManagerObject != null ?
            NetRoot.PlugInManagerObject.GetDataWindowPlugIns() : new IDataWindowPlugIn[0];
        ApplyNameFixes(m_currentWindowTargets, m_windowTargetCount, delegate(int index, string name)
        {
            // Indexes past the plug-in array taken at the start of the call are ignored.
            if(index < windows.Length)
            {
                windows[index].UserName = name;
            }
        });
    }

    private void ApplySourceNameFixes()
    {
        IDataSourcePlugIn[] sources = NetRoot.PlugInManagerObject != null ?
            NetRoot.PlugInManagerObject.GetDataSourcePlugIns() : new IDataSourcePlugIn[0];
        ApplyNameFixes(m_currentSourceTargets, m_sourceTargetCount, delegate(int index, string name)
        {
            if(index < sources.Length)
            {
                sources[index].UserName = name;
            }
        });
    }

    private delegate void SetPlugInName(int plugInIndex, string name);

    /// <summary>
    /// Writes the fixed names back: a native entry's name cell, or the plug-in's user name.
    /// </summary>
    private void ApplyNameFixes(HANDLE * targets, int nativeCount, SetPlugInName setPlugInName)
    {
        // Indexes and names are copied before any write, because a write can raise notifications
        // that reach FixNames.
        int[] fixedIndexes = m_fixedIndexes.ToArray();
        string[] fixedNames = new string[fixedIndexes.Length];
        for(int k = 0; k < fixedIndexes.Length; k++)
        {
            fixedNames[k] = new string(m_nameArray->get(fixedIndexes[k])->Data());
        }
        // While this is set, FixNames returns at once, so notifications raised by the write-back
        // start no new round of fixes. The finally clears it even if a write throws.
        m_applyingFixes = true;
        try
        {
            for(int k = 0; k < fixedIndexes.Length; k++)
            {
                int index = fixedIndexes[k];
                // Indexes below the native count are native cells. The rest map to plug-ins by
                // subtracting m_firstPlugInIndex, so with 3 native names, index 4 goes to plug-in
                // 1.
                if(index < nativeCount)
                {
                    CafcCell_SetString((CafcCell*)targets[index].m_value, fixedNames[k]);
                }
                else
                {
                    setPlugInName(index - m_firstPlugInIndex, fixedNames[k]);
                }
            }
        }
        finally
        {
            m_applyingFixes = false;
        }
    }

    /// <summary>The index of the handle among the current window or source targets, or -1.</summary>
    private int IndexOfElement(HANDLE * targets, HANDLE element)
    {
        // The count is chosen by which array the pointer is; any other pointer searches nothing
        // and gives -1.
        int count = (targets == m_currentWindowTargets) ? m_windowTargetCount :
            ((targets == m_currentSourceTargets) ? m_sourceTargetCount : 0);
        for(int i = 0; i < count; i++)
        {
            // Handles match by their stored value, the cell pointer.
            if(targets[i].m_value == element.m_value)
            {
                return i;
            }
        }
        return -1;
    }
    #endregion
}

}
