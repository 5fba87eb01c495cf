// Stands in for the native host application: the drag-and-drop trigger setup of a view, bound to a trigger plug-in.
using System.Runtime.InteropServices;

/// <summary>+0 the trigger plug-in the setup hands drops to (a 32-bit pointer; 0 when none).</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CcmDragDropTriggerSetup
{
    [FieldOffset(0)] internal int m_pTriggerPlugIn;
}

internal unsafe partial class Module1
{
    internal static void CcmDragDropTriggerSetup_SetPlugIn(CcmDragDropTriggerSetup* self, CnetmTriggerPlugIn* plugIn)
    {
        self->m_pTriggerPlugIn = (int)plugIn;
    }

    /// <summary>The trigger plug-in the setup is bound to.</summary>
    internal static CnetmTriggerPlugIn* enj(CcmDragDropTriggerSetup* self)
    {
        return (CnetmTriggerPlugIn*)self->m_pTriggerPlugIn;
    }
}
