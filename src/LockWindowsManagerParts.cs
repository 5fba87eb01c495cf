using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using System.Runtime.InteropServices;

internal partial class LockWindowsManager
{
    //===============================================
    // Dispatched handlers
    //===============================================

    /// <summary>
    /// A single-set window moved Cursor0, Cursor1 or its screen-0 center. As for the other
    /// items, the sender's time plus its offset gives the common base time, and each locked window
    /// is set to the base minus its own offset. The screen center follows only while centers are
    /// locked. A multi-cursor window reports the same moves through its cursor and center events,
    /// so its item events are left to those: handled twice, the later one could undo a newer move.
    /// </summary>
    protected void OnHandleLockedItemChanged(object sender, LockingWindowEventArgs args) {
        ILockingWindow senderWindow = sender as ILockingWindow;
        IDataWindow window = sender as IDataWindow;
        if (senderWindow == null || window == null || args == null || sender is ILockingWindow2) {
            return;
        }
        TimeLockInfo senderInfo = FindLockInfo(window);
        if (senderInfo == null) {
            return;
        }

        LockingWindowItem item = args.Item;
        bool isCenter = (item == LockingWindowItem.LockingWindowScreen0TimeRef) || (item == LockingWindowItem.DisplayCenter);
        if (isCenter && !m_lockCenters) {
            return;
        }
        int index = (item == LockingWindowItem.LockingWindowCursor1 || item == LockingWindowItem.Cursor1) ? 1 : 0;
        decimal offset = isCenter ? senderInfo.GetCenterOffset(0) : senderInfo.GetCursorOffset(index);
        decimal baseTime = senderWindow.GetTimestamp(item) + offset;

        PropagateTime(window, isCenter, index, baseTime);
    }

    /// <summary>
    /// A multi-cursor window moved one of its cursors (args.LockedItem is the cursor index); the
    /// locked windows that have that cursor follow.
    /// </summary>
    protected void OnHandleCursorChanged(object sender, LockingWindowEventArgs2 args) {
        ILockingWindow2 senderWindow = sender as ILockingWindow2;
        IDataWindow window = sender as IDataWindow;
        if (senderWindow == null || window == null || args == null) {
            return;
        }
        TimeLockInfo senderInfo = FindLockInfo(window);
        int cursor = args.LockedItem;
        if (senderInfo == null || cursor < 0 || cursor >= senderWindow.NumberOfCursors) {
            return;
        }
        decimal baseTime = senderWindow.GetCursorTimestamp(cursor) + senderInfo.GetCursorOffset(cursor);

        PropagateTime(window, false, cursor, baseTime);
    }

    /// <summary>
    /// The number of cursors of a locked window changed: its offsets are taken again against the
    /// base window, so the new cursors keep their present distance from it.
    /// </summary>
    protected void OnHandleNumCursorsChanged(object sender, EventArgs args) {
        RebaseLockedWindow(sender as IDataWindow);
    }

    protected void OnHandleNumScreensChanged(object sender, EventArgs args) {
        RebaseLockedWindow(sender as IDataWindow);
    }

    /// <summary>
    /// Switching the active cursor or screen moves no time, but the offsets are taken again so
    /// that the item the user now works with keeps its distance to the base window.
    /// </summary>
    protected void OnHandleActiveCursorChanged(object sender, EventArgs args) {
        RebaseLockedWindow(sender as IDataWindow);
    }

    protected void OnHandleActiveScreenChanged(object sender, EventArgs args) {
        RebaseLockedWindow(sender as IDataWindow);
    }

    /// <summary>
    /// Turns center locking on or off (dispatched from the LockCenterPositions setter). When it
    /// is turned on, the center offsets of the locked windows are taken from where they are now,
    /// and the center events are wired.
    /// </summary>
    protected void OnLockedWindowsCenterPositionsLocked([MarshalAs(UnmanagedType.U1)] bool centersLocked) {
        if (m_lockCenters == centersLocked) {
            return;
        }
        bool wasLocked = m_lockedSet.Count > 0;
        if (wasLocked) {
            UnsubscribeFromLockedSet();
        }
        m_lockCenters = centersLocked;
        if (wasLocked) {
            if (centersLocked) {
                IDataWindow baseWindow = BaseWindow();
                foreach (TimeLockInfo lockInfo in m_lockedSet) {
                    try {
                        SetInfoToBaseWindow(lockInfo, baseWindow);
                    }
                    catch (Exception ex) {
                        LogException(ex, lockInfo.Window, "Set Info To Base Window Exception");
                    }
                }
            }
            SubscribeToLockedSet();
        }
    }

    /// <summary>
    /// A window that leaves the system leaves the locked set; a set of fewer than two windows is
    /// unlocked. Listeners hear of the change.
    /// </summary>
    protected void HandleDataWindowsChanged(object sender, SystemCollectionEventArgs args) {
        if (args == null || args.IsElementAdded) {
            return;
        }
        IDataWindow removed = args.Element as IDataWindow;
        TimeLockInfo lockInfo = FindLockInfo(removed);
        if (lockInfo == null) {
            return;
        }

        UnsubscribeFromLockedSet();
        m_lockedSet.Remove(lockInfo);
        if (m_reference == removed) {
            m_reference = null;
        }
        if (m_lockedSet.Count < 2) {
            UnlockAll();
        } else {
            SubscribeToLockedSet();
        }
        raise_LockedSetChanged(this, EventArgs.Empty);
    }

    //===============================================
    // Helpers
    //===============================================

    /// <summary>
    /// True when the windows now locked are not the windows of the backup (order is ignored).
    /// </summary>
    protected bool IsLockedSetChanged(List<TimeLockInfo> backup) {
        if (backup == null) {
            return m_lockedSet.Count > 0;
        }
        if (backup.Count != m_lockedSet.Count) {
            return true;
        }
        foreach (TimeLockInfo old in backup) {
            if (old == null || FindLockInfo(old.Window) == null) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a window's offsets against the base window: for each cursor and screen center both
    /// have, offset = base time - window time, so that window time + offset is the base time.
    /// Items the base window does not have get no offset.
    /// </summary>
    protected void SetInfoToBaseWindow(TimeLockInfo lockInfo, IDataWindow baseWindow) {
        if (lockInfo == null || lockInfo.Window == null || baseWindow == null) {
            return;
        }
        int cursors = NumberOfCursors(lockInfo.Window);
        int baseCursors = NumberOfCursors(baseWindow);
        for (int c = 0; c < cursors; ++c) {
            decimal offset = 0;
            if (c < baseCursors) {
                offset = GetCursorTime(baseWindow, c) - GetCursorTime(lockInfo.Window, c);
            }
            lockInfo.SetCursorOffset(c, offset);
        }
        if (m_lockCenters) {
            int screens = NumberOfScreens(lockInfo.Window);
            int baseScreens = NumberOfScreens(baseWindow);
            for (int s = 0; s < screens; ++s) {
                decimal offset = 0;
                if (s < baseScreens) {
                    offset = GetCenterTime(baseWindow, s) - GetCenterTime(lockInfo.Window, s);
                }
                lockInfo.SetCenterOffset(s, offset);
            }
        }
    }

    /// <summary>
    /// Ends the locking and destroys the native counterpart; the manager is garbage afterwards.
    /// </summary>
    protected unsafe void CleanUp() {
        UnlockAll();
        if (m_nogcManager != null) {
            Module1.DestructLockWindowsManager(m_nogcManager);
            Module1.@delete(m_nogcManager);
            m_nogcManager = null;
        }
        bool wasValid = m_isValid;
        m_isValid = false;
        m_isGarbage = true;
        if (wasValid) {
            raise_ValidityChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A failure on one window does not stop the others: it is written to the application log
    /// with the window it concerns.
    /// </summary>
    protected void LogException(Exception ex, IDataWindow window, string title) {
        string name = window != null ? window.UserName : null;
        Trace.WriteLine(title + (name != null ? " (" + name + ")" : "") + ": " + ex.Message, "LockWindowsManager");
        Zalrotor.LogicAnalyzer.NetSystem.Log.LogException(ex);
    }

    /// <summary>
    /// Sets the item (a cursor, or a screen center) of every locked window other than the sender
    /// to the base time less the window's offset, with the handlers detached and inside one
    /// (sub)transaction, as OnHandleCenterChanged does.
    /// </summary>
    private void PropagateTime(IDataWindow sender, bool isCenter, int index, decimal baseTime) {
        UnsubscribeFromLockedSet();

        bool inSubTransaction = Module1.GblTransactionLevel() > 0;
        if (inSubTransaction) {
            Module1.GblBeginSubTransaction();
        } else {
            Module1.GblBeginTransaction(0, 0);
        }

        foreach (TimeLockInfo lockInfo in m_lockedSet) {
            IDataWindow window = lockInfo != null ? lockInfo.Window : null;
            if (window == null || window == sender) {
                continue;
            }
            try {
                ILockingWindow lockWindowObj = window as ILockingWindow;
                ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
                if (isCenter) {
                    decimal val = baseTime - lockInfo.GetCenterOffset(index);
                    if (lockWindowObj2 != null) {
                        if (index < lockWindowObj2.NumberOfScreens) {
                            lockWindowObj2.SetCenterScreenTimestamp(index, val);
                        }
                    } else if (lockWindowObj != null && index == 0) {
                        lockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef, val);
                    }
                } else {
                    decimal val = baseTime - lockInfo.GetCursorOffset(index);
                    if (lockWindowObj2 != null) {
                        if (index < lockWindowObj2.NumberOfCursors) {
                            lockWindowObj2.SetCursorTimestamp(index, val);
                        }
                    } else if (lockWindowObj != null && index < 2) {
                        lockWindowObj.SetTimestamp(index == 0 ? LockingWindowItem.LockingWindowCursor0 : LockingWindowItem.LockingWindowCursor1, val);
                    }
                }
            }
            catch (Exception ex) {
                LogException(ex, window, isCenter ? "Lock Window Center Changed Exception" : "Lock Window Cursor Changed Exception");
            }
        }

        if (inSubTransaction) {
            Module1.GblEndSubTransaction();
        } else {
            Module1.GblEndTransaction();
        }

        SubscribeToLockedSet();
    }

    /// <summary>The window the offsets are taken against: the reference, else the first locked window.</summary>
    private IDataWindow BaseWindow() {
        if (m_reference != null) {
            return m_reference;
        }
        return m_lockedSet.Count > 0 ? m_lockedSet[0].Window : null;
    }

    /// <summary>
    /// Takes the offsets of a locked window again; when the window is the base window itself,
    /// the offsets of all the others are taken again against it.
    /// </summary>
    private void RebaseLockedWindow(IDataWindow window) {
        TimeLockInfo lockInfo = FindLockInfo(window);
        if (lockInfo == null) {
            return;
        }
        IDataWindow baseWindow = BaseWindow();
        if (baseWindow == window) {
            foreach (TimeLockInfo other in m_lockedSet) {
                try {
                    SetInfoToBaseWindow(other, baseWindow);
                }
                catch (Exception ex) {
                    LogException(ex, other.Window, "Set Info To Base Window Exception");
                }
            }
        } else {
            try {
                SetInfoToBaseWindow(lockInfo, baseWindow);
            }
            catch (Exception ex) {
                LogException(ex, window, "Set Info To Base Window Exception");
            }
        }
    }

    private static int NumberOfCursors(IDataWindow window) {
        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
        if (lockWindowObj2 != null) {
            return lockWindowObj2.NumberOfCursors;
        }
        return (window is ILockingWindow) ? 2 : 0;
    }

    private static int NumberOfScreens(IDataWindow window) {
        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
        if (lockWindowObj2 != null) {
            return lockWindowObj2.NumberOfScreens;
        }
        return (window is ILockingWindow) ? 1 : 0;
    }

    private static decimal GetCursorTime(IDataWindow window, int cursor) {
        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
        if (lockWindowObj2 != null) {
            return lockWindowObj2.GetCursorTimestamp(cursor);
        }
        return ((ILockingWindow)window).GetTimestamp(cursor == 0 ? LockingWindowItem.LockingWindowCursor0 : LockingWindowItem.LockingWindowCursor1);
    }

    private static decimal GetCenterTime(IDataWindow window, int screen) {
        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
        if (lockWindowObj2 != null) {
            return lockWindowObj2.GetCenterScreenTimestamp(screen);
        }
        return ((ILockingWindow)window).GetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef);
    }
}
