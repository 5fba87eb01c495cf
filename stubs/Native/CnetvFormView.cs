// Stands in for the native host application: its CnetvFormView window class.
using System.Runtime.InteropServices;

/// <summary>The CWnd part (+32 the window handle); 176 bytes, as the host allocates it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 176)]
public unsafe struct CnetvFormView
{
    [FieldOffset(0)] internal CWnd m_wnd;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: the object names its run-time class; it has no window until it is created.</summary>
    internal static CnetvFormView* ebp(CnetvFormView* self)
    {
        return ConstructCObject(self, "CnetvFormView", 176u);
    }

    /// <summary>
    /// The form the view shows: the one its frame hosts (the frame keeps it at +336, see Module1.ebc).
    /// </summary>
    internal static System.Windows.Forms.Form ebn(CnetvFormView* self)
    {
        CWnd* frame = CWnd_GetParentWnd((CWnd*)self);
        return frame != null ? ebc((CnetvFormFrame*)frame) : null;
    }
}
