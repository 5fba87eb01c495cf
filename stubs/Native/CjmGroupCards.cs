// Stands in for the native host application: the trigger group cards, an array cell that says how it changed.
using System;
using System.Runtime.InteropServices;

/// <summary>A CafcArrayCell of CjmTriggerGroupCard; +24 the array's flags.</summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public unsafe struct CjmGroupCards
{
    [FieldOffset(0)] internal CafcArrayCell m_array;
    [FieldOffset(24)] internal uint m_nFlags;

    public uint Count()
    {
        return (uint)m_array.GetSize();
    }

    public void* GetAt(int nIndex)
    {
        return m_array.GetAt(nIndex);
    }

    /// <summary>JmModifiedEverything when the array was rebuilt as a whole.</summary>
    public JmModified GetModifiedBitFlags()
    {
        return (m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0 ? JmModified.JmModifiedEverything : 0;
    }
}
