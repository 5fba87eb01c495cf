// Stands in for the native host application: its CnetvFormFrame window class.

internal unsafe partial class Module1
{
    /// <summary>
    /// The host shows the form of a plug-in that has one (dgj) in a form frame (an MDI child of
    /// 604 bytes, as the plug-in frame) in its MDI client: the frame is given the form (ebb) and a
    /// form view (ebh) as its child. Returns the view.
    /// </summary>
    internal static CnetvFormView* CnetvFormFrame_Open(CnetmPlugIn* plugIn, CWnd* mdiClient)
    {
        if (!dgj(plugIn))
            return null;
        CWnd* frame = (CWnd*)@new(604u);
        CWnd_SetParentWnd(frame, mdiClient);
        ebb((CnetvFormFrame*)frame, plugIn);
        CnetvFormView* view = (CnetvFormView*)ebh();
        CWnd_SetParentWnd((CWnd*)view, frame);
        return view;
    }
}
