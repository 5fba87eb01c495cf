using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

/// <summary>
/// Wraps the asynchronous clock of one instrument. Clocking creates it on first use and disposes
/// it in its own CleanUp; the native clock stays owned by the instrument.
/// </summary>
internal class AsyncClocking : TpiProxyCell, IAsyncClocking
{
    protected unsafe CjmAsyncClock* m_pAsyncClock = null;
    protected LASetup m_pLASetup = null;
    protected unsafe CafcUndoContext* m_pAFCUndoContext = null;

    // -----------------------------------------------------------------------
    public unsafe AsyncClocking(CjmAsyncClock* p_AsyncClock, LASetup p_LASetup)
    {
        m_pAsyncClock = p_AsyncClock;
        m_pLASetup = p_LASetup;

        // Same rule as the sibling clock wrappers: edits made through this object go into the
        // setup's undo context, so it is taken from the setup's UndoRedo here.
        UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
        m_pAFCUndoContext = pUndoRedo.UndoContext;
    }

    // -----------------------------------------------------------------------
    protected unsafe new void CleanUp()
    {
        // The native pointers are only dropped; the instrument owns the clock.
        m_pAsyncClock = null;
        m_pAFCUndoContext = null;
        m_pLASetup = null;
    }

    // -----------------------------------------------------------------------
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
