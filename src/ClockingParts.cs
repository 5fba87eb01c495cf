using System;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class Clocking
{
    // -----------------------------------------------------------------------
    /// <summary>
    /// The custom clock of the support package in use. Created on first access, like the other
    /// clock wrappers, and disposed in CleanUp; null while the clock has no custom clock.
    /// </summary>
    public virtual unsafe ICustomClocking CustomClockingObject
    {
        get
        {
            if (m_pCustomClocking == null)
            {
                CjmCustomClock* pSubClock = m_pClock->m_pCustomClock;
                if (pSubClock != null)
                {
                    m_pCustomClocking = new CustomClocking(pSubClock, m_pLASetup);
                }
            }
            return m_pCustomClocking;
        }
    }
}
