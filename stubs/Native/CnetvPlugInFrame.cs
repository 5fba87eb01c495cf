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

    /// <summary>
    /// The host shows the form of a plug-in that has one (dgj) in a new plug-in frame: the frame is
    /// made (eeo) with the menu bar the host made for it (kept at +600), given the form (efb) and
    /// created, which hands it the form's menu (efc).
    /// </summary>
    internal static CnetvPlugInFrame* CnetvPlugInFrame_Open(CnetmPlugIn* plugIn, CMenu* menuBar)
    {
        if (!dgj(plugIn))
            return null;
        CnetvPlugInFrame* frame = (CnetvPlugInFrame*)eeo();
        *(int*)((byte*)frame + 600) = (int)menuBar;
        efb(frame, plugIn);
        CWnd_GetSafeHandle((CWnd*)frame);
        efc(frame);
        return frame;
    }

    /// <summary>
    /// The frame's WM_COMMAND: a command id of the plug-in's menus (55001-55100) goes to efp.
    /// Returns 1 when the frame took the command, 0 for the default handling.
    /// </summary>
    internal static int CnetvPlugInFrame_OnCommand(CnetvPlugInFrame* self, uint wParam, int lParam)
    {
        uint nID = wParam & 0xFFFFu;
        if (nID < 55001u || nID > 55100u)
            return 0;
        efp(self, nID);
        return 1;
    }
}
