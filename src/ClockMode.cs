using System;
using Zalrotor.LogicAnalyzer.TpiNet;

class ClockMode : IClockMode{
    private LAModule m_pLAMod;

    public ClockMode(LAModule pLAMod){
        m_pLAMod = pLAMod;
    }

    /// <summary>
    /// Get current clock mode
    /// </summary>
    unsafe ClockModeValue IClockMode.ClockMode {
        get {
            try
            {
                modImport.GblBeginTransaction();
                return modImport.QQtoNet(modImport.SMPL(*(int*)((byte*)m_pLAMod.GetLAInstrument() + 352)));
            }
            finally {
                modImport.PopAfxModuleState( *(int*)((byte*)modImport.AfxGetModuleState() + 4) );
            }
        }
        // Queued to OnClockMode through NetRoot.Dispatch, so the new mode is not visible to a get
        // until that runs.
        set{
            ClockModeDelegate DelegateObject = new ClockModeDelegate(this.OnClockMode);
            Object[] args = { value }; 
            NetRoot.Dispatch(DelegateObject, args);
        }
    }

    /// <summary>
    /// "force" set of ClockMode property
    /// </summary>
    public unsafe void OnClockMode(ClockModeValue mode){
        try
        {
            modImport.GblBeginTransaction();
            CjmInstrument* pInst = m_pLAMod.GetLAInstrument();
            int clockMode = modImport.NetToQQ(mode);
            modImport.SetSMPL(*(int*)((byte*)pInst + 352), clockMode);
        }
        finally {
            modImport.PopAfxModuleState( *(int*)((byte*)modImport.AfxGetModuleState() + 4) );
        }
    }

    /// <summary>
    /// Called when this object is no longer referenced
    /// </summary>
    public void Dispose(){
       m_pLAMod = null;
       GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Delegate signature for OnClockMode handler
    /// </summary>
    public delegate void ClockModeDelegate(ClockModeValue mode);
}
