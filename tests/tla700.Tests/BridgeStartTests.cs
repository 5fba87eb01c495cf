/*
 * These tests cover the bridge's start, dispatch, notification and reset, all through NetRoot. One
 * test builds a plug-in from source into a temporary folder and runs the TlaHost executable under
 * mono as a child process. It judges the host by its exit code and printed lines. The others start
 * an InProcessHost in this process, and the test's thread then serves as the host's thread. The
 * NetRoot collection keeps these tests from running in parallel with other tests in that
 * collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

// Starts and stops the bridge's statics (NetRoot) in this process.
[Collection("NetRoot")]
public unsafe class BridgeStartTests
{
    /// <summary>
    /// This is the source of a minimal plug-in. Its Initialize succeeds only when it is given a
    /// non-null support object whose System is also non-null.
    /// </summary>
    const string PlugInSource = @"
public class HostStartProbe : Zalrotor.LogicAnalyzer.PlugIn.IPlugIn
{
    public System.Windows.Forms.Form PrimaryForm { get { return null; } }
    public bool Initialize(Zalrotor.LogicAnalyzer.TpiNet.ITlaPlugInSupport support, bool userInit) { return support != null && support.System != null; }
}";

    /// <summary>
    /// Reuses the running executable when its file name starts with mono, in any letter case, so
    /// the child runs under the same runtime. Otherwise the bare name mono is left for the system
    /// to find on the path.
    /// </summary>
    static string MonoExecutable()
    {
        string running = Process.GetCurrentProcess().MainModule.FileName;
        return Path.GetFileName(running).StartsWith("mono", StringComparison.OrdinalIgnoreCase) ? running : "mono";
    }

    [Fact]
    public void TheHostStartsTheBridgeCreatesThePlugInAndShutsDown()
    {
        // A fresh folder per run, named with a GUID, keeps runs apart; it is deleted with its
        // contents in finally.
        string folder = Path.Combine(Path.GetTempPath(), "tla700-host-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            PlugInManagerJobTests.Build(folder, PlugInSource);

            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TlaHost.exe");
            // Both paths are quoted so folders with spaces stay single arguments, and redirecting
            // the streams needs UseShellExecute off.
            var start = new ProcessStartInfo(MonoExecutable(), "\"" + host + "\" \"" + folder + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // The host's data server listens on loopback only.
            start.EnvironmentVariables[AcquisitionDataServer.ListenAddressSetting] = "127.0.0.1";
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so a full pipe cannot stall
                // the child while the test waits for it to exit.
                var error = process.StandardError.ReadToEndAsync();
                var standardOutput = process.StandardOutput.ReadToEndAsync();
                // The host gets 60 seconds; past that it is killed and the test fails.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail("the host did not exit");
                }
                string output = standardOutput.Result;
                // A non-zero exit puts both streams into the failure message.
                Assert.True(process.ExitCode == 0, output + error.Result);
                // Start, plug-in creation and shutdown must all be printed, with shutdown as the
                // last line.
                Assert.Contains("bridge started", output);
                Assert.Contains("plug-in created: HostStartProbe,", output);
                Assert.EndsWith("bridge shut down", output.TrimEnd());
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void DispatchRunsCallsOnTheHostThreadAndNotAtAllOnceTheBridgeIsDown()
    {
        // The test's thread runs the in-process host, so it is the host's thread for the calls
        // below.
        int hostThread = Thread.CurrentThread.ManagedThreadId;
        var failure = new InvalidOperationException("plug-in call failed");
        // The manager is kept outside the host's block so it can be checked after the bridge has
        // gone.
        PlugInManager manager;
        using (new InProcessHost())
        {
            manager = NetRoot.PlugInManagerObject;
            // On the host's thread the call runs inline and its own exception comes out.
            Assert.Equal(8, NetRoot.Dispatch(new Func<int, int>(x => 2 * x), 4));
            Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => NetRoot.Dispatch(new Action(() => throw failure))));

            // From another thread the call waits for the host's thread to run it.
            int ranOn = 0;
            Task<object> call = Task.Run(() => NetRoot.Dispatch(new Func<int>(() => { ranOn = Thread.CurrentThread.ManagedThreadId; return 7; })));
            // The call from the other thread must run on this thread, as the ranOn check requires,
            // while this thread sits in InProcessHost.WaitFor. So the call has to be served during
            // that wait.
            Assert.True(InProcessHost.WaitFor(() => call.IsCompleted));
            Assert.Equal(7, call.Result);
            Assert.Equal(hostThread, ranOn);
        }
        bool ran = false;
        // After the host is disposed, a call from another thread must come back within 10 seconds
        // with null and without running its delegate.
        Task<object> late = Task.Run(() => NetRoot.Dispatch(new Action(() => ran = true)));
        Assert.True(late.Wait(10000));
        Assert.Null(late.Result);
        Assert.False(ran);
        // The plug-in manager tells its peers it is gone.
        Assert.True(manager.IsGarbage && manager.IsDisposed());
    }

    [Fact]
    public void HostNotificationReachesEverySubscriberOffTheHostThread()
    {
        using (new InProcessHost())
        {
            ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
            // Both subscribers must signal. The first throws after signalling, so the second still
            // running shows that one failing subscriber does not stop delivery.
            var delivered = new CountdownEvent(2);
            int thread = 0;
            object sender = null;
            support.SelectedInstrumentChanged += (s, e) => { delivered.Signal(); throw new InvalidOperationException("bad subscriber"); };
            support.SelectedInstrumentChanged += (s, e) => { sender = s; thread = Thread.CurrentThread.ManagedThreadId; delivered.Signal(); };

            // dvz is the host-side call after which the event must arrive.
            Module1.dvz();

            Assert.True(delivered.Wait(10000));
            // The sender must be the support object, and the handler must have run on a thread
            // other than this test's, which is the host's thread.
            Assert.Same(support, sender);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
        }
    }

    [Fact]
    public void ResetGivesPlugInsANewSystemOnTheCurrentModel()
    {
        // The host is named so its current system model can be compared after the reset.
        using (var host = new InProcessHost())
        {
            ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
            var before = (TlaSystem)support.System;

            // After dvv, the support object must give a different TlaSystem, yet one whose
            // AfcSystemModel equals the host's System.
            Module1.dvv();

            var after = (TlaSystem)support.System;
            Assert.NotSame(before, after);
            Assert.True(after.AfcSystemModel() == host.System);
        }
    }
}
