using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// Starts and stops the bridge's statics (NetRoot) in this process.
[Collection("NetRoot")]
public unsafe class SmallJobsTests
{
    class Source : IDataSourcePlugIn
    {
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => null;
        public string UserName { get; set; } = "Source";
        public string FilePath => "";
        public string FileName => "";
        public bool IsReference => false;
        public bool IsReadOnlySetup => false;
        public bool IsDataAvailable => false;
        public event EventHandler UserNameChanged { add { } remove { } }
    }

    class Window : IDataWindowPlugIn, IDataSourceChangeNotifier
    {
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => null;
        public string UserName { get; set; } = "Window";
        public IDataSource[] GetDataSources() => new IDataSource[0];
        public event EventHandler UserNameChanged { add { } remove { } }
        public bool IsValid => true;
        public event EventHandler ValidityChanged { add { } remove { } }
        public event EventHandler DataSourceSetChanged;
        public void ChangeSources() => DataSourceSetChanged?.Invoke(this, EventArgs.Empty);
    }

    class Download : IBackgroundTask
    {
        public int Aborts;
        public void Abort() => Aborts++;
    }

    [Fact]
    public void BlockedDataSourceChangesArriveAsOneNotificationWhenUnblocked()
    {
        using (new InProcessHost())
        {
            ITlaSystem system = NetRoot.TlaPlugInSupportObject.System;
            var seen = new List<SystemCollectionEventArgs>();
            system.DataSourcesChanged += (s, e) => { lock (seen) seen.Add(e); };
            PlugInManager manager = NetRoot.PlugInManagerObject;

            Module1.duc(true);
            Module1.due(true);
            manager.CreatePlugIn(typeof(Source), false);
            manager.CreatePlugIn(typeof(Source), false);
            Assert.True(((TlaSystem)system).IsSaveSystemInProgress);
            Module1.due(false);
            Module1.duc(false);

            Assert.False(((TlaSystem)system).IsSaveSystemInProgress);
            Assert.True(InProcessHost.WaitFor(() => { lock (seen) return seen.Count > 0; }));
            lock (seen)
                Assert.Null(Assert.Single(seen).Element);
        }
    }

    [Fact]
    public void ExplorerIsToldOfSourceAndWindowChangesUntilTheHostDropsIt()
    {
        using (new InProcessHost())
        {
            PlugInManager manager = NetRoot.PlugInManagerObject;
            var window = (Window)manager.CreatePlugIn(typeof(Window), false);
            CsdTlaExplorer* explorer = Module1.NativeNew<CsdTlaExplorer>();
            explorer->m_plugInCacheValid = 1;
            explorer->m_notifierOpen = 1;

            Module1.ejj(explorer);
            Assert.IsType<NetTlaExplorer>(CellMapper.GetAssociatedObject(&explorer->m_cell));

            manager.CreatePlugIn(typeof(Source), false);
            Assert.Equal(0, explorer->m_plugInCacheValid);

            window.ChangeSources();
            Assert.Equal(1, explorer->m_updateCount);
            Assert.Equal(0, explorer->m_notifierOpen);
            Assert.Equal(1, explorer->m_plugInCacheValid);

            // A window added later is watched like the one already there.
            var later = (Window)manager.CreatePlugIn(typeof(Window), false);
            later.ChangeSources();
            Assert.Equal(2, explorer->m_updateCount);

            Module1.ejk(explorer);
            Assert.Null(CellMapper.GetAssociatedObject(&explorer->m_cell));
            window.ChangeSources();
            later.ChangeSources();
            manager.CreatePlugIn(typeof(Source), false);
            Assert.Equal(2, explorer->m_updateCount);
            Assert.Equal(1, explorer->m_plugInCacheValid);
        }
    }

    [Fact]
    public void AbortDownloadReachesTheRunningSystemsTasksOnly()
    {
        var download = new Download();
        using (new InProcessHost())
        {
            var system = (TlaSystem)NetRoot.TlaPlugInSupportObject.System;
            system.BgTaskManager.Add(download);
            Module1.AbortDownload();
            Assert.Equal(1, download.Aborts);

            // After a reset the system is new and knows no task of the old one.
            Module1.dvv();
            Module1.AbortDownload();
            Assert.Equal(1, download.Aborts);
        }
        Module1.AbortDownload();
        Assert.Equal(1, download.Aborts);
    }

    [Fact]
    public void ResourceManagerUpdateSearchesTheGpibBus()
    {
        int before = BeltaraVRAPI.CRemoteAPI.UpdatedBuses.Count(b => b == "gpib");

        Module1.dhx();

        Assert.Equal("1", BeltaraVRAPI.CRemoteAPI.GetPreference("SearchGPIB"));
        Assert.True(InProcessHost.WaitFor(() => BeltaraVRAPI.CRemoteAPI.UpdatedBuses.Count(b => b == "gpib") == before + 1));
    }
}
