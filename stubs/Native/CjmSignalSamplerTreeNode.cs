// Stands in for the native host application: a node of the LA signal sampler's channel tree.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +0 the tracked vector of the child nodes (so a node may be read as its vector; the vector's
/// header holds the node's text as its string and the node's state bits as its value: 4 selected,
/// 8 focused, 16 checked); +40 the node's ID; +56 the object the node stands for and +60 its kind
/// (KindChannelCell: a CjmChannelGridCell, KindGroupCard: a CjmGroupCard, 0: none).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public unsafe struct CjmSignalSamplerTreeNode
{
    [FieldOffset(0)] internal TpiTrackVectorCell m_children;
    [FieldOffset(40)] internal _GUID m_id;
    [FieldOffset(56)] internal int m_pObject;
    [FieldOffset(60)] internal int m_nObjectKind;

    internal const int KindChannelCell = 1;
    internal const int KindGroupCard = 2;

    internal const int StateSelected = 4;
    internal const int StateFocused = 8;
    internal const int StateChecked = 16;

    public _GUID* GetID_ptr()
    {
        fixed (_GUID* p = &m_id)
            return p;
    }
}
