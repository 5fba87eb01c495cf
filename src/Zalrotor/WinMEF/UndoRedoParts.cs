using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.WinMEF
{
    internal partial class UndoRedo
    {
        #region Construction
        /// <summary>
        /// Joins the native undo context of that name and watches its notifier cell, so each edit,
        /// undo or redo in the context refreshes the item lists.
        /// </summary>
        public unsafe UndoRedo(string contextKey)
        {
            m_contextKey = contextKey;
            m_undoItems = new List<string>();
            m_redoItems = new List<string>();
            m_undoing = false;
            bool gotThrough = false;
            try
            {
                m_context = Module1.CafcUndoContext_Get(m_contextKey);
                m_notifierBridge = AddBridgeCell(Module1.CafcUndoContext_GetNotifier(m_context));
                UpdateUndoRedoItems();
                gotThrough = true;
            }
            finally
            {
                if (!gotThrough)
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion

        #region Undo/Redo steps
        // Undo the newest count items
        public virtual unsafe void Undo(int count)
        {
            // The lists are rebuilt once, after all the steps.
            m_undoing = true;
            try
            {
                Module1.CafcUndoContext_Undo(m_context, count);
            }
            finally
            {
                m_undoing = false;
            }
            UpdateUndoRedoItems();
        }

        // Redo the newest count undone items
        public virtual unsafe void Redo(int count)
        {
            m_undoing = true;
            try
            {
                Module1.CafcUndoContext_Redo(m_context, count);
            }
            finally
            {
                m_undoing = false;
            }
            UpdateUndoRedoItems();
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Reads the item names of the context, newest first, and raises the event of each list
        /// that changed.
        /// </summary>
        private unsafe void UpdateUndoRedoItems()
        {
            string[] undoItems = Module1.CafcUndoContext_GetItemNames(m_context, false);
            string[] redoItems = Module1.CafcUndoContext_GetItemNames(m_context, true);

            bool undoChanged = !SameItems(m_undoItems, undoItems);
            bool redoChanged = !SameItems(m_redoItems, redoItems);
            m_undoItems = new List<string>(undoItems);
            m_redoItems = new List<string>(redoItems);

            if (undoChanged) raise_UndoItemsChanged(this, EventArgs.Empty);
            if (redoChanged) raise_RedoItemsChanged(this, EventArgs.Empty);
        }

        private static bool SameItems(List<string> items, string[] newItems)
        {
            if (items.Count != newItems.Length) return false;
            for (int i = 0; i < newItems.Length; ++i)
            {
                if (items[i] != newItems[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Stops watching the context and leaves it; the item lists are emptied.
        /// </summary>
        private unsafe void Destroy()
        {
            CnetmAfcBridgeCell* pBridgeCell = m_notifierBridge;
            if (pBridgeCell != null)
            {
                RemoveBridgeCell(pBridgeCell);
                m_notifierBridge = null;
            }
            if (m_context != null)
            {
                Module1.CafcUndoContext_Release(m_context);
                m_context = null;
            }
            m_undoItems.Clear();
            m_redoItems.Clear();
        }
        #endregion
    }
}
