// Stands in for the native host application: MFC's frame window and the view it shows.
using System.Runtime.InteropServices;

/// <summary>A CWnd (+32 the window handle); the stand-in keeps +84 the active view.</summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public unsafe struct CFrameWnd
{
    [FieldOffset(0)] internal CWnd m_wnd;
    [FieldOffset(84)] internal int m_pActiveView;
}

internal unsafe partial class Module1
{
    /// <summary>CFrameWnd::GetActiveView.</summary>
    internal static CView* ffk(CFrameWnd* self)
    {
        return self != null ? (CView*)self->m_pActiveView : null;
    }
}
