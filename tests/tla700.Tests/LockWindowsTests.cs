/*
 * InProcessHost saves the AFX module state's current system model, main window and app, installs
 * its own system model and main frame, and starts the bridge with dvo; Dispose calls dvp and
 * writes the saved values back, so hosts must be disposed in reverse order of creation. WaitFor
 * polls a condition for up to 10 s while pumping messages, because bridge events reach this thread
 * through the message loop. The LockWindowsManager tests build data views with cursor marks and
 * centers, lock them and move positions natively. They check propagation, locked-set events, a
 * window leaving the system, a system reset, and the mode switches of the lock dialog.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// Starts the bridge in this process the way the host does (its system model with data views,
/// its main frame, then dvo) and shuts it down with dvp. Events come through the thread pool and
/// the bridge's dispatcher, so waits pump this (the host's UI) thread.
/// </summary>
public unsafe sealed class InProcessHost : IDisposable
{
    /// <summary>
    /// These three fields hold the module state that Dispose writes back.
    /// </summary>
    readonly CsmSystemModel* m_previousSystem;
    readonly int m_previousMainWnd;
    readonly int m_previousApp;
    public readonly CsmSystemModel* System;

    public InProcessHost(params string[] viewNames)
    {
        AFX_MODULE_STATE* state = Module1.AfxGetModuleState();
        m_previousSystem = state->m_pCurrentSystemModel;
        m_previousMainWnd = state->m_pMainWnd;
        m_previousApp = state->m_pCurrentWinApp;
        // Views named by the caller are added before the model is made current and before dvo
        // starts the bridge.
        System = Module1.NewSystemModel();
        foreach (string name in viewNames)
            AddView(name);
        state->m_pCurrentSystemModel = System;
        CFrameWnd* mainFrame = Module1.NativeNew<CFrameWnd>();
        // The main frame needs a real window handle, which CreateStandInWindow provides.
        mainFrame->m_wnd.m_hWnd = (int)Module1.CreateStandInWindow(0, 0);
        state->m_pMainWnd = (int)mainFrame;
        state->m_pCurrentWinApp = 0;
        Module1.fdu(0);
        Module1.dvo();
    }

    /// <summary>
    /// fcf returns the view at the given index of the system's data window array, in the order the
    /// views were added.
    /// </summary>
    public CsmDataView* View(int index) => (CsmDataView*)Module1.fcf(Module1.CsmSystemModel_DataWindowArray(System), index);

    public CsmDataView* AddView(string name)
    {
        CsmDataView* view = Module1.NewDataView(name);
        Module1.CafcArrayCell_Add(Module1.CsmSystemModel_DataWindowArray(System), view);
        return view;
    }

    /// <summary>
    /// Checks the condition before each pump and returns true once it holds, or false once more
    /// than 10000 ms have passed; between checks it pumps messages and sleeps 2 ms.
    /// </summary>
    public static bool WaitFor(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > 10000)
                return false;
            Application.DoEvents();
            Thread.Sleep(2);
        }
        return true;
    }

    public void Dispose()
    {
        // The bridge is shut down first, and only then does the module state get its previous
        // values back.
        Module1.dvp();
        AFX_MODULE_STATE* state = Module1.AfxGetModuleState();
        state->m_pCurrentSystemModel = m_previousSystem;
        state->m_pMainWnd = m_previousMainWnd;
        state->m_pCurrentWinApp = m_previousApp;
    }
}

[Collection("NetRoot")]
public unsafe class LockWindowsTests
{
    /// <summary>
    /// Adds a cursor-kind mark named "C" at the given position to the view's mark set.
    /// </summary>
    static CcmDataMark* AddCursor(CsmDataView* view, decimal position) =>
        Module1.CcmDataMarkSet_Add(Module1.CsmDataView_GetMarkSet(view), "C", CcmDataMark.KindCursor, position, false);

    static void Move(CsmDataView* view, CcmDataMark* cursor, decimal position) =>
        Module1.CcmDataMark_SetPosition(Module1.CsmDataView_GetMarkSet(view), cursor, position);

    static decimal Center(CsmDataView* view) => Module1.CcmDataAxisPosition_Get(Module1.CsmDataView_GetCenter(view));

    static void SetCenter(CsmDataView* view, decimal seconds) => Module1.CcmDataAxisPosition_Set(Module1.CsmDataView_GetCenter(view), seconds);

    /// <summary>Waits until the window has raised its cursor event after the manager's handler ran.</summary>
    static bool CursorEventSeen(ILockingWindow2 window, Action move)
    {
        int seen = 0;
        // Counts raised events rather than checking for a flag; the return value is WaitFor's
        // result, so false means the event never arrived.
        LockedItemChangedHandler2 probe = (s, e) => Interlocked.Increment(ref seen);
        window.CursorTimestampChanged += probe;
        move();
        bool ok = InProcessHost.WaitFor(() => seen > 0);
        window.CursorTimestampChanged -= probe;
        return ok;
    }

    [Fact]
    public void HostLocksTwoViewsCursorsAndThenCentersFollowAndUnlockStopsThem()
    {
        using (var host = new InProcessHost("Listing 1", "Listing 2"))
        {
            // Cursors sit at 1 and 3 in a and at 10 and 20 in b; centers are 2 and 7, five apart.
            CsmDataView* a = host.View(0), b = host.View(1);
            CcmDataMark* a0 = AddCursor(a, 1m), a1 = AddCursor(a, 3m);
            CcmDataMark* b0 = AddCursor(b, 10m), b1 = AddCursor(b, 20m);
            SetCenter(a, 2m);
            SetCenter(b, 7m);

            CnetmLockWindowsManager* native = Module1.dvs();
            Assert.True(native != null && native->m_constructed == 1);
            LockWindowsManager manager = NetRoot.LockWindowsManagerObject;
            IDataWindow[] lockable = manager.GetLockingWindows();
            Assert.Equal(2, lockable.Length);
            var refWindow = (ILockingWindow2)lockable[0];
            int setChanges = 0;
            manager.LockedSetChanged += (s, e) => setChanges++;

            // Passing false leaves centers unlocked, which the native flag reads back as 0.
            manager.LockAllWindows(refWindow, false);
            Assert.True(manager.AllWindowsLocked());
            Assert.Equal(1, setChanges);
            Assert.Equal(0, Module1.CnetmLockWindowsManager_GetLockCenterPositions(native));
            // The cursors take the reference's times; the centers stay apart while unlocked.
            Assert.Equal(1m, Module1.CcmDataMark_GetPosition(b0));
            Assert.Equal(3m, Module1.CcmDataMark_GetPosition(b1));
            Assert.Equal(7m, Center(b));

            Move(a, a1, 4.5m);
            // The move reaches b1 asynchronously, hence WaitFor, and b0 keeps 1.
            Assert.True(InProcessHost.WaitFor(() => Module1.CcmDataMark_GetPosition(b1) == 4.5m));
            Assert.Equal(1m, Module1.CcmDataMark_GetPosition(b0));

            // Centers lock from where they are: b stays 5 s after a.
            Module1.CnetmLockWindowsManager_SetLockCenterPositions(native, 7);
            Assert.Equal(1, Module1.CnetmLockWindowsManager_GetLockCenterPositions(native));
            SetCenter(a, 12m);
            Assert.True(InProcessHost.WaitFor(() => Center(b) == 17m));

            // Unlocking from the native side raises the second set change and leaves no locked
            // windows and no reference.
            Module1.CnetmLockWindowsManager_UnlockAllWindows(native);
            Assert.Equal(2, setChanges);
            Assert.Empty(manager.GetLockedWindows(out IDataWindow reference));
            Assert.Null(reference);
            // Waiting until the manager has handled a's cursor move makes the check that b0 stayed
            // at 1 meaningful.
            Assert.True(CursorEventSeen(refWindow, () => Move(a, a0, 8m)));
            Application.DoEvents();
            Assert.Equal(1m, Module1.CcmDataMark_GetPosition(b0));
        }
    }

    [Fact]
    public void WithoutAReferenceEachWindowKeepsItsOffsetAndBadRequestsLockNothing()
    {
        using (var host = new InProcessHost("A", "B", "C"))
        {
            CsmDataView* a = host.View(0), b = host.View(1), c = host.View(2);
            CcmDataMark* a0 = AddCursor(a, 1m);
            CcmDataMark* b0 = AddCursor(b, 5m);
            AddCursor(c, 9m);
            LockWindowsManager manager = NetRoot.LockWindowsManagerObject;
            IDataWindow[] windows = manager.GetLockingWindows();
            int setChanges = 0;
            manager.LockedSetChanged += (s, e) => setChanges++;

            // One window, or windows the system does not hold, are no set to lock.
            manager.SetLockedWindows(new[] { windows[0] }, windows[0]);
            manager.SetLockedWindows(new IDataWindow[] { windows[0], null }, null);
            Assert.Empty(manager.GetLockedWindows(out _));
            Assert.Equal(0, setChanges);

            // Without a reference nothing snaps, so b0 keeps 5, and with C left out
            // AllWindowsLocked is false.
            manager.SetLockedWindows(new[] { windows[0], windows[1] }, null);
            Assert.Equal(1, setChanges);
            Assert.Equal(new[] { windows[0], windows[1] }, manager.GetLockedWindows(out IDataWindow reference));
            Assert.Null(reference);
            Assert.False(manager.AllWindowsLocked());
            Assert.Equal(5m, Module1.CcmDataMark_GetPosition(b0));

            // The same set again is no change.
            manager.SetLockedWindows(new[] { windows[1], windows[0] }, null);
            Assert.Equal(1, setChanges);

            // Offsets hold: a0 goes from 1 to 2 (+1), so b0 goes from 5 to 6; then b0 goes from 6
            // to 4 (−2), so a0 goes from 2 to 0.
            Move(a, a0, 2m);
            Assert.True(InProcessHost.WaitFor(() => Module1.CcmDataMark_GetPosition(b0) == 6m));
            Move(b, b0, 4m);
            Assert.True(InProcessHost.WaitFor(() => Module1.CcmDataMark_GetPosition(a0) == 0m));

            // A reference outside the requested set falls back to the first requested window.
            manager.SetLockedWindows(new[] { windows[1], windows[2] }, windows[0]);
            Assert.Equal(2, setChanges);
            manager.GetLockedWindows(out reference);
            Assert.Same(windows[1], reference);
            Assert.Equal(4m, Module1.CcmDataMark_GetPosition((CcmDataMark*)Module1.CcmDataMarkSet_GetAt(Module1.CsmDataView_GetMarkSet(c), 0)));
        }
    }

    [Fact]
    public void AWindowLeavingTheSystemLeavesTheSetAndADefaultedSystemUnlocks()
    {
        using (var host = new InProcessHost("A", "B", "C"))
        {
            for (int i = 0; i < 3; i++)
                AddCursor(host.View(i), i);
            LockWindowsManager manager = NetRoot.LockWindowsManagerObject;
            IDataWindow[] windows = manager.GetLockingWindows();
            int setChanges = 0;
            // Set changes after the removal arrive off this thread, hence Interlocked and WaitFor.
            manager.LockedSetChanged += (s, e) => Interlocked.Increment(ref setChanges);
            manager.LockCenterPositions = true;
            manager.LockAllWindows((ILockingWindow2)windows[2], true);
            Assert.Equal(1, setChanges);

            // Removing view 2, the reference, drops it from the locked set and leaves the other
            // two locked with no reference.
            Module1.CafcArrayCell_RemoveAt(Module1.CsmSystemModel_DataWindowArray(host.System), 2);
            Assert.True(InProcessHost.WaitFor(() => setChanges == 2));
            Assert.Equal(new[] { windows[0], windows[1] }, manager.GetLockedWindows(out IDataWindow reference));
            Assert.Null(reference);

            ((IDefault)NetRoot.TlaPlugInSupportObject.System).Default();
            Assert.True(InProcessHost.WaitFor(() => manager.GetLockedWindows(out _).Length == 0));
            Assert.False(manager.LockCenterPositions);
        }
    }

    [Fact]
    public void LockDialogSwitchesItsModeAndItsControls()
    {
        // The dialog is a raw 160-byte native block with a window handle, and its mode fields are
        // read back at byte offsets 132 and 136.
        CWnd* dialog = (CWnd*)Module1.@new(160);
        dialog->m_hWnd = (int)Module1.CreateStandInWindow(0, 0);
        var lockDialog = (CnetdLockWindowsDialog*)dialog;
        Func<int, StandInWindow> item = id => Module1.StandInWindowOf(Module1.CnetdWindow_GetDlgItem(dialog, id)->m_hWnd);
        // lastCheck returns the wParam of the newest message the control recorded; each mode
        // switch leaves the paired controls 1407/1408 and 1646/1648 with opposite values.
        Func<int, uint> lastCheck = id => item(id).Messages[item(id).Messages.Count - 1].wParam;

        // Switching to center sets the field at offset 132 to 1 and disables controls 1411 and
        // 1409, and switching to above clears the field and enables them again.
        Module1.CnetdLockWindowsDialogSwitchToCenter(lockDialog);
        Assert.Equal(1, *(int*)((byte*)dialog + 132));
        Assert.False(item(1411).Enabled);
        Assert.False(item(1409).Enabled);
        Assert.Equal(0u, lastCheck(1407));
        Assert.Equal(1u, lastCheck(1408));

        Module1.CnetdLockWindowsDialogSwitchToAbove(lockDialog);
        Assert.Equal(0, *(int*)((byte*)dialog + 132));
        Assert.True(item(1411).Enabled && item(1409).Enabled);
        Assert.Equal(1u, lastCheck(1407));
        Assert.Equal(0u, lastCheck(1408));

        // The center-window and normal-window switches set the field at offset 136 to 0 and 1 and
        // flip the values of 1646 and 1648.
        Module1.CnetdLockWindowsDialogSwitchCenterWindowCtrls(lockDialog);
        Assert.Equal(0, *(int*)((byte*)dialog + 136));
        Assert.Equal(1u, lastCheck(1646));
        Assert.Equal(0u, lastCheck(1648));
        Module1.CnetdLockWindowsDialogSwitchNormalWindowCtrls(lockDialog);
        Assert.Equal(1, *(int*)((byte*)dialog + 136));
        Assert.Equal(0u, lastCheck(1646));
        Assert.Equal(1u, lastCheck(1648));
    }
}
