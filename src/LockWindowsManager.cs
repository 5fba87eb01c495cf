/*
 * Keeps a set of data windows time-locked so that their cursor and center-screen timestamps move
 * together, and owns a native counterpart allocated in the constructor. SetLockedWindows and
 * LockAllWindows both go through SetLockedWindowsHelper. It releases the old set, admits only
 * windows the system currently lists, aligns each to a reference (or to the first locked window)
 * and then subscribes to their change events. Window events arrive in the Handle... methods, which
 * pass sender and args to NetRoot.Dispatch with a matching On... delegate; OnHandleCenterChanged
 * spreads a center move to every locked window. Subscribing and unsubscribing both walk
 * m_lockedSet, so they must bracket any change to that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using System.Runtime.InteropServices;

internal partial class LockWindowsManager
    : IDisposable, IValidity {
    //===============================================
    // State
    //===============================================
    unsafe public LockWindowsManager() {
        m_lockCenters = false;
        m_nogcManager = null;
        // Each handler delegate is created once and kept in a field, so the same instance is
        // passed to += in SubscribeToLockedSet and to -= in UnsubscribeFromLockedSet. The
        // Handle... delegates receive window events; the On... delegates are what those methods
        // hand to NetRoot.Dispatch.
        m_itemChangedHandler = new LockedItemChangedHandler(HandleLockedItemChanged);
        m_onItemChangedHandler = new LockedItemChangedHandler(OnHandleLockedItemChanged);
        m_cursorChangedHandler = new LockedItemChangedHandler2(HandleCursorChanged);
        m_onCursorChangedHandler = new LockedItemChangedHandler2(OnHandleCursorChanged);
        m_centerChangedHandler = new LockedItemChangedHandler2(HandleCenterChanged);
        m_onCenterChangedHandler = new LockedItemChangedHandler2(OnHandleCenterChanged);
        m_numCursorsChangedHandler = new EventHandler(HandleNumCursorsChanged);
        m_onNumCursorsChangedHandler = new EventHandler(OnHandleNumCursorsChanged);
        m_numScreensChangedHandler = new EventHandler(HandleNumScreensChanged);
        m_onNumScreensChangedHandler = new EventHandler(OnHandleNumScreensChanged);
        m_activeCursorChangedHandler = new EventHandler(HandleActiveCursorChanged);
        m_onActiveCursorChangedHandler = new EventHandler(OnHandleActiveCursorChanged);
        m_activeScreenChangedHandler = new EventHandler(HandleActiveScreenChanged);
        m_onActiveScreenChangedHandler = new EventHandler(OnHandleActiveScreenChanged);

        // Storage for the native manager comes from Module1.@new and is then constructed in place;
        // if that allocation yields null, createdManager stays null and so does m_nogcManager.
        CnetmLockWindowsManager* nativeManager = (CnetmLockWindowsManager*)Module1.@new(132u);
        // constructed becomes true only after ConstructLockWindowsManager returns, so if it
        // throws, the finally block deletes the allocated block instead of leaking it, and the
        // exception still propagates.
        bool constructed = false;
        CnetmLockWindowsManager* createdManager;
        try {
            if (nativeManager != null) {
                createdManager = Module1.ConstructLockWindowsManager(nativeManager);
            } else {
                createdManager = null;
            }
            constructed = true;
        } finally {
            if (!constructed) {
                Module1.@delete(nativeManager);
            }
        }
        m_nogcManager = createdManager;
        // The methods below use m_lockedSet without null checks, so it has to exist once
        // construction finishes.
        m_lockedSet = new List<TimeLockInfo>();
    }

    protected bool m_isValid;
    protected bool m_isGarbage;

    /// <summary>
    /// When true, SubscribeToLockedSet also listens for center-screen changes, and
    /// SetWindowToReferenceTimes copies center timestamps as well as cursors.
    /// </summary>
    protected bool m_lockCenters;
    /// <summary>
    /// One entry per locked window; after SetLockedWindowsHelper it is either empty or holds at
    /// least two entries, all for windows listed in the system's DataWindows.
    /// </summary>
    protected List<TimeLockInfo> m_lockedSet;
   /// <summary>
   /// Window the others were aligned to; null when nothing is locked or when SetLockedWindowsHelper
   /// fell back to SetInfoToBaseWindow.
   /// </summary>
   protected IDataWindow m_reference;

    /// <summary>
    /// Native object built in the constructor and returned as-is by GetUnmanagedCounterpart; null
    /// if the allocation returned null.
    /// </summary>
    protected unsafe CnetmLockWindowsManager* m_nogcManager;

    protected LockedItemChangedHandler m_itemChangedHandler;
    protected LockedItemChangedHandler m_onItemChangedHandler;
    protected LockedItemChangedHandler2 m_cursorChangedHandler;
    protected LockedItemChangedHandler2 m_onCursorChangedHandler;
    protected LockedItemChangedHandler2 m_centerChangedHandler;
    protected LockedItemChangedHandler2 m_onCenterChangedHandler;
    protected EventHandler m_numCursorsChangedHandler;
    protected EventHandler m_onNumCursorsChangedHandler;
    protected EventHandler m_numScreensChangedHandler;
    protected EventHandler m_onNumScreensChangedHandler;
    protected EventHandler m_activeCursorChangedHandler;
    protected EventHandler m_onActiveCursorChangedHandler;
    protected EventHandler m_activeScreenChangedHandler;
    protected EventHandler m_onActiveScreenChangedHandler;


    //===============================================
    // Public methods
    //===============================================

    public bool LockCenterPositions
    {
        // The bool crosses to native callers as a one-byte value.
        [return: MarshalAs(UnmanagedType.U1)]
        get {
            return m_lockCenters;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set {
            object[] param = new object[1];

            param[0] = value;

            // The setter does not assign m_lockCenters itself; it packs the value into a
            // one-element array and hands it, with OnLockedWindowsCenterPositionsLocked, to
            // NetRoot.Dispatch. The getter shows the new value only if and once that handler
            // writes the field.
            NetRoot.Dispatch(new SetLockedCenterPositionsDelegate(OnLockedWindowsCenterPositionsLocked), param);
        }
    }

    /// <summary>
    /// Returns the raw native pointer from the constructor, which can be null.
    /// </summary>
    unsafe public CnetmLockWindowsManager* GetUnmanagedCounterpart()
    {
        return m_nogcManager;
    }

    // returns an array of IDataWindow objects which are capable of being locked
   // together
   // 
    public IDataWindow[] GetLockingWindows() {
        // Collects every system data window that implements ILockingWindow or ILockingWindow2, in
        // DataWindows order; the array is empty when plug-in support or its System is null.
        List<IDataWindow> windows;
      
        windows = new List<IDataWindow>();
        ITlaSystem tlaSystemObject;
        ITlaPlugInSupport tlaPlugInSupportObject;

        tlaPlugInSupportObject = NetRoot.TlaPlugInSupportObject;
        if (tlaPlugInSupportObject != null)
        {
            tlaSystemObject = tlaPlugInSupportObject.System;
            if (tlaSystemObject != null)
            {
                foreach (IDataWindow window in tlaSystemObject.DataWindows)
                {
                    ILockingWindow lockWindowObj = window as ILockingWindow;
                    ILockingWindow2 lockWindow2Obj = window as ILockingWindow2;
                    if (lockWindowObj != null || lockWindow2Obj != null)
                    {
                        windows.Add(window);
                    }
                }
            }
        }

        return windows.ToArray();
    }

   /// <summary>
   /// Returns the locked windows in lock order, skipping null entries, and hands back m_reference,
   /// which can be null even while windows are locked.
   /// </summary>
   public unsafe IDataWindow[] GetLockedWindows(out IDataWindow referenceWindow) {
      IDataWindow window;
        TimeLockInfo lockInfo;
        List<IDataWindow> windows = new List<IDataWindow>();

      
        List<TimeLockInfo>.Enumerator tempEnumerator = m_lockedSet.GetEnumerator();
        if (tempEnumerator.MoveNext())
        {
            do
            {
                 lockInfo = tempEnumerator.Current;
                if (lockInfo != null)
                {
                    window = lockInfo.Window;
                    if (window != null)
                    {
                        windows.Add(window);
                    }
                }
            } while (tempEnumerator.MoveNext());
        }

        referenceWindow = m_reference;

        return windows.ToArray();
    }

    public void SetLockedWindows(IDataWindow[] lockedSet, IDataWindow reference) {
        // GetRange copies the list of TimeLockInfo references before SetLockedWindowsHelper clears
        // m_lockedSet, so IsLockedSetChanged has the old set to compare against; the entries
        // themselves are shared, not cloned.
        List<TimeLockInfo> backup = m_lockedSet.GetRange(0, m_lockedSet.Count);
      
        SetLockedWindowsHelper(lockedSet, reference);

        // LockedSetChanged fires only when IsLockedSetChanged returns true for the backup.
        if (IsLockedSetChanged(backup))
        {
            EventArgs args = EventArgs.Empty;

            if(LockedSetChanged != null)
                LockedSetChanged(this, args);
        }
    }

    public void LockAllWindows(ILockingWindow2 referenceWindow, [MarshalAs(UnmanagedType.U1)] bool lockWindowCenters) {
        List<TimeLockInfo> backup = m_lockedSet.GetRange(0, m_lockedSet.Count);
      
        // m_lockCenters must be set before the helper runs, because SetWindowToReferenceTimes and
        // SubscribeToLockedSet read it to decide whether center timestamps are copied and watched.
        m_lockCenters = lockWindowCenters;
        // A referenceWindow that is not an IDataWindow becomes null here, and the helper then
        // aligns the windows to the first locked window instead.
        SetLockedWindowsHelper(GetLockingWindows(), referenceWindow as IDataWindow);

        if (IsLockedSetChanged(backup))
        {
            EventArgs args = EventArgs.Empty;

            if(LockedSetChanged != null)
                LockedSetChanged(this, args);
        }
    }

    public void UnlockAllWindows() {
        // The count is taken before UnlockAll empties the list, so the event fires only when at
        // least one window was locked.
        bool wasLocked = m_lockedSet.Count > 0;

        UnlockAll();

        if(wasLocked)
        {
            EventArgs args = EventArgs.Empty;
            if (LockedSetChanged != null)
                LockedSetChanged(this, args);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool AllWindowsLocked() {
        // Compares counts only: three locking windows and three locked entries give true.
        int count = GetLockingWindows().Length;
        return (m_lockedSet.Count == count);
    }

    //===============================================
    // IValidity members
    //===============================================

    public virtual bool IsValid {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_isValid; }
    }

    public virtual bool IsGarbage {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_isGarbage; }
    }

    public virtual event EventHandler ValidityChanged;
    
    protected virtual void raise_ValidityChanged(object sender, System.EventArgs e)
    {
        // Copying the event to a local first means a handler removed between the null check and
        // the call cannot leave a null to invoke.
        EventHandler handler = ValidityChanged;

        if (handler != null)
        {
            handler(sender, e);
        }
    }

    //===============================================
    // Events
    //===============================================
    public event EventHandler LockedSetChanged;

   protected void raise_LockedSetChanged(object sender, System.EventArgs e)
    {
        System.EventHandler handler = LockedSetChanged;

        if (handler != null)
        {
            handler(sender, e);
        }
    }
    //===============================================
    // Protected methods
    //===============================================

    protected void SubscribeToLockedSet() {
        // System-level subscriptions come first: DataWindowsChanged and IDefault.Defaulted, the
        // latter reaching HandleSystemDefaulted, which unlocks everything. The cast throws if
        // System does not implement IDefault.
        if (NetRoot.TlaPlugInSupportObject != null && NetRoot.TlaPlugInSupportObject.System != null)
        {
            NetRoot.TlaPlugInSupportObject.System.DataWindowsChanged += new CollectionChangedHandler(HandleDataWindowsChanged);
            ((IDefault)(NetRoot.TlaPlugInSupportObject.System)).Defaulted += new EventHandler(HandleSystemDefaulted);
        }

        // Each locked window is wired to the stored handler fields; a window implementing both
        // interfaces gets both sets of handlers.
        List<TimeLockInfo>.Enumerator tempEnumerator = m_lockedSet.GetEnumerator();
        while (tempEnumerator.MoveNext())
        {
            TimeLockInfo lockInfo = tempEnumerator.Current;
            if (lockInfo != null)
            {
                IDataWindow window = lockInfo.Window;
                if (window != null)
                {
                    // A failure on one window is logged through LogException, and the loop goes on
                    // with the rest.
                    try
                    {
                        // Subscribe to item changed on locking windows
                        ILockingWindow lockWindowObj = window as ILockingWindow;
                        if (lockWindowObj != null)
                        {
                            lockWindowObj.ItemChanged += m_itemChangedHandler;
                        }

                        // Subscribe to cursor-related events on multi-cursor locking windows
                        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
                        if (lockWindowObj2 != null)
                        {
                            lockWindowObj2.CursorTimestampChanged += m_cursorChangedHandler;
                            // Center changes are watched only while centers are locked.
                            if (m_lockCenters)
                            {
                                lockWindowObj2.CenterScreenTimestampChanged += m_centerChangedHandler;
                            }
                            lockWindowObj2.NumberOfCursorsChanged += m_numCursorsChangedHandler;
                            lockWindowObj2.NumberOfScreensChanged += m_numScreensChangedHandler;
                            lockWindowObj2.ActiveCursorIndexChanged += m_activeCursorChangedHandler;
                            lockWindowObj2.ActiveScreenIndexChanged += m_activeScreenChangedHandler;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, window, "Lock Window Event Subscription Exception");
                    }
                }
            }
        }
    }

    protected void UnsubscribeFromLockedSet() {
        if (NetRoot.TlaPlugInSupportObject != null && NetRoot.TlaPlugInSupportObject.System != null)
        {
            // A fresh delegate is enough for removal, because delegates compare equal when their
            // target and method match.
            NetRoot.TlaPlugInSupportObject.System.DataWindowsChanged -= new CollectionChangedHandler(HandleDataWindowsChanged);
            ((IDefault)(NetRoot.TlaPlugInSupportObject.System)).Defaulted -= new EventHandler(HandleSystemDefaulted);
        }

        // Walks the same m_lockedSet that SubscribeToLockedSet did, so it has to run before that
        // list changes, or windows dropped from the list keep their handlers.
        List<TimeLockInfo>.Enumerator tempEnumerator = m_lockedSet.GetEnumerator();
        while (tempEnumerator.MoveNext())
        {
            TimeLockInfo lockInfo = tempEnumerator.Current;
            if (lockInfo != null)
            {
                IDataWindow window = lockInfo.Window;
                if (window != null)
                {
                    try
                    {
                        // Unsubscribe from item changed on locking windows
                        ILockingWindow lockWindowObj = window as ILockingWindow;
                        if (lockWindowObj != null)
                        {
                            lockWindowObj.ItemChanged -= m_itemChangedHandler;
                        }

                        // Unsubscribe from cursor-related events on multi-cursor locking windows
                        ILockingWindow2 lockWindowObj2 = window as ILockingWindow2;
                        if (lockWindowObj2 != null)
                        {
                            lockWindowObj2.CursorTimestampChanged -= m_cursorChangedHandler;
                            // Removed even when m_lockCenters is false; removing a handler that
                            // was never added leaves a standard event unchanged.
                            lockWindowObj2.CenterScreenTimestampChanged -= m_centerChangedHandler;
                            lockWindowObj2.NumberOfCursorsChanged -= m_numCursorsChangedHandler;
                            lockWindowObj2.NumberOfScreensChanged -= m_numScreensChangedHandler;
                            lockWindowObj2.ActiveCursorIndexChanged -= m_activeCursorChangedHandler;
                            lockWindowObj2.ActiveScreenIndexChanged -= m_activeScreenChangedHandler;

                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, window, "Lock Window Event Unsubscription Exception");
                    }
                }
            }
        }
    }

    protected void UnlockAll() {
        // Unsubscribing has to come first, because it iterates m_lockedSet, which is cleared
        // below.
        UnsubscribeFromLockedSet();

        List<TimeLockInfo>.Enumerator tempEnumerator = m_lockedSet.GetEnumerator();
        if (tempEnumerator.MoveNext())
        {
            do
            {
                GC.SuppressFinalize(tempEnumerator.Current);
            }
            while (tempEnumerator.MoveNext());
        }

        // Leaves no locked windows and no reference. LockedSetChanged is not raised here; callers
        // such as UnlockAllWindows do that.
        m_lockedSet.Clear();
        m_reference = null;
    }

    protected TimeLockInfo FindLockInfo(IDataWindow window) {
        // Matches by reference, since == on interface types compares references; returns the first
        // entry for the window, or null for a null or unlocked window.
        if (window == null)
        {
            return null;
        }

        List<TimeLockInfo>.Enumerator tempEnumerator = m_lockedSet.GetEnumerator();
        while (tempEnumerator.MoveNext())
        {
            TimeLockInfo lockInfo = tempEnumerator.Current;
            if (lockInfo != null && window == lockInfo.Window)
            {
                return lockInfo;
            }
        }

        return null;
    }

   protected void SetWindowToReferenceTimes(IDataWindow window, IDataWindow reference) {
        // The path is chosen by which interface each side implements. ILockingWindow2 is checked
        // first, so a window implementing both is handled through it. Nothing happens if either
        // argument is null or the window implements neither interface.
        if (((window != null)) && ((reference != null)))
        {
         ILockingWindow2 referenceLockWindow2Obj;
         ILockingWindow2 windowLockWindow2Obj;
         ILockingWindow referenceLockWindowObj;
            ILockingWindow windowLockWindowObj = window as ILockingWindow;
         windowLockWindow2Obj = window as ILockingWindow2;
         referenceLockWindowObj = reference as ILockingWindow;
         referenceLockWindow2Obj = reference as ILockingWindow2;

            if (windowLockWindow2Obj != null)
            {
                if (referenceLockWindow2Obj != null)
                {
                    int cursorCount;
                    // Only indices both windows have are copied: a window with 4 cursors and a
                    // reference with 2 gets cursors 0 and 1, and the rest keep their values.
                    if (windowLockWindow2Obj.NumberOfCursors < referenceLockWindow2Obj.NumberOfCursors)
                    {
                        cursorCount = windowLockWindow2Obj.NumberOfCursors;
                    }
                    else
                    {
                        cursorCount = referenceLockWindow2Obj.NumberOfCursors;
                    }

                  // The do-while is guarded by 0 < cursorCount, so a side with no cursors copies
                  // nothing.
                  int t = 0;
                   if (0< cursorCount)
                    {
                     do
                        {
                            decimal result = referenceLockWindow2Obj.GetCursorTimestamp(t);
                            windowLockWindow2Obj.SetCursorTimestamp(t, result);
                        t = t + 1;
                        }
                        while (t < cursorCount);
                    }

                    // Screen centers follow the same minimum rule and are copied only while
                    // centers are locked.
                    if (m_lockCenters)
                    {
                        int screenCount;
                        if (windowLockWindow2Obj.NumberOfScreens < referenceLockWindow2Obj.NumberOfScreens)
                        {
                            screenCount = windowLockWindow2Obj.NumberOfScreens;
                        }
                        else
                        {
                            screenCount = referenceLockWindow2Obj.NumberOfScreens;
                        }
                     
                        int i = 0;

                        if (0 < screenCount)
                        {
                            do
                            {
                               decimal result = referenceLockWindow2Obj.GetCenterScreenTimestamp(i);
                                windowLockWindow2Obj.SetCenterScreenTimestamp(i, result);
                                ++i;
                            } while (i < screenCount);
                        }
                    }
                }
                else if (referenceLockWindowObj != null)
                {
                    // The older reference exposes only Cursor0, Cursor1 and Screen0TimeRef, so at
                    // most cursors 0 and 1 and screen 0 are set, each only if the window has that
                    // index.
                    if (windowLockWindow2Obj.NumberOfCursors > 0)
                    {
                        decimal tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowCursor0);
                        windowLockWindow2Obj.SetCursorTimestamp(0, tStamp);
                    }

                    if (windowLockWindow2Obj.NumberOfCursors > 1)
                    {
                        decimal tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowCursor1);
                        windowLockWindow2Obj.SetCursorTimestamp(1, tStamp);
                    }

                    if ((m_lockCenters) && (windowLockWindow2Obj.NumberOfScreens > 0))
                    {
                        decimal tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef);
                        windowLockWindow2Obj.SetCenterScreenTimestamp(0, tStamp);
                    }
                }
            }
            else if (windowLockWindowObj != null)
            {
                // Mirror case: the reference's first two cursors and first screen feed the older
                // window's fixed items, each only if the reference has that index.
                if (referenceLockWindow2Obj != null)
                {
                    if (referenceLockWindow2Obj.NumberOfCursors > 0)
                    {
                        decimal tStamp = referenceLockWindow2Obj.GetCursorTimestamp(0);
                        windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowCursor0, tStamp);
                    }

                    if (referenceLockWindow2Obj.NumberOfCursors > 1)
                    {
                        decimal tStamp = referenceLockWindow2Obj.GetCursorTimestamp(1);
                        windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowCursor1, tStamp);
                    }

                    if ((m_lockCenters) && (referenceLockWindow2Obj.NumberOfScreens > 0))
                    {
                        decimal tStamp = referenceLockWindow2Obj.GetCenterScreenTimestamp(0);
                        windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef, tStamp);
                    }
                }
                else if (referenceLockWindowObj != null)
                {
                    // With both sides on the older interface, the two cursor items are copied
                    // without count checks.
                    decimal tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowCursor0);
                    windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowCursor0, tStamp);

                    tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowCursor1);
                    windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowCursor1, tStamp);

                    if (m_lockCenters)
                    {
                        tStamp = referenceLockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef);
                        windowLockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef, tStamp);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the locked set from lockedSet. Every previous lock is released first, so a rejected
    /// request leaves nothing locked.
    /// </summary>
    protected unsafe void SetLockedWindowsHelper(IDataWindow[] lockedSet, IDataWindow reference) {
        IDataWindow window;
        ArrayList windows;
        int i;
      
        IDataWindow newReference = null;
        UnlockAll();

        // At least two requested windows and two system windows are required; otherwise the
        // manager stays unlocked.
        if (lockedSet != null && (lockedSet.Length >= 2)) {
            ITlaSystem tlaSystemObject;
            ITlaPlugInSupport tlaPlugInSupportObject;
            TimeLockInfo lockInfo;

            tlaPlugInSupportObject = NetRoot.TlaPlugInSupportObject;
            if (tlaPlugInSupportObject != null) {
                tlaSystemObject = tlaPlugInSupportObject.System;
                if (tlaSystemObject != null) {
                    windows = tlaSystemObject.DataWindows;
                    if ((windows != null) && (windows.Count >= 2)) {
                        // A reference unknown to the system is replaced by the first system
                        // window, or by null if that entry is not an IDataWindow.
                        if (reference != null && !windows.Contains(reference)) {
                            reference = windows[0] as IDataWindow;
                        }

                        i = 0;
                        if (0< lockedSet.Length)
                        {
                         do
                        {
                            // Null windows and windows absent from the system list are skipped; a
                            // window listed twice in lockedSet gets two entries.
                            window = lockedSet[i];
                            if (window != null)
                            {
                                if (windows.Contains(window))
                                {
                                    lockInfo = new TimeLockInfo();
                                    lockInfo.Window = window;
                                    m_lockedSet.Add(lockInfo);
                                }
                            }
                            ++i;
                        } while (i < lockedSet.Length);
                        }

                        // Fewer than two admitted windows cannot be locked together, so the
                        // partial set is released.
                        if (m_lockedSet.Count < 2) {
                            UnlockAll();
                        } else {
                            if (reference != null) {
                                // A reference outside the requested set falls back to
                                // lockedSet[0]: for {A, B, C} and reference D, A becomes the
                                // reference. Arrays implement IList<T>, so Contains searches the
                                // array.
                                if (!(lockedSet as IList<IDataWindow>).Contains(reference)) {
                                    reference = lockedSet[0];
                                }

                                // lockedSet[0] can be null; then no reference is kept, and
                                // newReference is the first admitted window, as in the branch with
                                // no reference.
                                if (reference != null) {
                                    m_reference = reference;
                                } else {
                                    m_reference = null;
                                    newReference = m_lockedSet[0].Window;
                                }
                            } else {
                                m_reference = null;
                                newReference = m_lockedSet[0].Window;
                            }

                            List<TimeLockInfo>.Enumerator lockUpEnumerator = m_lockedSet.GetEnumerator();
                            while (lockUpEnumerator.MoveNext()) {
                                lockInfo = lockUpEnumerator.Current;
                                window = lockInfo.Window;

                                if (window != null) {
                                    // With a reference, each window, the reference included, is
                                    // aligned inside its own GblBeginTransaction/GblEndTransaction
                                    // pair. The catch logs and swallows errors, so the transaction
                                    // is still ended.
                                    if (m_reference != null) {
                                        Module1.GblBeginTransaction(0, 0);
                                        try {
                                            SetWindowToReferenceTimes(window, m_reference);
                                        }
                                        catch (Exception ex) {
                                            LogException(ex, window, "Set Window Reference Times Exception");
                                        }
                                        Module1.GblEndTransaction();
                                    } else {
                                        // Without a reference, each entry is passed to
                                        // SetInfoToBaseWindow together with the first admitted
                                        // window.
                                        try {
                                            SetInfoToBaseWindow(lockInfo, newReference);
                                        }
                                        catch (Exception ex) {
                                            LogException(ex, window, "Set Info To Base Window Exception");
                                        }
                                    }
                                }
                            }

                            // Subscribing only after alignment means the timestamp writes above
                            // are made while this object is not subscribed to the windows.
                            SubscribeToLockedSet();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each Handle... method copies sender and args into a two-element array and passes it to
    /// NetRoot.Dispatch with the stored On... delegate for that event.
    /// </summary>
    protected void HandleLockedItemChanged(object sender, LockingWindowEventArgs args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onItemChangedHandler, paramArray);
    }

    protected void HandleCursorChanged(object sender, LockingWindowEventArgs2 args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onCursorChangedHandler, paramArray);
    }

    protected void HandleCenterChanged(object sender, LockingWindowEventArgs2 args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onCenterChangedHandler, paramArray);
    }

    protected unsafe void OnHandleCenterChanged(object sender, LockingWindowEventArgs2 args) {
        // Spreads a center-screen move from sender to every locked window while keeping each
        // window's offset. It does nothing unless centers are locked and sender is in the set.
        if (m_lockCenters) {
            IDataWindow window = sender as IDataWindow;
            if (window != null && args != null) {
                TimeLockInfo lockInfo = FindLockInfo(window);

               ILockingWindow lockWindowObj;
                ILockingWindow2 lockWindowObj2;
                lockWindowObj = sender as ILockingWindow;
                lockWindowObj2 = sender as ILockingWindow2;

                if (lockInfo != null && (lockWindowObj != null || lockWindowObj2 != null)) {
                  int numScreens;
                    // A sender on the older interface has one screen, Screen0TimeRef, so
                    // numScreens is 1.
                    if (lockWindowObj2 != null) {
                        numScreens = lockWindowObj2.NumberOfScreens;
                    } else if (lockWindowObj != null) {
                        numScreens = 1;
                    } else {
                        numScreens = 0;
                    }

                    int lockedItem = args.LockedItem;

                    // lockedItem is the screen index; for example, index 2 on a window with 2
                    // screens is dropped.
                    if (lockedItem < numScreens) {
                        // tStamp is the sender's screen time plus its own offset; with offset 2
                        // and screen time 10 it is 12.
                        decimal senderOffset = lockInfo.GetCenterOffset(lockedItem);
                        decimal tStamp = senderOffset;
                        if (lockWindowObj2 != null) {
                           decimal result = lockWindowObj2.GetCenterScreenTimestamp(lockedItem);
                            tStamp = senderOffset + result;
                        } else if (lockWindowObj != null) {
                           decimal result = lockWindowObj.GetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef);
                            tStamp = senderOffset + result;
                        }

                        // Handlers are detached while writing, so change events raised by these
                        // writes do not reach this object's handlers; SubscribeToLockedSet
                        // reattaches them at the end.
                        UnsubscribeFromLockedSet();

                        // If a transaction is already open (level above zero), a nested
                        // sub-transaction is used; otherwise a top-level one is opened. The same
                        // flag picks the matching end call.
                        bool inSubTransaction = Module1.GblTransactionLevel() > 0;
                        if (inSubTransaction) {
                            Module1.GblBeginSubTransaction();
                        } else {
                            Module1.GblBeginTransaction(0, 0);
                        }

                        List<TimeLockInfo>.Enumerator lockedEnumerator = m_lockedSet.GetEnumerator();
                        while (lockedEnumerator.MoveNext()) {
                            lockInfo = lockedEnumerator.Current;
                    
                           ILockingWindow2 windowLockWindow2Obj;
                         window = null;
                            lockWindowObj = null;
                            windowLockWindow2Obj = null;
                            // A null entry leaves all three locals null, so nothing is written for
                            // it.
                            if (lockInfo != null)
                            {
                                window = lockInfo.Window;
                                lockWindowObj = window as ILockingWindow;
                                windowLockWindow2Obj = window as ILockingWindow2;
                            }

                            try {
                                // Each window gets tStamp minus its own offset. Continuing the
                                // example, offset 5 yields 7, and the sender gets back 12 - 2 =
                                // 10. Older windows change only for screen 0; a window
                                // implementing both interfaces is written through each.
                                if ((lockWindowObj != null) && (lockedItem == 0))
                                {
                                    decimal offset = lockInfo.GetCenterOffset(0);
                                    decimal val = tStamp - offset;
                                    lockWindowObj.SetTimestamp(LockingWindowItem.LockingWindowScreen0TimeRef, val);
                                }
                                if ((windowLockWindow2Obj!= null) && (lockedItem < windowLockWindow2Obj.NumberOfScreens))
                                {
                                    decimal offset = lockInfo.GetCenterOffset(lockedItem);
                                    decimal val = tStamp - offset;
                                    windowLockWindow2Obj.SetCenterScreenTimestamp(lockedItem, val);
                                }
                            } catch (Exception ex) {
                                LogException(ex, window, "Lock Window Center Changed Exception");
                            }
                        }

                        if (inSubTransaction) {
                            Module1.GblEndSubTransaction();
                        } else {
                            Module1.GblEndTransaction();
                        }

                        SubscribeToLockedSet();
                    }
                }
            }
        }
    }

    protected void HandleNumCursorsChanged(object sender, EventArgs args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onNumCursorsChangedHandler, paramArray);
    }

    protected void HandleNumScreensChanged(object sender, EventArgs args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onNumScreensChangedHandler, paramArray);
    }

    protected void HandleActiveCursorChanged(object sender, EventArgs args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onActiveCursorChangedHandler, paramArray);
    }

    protected void HandleActiveScreenChanged(object sender, EventArgs args) {
        object[] paramArray = new object[2];

        paramArray[0] = sender;
        paramArray[1] = args;

        NetRoot.Dispatch(m_onActiveScreenChangedHandler, paramArray);
    }

    protected void HandleSystemDefaulted(object sender, EventArgs args) {
        // On a system reset, center locking is turned off and all windows are unlocked, without
        // raising LockedSetChanged.
        m_lockCenters = false;
        UnlockAll();
    }

    /// <summary>
    /// CleanUp runs only when disposing is true.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
        if (disposing) {
            CleanUp();
        }
    }
    public void Dispose() {
       Dispose(true);
       // Runs that cleanup, then tells the runtime not to finalize this object.
       GC.SuppressFinalize(this);
    }

    //===============================================
    // Protected types
    //===============================================

    protected delegate void SetLockedCenterPositionsDelegate([MarshalAs(UnmanagedType.U1)] bool centersLocked);
}
