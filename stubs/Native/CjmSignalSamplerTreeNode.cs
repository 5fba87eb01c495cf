// Stands in for the native host application: a node of the LA signal sampler's channel tree.
using System;
using System.Runtime.InteropServices;

/// <summary>+0 the tracked vector of the child nodes (so a node may be read as its vector); +40 the node's ID.</summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public unsafe struct CjmSignalSamplerTreeNode
{
    [FieldOffset(0)] internal TpiTrackVectorCell m_children;
    [FieldOffset(40)] internal _GUID m_id;

    public _GUID* GetID_ptr()
    {
        fixed (_GUID* p = &m_id)
            return p;
    }
}
