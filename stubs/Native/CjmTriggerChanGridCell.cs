// Stands in for the native host application: a trigger channel cell of the channel grid (a CjmChannelGridCell).
using System;
using System.Runtime.InteropServices;

/// <summary>A CjmChannelGridCell seen as a trigger channel cell: +24 its ID.</summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public unsafe struct CjmTriggerChanGridCell
{
    [FieldOffset(24)] public _GUID m_id;

    /// <summary>The channel of the cell, known by its ID.</summary>
    public CjmTriggerChannel* m_pChannel
    {
        get
        {
            fixed (_GUID* p = &m_id)
                return (CjmTriggerChannel*)p;
        }
    }
}
