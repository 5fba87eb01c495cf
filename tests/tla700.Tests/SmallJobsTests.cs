/*
 * Several small bridge jobs are exercised inside an in-process host. They cover data-source
 * changes made while a save is in progress and delivered as one notification afterwards, explorer
 * updates driven by plug-in windows until the explorer is detached, aborting downloads through the
 * running system's task manager, and a resource-manager update that searches the GPIB bus. The
 * plug-ins are compiled from source into a temporary folder and reached through reflection.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// Starts and stops the bridge's statics (NetRoot) in this process.
[Collection("NetRoot")]
public unsafe class SmallJobsTests
{
    // A data-source plug-in and a data window that tells when its sources change.
    const string PlugInSource = @"using System; using System.Windows.Forms; using Zalrotor.LogicAnalyzer.Common; using Zalrotor.LogicAnalyzer.PlugIn; using Zalrotor.LogicAnalyzer.TpiNet;
public class ExplorerSource : IDataSourcePlugIn
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public UserControl SystemWindowControl { get { return null; } }
    public string UserName { get; set; }
    public string FilePath { get { return """"; } }
    public string FileName { get { return """"; } }
    public bool IsReference { get { return false; } }
    public bool IsReadOnlySetup { get { return false; } }
    public bool IsDataAvailable { get { return false; } }
    public event EventHandler UserNameChanged { add { } remove { } }
}
public class ExplorerWindow : IDataWindowPlugIn, IDataSourceChangeNotifier
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public UserControl SystemWindowControl { get { return null; } }
    public string UserName { get; set; }
    public IDataSource[] GetDataSources() { return new IDataSource[0]; }
    public event EventHandler UserNameChanged { add { } remove { } }
    public bool IsValid { get { return true; } }
    public event EventHandler ValidityChanged { add { } remove { } }
    public event EventHandler DataSourceSetChanged;
    public void ChangeSources() { if (DataSourceSetChanged != null) DataSourceSetChanged(this, EventArgs.Empty); }
}";

    /// <summary>
    /// Counts its Abort calls so a test can see which tasks were reached.
    /// </summary>
    class Download : IBackgroundTask
    {
        public int Aborts;
        public void Abort() => Aborts++;
    }

    [Fact]
    public void BlockedDataSourceChangesArriveAsOneNotificationWhenUnblocked()
    {
        using (InProcessHost host = new InProcessHost())
        {
            ITlaSystem system = NetRoot.TlaPlugInSupportObject.System;
            var seen = new List<SystemCollectionEventArgs>();
            // The list is locked because the check below polls it with WaitFor under the same
            // lock.
            system.DataSourcesChanged += (s, e) => { lock (seen) seen.Add(e); };

            // The two flags are raised before the instruments are added and lowered afterwards in
            // reverse order; between those points a save counts as in progress.
            Module1.duc(true);
            Module1.due(true);
            foreach (string name in new[] { "Bus 1", "Bus 2" })
                ModuleJoinTests.AddInstrument(host.System, (CcmInstrument*)ModuleJoinTests.NewLAInstrument(name, false), SmInstrument.smiLA, "LA-136");
            Assert.True(((TlaSystem)system).IsSaveSystemInProgress);
            Module1.due(false);
            Module1.duc(false);

            Assert.False(((TlaSystem)system).IsSaveSystemInProgress);
            // The two additions arrive as a single notification that carries no single element.
            Assert.True(InProcessHost.WaitFor(() => { lock (seen) return seen.Count > 0; }));
            lock (seen)
                Assert.Null(Assert.Single(seen).Element);
        }
    }

    [Fact]
    public void ExplorerIsToldOfSourceAndWindowChangesUntilTheHostDropsIt()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tla700-explorer-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        PlugInManagerJobTests.Build(folder, PlugInSource);
        using (new InProcessHost())
        {
            // The host discovers the plug-ins and creates them by name.
            PlugInManager manager = NetRoot.PlugInManagerObject;
            manager.PlugInDirectory = folder;
            Module1.dwg(Module1.dvt());
            Func<string, IPlugIn> create = name =>
            {
                // The host call receives the type's assembly-qualified name and must succeed. The
                // new plug-in is taken as the last one in GetAllPlugIns.
                Assert.True(Module1.dwo(Module1.dvt(), Module1.NativeString(manager.GetTypes().Single(t => t.Name == name).AssemblyQualifiedName), false));
                return manager.GetAllPlugIns().Last();
            };
            // ChangeSources is on a type compiled at run time and raises DataSourceSetChanged.
            Action<IPlugIn> changeSources = window => window.GetType().GetMethod("ChangeSources").Invoke(window, null);
            IPlugIn window1 = create("ExplorerWindow");
            CsdTlaExplorer* explorer = Module1.NativeNew<CsdTlaExplorer>();
            // Both flags start at 1 so the test can see which ones are cleared or set again.
            explorer->m_plugInCacheValid = 1;
            explorer->m_notifierOpen = 1;

            // After this call the explorer's cell is associated with a NetTlaExplorer.
            Module1.ejj(explorer);
            Assert.IsType<NetTlaExplorer>(CellMapper.GetAssociatedObject(&explorer->m_cell));

            create("ExplorerSource");
            // Adding a source plug-in clears the explorer's plug-in cache flag.
            Assert.Equal(0, explorer->m_plugInCacheValid);

            // A source change from a window gives one update, clears the notifier flag and marks
            // the cache valid again.
            changeSources(window1);
            Assert.Equal(1, explorer->m_updateCount);
            Assert.Equal(0, explorer->m_notifierOpen);
            Assert.Equal(1, explorer->m_plugInCacheValid);

            // A window added later is watched like the one already there.
            IPlugIn window2 = create("ExplorerWindow");
            changeSources(window2);
            Assert.Equal(2, explorer->m_updateCount);

            // After the association is removed, later window changes and new plug-ins leave the
            // update count at 2 and the cache flag at 1.
            Module1.ejk(explorer);
            Assert.Null(CellMapper.GetAssociatedObject(&explorer->m_cell));
            changeSources(window1);
            changeSources(window2);
            create("ExplorerSource");
            Assert.Equal(2, explorer->m_updateCount);
            Assert.Equal(1, explorer->m_plugInCacheValid);
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AbortDownloadReachesTheRunningSystemsTasksOnly()
    {
        var download = new Download();
        using (new InProcessHost())
        {
            var system = (TlaSystem)NetRoot.TlaPlugInSupportObject.System;
            var removed = new Download();
            // The same task is added twice, yet it is aborted only once, and a task that was
            // removed is not aborted.
            system.BgTaskManager.Add(download);
            system.BgTaskManager.Add(download);
            system.BgTaskManager.Add(removed);
            system.BgTaskManager.Remove(removed);
            Module1.AbortDownload();
            Assert.Equal(1, download.Aborts);
            Assert.Equal(0, removed.Aborts);

            // After a reset the system is new and knows no task of the old one.
            Module1.dvv();
            Module1.AbortDownload();
            Assert.Equal(1, download.Aborts);
        }
        // With the host gone, AbortDownload still runs but reaches no task.
        Module1.AbortDownload();
        Assert.Equal(1, download.Aborts);
    }

    [Fact]
    public void ResourceManagerUpdateSearchesTheGpibBus()
    {
        // UpdatedBuses is counted before the host starts, so the wait below looks for exactly one
        // more "gpib" entry.
        int before = BeltaraVRAPI.CRemoteAPI.UpdatedBuses.Count(b => b == "gpib");
        using (new InProcessHost())
        {
            Module1.dhx();

            // The update sets the SearchGPIB preference to "1" in the remote API.
            Assert.Equal("1", BeltaraVRAPI.CRemoteAPI.GetPreference("SearchGPIB"));
            Assert.True(InProcessHost.WaitFor(() => BeltaraVRAPI.CRemoteAPI.UpdatedBuses.Count(b => b == "gpib") == before + 1));
        }
    }
}
