using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

/// <summary>
/// Wraps the complex synchronous clock of one instrument. SyncClocking creates it next to the
/// single synchronous wrapper and disposes it in its own CleanUp.
/// </summary>
internal class ComplexSyncClocking : IComplexSyncClocking, IDisposable
{
    protected unsafe CjmComplexSyncClock* m_pComplexSyncClock = null;
    protected LASetup m_pLASetup = null;
    protected unsafe CafcUndoContext* m_pAFCUndoContext = null;

    // -----------------------------------------------------------------------
    public unsafe ComplexSyncClocking(CjmComplexSyncClock* p_ComplexSyncClock, LASetup p_LASetup)
    {
        m_pComplexSyncClock = p_ComplexSyncClock;
        m_pLASetup = p_LASetup;

        // Edits go into the setup's undo context, as in SyncClocking.
        UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
        m_pAFCUndoContext = pUndoRedo.UndoContext;
    }

    // -----------------------------------------------------------------------
    protected unsafe void CleanUp()
    {
        // The native pointers are only dropped; the instrument owns the clock.
        m_pComplexSyncClock = null;
        m_pAFCUndoContext = null;
        m_pLASetup = null;
    }

    // -----------------------------------------------------------------------
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        if (bDisposing)
        {
            CleanUp();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
