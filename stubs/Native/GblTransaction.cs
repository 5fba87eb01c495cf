// Stands in for the native host application: its global undo transactions, which group the setup changes made between Begin and End.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    static readonly object s_transactionLock = new object();
    static int s_transactionLevel;
    static int s_subTransactionLevel;
    // The undo context the open transaction records into, the name id of its outermost Begin, and
    // how to take back and make again each cell edit made inside it, in order.
    static CafcUndoContext* s_transactionContext;
    static int s_transactionNameId;
    static readonly List<(Action undo, Action redo)> s_transactionEdits = new List<(Action, Action)>();

    /// <summary>
    /// Makes the context the host's current undo context, which the open or next transaction
    /// records into; the end of the outermost transaction lets it go.
    /// </summary>
    internal static void GblSetUndoContext(CafcUndoContext* context)
    {
        lock (s_transactionLock)
            s_transactionContext = context;
    }

    /// <summary>Opens a transaction, or nests in the open one; the arguments are the host's undo-name ids.</summary>
    internal static void GblBeginTransaction(int nameId, int flags)
    {
        lock (s_transactionLock)
        {
            if (s_transactionLevel++ == 0)
                s_transactionNameId = nameId;
        }
    }

    /// <summary>A cell edit: kept while a transaction with an undo context is open, else let go.</summary>
    internal static void GblRecordEdit(Action undo, Action redo)
    {
        lock (s_transactionLock)
        {
            if (s_transactionLevel > 0 && s_transactionContext != null)
                s_transactionEdits.Add((undo, redo));
        }
    }

    /// <summary>
    /// Closes the innermost transaction; an End without a Begin is ignored. The outermost End puts
    /// the edits made inside it on its undo context as one item, named by its name id.
    /// </summary>
    internal static void GblEndTransaction()
    {
        CafcUndoContext* context;
        (Action undo, Action redo)[] edits;
        int nameId;
        lock (s_transactionLock)
        {
            if (s_transactionLevel == 0 || --s_transactionLevel > 0)
                return;
            context = s_transactionContext;
            edits = s_transactionEdits.ToArray();
            nameId = s_transactionNameId;
            s_transactionContext = null;
            s_transactionEdits.Clear();
        }
        if (context == null || edits.Length == 0)
            return;
        CafcUndoContext_AddItem(context, nameId.ToString(), () =>
        {
            for (int i = edits.Length - 1; i >= 0; i--)
                edits[i].undo();
        }, () =>
        {
            foreach ((Action undo, Action redo) edit in edits)
                edit.redo();
        });
    }

    /// <summary>How deep the open transactions are nested (0 when none is open).</summary>
    internal static int GblTransactionLevel()
    {
        lock (s_transactionLock)
            return s_transactionLevel;
    }

    /// <summary>Opens a sub-transaction inside the open transaction.</summary>
    internal static void GblBeginSubTransaction()
    {
        lock (s_transactionLock)
            s_subTransactionLevel++;
    }

    internal static void GblEndSubTransaction()
    {
        lock (s_transactionLock)
        {
            if (s_subTransactionLevel > 0)
                s_subTransactionLevel--;
        }
    }
}
