// Stands in for the native host application: its CnetvPlugInFrame window class.
using System.Runtime.InteropServices;

/// <summary>The CWnd part (+32 the window handle); 604 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 604)]
public unsafe struct CnetvPlugInFrame
{
    [FieldOffset(0)] internal CWnd m_wnd;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: the object names its run-time class; it has no window until it is created.</summary>
    internal static CnetvPlugInFrame* eey(CnetvPlugInFrame* self)
    {
        return ConstructCObject(self, "CnetvPlugInFrame", 604u);
    }
}
