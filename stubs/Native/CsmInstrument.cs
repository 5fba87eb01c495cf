// Stands in for the native host application: a system instrument, the system model's entry for one instrument.
using System.Runtime.InteropServices;

/// <summary>
/// A composite cell: the cell header, then (stand-in layout) +24 the instrument it stands for, +28
/// the next system instrument of the system model, +32 the module setup (a composite of the
/// module's setup and memory settings).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CsmInstrument
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pInstrument;
    [FieldOffset(28)] internal int m_pNext;
    [FieldOffset(32)] internal int m_pModuleSetup;

    public CcmInstrument* GetInstrument()
    {
        return (CcmInstrument*)m_pInstrument;
    }
}

internal unsafe partial class Module1
{
    /// <summary>A system instrument for the instrument.</summary>
    internal static CsmInstrument* NewCsmInstrument(CcmInstrument* instrument)
    {
        CsmInstrument* self = NativeNew<CsmInstrument>();
        self->m_pInstrument = (int)instrument;
        self->m_pModuleSetup = (int)NativeNew<CafcCompositeCell>();
        return self;
    }

    /// <summary>Replaces the instrument behind the system instrument; its watchers are told.</summary>
    internal static void CsmInstrument_SetInstrument(CsmInstrument* self, CcmInstrument* instrument)
    {
        self->m_pInstrument = (int)instrument;
        CafcCell_NotifyWatchers((CafcCell*)self, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    internal static CnetmHWSetup* CsmInstrument_GetModuleSetup(CsmInstrument* self)
    {
        return (CnetmHWSetup*)self->m_pModuleSetup;
    }

    /// <summary>
    /// Copies the trigger program of one LA instrument onto another: the destination trigger's
    /// states give way to copies of the source's, with copies of their clauses, events and actions;
    /// a program copied onto itself stays as it is.
    /// </summary>
    internal static void CsmInstrument_CopyTriggerProgram(CsmInstrument* source, CsmInstrument* destination)
    {
        if (source == null || destination == null || source->m_pInstrument == 0 || destination->m_pInstrument == 0)
            return;
        CjmTrigger* from = LAInstrument_GetTrigger((CjmInstrument*)source->m_pInstrument);
        CjmTrigger* to = LAInstrument_GetTrigger((CjmInstrument*)destination->m_pInstrument);
        if (from == null || to == null || from == to)
            return;
        int* old = (int*)to->m_pStates;
        int oldCount = to->m_nStates;
        to->m_pStates = 0;
        to->m_nStates = 0;
        for (int i = 0; i < oldCount; i++)
            CafcCell_NotifyWatchers(&((CjmTriggerState*)old[i])->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
        CafcCell_NotifyWatchers(&to->m_cell, AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM);
        for (int i = 0; i < from->m_nStates; i++)
        {
            CjmTriggerState* state = (CjmTriggerState*)((int*)from->m_pStates)[i];
            CjmTriggerState* copy = NewCjmTriggerState(to, CjmTriggerState_GetLabel(state));
            CjmTriggerClauseArray* clauses = CjmTriggerState_GetClauseArray(state);
            for (int c = 0; c < clauses->m_cMaxIndex; c++)
            {
                CjmTriggerClause* clause = CjmTriggerClause_Clone(CjmTriggerClauseArray_GetAt(clauses, c));
                clause->m_pTrigger = to;
                CjmTriggerClauseArray_InsertAt(CjmTriggerState_GetClauseArray(copy), c, clause);
            }
            CjmTrigger_AddState(to, copy);
        }
    }

    /// <summary>Copies the setup and memory settings of one instrument's module setup onto another's.</summary>
    internal static void CsmInstrument_CopyModuleSetup(CsmInstrument* source, CsmInstrument* destination)
    {
        if (source == null || destination == null || source->m_pModuleSetup == 0 || destination->m_pModuleSetup == 0)
            return;
        CafcCompositeCell_CopyFields((CafcCompositeCell*)source->m_pModuleSetup, (CafcCompositeCell*)destination->m_pModuleSetup);
    }
}

internal unsafe partial class Module1
{
    // The setup and trigger frames the host opened for each system instrument, and its modules.
    static readonly System.Collections.Generic.Dictionary<System.IntPtr, (int setup, int trigger)> s_instrumentFrames =
        new System.Collections.Generic.Dictionary<System.IntPtr, (int, int)>();
    static readonly System.Collections.Generic.Dictionary<System.IntPtr, System.Collections.Generic.List<System.IntPtr>> s_instrumentModules =
        new System.Collections.Generic.Dictionary<System.IntPtr, System.Collections.Generic.List<System.IntPtr>>();

    internal static void CsmInstrument_SetFrames(CsmInstrument* self, CMDIChildWnd* setupFrame, CMDIChildWnd* triggerFrame)
    {
        lock (s_instrumentFrames)
            s_instrumentFrames[(System.IntPtr)self] = ((int)setupFrame, (int)triggerFrame);
    }

    /// <summary>The instrument's setup frame; null while it has none open.</summary>
    internal static CMDIChildWnd* fox(CsmInstrument* self)
    {
        lock (s_instrumentFrames)
            return s_instrumentFrames.TryGetValue((System.IntPtr)self, out (int setup, int trigger) f) ? (CMDIChildWnd*)f.setup : null;
    }

    /// <summary>The instrument's trigger frame; null while it has none open.</summary>
    internal static CMDIChildWnd* fow(CsmInstrument* self)
    {
        lock (s_instrumentFrames)
            return s_instrumentFrames.TryGetValue((System.IntPtr)self, out (int setup, int trigger) f) ? (CMDIChildWnd*)f.trigger : null;
    }

    internal static void CsmInstrument_AddModule(CsmInstrument* self, CsmModule* module)
    {
        lock (s_instrumentModules)
        {
            if (!s_instrumentModules.TryGetValue((System.IntPtr)self, out System.Collections.Generic.List<System.IntPtr> list))
                s_instrumentModules[(System.IntPtr)self] = list = new System.Collections.Generic.List<System.IntPtr>();
            list.Add((System.IntPtr)module);
        }
    }

    internal static int CsmInstrument_GetModuleCount(CsmInstrument* self)
    {
        lock (s_instrumentModules)
            return s_instrumentModules.TryGetValue((System.IntPtr)self, out System.Collections.Generic.List<System.IntPtr> list) ? list.Count : 0;
    }

    internal static CsmModule* CsmInstrument_GetModuleAt(CsmInstrument* self, int index)
    {
        lock (s_instrumentModules)
        {
            if (!s_instrumentModules.TryGetValue((System.IntPtr)self, out System.Collections.Generic.List<System.IntPtr> list) || index < 0 || index >= list.Count)
                return null;
            return (CsmModule*)list[index];
        }
    }
}
