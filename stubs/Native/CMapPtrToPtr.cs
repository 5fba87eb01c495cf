// Stands in for the native host application: MFC's CMapPtrToPtr.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>+4 the slot of the map's table in the stand-in.</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public unsafe struct CMapPtrToPtr
{
    [FieldOffset(4)] internal int m_tableSlot;
}

internal unsafe partial class Module1
{
    // Each map's keys and the native slot holding each key's value.
    static readonly List<Dictionary<IntPtr, IntPtr>> s_ptrMaps = new List<Dictionary<IntPtr, IntPtr>> { null };

    /// <summary>CMapPtrToPtr::operator[]: the slot of the key's value, made (holding null) for a new key.</summary>
    internal static void** gbf(CMapPtrToPtr* self, void* key)
    {
        lock (s_ptrMaps)
        {
            if (self->m_tableSlot == 0)
            {
                s_ptrMaps.Add(new Dictionary<IntPtr, IntPtr>());
                self->m_tableSlot = s_ptrMaps.Count - 1;
            }
            Dictionary<IntPtr, IntPtr> table = s_ptrMaps[self->m_tableSlot];
            if (!table.TryGetValue((IntPtr)key, out IntPtr slot))
                table[(IntPtr)key] = slot = (IntPtr)@new(4);
            return (void**)slot;
        }
    }
}
