// Stands in for the native host application: the AFC undo context, a named pair of undo and redo stacks of cell edits.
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
    /// <summary>One undoable edit: the cell and its values before and after.</summary>
    sealed class UndoEdit
    {
        internal string Name;
        internal IntPtr Cell;
        internal long Before;
        internal long After;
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
        lock (s_undoStacks)
        {
            UndoStacks stacks = s_undoStacks[context->m_slot];
            stacks.Undo.Add(new UndoEdit { Name = name, Cell = (IntPtr)cell, Before = cell->m_value, After = value });
            stacks.Redo.Clear();
        }
        CafcCell_SetValue(cell, value);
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

    /// <summary>Takes back the newest count edits (fewer if the stack is shorter).</summary>
    internal static void CafcUndoContext_Undo(CafcUndoContext* context, int count)
    {
        UndoRedoSteps(context, count, false);
    }

    /// <summary>Applies again the newest count undone edits.</summary>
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
            CafcCell_SetValue((CafcCell*)edit.Cell, redo ? edit.After : edit.Before);
            CafcCell_NotifyWatchers(&context->m_notifier, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
        }
    }
}
