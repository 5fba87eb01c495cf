// Stands in for the native host application: its global undo transactions, which group the setup changes made between Begin and End.
using System;

internal unsafe partial class Module1
{
    static readonly object s_transactionLock = new object();
    static int s_transactionLevel;
    static int s_subTransactionLevel;

    /// <summary>Opens a transaction, or nests in the open one; the arguments are the host's undo-name ids.</summary>
    internal static void GblBeginTransaction(int nameId, int flags)
    {
        lock (s_transactionLock)
            s_transactionLevel++;
    }

    /// <summary>Closes the innermost transaction; an End without a Begin is ignored.</summary>
    internal static void GblEndTransaction()
    {
        lock (s_transactionLock)
        {
            if (s_transactionLevel > 0)
                s_transactionLevel--;
        }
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
