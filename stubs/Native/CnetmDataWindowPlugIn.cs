// Stands in for the native host application: the native half of a data-window plug-in.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size = 384)]
public unsafe struct CnetmDataWindowPlugIn
{
    internal const int Kind = 0x4457;   // the runtime class the constructor stamps into the cell header

    [FieldOffset(0)] internal CnetmPlugIn m_plugIn;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: makes the memory at p a data-window plug-in cell and returns it.</summary>
    internal static CnetmDataWindowPlugIn* InitDataWindowPlugIn(CnetmDataWindowPlugIn* p)
    {
        p->m_plugIn.m_proxyCell.m_header.m_kind = CnetmDataWindowPlugIn.Kind;
        return p;
    }
}
