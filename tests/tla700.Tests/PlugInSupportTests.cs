/*
 * Checks the services the bridge offers plug-ins through ITlaPlugInSupport. Requests made from a
 * plug-in thread are recorded in Module1's host tables and answered from queued replies. Idle and
 * active-window notifications reach plug-ins until the host shuts down. Each test works inside an
 * InProcessHost and clears the shared statics it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// Starts and stops the bridge's statics (NetRoot) in this process.
[Collection("NetRoot")]
public unsafe class PlugInSupportTests
{
    /// <summary>
    /// Returns the arguments of the latest request recorded for the service, read under the list's
    /// lock. Last throws if there was none.
    /// </summary>
    static object[] LastRequest(string service)
    {
        lock (Module1.s_hostRequests)
            return Module1.s_hostRequests.Last(r => r.Service == service).Arguments;
    }

    /// <summary>A plug-in's call made from its own thread, while the host's thread pumps.</summary>
    static T FromPlugInThread<T>(Func<T> call)
    {
        // Runs the call on a pool thread and waits for it to finish. Result returns the value or
        // rethrows the failure wrapped in an AggregateException.
        Task<T> task = Task.Run(call);
        Assert.True(InProcessHost.WaitFor(() => task.IsCompleted));
        return task.Result;
    }

    [Fact]
    public void PlugInRequestsReachTheHostAndItsAnswersComeBack()
    {
        var tabId = new TabbedWindowID();
        var tab = new Control();
        try
        {
            using (new InProcessHost())
            {
                ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
                // One answer is queued for the open dialog. None is queued for the save dialog,
                // and that call returns false.
                Module1.s_hostAnswers["ShowFileOpenDialog"] = new Queue<object>(new object[] { "/data/picked.tla" });

                string path = "start.tla";
                Assert.True(FromPlugInThread(() => support.ShowFileOpenDialog("Open", "tla", "start.tla", "*.tla", ref path)));
                Assert.Equal("/data/picked.tla", path);
                // The ref path is sent as the fifth argument, holding its value from before the
                // call.
                Assert.Equal(new object[] { "Open", "tla", "start.tla", "*.tla", "start.tla" }, LastRequest("ShowFileOpenDialog"));

                // A cancelled dialog leaves the plug-in's path as it was.
                string savePath = "keep.tla";
                Assert.False(FromPlugInThread(() => support.ShowFileSaveDialog("Save", "tla", "", "*.tla", ref savePath)));
                Assert.Equal("keep.tla", savePath);

                // ShowHelpTopic returns nothing, so the lambda returns 0 to fit Func<T>.
                FromPlugInThread(() => { support.ShowHelpTopic(42, "help.chm"); return 0; });
                Assert.Equal(new object[] { 42, "help.chm" }, LastRequest("ShowHelpTopic"));

                // Tab calls are made on the test thread and recorded in the host's tab tables,
                // keyed by the tab ID.
                support.AddIndependentTab(tab, "Probe", tabId);
                support.PinTabbedWindow(tabId);
                Assert.Same(tab, Module1.s_hostTabs[tabId]);
                Assert.True(Module1.s_hostTabPinned[tabId]);
                support.UnpinTabbedWindow(tabId);
                Assert.False(Module1.s_hostTabPinned[tabId]);

                // The system's own services are there once the host has discovered the plug-ins.
                NetRoot.PlugInManagerObject.PlugInDirectory = Path.Combine(Path.GetTempPath(), "tla700-no-plug-ins-" + Guid.NewGuid().ToString("N"));
                // The directory is never created, so discovery finds no plug-ins, yet the
                // copy-setup service is still served. An interface the system does not provide
                // gives null.
                Module1.dwg(Module1.dvt());
                Assert.IsType<CopySetupService>(support.GetService(typeof(ICopySetupService)));
                Assert.Null(support.GetService(typeof(IComparable)));
            }
        }
        finally
        {
            // The shared host tables are cleared even when an assertion fails.
            Module1.s_hostAnswers.Remove("ShowFileOpenDialog");
            Module1.s_hostTabs.Remove(tabId);
            Module1.s_hostTabPinned.Remove(tabId);
            tab.Dispose();
        }
    }

    [Fact]
    public void IdleAndActiveWindowNotificationsReachPlugInsUntilShutDown()
    {
        int idles = 0;
        using (new InProcessHost())
        {
            ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
            // Both handlers run once for each OnIdle: 1 + 10 = 11.
            support.SystemIdle += (s, e) => idles += 1;
            support.SystemIdle += (s, e) => idles += 10;
            var activeChanged = new ManualResetEventSlim();
            support.ActiveDataWindowChanged += (s, e) => activeChanged.Set();

            TekAtl.CltBase.OnIdle();
            Assert.Equal(11, idles);

            Module1.GblSetActiveWindow(Module1.NewCell(0));
            // The event may arrive later, so the test waits up to ten seconds.
            Assert.True(activeChanged.Wait(10000));
        }
        // After the host is disposed, OnIdle no longer reaches the handlers, so the count stays
        // 11.
        TekAtl.CltBase.OnIdle();
        Assert.Equal(11, idles);
    }
}
