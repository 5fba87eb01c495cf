using System;
using System.Drawing;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Controls;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class SearchableWindow :
        TpiProxyCell,
        ISearchableWindow,
        ILockingWindow2,
        IDataWindowMarkAccess,
        IDefault
    {
        #region Members
        /// <summary>
        /// Pointer to system data view.
        /// </summary>
        protected unsafe CsmDataView* m_sysDataView = null;

        /// <summary>
        /// Pointer to dutModel.
        /// </summary>
        protected unsafe CcmViewModel* m_viewModel = null;

        /// <summary>
        /// Pointer to mark set.
        /// </summary>
        protected unsafe CcmDataMarkSet* m_pMarkSet = null;

        /// <summary>
        /// Pointer to center.
        /// </summary>
        protected unsafe CcmDataAxisPosition* m_center = null;

        /// <summary>
        /// Local member for cursors.
        /// </summary>
        protected int m_numDataMarks;

        /// <summary>
        /// Local member for cursor timestamps.
        /// </summary>
        protected unsafe eb* m_cursorPosBridgeCells = null;

        /// <summary>
        /// Local member for selected cursor index.
        /// </summary>
        protected unsafe eb* m_cursorActiveBridgeCells = null;

        /// <summary>
        /// Bridge cell for data mark set changes.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_markSetBridge = null;

        /// <summary>
        /// Bridge cell for horizontal center changes.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_centerBridge = null;

        /// <summary>
        /// Bridge cell for UserName changes.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_userNameBridge = null;

        /// <summary>
        /// Bridge cell for cursor updates.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_strandBridge = null;

        /// <summary>
        /// Dispatched delegate for setting the user name.
        /// </summary>
        protected Delegate m_SetUserNameDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting the active cursor index.
        /// </summary>
        protected Delegate m_SetActiveCursorIndexDelegate = null;

        /// <summary>
        /// Dispatched delegate for starting a search.
        /// </summary>
        protected Delegate m_StartSearchDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting a cursor timestamp.
        /// </summary>
        protected Delegate m_SetCursorTimestampDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting the center screen timestamp.
        /// </summary>
        protected Delegate m_SetCenterScreenTimestampDelegate = null;

        /// <summary>
        /// Dispatched delegate for adding a mark.
        /// </summary>
        protected Delegate m_AddMarkDelegate = null;

        /// <summary>
        /// Dispatched delegate for deleting a mark.
        /// </summary>
        protected Delegate m_DeleteMarkDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting a mark description.
        /// </summary>
        protected Delegate m_SetMarkDescrDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting a mark color.
        /// </summary>
        protected Delegate m_SetMarkColorDelegate = null;

        /// <summary>
        /// Dispatched delegate for setting a mark position.
        /// </summary>
        protected Delegate m_SetMarkPosDelegate = null;
        #endregion //Members

        #region Private Delegates

        #region MarkDelegates
        /// <summary>
        /// Mark add and delete identify the mark by name only, so the dispatched handler receives
        /// just the name string.
        /// </summary>
        private delegate void AddMarkDelegate(string markName);
        private delegate void DeleteMarkDelegate(string markName);

        #endregion //MarkDelegates

        #region CursorDelegates
        /// <summary>
        /// The cursor index passed here is range-checked against NumberOfCursors only when the
        /// dispatched handler runs, not at the call site.
        /// </summary>
        private delegate void SetActiveCursorIndexDelegate(int cursorIndex);

        /// <summary>
        /// Shared signature for cursor and center-screen timestamp setters: an index (cursor or
        /// screen) and a decimal timestamp.
        /// </summary>
        private delegate void SetIndexTimestampDelegate(int index, decimal value);
        #endregion //CursorDelegates

        delegate void SetMarkColorDelegate(string markName, Color color);
        delegate void SetMarkDescrDelegate(string markName, string description);
        delegate void SetMarkPosDelegate(string markName, decimal position);

        /// <summary>
        /// The user name is routed through the dispatcher rather than set directly on the native
        /// view.
        /// </summary>
        private delegate void SetUserNameDelegate(string name);

        /// <summary>
        /// A search is identified by name, and isForward selects the direction.
        /// </summary>
        private delegate void StartSearchDelegate(string name, bool isForward);
        #endregion //Private Delegates

        #region ctor/dtor
        #region IDispose
        /// <summary>
        /// Dispose local variables.
        /// </summary>
        private void Dispose()
        {
            // Releases this class's bridge cells; Dispose(bool) calls this before the base dispose
            // so the cells are removed while the base is still intact.
            CleanUp();
        }
        #endregion //IDispose
        #endregion //ctor/dtor

        #region Methods

        #region Public

        /// <summary>
        /// Returns the system data view.
        /// </summary>
        public unsafe CsmDataView* GetSystemDataView()
        {
            return m_sysDataView;
        }

        /// <summary>
        /// Returns the raw native view model pointer, which is null until it is assigned.
        /// </summary>
        public unsafe CcmViewModel* GetAfcModel()
        {
            return m_viewModel;
        }
        #endregion //Public
        #endregion //Methods

        #region Properties

        #region Public
        #region ISearchableDataWindow Members

        #region IDefault Members

        /// <summary>
        /// Signals the default state of the Control instance was changed.
        /// </summary>
        public virtual event EventHandler Defaulted;
        #endregion //IDefault Members

        #region UserName

        /// <summary>
        /// Set the user name.
        /// </summary>
        /// <param name="value">The new name.</param>
        public virtual string UserName
        {
            set
            {
                // The argument array order must match the SetUserNameDelegate signature, because
                // Dispatch passes the arguments by position.
                object[] args = new object[1];

                args[0] = value;

                // Dispatch routes the call to m_SetUserNameDelegate; the native name is not
                // changed on the calling thread here.
                NetRoot.Dispatch(m_SetUserNameDelegate, args);
            }
        }

        /// <summary>
        /// Signal that the Name, used in the UI, has changed.
        /// </summary>
        public virtual event EventHandler UserNameChanged;
        #endregion //UserName
        #endregion //ISearchableDataWindow Members

        #region ILockingWindow Members
        #region IDefault Members
        #endregion //IDefault Members

        #region Active Cursor

        /// <summary>
        /// Maps the locking-window item to a cursor index; Cursor0 and Cursor1 map to 0 and 1.
        /// </summary>
        public virtual LockingWindowItem ActiveCursor
        {
            set
            {
                switch (value)
                {
                    case LockingWindowItem.Cursor0:
                        ActiveCursorIndex = 0;
                        break;
                    case LockingWindowItem.Cursor1:
                        ActiveCursorIndex = 1;
                        break;
                    case LockingWindowItem.DisplayCenter:
                        // The display center cannot be made active, so this case is rejected with
                        // an exception instead of being ignored.
                        throw new Exception("Cannot set ActiveCursor to DisplayCenter.");
                    default:
                        // Any other item value is silently ignored.
                        break;
                }
            }
        }
        #endregion //Active Cursor

        #region Timestamp

        /// <summary>
        /// Reads the timestamp of a cursor or the display center; the center always uses screen 0
        /// because there is a single screen.
        /// </summary>
        public virtual decimal GetTimestamp(LockingWindowItem screenItem)
        {
            switch (screenItem)
            {
                case LockingWindowItem.Cursor0:
                    return GetCursorTimestamp(0);
                case LockingWindowItem.Cursor1:
                    return GetCursorTimestamp(1);
                case LockingWindowItem.DisplayCenter:
                    return GetCenterScreenTimestamp(0);
                default:
                    // Unknown items yield zero rather than throwing, so callers cannot tell a real
                    // zero timestamp from an unsupported item.
                    return decimal.Zero;
            }
        }

        /// <summary>
        /// Writes the timestamp of a cursor or the display center; unknown items are silently
        /// ignored.
        /// </summary>
        public virtual void SetTimestamp(LockingWindowItem screenItem, decimal value)
        {
            switch (screenItem)
            {
                case LockingWindowItem.Cursor0:
                    SetCursorTimestamp(0, value);
                    break;
                case LockingWindowItem.Cursor1:
                    SetCursorTimestamp(1, value);
                    break;
                case LockingWindowItem.DisplayCenter:
                    SetCenterScreenTimestamp(0, value);
                    break;
                default:
                    break;
            }
        }
        #endregion //Timestamp

        /// <summary>
        /// Raised when a cursor or the display center has been changed as a result of locking.
        /// </summary>
        public virtual event LockedItemChangedHandler ItemChanged;
        #endregion //ILockingWindow Members

        #region ISearchableWindow Members
        #region StartSearch
        public virtual void StartSearch(string name, bool isForward)
        {
            // The arguments are packed in the order (name, isForward) to match
            // StartSearchDelegate.
            object[] args = new object[2];

            args[0] = name;
            args[1] = isForward;

            NetRoot.Dispatch(m_StartSearchDelegate, args);
        }
        #endregion //StartSearch

        /// <summary>
        /// Raised when a search on a channel completes.
        /// </summary>
        public virtual event SearchCompletedHandler SearchCompleted;
        #endregion //ISearchableWindow Members

        #region IMultipleCursorsLockingWindow Members

        #region Active Cursor

        #region ActiveCursorIndex
        /// <summary>
        /// gets/sets ActiveCursor index.
        /// </summary>
        public virtual int ActiveCursorIndex
        {
            set
            {
                // Validation happens inside OnSetActiveCursorIndex, so an out-of-range index
                // throws wherever the dispatched delegate runs.
                object[] args = new object[1];

                args[0] = value;

                NetRoot.Dispatch(m_SetActiveCursorIndexDelegate, args);
            }
        }
        #endregion //ActiveCursorIndex

        /// <summary>
        /// Raised when the active cursor has changed.
        /// </summary>
        public virtual event EventHandler ActiveCursorIndexChanged;
        #endregion //Active Cursor

        #region Cursors
        #region NumberOfCursors
        /// <summary>
        /// Gets the count of the cursors.
        /// </summary>
        public virtual unsafe int NumberOfCursors
        {
            get
            {
                // The count comes straight from the native mark set, which must already be
                // assigned; a null m_pMarkSet is passed through unchecked.
                return (int)CcmDataMarkSetFunctions.SimpleCursorCount(m_pMarkSet);
            }
        }
        #endregion //NumberOfCursors
        #endregion //Cursors

        #region Screen

        #region ActiveScreenIndex
        /// <summary>
        /// Gets/sets active screen index.
        /// </summary>
        public virtual int ActiveScreenIndex
        {
            get
            {
                // There is only one screen, so its index is always zero.
                return 0;
            }
            set
            {
                // Any index other than zero is rejected, which keeps this consistent with
                // NumberOfScreens returning 1.
                if (value != 0)
                {
                    throw new ArgumentOutOfRangeException("screenIndex", "Only a value of 0 is supported.");
                }
            }
        }

        /// <summary>
        /// Raised when the active screen has changed. There is a single screen so this is never raised.
        /// </summary>
        public virtual event EventHandler ActiveScreenIndexChanged
        {
            // The accessors are empty, so subscribing stores nothing and the event can never fire.
            add
            {
            }
            remove
            {
            }
        }
        #endregion //ActiveScreenIndex

        #region NumberOfScreens
        public virtual int NumberOfScreens
        {
            get
            {
                // Fixed at one screen, matching ActiveScreenIndex and its no-op change events.
                return 1;
            }
        }
        #endregion //NumberOfScreens
        #endregion //Screen
        #endregion //IMultipleCursorsLockingWindow Members

        #region ISingleTimestampLockingWindow Members

        #region Timestamp
        #region CursorTimestamp
        /// <summary>
        /// Sets cursor timestamp.
        /// </summary>
        /// <param name="cursorIndex">The cursor index.</param>
        /// <param name="value">The new setting.</param>
        public virtual void SetCursorTimestamp(int cursorIndex, decimal value)
        {
            // Arguments are packed in the order (index, value) to match SetIndexTimestampDelegate.
            object[] args = new object[2];

            args[0] = cursorIndex;
            args[1] = value;

            NetRoot.Dispatch(m_SetCursorTimestampDelegate, args);
        }
        #endregion //CursorTimestamp

        #region CenterScreenTimestamp
        /// <summary>
        /// Sets center screen timestamp.
        /// </summary>
        /// <param name="screenIndex">The screen index.. UI has a single screen so this value is always zero.</param>
        /// <param name="value">The new setting.</param>
        public virtual void SetCenterScreenTimestamp(int screenIndex, decimal value)
        {
            // The screen index is forwarded unchanged; the shown callers always pass 0.
            object[] args = new object[2];

            args[0] = screenIndex;
            args[1] = value;

            NetRoot.Dispatch(m_SetCenterScreenTimestampDelegate, args);
        }
        #endregion //CenterScreenTimestamp

        /// <summary>
        /// Raised when the cursor timestamp has changed.
        /// </summary>
        public virtual event LockedItemChangedHandler2 CursorTimestampChanged;

        /// <summary>
        /// Raised when the center screen timestamp has changed.
        /// </summary>
        public virtual event LockedItemChangedHandler2 CenterScreenTimestampChanged;

        /// <summary>
        /// Raised when cursors have been added/removed.
        /// </summary>
        public virtual event EventHandler NumberOfCursorsChanged;

        /// <summary>
        /// Raised when screens have been added or removed. There is a single screen so this is never raised.
        /// </summary>
        public virtual event EventHandler NumberOfScreensChanged
        {
            // Empty accessors: with a single screen, the screen count never changes.
            add
            {
            }
            remove
            {
            }
        }
        #endregion //Timestamp
        #endregion //ISingleTimestampLockingWindow Members

        #region IDataWindowMarkAccess Members

        #region NumberOfMarks
        /// <summary>
        /// Returns a cached count held in m_numDataMarks rather than querying the native mark set.
        /// </summary>
        public virtual int NumberOfMarks
        {
            get
            {
                return m_numDataMarks;
            }
        }
        #endregion //NumberOfMarks

        #region Set Mark

        #region Add/Delete Mark

        /// <summary>
        /// The mark is created through the dispatcher, so the mark count and change event follow
        /// later through the mark-set bridge.
        /// </summary>
        public virtual void AddMark(string markName)
        {
            object[] args = new object[1];

            args[0] = markName;

            NetRoot.Dispatch(m_AddMarkDelegate, args);
        }

        public virtual void DeleteMark(string markName)
        {
            object[] args = new object[1];

            args[0] = markName;

            NetRoot.Dispatch(m_DeleteMarkDelegate, args);
        }
        #endregion //Add/Delete Mark

        #region AllowMarkDelete
        /// <summary>
        /// Reads the native flag directly rather than dispatching, and throws ArgumentException
        /// when no mark has this name.
        /// </summary>
        public virtual unsafe bool AllowMarkDelete(string markName)
        {
            CcmDataMark* p = GetMark(markName);

            if (p == null)
                throw new ArgumentException("Mark not found: " + markName);

            // The flag is held behind a pointer, so it is dereferenced here; any nonzero value
            // means the mark may be deleted.
            return *p->allowDelete != 0;
        }
        #endregion //AllowMarkDelete

        #region MarkDescription
        public virtual void MarkDescription(string markName, string description)
        {
            object[] args = new object[2];

            args[0] = markName;
            args[1] = description;

            NetRoot.Dispatch(m_SetMarkDescrDelegate, args);
        }
        #endregion //MarkDescription

        #region MarkColor
        /// <summary>
        /// The Color is passed through the dispatcher as a boxed argument and must match
        /// SetMarkColorDelegate.
        /// </summary>
        public virtual void MarkColor(string markName, Color color)
        {
            object[] args = new object[2];

            args[0] = markName;
            args[1] = color;

            NetRoot.Dispatch(m_SetMarkColorDelegate, args);
        }
        #endregion //MarkColor

        #region MarkPosition
        /// <summary>
        /// Sets the position of the mark on the UI.
        /// </summary>
        /// <param name="markName">The name of the mark.</param>
        /// <param name="position">The new position.</param>
        public virtual void MarkPosition(string markName, decimal position)
        {
            object[] args = new object[2];

            args[0] = markName;
            args[1] = position;

            NetRoot.Dispatch(m_SetMarkPosDelegate, args);
        }
        #endregion //MarkPosition
        #endregion //Set Mark

        /// <summary>
        /// Raised when the mark set has changed.
        /// </summary>
        public virtual event EventHandler NumberOfMarksChanged;
        #endregion //IDataWindowMarkAccess Members
        #endregion //Public
        #endregion //Properties

        #region Protected

        #region Methods
        #region SetActiveCursorIndex
        /// <summary>
        /// Sets the cursor index of the ActiveCursor.
        /// </summary>
        /// <param name="cursorIndex">The new active cursor index.</param>
        protected unsafe void OnSetActiveCursorIndex(int cursorIndex)
        {
            // The upper bound is the live native cursor count, so valid indexes run from 0 to
            // NumberOfCursors - 1.
            if ((cursorIndex >= 0) && (cursorIndex < NumberOfCursors))
            {
                // Selecting a cursor on a piece of data without moving the cursor first causes
                // problems since no signal is sent to the HAL to do this as part of the 
                // active cursor selection operation so the HAL still thinks the mark is somewhere
                // else. So to rectify this, we tell the underlying AFC it should select the
                // cursor, regardless of whether it was the same as the previously selected cursor.
                CcmDataMark* afcUpdatedMark = CcmDataMarkSetFunctions.SelectSimpleCursor(m_pMarkSet, cursorIndex);

                // This causes the corresponding cursor property to change so we need to fake it to
                // make it appear as though the cursor was never actually deselected.
                if (afcUpdatedMark != null)
                {
                    // Reapplying the returned mark restores the cursor property that the select
                    // call changed.
                    CcmDataMarkSetFunctions.ChangeSimpleCursor(m_pMarkSet, afcUpdatedMark);
                }
            }
            else
            {
                // Negative indexes and indexes greater than or equal to NumberOfCursors both end
                // up here.
                throw new ArgumentOutOfRangeException("cursorIndex", "Index out of range.");
            }
        }
        #endregion //SetActiveCursorIndex

        #region CleanUp
        /// <summary>
        /// Clean up the local members of the searchable window.
        /// </summary>
        /// <remarks>This method gets called from derived classes.</remarks>
        protected unsafe void CleanUp()
        {
            // The cursor bridge cells are removed first, then each remaining bridge; every pointer
            // is nulled so a repeat call does nothing.
            RemoveCursorBridgeCells();

            if (m_markSetBridge != null)
            {
                RemoveBridgeCell(m_markSetBridge);

                m_markSetBridge = null;
            }

            if (m_centerBridge != null)
            {
                RemoveBridgeCell(m_centerBridge);

                m_centerBridge = null;
            }

            if (m_userNameBridge != null)
            {
                RemoveBridgeCell(m_userNameBridge);

                m_userNameBridge = null;
            }

            if (m_strandBridge != null)
            {
                RemoveBridgeCell(m_strandBridge);

                m_strandBridge = null;
            }
        }
        #endregion //CleanUp

        #region Dispose
        /// <summary>
        /// On an explicit dispose, the local cleanup runs first and the base dispose runs in
        /// finally, so it still happens if the cleanup throws.
        /// </summary>
        protected override void Dispose(bool fromApp)
        {
            if (fromApp)
            {
                try
                {
                    Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // On the finalizer path, the managed cleanup is skipped and only the base dispose
                // runs.
                base.Dispose(false);
            }
        }
        #endregion //Dispose
        #endregion //Methods
        #endregion //Protected
    }
}
