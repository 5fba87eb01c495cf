// Stands in for the native host application: the flags word of an array cell, read bit by bit.
using System;
using System.Runtime.InteropServices;

/// <summary>The flags of an array cell: changedArray is set when the array was rebuilt as a whole.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct CafcArrayBitFlags
{
    internal uint m_nFlags;

    public uint changedArray
    {
        get { return (m_nFlags & (uint)CafcArrayCell.Flags.AFC_ARY_RESET) != 0 ? 1u : 0u; }
    }
}
