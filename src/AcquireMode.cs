using System;
using Zalrotor.LogicAnalyzer.TpiNet;

class AcquireMode : IAcquireMode{
    private LAModule m_pLAMod;

    public AcquireMode(LAModule pLAMod){
        m_pLAMod = pLAMod;
    }

    /// <summary>
    /// Get current acquire mode
    /// </summary>
    unsafe AcquireModeValue IAcquireMode.AcquireMode {
        get {
            try
            {
                modImport.GblBeginTransaction();
                return modImport.QQtoNet(modImport.STATE(modImport.CURR(m_pLAMod.GetLAInstrument())));
            }
            finally {
                modImport.PopAfxModuleState( *(int*)((byte*)modImport.AfxGetModuleState() + 4) );
            }
        }

        set{
            AcquireModeDelegate DelegateObject = new AcquireModeDelegate(this.OnAcquireMode);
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
            modImport.GblBeginTransaction();
            CjmInstrument* pInst = m_pLAMod.GetLAInstrument();
            int acqMode = modImport.NetToQQ(mode);
            modImport.SetSTATE( modImport.CURR(pInst), acqMode);
        }
        finally {
            modImport.PopAfxModuleState( *(int*)((byte*)modImport.AfxGetModuleState() + 4) );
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
