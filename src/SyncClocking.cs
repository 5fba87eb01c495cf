/*
 * Wraps a native synchronous clock. The single and complex sub-wrappers are created eagerly in the
 * constructor, and the class reports which of the two modes the native clock is in and its minimum
 * setup-plus-hold width. It is not a proxy cell and registers no bridges, so it raises no events
 * itself. It owns both sub-wrappers and disposes them through CleanUp when Dispose is called.
 */
using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

internal class SyncClocking : ISyncClocking, IDisposable
{
    protected unsafe CjmSyncClock* m_pSyncClock = null;
    protected LASetup m_pLASetup = null;
    protected ISingleSyncClocking m_pSingleSyncClocking = null;
    protected IComplexSyncClocking m_pComplexSyncClocking = null;
    protected unsafe CafcUndoContext* m_pAFCUndoContext = null;

    // -----------------------------------------------------------------------
    public unsafe SyncClocking(LASetup p_LASetup, CjmSyncClock* p_SyncClock)
    {
        m_pSyncClock = p_SyncClock;
        m_pLASetup = p_LASetup;
        m_pAFCUndoContext = null;

        UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;

        m_pAFCUndoContext = pUndoRedo.UndoContext;

        CjmSingleSyncClock* pSubClock = m_pSyncClock->RAfxGet_m_pSingleSyncClock();
        // Both sub-wrappers are built here, so their getters return non-null until Dispose runs.
        // If the second constructor throws, the first sub-wrapper stays undisposed.
        m_pSingleSyncClocking = new SingleSyncClocking(pSubClock, m_pLASetup);

        CjmComplexSyncClock* pComplexClock = m_pSyncClock->RAfxGet_m_pComplexSyncClock();
        m_pComplexSyncClocking = new ComplexSyncClocking(pComplexClock, m_pLASetup);
    }

    // -----------------------------------------------------------------------
    protected unsafe void CleanUp()
    {
        m_pLASetup = null;
        m_pAFCUndoContext = null;
        m_pSyncClock = null;

        if (m_pSingleSyncClocking != null)
        {
            (m_pSingleSyncClocking as IDisposable)?.Dispose();
            m_pSingleSyncClocking = null;
        }
        
        if (m_pComplexSyncClocking != null)
        {
            (m_pComplexSyncClocking as IDisposable)?.Dispose();
            m_pComplexSyncClocking = null;
        }
    }

    // -----------------------------------------------------------------------
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        // There is no finalizer in this class, so Dispose(false) does nothing here.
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

    // -----------------------------------------------------------------------
    // ISyncClocking
    public virtual ISingleSyncClocking SingleSyncClockingObject
    {
        get
        {
            return m_pSingleSyncClocking;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual IComplexSyncClocking ComplexSyncClockingObject
    {
        get
        {
            return m_pComplexSyncClocking;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe SyncClockingModeValue SyncClockingMode
    {
        get
        {
            // smSingle is the default, so any native type other than the two listed cases is
            // reported as single.
            SyncClockingModeValue eRetVal = SyncClockingModeValue.smSingle;
            CjmSyncClock.SyncClockType eType = m_pSyncClock->RAfxGet_m_eType();

            switch (eType)
            {
                case CjmSyncClock.SyncClockType.eSingleSyncClock:
                    eRetVal = SyncClockingModeValue.smSingle;
                    break;

                case CjmSyncClock.SyncClockType.eComplexSyncClock:
                    eRetVal = SyncClockingModeValue.smComplex;
                    break;
            }
            return eRetVal;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe long MinSetupHoldWindowWidth
    {
        get
        {
            // The native value is returned unchanged as a long, with no unit conversion here.
            return m_pSyncClock->RAfxGet_m_llMinSetupPlusHoldWidth();
        }
    }
}
