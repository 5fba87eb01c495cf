/*
 * Keeps the names of the pending undo and redo items for a native undo context and reports changes
 * through UndoItemsChanged and RedoItemsChanged. Update refreshes the lists when the notifier
 * bridge fires, unless an undo is in progress. The parameterless Undo and Redo each step one item
 * through their count overloads.
 */
using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.WinMEF
{
    #region UndoRedo Class

    internal partial class UndoRedo : TpiProxyCell, IUndoRedo
    {
        #region Private member data
        private List<string> m_undoItems;
        private List<string> m_redoItems;
        unsafe private CafcUndoContext* m_context;
        private string m_contextKey;
        unsafe private CnetmAfcBridgeCell* m_notifierBridge;
        private bool m_undoing;
        #endregion

        // Names of the undo items
        public virtual string[] UndoItems
        {
            get {
                // ToArray returns a copy, so callers cannot alter the internal list, and a later
                // refresh does not change arrays already handed out.
                return m_undoItems.ToArray();
            }
        }
        
        // Names of the redo items
        public virtual string[] RedoItems
        {
            get {
                return m_redoItems.ToArray();
            }
        }

        unsafe public CafcUndoContext* UndoContext
        {
            get { return m_context; }
        }

        // Undo
        public virtual void Undo()
        {
            // Steps exactly one item through the count overload; Redo does the same in the other
            // direction.
            Undo(1);
        }

        // Redo
        public virtual void Redo()
        {
            Redo(1);
        }

        #region Events
        // Undo Items Changed.
        public virtual event EventHandler UndoItemsChanged;
        protected virtual void raise_UndoItemsChanged(object sender, System.EventArgs e)
        {
            EventHandler eh = UndoItemsChanged;

            if (eh != null)
                eh(sender, e);
        }
        // Redo Items Changed.
        public virtual event EventHandler RedoItemsChanged;
        protected virtual void raise_RedoItemsChanged(object sender, System.EventArgs e)
        {
            EventHandler eh = RedoItemsChanged;

            if (eh != null)
                eh(sender, e);
        }
        #endregion

        #region Protected functions
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Other bridges are ignored. While m_undoing is true, even notifier updates are
            // skipped, so the item lists are not rebuilt in the middle of an undo in progress.
            if ((bridgeCell == m_notifierBridge) && (!m_undoing)) UpdateUndoRedoItems();
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Free Managed resources

                    Destroy();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }

    #endregion
}
