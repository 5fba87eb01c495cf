// Stands in for the native host application: its CnetvPlugInSetupView window class.
using System.Runtime.InteropServices;

/// <summary>The CWnd part (+32 the window handle); 184 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 184)]
public unsafe struct CnetvPlugInSetupView
{
    [FieldOffset(0)] internal CWnd m_wnd;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: the object names its run-time class; it has no window until it is created.</summary>
    internal static CnetvPlugInSetupView* egl(CnetvPlugInSetupView* self)
    {
        return ConstructCObject(self, "CnetvPlugInSetupView", 184u);
    }
}
