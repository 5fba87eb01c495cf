/*
 * Three tests drive the deskew code from different entry points. The first has a plug-in reach bus
 * deskew services through the in-process host's support object and watches the global analysis
 * manager. The second watches an LA setup's deskew object, whose events come from ending native
 * analyses. The third calls the native deskew manager directly with no host running. The first two
 * own native objects or services and release them in finally blocks.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// Auto-deskew: the bus deskew services a plug-in finds through its support object, the deskew
// model of an LA setup, and the host's deskew manager wrappers.
[Collection("NetRoot")]
public unsafe class AutoDeskewTests
{
    // J18 from the start: the host starts the bridge and discovers the plug-ins; a plug-in reaches
    // the deskew services through its support object.
    [Fact]
    public void PlugInRunsTheDataValidWindowAnalysisThroughACreatedService()
    {
        // Every call below sits inside the host's lifetime, and the created service is disposed
        // before the host is.
        using (new InProcessHost())
        {
            // The host has the plug-ins discovered, which registers the system's services.
            Module1.dwg(Module1.GblPlugInManager());
            ITlaPlugInSupport support = NetRoot.TlaPlugInSupportObject;
            // Both the services service and the default service come from the same support object;
            // CreateService then adds one more service beside the default.
            IBusDeskewServiceService services = (IBusDeskewServiceService)support.GetService(typeof(IBusDeskewServiceService));
            IBusDeskewService defaultService = (IBusDeskewService)support.GetService(typeof(IBusDeskewService));
            IBusDeskewService service = services.CreateService();
            // The created service is disposed in finally, so it is released even when an assertion
            // fails.
            try
            {
                // Two services are expected once one has been created. The created one must carry
                // its own handle, while the default's handle reads the same each time.
                Assert.Equal(2L, services.NumberOfServices);
                Assert.NotEqual(defaultService.BDSHandle, service.BDSHandle);
                Assert.Equal(defaultService.BDSHandle, defaultService.BDSHandle);

                // Both stop events feed one list, so the final assertion checks the order of stops
                // across the DVW and SHV analyses.
                var reasons = new List<AnalysisStopReason>();
                service.DVWStopped += (s, e) => reasons.Add(e.Reason);
                service.SHVStopped += (s, e) => reasons.Add(e.Reason);
                CnetmAfcAnalysisManagerCell* mgr = Module1.GblAnalysisManager();

                service.StartDVWA(true);
                // An infinite DVW start is expected to show on the global analysis manager as
                // m_isInfiniteRun set to 1.
                Assert.Equal(1, mgr->m_isInfiniteRun);
                // Stopping the SHV analysis while only a DVW analysis was started must raise no
                // stop event. The StopDVWA that follows gives the first reason, UserStopped.
                service.StopSHVA();
                Assert.Empty(reasons);
                service.StopDVWA();

                service.StartDVWA(false);
                // Finishing the manager's run without error ends the second start with Completed.
                Module1.CnetmAfcAnalysisManagerCell_Finish(mgr, false);

                // A start while an analysis runs fails with the hardware reason.
                service.StartDVWA(false);
                BusServiceException ex = Assert.Throws<BusServiceException>(() => service.StartDVWA(false));
                Assert.Equal(BusServiceExceptionReason.Internal, ex.Reason);
                // Finishing with the error flag set ends the analysis that did start with reason
                // Error, the third and last reason recorded.
                Module1.CnetmAfcAnalysisManagerCell_Finish(mgr, true);

                Assert.Equal(new[] { AnalysisStopReason.UserStopped, AnalysisStopReason.Completed, AnalysisStopReason.Error }, reasons.ToArray());

                // Debug mode is expected to reach the manager as m_isTestModeThresholdEnabled, and
                // turning it off must read back false.
                service.IsDebugMode = true;
                Assert.Equal(1, mgr->m_isTestModeThresholdEnabled);
                service.IsDebugMode = false;
                Assert.False(service.IsDebugMode);
            }
            finally
            {
                ((IDisposable)service).Dispose();
            }
        }
    }

    [Fact]
    public void SetupDeskewTellsOfTheInstrumentsAnalysisAndUndoNotifiers()
    {
        using (new InProcessHost())
        {
            // The native instrument is owned by the test and is deleted in the finally block,
            // whatever the assertions do.
            CjmInstrument* inst = LASetupWindowTests.NewInstrument("LA D", false, "A0");
            try
            {
                // The managed deskew object is reached through the instrument's LA configuration
                // and its setup object; its events are the ones watched below.
                IAutoDeskew deskew = ((ILAConfig)LAConfig.FromInstrument(inst)).LASetupObject.AutoDeskewObject;
                var events = new List<string>();
                deskew.AnalysisCompleted += (s, e) => events.Add("completed");
                deskew.AnalysisStopped += (s, e) => events.Add("stopped");
                deskew.AnalysisError += (s, e) => events.Add("error");
                deskew.DVWAQualityUndoNotify += (s, e) => events.Add("quality");
                // The native deskew and its analysis are read from the same instrument, so ending
                // that analysis should raise the managed object's events.
                CjmAutoDeskew* native2 = Module1.ges(inst->pJmAutoDeskew);
                CjmAutoDeskewAnalysis* analysis = Module1.gft(native2);

                // Each EndAnalysis is preceded by a gew on the same native deskew and uses one
                // notifier of the analysis: stopped, then completed, then error. This is the order
                // the list must show, even though the handlers were added with completed first.
                Module1.gew(native2);
                Module1.CjmAutoDeskew_EndAnalysis(native2, analysis->pAutoDeskewAnalysisStopped);
                Module1.gew(native2);
                Module1.CjmAutoDeskew_EndAnalysis(native2, analysis->pAutoDeskewAnalysisCompleted);
                Module1.gew(native2);
                Module1.CjmAutoDeskew_EndAnalysis(native2, analysis->pAutoDeskewAnalysisError);
                // Setting the DVWA quality notifier's value, here 3, must raise
                // DVWAQualityUndoNotify, the fourth entry.
                Module1.CafcCell_SetValue(native2->pDVWAQualityNotifier, 3);

                Assert.Equal(new[] { "stopped", "completed", "error", "quality" }, events);
            }
            finally
            {
                Module1.CjmInstrumentDelete(inst);
            }
        }
    }

    // The host's deskew manager: each wrapper the host calls reaches the manager's engine or its
    // data-valid-window setup.
    [Fact]
    public void ManagerWrappersReachTheHostsDeskewEngine()
    {
        // The native manager is built directly from 10 and 4 with no host running; ehq must later
        // hand that same pair back.
        CjmAutoDeskewManager* manager = Module1.NewCjmAutoDeskewManager(10, 4);
        sbyte* a0 = Module1.NativeString("A0");
        // The window set on A0 runs from 100 to 900; only its end is checked after reading it
        // back.
        JmTimeRange window = new JmTimeRange { m_start = 100, m_end = 900 };
        JmTimeRange read = default(JmTimeRange);
        long num = 0, den = 0;

        // For A0, eha must give AutoDeskewOK and ehn must give 0 before any ehc call; after ehc,
        // ehn gives -1.
        Assert.Equal(JmAutoDeskewStatus.AutoDeskewOK, Module1.eha(manager, a0));
        Assert.Equal(0, Module1.ehn(manager, a0));
        Module1.ehk(manager, a0, window);
        Module1.ehl(manager, a0, &read);
        Assert.Equal(900L, read.m_end);
        Assert.Equal(new[] { 10L, 4L, 110L }, new[] { Module1.ehs(manager, 4), Module1.eht(manager, 10), Module1.ehp(manager, 100, 4) });
        Module1.ehq(manager, &num, &den);
        Assert.Equal((10L, 4L), (num, den));
        Module1.ehc(manager);
        Assert.Equal(-1, Module1.ehn(manager, a0));
    }
}
