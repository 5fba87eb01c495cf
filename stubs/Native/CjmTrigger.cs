// Stands in for the native host application: the trigger program of an LA instrument (its states and state machine).
using System.Runtime.InteropServices;

/// <summary>+0 the cell, +24 the state machine, +32 the state block (32-bit pointers), +40 the state count.</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public unsafe struct CjmTrigger
{
    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public CjmTriggerStateMachine* m_pStateMachine;
    [FieldOffset(32)] public int m_pStates;
    [FieldOffset(40)] public int m_nStates;

    /// <summary>The state machine, without taking a reference on it.</summary>
    public CjmTriggerStateMachine* GetTriggerStateMachineNoRef()
    {
        return m_pStateMachine;
    }
}

internal unsafe partial class Module1
{
    internal static CjmTrigger* NewCjmTrigger()
    {
        CjmTrigger* t = NativeNew<CjmTrigger>();
        t->m_pStateMachine = NativeNew<CjmTriggerStateMachine>();
        return t;
    }

    /// <summary>Appends a state to the trigger's state list.</summary>
    internal static void CjmTrigger_AddState(CjmTrigger* self, CjmTriggerState* state)
    {
        int* block = (int*)@new((uint)((self->m_nStates + 1) * 4));
        for (int i = 0; i < self->m_nStates; i++)
            block[i] = ((int*)self->m_pStates)[i];
        block[self->m_nStates] = (int)state;
        self->m_pStates = (int)block;
        self->m_nStates++;
        state->m_pTrigger = self;
        CafcCell_NotifyWatchers(&self->m_cell, AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM);
    }
}
