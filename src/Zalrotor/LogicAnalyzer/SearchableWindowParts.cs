/*
 * Bridges a native data view to managed window events and commands. The constructor watches the
 * mark set, the center position, the view itself and the cursor list through bridge cells. It also
 * adds one position bridge and one selected-state bridge per cursor. Update matches a changed cell
 * against these bridges and raises the fitting events. Setter requests come in through delegates
 * bound to the On... handlers, which check their arguments and then write to the native mark set,
 * center or view. The per-cursor bridges are rebuilt whenever the cursor-list cell reports a
 * change.
 */
using System;
using System.Drawing;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class SearchableWindow
    {
        #region ctor
        /// <summary>
        /// Wraps the system's view of a data window: its marks and cursors, center, and user name
        /// are watched through bridge cells, and the setters are dispatched to the On... handlers.
        /// </summary>
        public unsafe SearchableWindow(CsmDataView* sysDataView)
        {
            // A null view throws before any field is set or any bridge is added.
            if (sysDataView == null)
            {
                throw new ArgumentNullException("sysDataView");
            }

            m_sysDataView = sysDataView;
            m_viewModel = Module1.CsmDataView_GetViewModel(sysDataView);
            m_pMarkSet = Module1.CsmDataView_GetMarkSet(sysDataView);
            m_center = Module1.CsmDataView_GetCenter(sysDataView);

            // Each handler is held in its own field. Cursor and center timestamps share
            // SetIndexTimestampDelegate, since both take an index and a value.
            m_SetUserNameDelegate = new SetUserNameDelegate(OnSetUserName);
            m_SetActiveCursorIndexDelegate = new SetActiveCursorIndexDelegate(OnSetActiveCursorIndex);
            m_StartSearchDelegate = new StartSearchDelegate(OnStartSearch);
            m_SetCursorTimestampDelegate = new SetIndexTimestampDelegate(OnSetCursorTimestamp);
            m_SetCenterScreenTimestampDelegate = new SetIndexTimestampDelegate(OnSetCenterScreenTimestamp);
            m_AddMarkDelegate = new AddMarkDelegate(OnAddMark);
            m_DeleteMarkDelegate = new DeleteMarkDelegate(OnDeleteMark);
            m_SetMarkDescrDelegate = new SetMarkDescrDelegate(OnSetMarkDescr);
            m_SetMarkColorDelegate = new SetMarkColorDelegate(OnSetMarkColor);
            m_SetMarkPosDelegate = new SetMarkPosDelegate(OnSetMarkPos);

            // The view itself is bridged for its user name, and the cursors cell of the mark set
            // reports cursors being added or removed.
            m_markSetBridge = AddBridgeCell((CafcCell*)m_pMarkSet);
            m_centerBridge = AddBridgeCell((CafcCell*)m_center);
            m_userNameBridge = AddBridgeCell((CafcCell*)sysDataView);
            m_strandBridge = AddBridgeCell(Module1.CcmDataMarkSet_GetCursorsCell(m_pMarkSet));

            // The mark count is stored here so that Update can tell a changed count from other
            // mark-set changes.
            m_numDataMarks = Module1.CcmDataMarkSet_MarkCount(m_pMarkSet);
            AddCursorBridgeCells();
        }
        #endregion ctor

        #region Update
        /// <summary>
        /// Turns the changes of the watched native cells into the window's events.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // A null cell matches nothing and is ignored.
            if (bridgeCell == null)
            {
                return;
            }

            if (bridgeCell == m_markSetBridge)
            {
                int numMarks = Module1.CcmDataMarkSet_MarkCount(m_pMarkSet);
                // Only a change in the number of marks is reported; an edit that keeps the count
                // raises nothing here.
                if (numMarks != m_numDataMarks)
                {
                    m_numDataMarks = numMarks;
                    NetRoot.RaiseEvent(NumberOfMarksChanged, this, EventArgs.Empty);
                }
            }
            else if (bridgeCell == m_centerBridge)
            {
                // There is one screen, so index 0 is passed, and ItemChanged reports the change as
                // the display center.
                NetRoot.RaiseEvent(CenterScreenTimestampChanged, this, new LockingWindowEventArgs2(0));
                NetRoot.RaiseEvent(ItemChanged, this, new LockingWindowEventArgs(LockingWindowItem.DisplayCenter));
            }
            else if (bridgeCell == m_userNameBridge)
            {
                NetRoot.RaiseEvent(UserNameChanged, this, EventArgs.Empty);
            }
            else if (bridgeCell == m_strandBridge)
            {
                // Cursors were added or removed: watch the new set of cursors.
                RemoveCursorBridgeCells();
                // The bridges are rebuilt from the current cursors, so the indexes used below
                // follow the new cursor order.
                AddCursorBridgeCells();
                NetRoot.RaiseEvent(NumberOfCursorsChanged, this, EventArgs.Empty);
            }
            else
            {
                // Cursor i owns one position bridge and one selected-state bridge. The first match
                // decides the event and ends the search.
                for (int i = 0; i < m_numCursorBridgeCells; i++)
                {
                    if (bridgeCell == CursorPosBridgeCell(i))
                    {
                        NetRoot.RaiseEvent(CursorTimestampChanged, this, new LockingWindowEventArgs2(i));
                        // Only the first two cursors have an ItemChanged value, Cursor0 and
                        // Cursor1; cursor 2 and above raise only CursorTimestampChanged.
                        if (i == 0)
                        {
                            NetRoot.RaiseEvent(ItemChanged, this, new LockingWindowEventArgs(LockingWindowItem.Cursor0));
                        }
                        else if (i == 1)
                        {
                            NetRoot.RaiseEvent(ItemChanged, this, new LockingWindowEventArgs(LockingWindowItem.Cursor1));
                        }
                        break;
                    }

                    if (bridgeCell == CursorActiveBridgeCell(i))
                    {
                        // Only the cursor that became the selected one reports the change.
                        CcmDataMark* cursor = CcmDataMarkSetFunctions.GetSimpleCursor(m_pMarkSet, i);
                        if (cursor != null && Module1.CafcCell_GetValue(Module1.CcmDataMark_GetSelectedCell(cursor)) != 0)
                        {
                            NetRoot.RaiseEvent(ActiveCursorIndexChanged, this, EventArgs.Empty);
                        }
                        break;
                    }
                }
            }
        }
        #endregion Update

        #region Cursor bridge cells
        /// <summary>
        /// The number of cursors the two bridge arrays hold a bridge for.
        /// </summary>
        protected int m_numCursorBridgeCells;

        private unsafe CnetmAfcBridgeCell* CursorPosBridgeCell(int index)
        {
            // The native arrays have int-sized slots, each holding a bridge pointer stored as an
            // int.
            return (CnetmAfcBridgeCell*)((int*)m_cursorPosBridgeCells)[index];
        }

        private unsafe CnetmAfcBridgeCell* CursorActiveBridgeCell(int index)
        {
            return (CnetmAfcBridgeCell*)((int*)m_cursorActiveBridgeCells)[index];
        }

        /// <summary>
        /// Watches each cursor's position and its selected state.
        /// </summary>
        protected unsafe void AddCursorBridgeCells()
        {
            // The cursor count is read fresh from the mark set, and the counter restarts at 0
            // before anything is allocated.
            int count = (int)CcmDataMarkSetFunctions.SimpleCursorCount(m_pMarkSet);
            m_numCursorBridgeCells = 0;
            if (count == 0)
            {
                // With no cursors, no arrays are allocated and both stay null. No reader indexes
                // them, because every loop runs up to the count, which is 0.
                m_cursorPosBridgeCells = null;
                m_cursorActiveBridgeCells = null;
                return;
            }

            // Two native arrays of count slots each: one for position bridges and one for
            // selected-state bridges.
            m_cursorPosBridgeCells = (eb*)Module1.@new((uint)(count * sizeof(int)));
            m_cursorActiveBridgeCells = (eb*)Module1.@new((uint)(count * sizeof(int)));
            for (int i = 0; i < count; i++)
            {
                CcmDataMark* cursor = CcmDataMarkSetFunctions.GetSimpleCursor(m_pMarkSet, i);
                ((int*)m_cursorPosBridgeCells)[i] = (int)AddBridgeCell((CafcCell*)cursor);
                ((int*)m_cursorActiveBridgeCells)[i] = (int)AddBridgeCell(Module1.CcmDataMark_GetSelectedCell(cursor));
                // The count grows only after both bridges of cursor i exist. If AddBridgeCell
                // throws, RemoveCursorBridgeCells covers just the bridges that were made.
                m_numCursorBridgeCells = i + 1;
            }
        }

        /// <summary>
        /// Releases the cursor bridges; a repeated call does nothing.
        /// </summary>
        protected unsafe void RemoveCursorBridgeCells()
        {
            // Null slots are skipped.
            for (int i = 0; i < m_numCursorBridgeCells; i++)
            {
                CnetmAfcBridgeCell* pos = CursorPosBridgeCell(i);
                if (pos != null)
                {
                    RemoveBridgeCell(pos);
                }
                CnetmAfcBridgeCell* active = CursorActiveBridgeCell(i);
                if (active != null)
                {
                    RemoveBridgeCell(active);
                }
            }
            // After this, Update's cursor loop finds no bridges until AddCursorBridgeCells runs
            // again.
            m_numCursorBridgeCells = 0;
            m_cursorPosBridgeCells = null;
            m_cursorActiveBridgeCells = null;
        }
        #endregion Cursor bridge cells

        #region Readers
        /// <summary>
        /// The mark of the name, or null.
        /// </summary>
        protected unsafe CcmDataMark* GetMark(string markName)
        {
            // A name with no mark gives null here; RequireMark turns that into an exception for
            // the setters and readers.
            return Module1.CcmDataMarkSet_Find(m_pMarkSet, markName);
        }

        /// <summary>
        /// The position of the mark; a name with no mark throws.
        /// </summary>
        public virtual unsafe decimal MarkPosition(string markName)
        {
            // An unknown name fails in RequireMark with ArgumentException before the native read.
            return Module1.CcmDataMark_GetPosition(RequireMark(markName));
        }

        /// <summary>
        /// The timestamp of the cursor; an index outside the cursors throws.
        /// </summary>
        public virtual unsafe decimal GetCursorTimestamp(int cursorIndex)
        {
            // Any index for which the lookup returns no cursor becomes
            // ArgumentOutOfRangeException.
            CcmDataMark* cursor = CcmDataMarkSetFunctions.GetSimpleCursor(m_pMarkSet, cursorIndex);
            if (cursor == null)
            {
                throw new ArgumentOutOfRangeException("cursorIndex", "Index out of range.");
            }
            return Module1.CcmDataMark_GetPosition(cursor);
        }

        /// <summary>
        /// The timestamp at the center of the screen; there is a single screen, 0.
        /// </summary>
        public virtual unsafe decimal GetCenterScreenTimestamp(int screenIndex)
        {
            if (screenIndex != 0)
            {
                throw new ArgumentOutOfRangeException("screenIndex", "Only a value of 0 is supported.");
            }
            return Module1.CcmDataAxisPosition_Get(m_center);
        }
        #endregion Readers

        #region IDefault
        /// <summary>
        /// Returns the view to its default state (the view drops the marks that may be deleted
        /// and re-centers on the time reference), then signals Defaulted.
        /// </summary>
        public virtual unsafe void Default()
        {
            // The event is raised after the native default returns, so handlers see the view in
            // its default state.
            Module1.CsmDataView_Default(m_sysDataView);
            NetRoot.RaiseEvent(Defaulted, this, EventArgs.Empty);
        }
        #endregion IDefault

        #region Dispatched handlers
        protected unsafe void OnSetUserName(string name)
        {
            Module1.CsmDataView_SetUserName(m_sysDataView, name);
        }

        /// <summary>
        /// The view runs the search on its own data; SearchCompleted follows once it returns.
        /// </summary>
        protected unsafe void OnStartSearch(string name, bool isForward)
        {
            Module1.CsmDataView_StartSearch(m_sysDataView, name, isForward);
            // The event carries no result; it only marks that the native call has returned.
            NetRoot.RaiseEvent(SearchCompleted, this, EventArgs.Empty);
        }

        protected unsafe void OnSetCursorTimestamp(int cursorIndex, decimal value)
        {
            CcmDataMark* cursor = CcmDataMarkSetFunctions.GetSimpleCursor(m_pMarkSet, cursorIndex);
            if (cursor == null)
            {
                throw new ArgumentOutOfRangeException("cursorIndex", "Index out of range.");
            }
            // The mark set is passed along with the cursor, the same form the mark setters use.
            Module1.CcmDataMark_SetPosition(m_pMarkSet, cursor, value);
        }

        protected unsafe void OnSetCenterScreenTimestamp(int screenIndex, decimal value)
        {
            if (screenIndex != 0)
            {
                throw new ArgumentOutOfRangeException("screenIndex", "Only a value of 0 is supported.");
            }
            Module1.CcmDataAxisPosition_Set(m_center, value);
        }

        /// <summary>
        /// A new mark goes at the center of the screen; a name already used throws.
        /// </summary>
        protected unsafe void OnAddMark(string markName)
        {
            if (GetMark(markName) != null)
            {
                throw new ArgumentException("Mark already exists: " + markName);
            }
            // The new mark takes the center position read at this moment, so moving the center
            // later does not move it.
            Module1.CcmDataMarkSet_Add(m_pMarkSet, markName, CcmDataMark.KindMark, Module1.CcmDataAxisPosition_Get(m_center), true);
        }

        protected unsafe void OnDeleteMark(string markName)
        {
            CcmDataMark* mark = RequireMark(markName);
            // A mark whose allowDelete flag is 0 is refused before the native remove is called; a
            // missing name has already thrown in RequireMark.
            if (*mark->allowDelete == 0)
            {
                throw new InvalidOperationException("Mark cannot be deleted: " + markName);
            }
            Module1.CcmDataMarkSet_Remove(m_pMarkSet, mark);
        }

        protected unsafe void OnSetMarkDescr(string markName, string description)
        {
            // The description, color and position setters all throw ArgumentException through
            // RequireMark for an unknown name, before the mark set is touched.
            Module1.CcmDataMark_SetDescription(m_pMarkSet, RequireMark(markName), description);
        }

        protected unsafe void OnSetMarkColor(string markName, Color color)
        {
            Module1.CcmDataMark_SetColor(m_pMarkSet, RequireMark(markName), color);
        }

        protected unsafe void OnSetMarkPos(string markName, decimal position)
        {
            Module1.CcmDataMark_SetPosition(m_pMarkSet, RequireMark(markName), position);
        }

        private unsafe CcmDataMark* RequireMark(string markName)
        {
            CcmDataMark* mark = GetMark(markName);
            if (mark == null)
            {
                throw new ArgumentException("Mark not found: " + markName);
            }
            return mark;
        }
        #endregion Dispatched handlers
    }
}
