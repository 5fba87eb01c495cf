// Stands in for the native host application: the AFC undo context, a named pair of undo and redo stacks of edits.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the notifier cell, changed after each edit, undo or redo; +24 the slot of the context's
/// stacks; +28 the number of users holding the context.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CafcUndoContext
{
    [FieldOffset(0)] internal CafcCell m_notifier;
    [FieldOffset(24)] internal int m_slot;
    [FieldOffset(28)] internal int m_nRefs;
}

internal unsafe partial class Module1
{
    /// <summary>One undo item: its name, how to take it back and how to make it again.</summary>
    sealed class UndoEdit
    {
        internal string Name;
        internal Action Undo;
        internal Action Redo;
    }

    sealed class UndoStacks
    {
        internal string Key;
        // The newest edit last.
        internal List<UndoEdit> Undo = new List<UndoEdit>();
        internal List<UndoEdit> Redo = new List<UndoEdit>();
    }

    static readonly List<UndoStacks> s_undoStacks = new List<UndoStacks> { null };
    static readonly Dictionary<string, IntPtr> s_undoContexts = new Dictionary<string, IntPtr>();

    /// <summary>The context of that name, created on first use; each call adds a user.</summary>
    internal static CafcUndoContext* CafcUndoContext_Get(string key)
    {
        lock (s_undoStacks)
        {
            if (!s_undoContexts.TryGetValue(key, out IntPtr p))
            {
                CafcUndoContext* context = NativeNew<CafcUndoContext>();
                s_undoStacks.Add(new UndoStacks { Key = key });
                context->m_slot = s_undoStacks.Count - 1;
                s_undoContexts[key] = p = (IntPtr)context;
            }
            ((CafcUndoContext*)p)->m_nRefs++;
            return (CafcUndoContext*)p;
        }
    }

    /// <summary>Drops a user; the last one drops the stacks and the name.</summary>
    internal static void CafcUndoContext_Release(CafcUndoContext* context)
    {
        lock (s_undoStacks)
        {
            if (--context->m_nRefs > 0)
                return;
            UndoStacks stacks = s_undoStacks[context->m_slot];
            s_undoContexts.Remove(stacks.Key);
            s_undoStacks[context->m_slot] = new UndoStacks { Key = stacks.Key };
        }
    }

    internal static CafcCell* CafcUndoContext_GetNotifier(CafcUndoContext* context)
    {
        return &context->m_notifier;
    }

    /// <summary>Sets the cell under the context: the edit goes on the undo stack and clears the redo stack.</summary>
    internal static void CafcUndoContext_SetValue(CafcUndoContext* context, string name, CafcCell* cell, long value)
    {
        IntPtr p = (IntPtr)cell;
        long before = cell->m_value;
        CafcCell_SetValue(cell, value);
        CafcUndoContext_AddItem(context, name, () => CafcCell_SetValue((CafcCell*)p, before), () => CafcCell_SetValue((CafcCell*)p, value));
    }

    /// <summary>Puts an item, whose edits are made, on the undo stack; the redo stack is cleared.</summary>
    internal static void CafcUndoContext_AddItem(CafcUndoContext* context, string name, Action undo, Action redo)
    {
        lock (s_undoStacks)
        {
            UndoStacks stacks = s_undoStacks[context->m_slot];
            stacks.Undo.Add(new UndoEdit { Name = name, Undo = undo, Redo = redo });
            stacks.Redo.Clear();
        }
        CafcCell_NotifyWatchers(&context->m_notifier, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Names of the undo (or redo) items, the newest first.</summary>
    internal static string[] CafcUndoContext_GetItemNames(CafcUndoContext* context, bool redo)
    {
        lock (s_undoStacks)
        {
            UndoStacks stacks = s_undoStacks[context->m_slot];
            List<UndoEdit> list = redo ? stacks.Redo : stacks.Undo;
            string[] names = new string[list.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = list[list.Count - 1 - i].Name;
            return names;
        }
    }

    /// <summary>Takes back the newest count items (fewer if the stack is shorter).</summary>
    internal static void CafcUndoContext_Undo(CafcUndoContext* context, int count)
    {
        UndoRedoSteps(context, count, false);
    }

    /// <summary>Makes again the newest count undone items.</summary>
    internal static void CafcUndoContext_Redo(CafcUndoContext* context, int count)
    {
        UndoRedoSteps(context, count, true);
    }

    static void UndoRedoSteps(CafcUndoContext* context, int count, bool redo)
    {
        for (int i = 0; i < count; i++)
        {
            UndoEdit edit;
            lock (s_undoStacks)
            {
                UndoStacks stacks = s_undoStacks[context->m_slot];
                List<UndoEdit> from = redo ? stacks.Redo : stacks.Undo;
                if (from.Count == 0)
                    break;
                edit = from[from.Count - 1];
                from.RemoveAt(from.Count - 1);
                (redo ? stacks.Undo : stacks.Redo).Add(edit);
            }
            (redo ? edit.Redo : edit.Undo)();
            CafcCell_NotifyWatchers(&context->m_notifier, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
        }
    }
}
