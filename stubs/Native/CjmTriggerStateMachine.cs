// Stands in for the native host application: the state machine of a trigger program.
using System.Runtime.InteropServices;

/// <summary>+0 the cell, +24 the state the machine starts from.</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CjmTriggerStateMachine
{
    public enum FromStateEnumerationEnum
    {
        started,
        stopped,
    }

    [FieldOffset(0)] public CafcCell m_cell;
    [FieldOffset(24)] public FromStateEnumerationEnum m_fromState;

    public FromStateEnumerationEnum GetFromState()
    {
        return m_fromState;
    }
}
