// Stands in for the native host application: the system run control (run, stop, repetitive runs).
using System;
using System.Collections.Generic;

/// <summary>
/// The host's access to the current system model, as the bridge's run control reads it.
/// </summary>
internal static unsafe class CnetmSys
{
    internal static CnetmSystemModelRef GetSystemModel()
    {
        return new CnetmSystemModelRef(Module1.AfxGetModuleState()->m_pCurrentSystemModel);
    }
}

/// <summary>The current system model; Bridge reads a field of its run control.</summary>
internal unsafe struct CnetmSystemModelRef
{
    private readonly CsmSystemModel* m_pSystem;

    internal CnetmSystemModelRef(CsmSystemModel* system)
    {
        m_pSystem = system;
    }

    /// <summary>The value of a run-control field (SM_RUN_STATE …); 0 without a system model.</summary>
    public int Bridge(int nField)
    {
        if (m_pSystem == null || m_pSystem->RunControl() == null)
            return 0;
        return Module1.fdp((CafcCompositeCell*)m_pSystem->RunControl(), nField);
    }
}

internal unsafe partial class Module1
{
    // The repetitive-run setup each run control was given.
    static readonly Dictionary<IntPtr, object> s_runControlRepetitiveSetup = new Dictionary<IntPtr, object>();

    /// <summary>The run control's field cell (the watchers of SM_RUN_STATE … are told through it).</summary>
    internal static CafcCell* CsmRunControl_GetField(CsmRunControl* runControl, int nField)
    {
        return CafcCompositeCell_GetField((CafcCompositeCell*)runControl, nField);
    }

    /// <summary>
    /// Starts an acquisition: the run state turns non-zero (the first iteration for a repetitive
    /// run) and the system's instruments wait for their trigger.
    /// </summary>
    internal static void CsmRunControl_Run(CsmRunControl* runControl)
    {
        if (fdp((CafcCompositeCell*)runControl, SM_RUN_STATE) != 0)
            return;
        flp((CafcCompositeCell*)runControl, SM_REPETITIVE_ITERATION, 0);
        flp((CafcCompositeCell*)runControl, SM_RUN_STATE, 1);
        CsmRunControl_SetInstrumentsRunState(runControl, Zalrotor.LogicAnalyzer.Common.RunStateValue.PreTriggerState);
    }

    /// <summary>Stops the acquisition: the run state goes back to zero and the system's instruments stop.</summary>
    internal static void CsmRunControl_Stop(CsmRunControl* runControl)
    {
        flp((CafcCompositeCell*)runControl, SM_RUN_STATE, 0);
        CsmRunControl_SetInstrumentsRunState(runControl, Zalrotor.LogicAnalyzer.Common.RunStateValue.Stopped);
    }

    /// <summary>Sets the run state of each instrument of the current system this run control runs; their watchers are told.</summary>
    static void CsmRunControl_SetInstrumentsRunState(CsmRunControl* runControl, Zalrotor.LogicAnalyzer.Common.RunStateValue state)
    {
        CsmSystemModel* system = AfxGetModuleState()->m_pCurrentSystemModel;
        if (system == null || system->m_pRunControl != runControl)
            return;
        for (CsmInstrument* p = (CsmInstrument*)system->m_pFirstInstrument; p != null; p = (CsmInstrument*)p->m_pNext)
        {
            if (p->GetInstrument() != null)
                CafcCell_SetValue(CcmInstrument_GetRunStateCell(p->GetInstrument()), (long)state);
        }
    }

    /// <summary>Ends one iteration of a repetitive run: the iteration count goes up.</summary>
    internal static void CsmRunControl_EndIteration(CsmRunControl* runControl)
    {
        flp((CafcCompositeCell*)runControl, SM_REPETITIVE_ITERATION, fdp((CafcCompositeCell*)runControl, SM_REPETITIVE_ITERATION) + 1);
    }

    /// <summary>Switches repetitive runs on or off (kept as the run control's own value); its watchers are told.</summary>
    internal static void CsmRunControl_SetRepetitive(CsmRunControl* runControl, bool repetitive)
    {
        CafcCell_SetValue((CafcCell*)runControl, repetitive ? 1 : 0);
    }

    internal static void CsmRunControl_SetRepetitiveSetup(CsmRunControl* runControl, object setup)
    {
        lock (s_runControlRepetitiveSetup)
            s_runControlRepetitiveSetup[(IntPtr)runControl] = setup;
    }
}
