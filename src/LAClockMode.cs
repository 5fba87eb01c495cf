using System;
using Zalrotor.LogicAnalyzer.TpiNet;

class LAClockMode : IClockMode{
    private LAModule m_pLAMod;

    public LAClockMode(LAModule pLAMod){
        m_pLAMod = pLAMod;
    }

    /// <summary>
    /// Get current clock mode
    /// </summary>
    unsafe ClockModeValue IClockMode.ClockMode {
        get {
            try
            {
                Module1.GblBeginTransaction(0, 0);
                return Module1.QQtoNet(Module1.SMPL(*(int*)((byte*)m_pLAMod.GetLAInstrument() + 352)));
            }
            finally {
                Module1.GblEndTransaction();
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
            Module1.GblBeginTransaction(0, 0);
            CjmInstrument* pInst = m_pLAMod.GetLAInstrument();
            int clockMode = Module1.NetToQQ(mode);
            Module1.SetSMPL(*(int*)((byte*)pInst + 352), clockMode);
        }
        finally {
            Module1.GblEndTransaction();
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
