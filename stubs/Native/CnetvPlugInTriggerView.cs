// Stands in for the native host application: its CnetvPlugInTriggerView window class.
using System.Runtime.InteropServices;

/// <summary>The CWnd part (+32 the window handle); 184 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 184)]
public unsafe struct CnetvPlugInTriggerView
{
    [FieldOffset(0)] internal CWnd m_wnd;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: the object names its run-time class; it has no window until it is created.</summary>
    internal static CnetvPlugInTriggerView* egv(CnetvPlugInTriggerView* self)
    {
        return ConstructCObject(self, "CnetvPlugInTriggerView", 184u);
    }
}
