// Stands in for the native host application: its CnetvLASetupFrame window class.
using System.Runtime.InteropServices;

/// <summary>The CWnd part (+32 the window handle); 616 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 616)]
public unsafe struct CnetvLASetupFrame
{
    [FieldOffset(0)] internal CWnd m_wnd;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: the object names its run-time class; it has no window until it is created.</summary>
    internal static CnetvLASetupFrame* CnetvLASetupFrame_CnetvLASetupFrame(CnetvLASetupFrame* self)
    {
        return ConstructCObject(self, "CnetvLASetupFrame", 616u);
    }
}
