/*
 * Exposes an LA module's acquire mode. Reading converts the instrument's current native state with
 * QQtoNet inside a global transaction. Setting hands the value to NetRoot.Dispatch, which invokes
 * OnAcquireMode; that converts the value with NetToQQ and writes it back under its own
 * transaction.
 */
using System;
using Zalrotor.LogicAnalyzer.TpiNet;

class LAAcquireMode : IAcquireMode{
    private LAModule m_pLAMod;

    public LAAcquireMode(LAModule pLAMod){
        m_pLAMod = pLAMod;
    }

    /// <summary>
    /// Get current acquire mode
    /// </summary>
    unsafe AcquireModeValue IAcquireMode.AcquireMode {
        get {
            try
            {
                // The transaction is ended in finally, so it closes even when reading or
                // converting throws.
                Module1.GblBeginTransaction(0, 0);
                return Module1.QQtoNet(Module1.STATE(Module1.CURR(m_pLAMod.GetLAInstrument())));
            }
            finally {
                Module1.GblEndTransaction();
            }
        }

        set{
            AcquireModeDelegate DelegateObject = new AcquireModeDelegate(this.OnAcquireMode);
            // Dispatch takes the delegate's arguments as an object array, so the mode is boxed
            // into a one-element array.
            Object[] args = { value }; 
            NetRoot.Dispatch(DelegateObject, args);
        }
    }

    /// <summary>
    /// "force" set of AcquireMode property
    /// </summary>
    public unsafe void OnAcquireMode(AcquireModeValue mode){
        try
        {
            Module1.GblBeginTransaction(0, 0);
            CjmInstrument* pInst = m_pLAMod.GetLAInstrument();
            int acqMode = Module1.NetToQQ(mode);
            Module1.SetSTATE( Module1.CURR(pInst), acqMode);
        }
        finally {
            Module1.GblEndTransaction();
        }
    }

    /// <summary>
    /// Called when object is no longer referenced
    /// </summary>
    public void Dispose(){
       m_pLAMod = null;
       GC.SuppressFinalize(this);
    }

    // Delegate signature for OnAcquire handler
    public delegate void AcquireModeDelegate(AcquireModeValue mode);
}
