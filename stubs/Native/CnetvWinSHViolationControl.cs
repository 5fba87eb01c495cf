// Stands in for the native host application: the native half of the setup/hold violation control.
using System.Runtime.InteropServices;

/// <summary>+88 the dialog the control lives in (set by SetControlLink), +92 the LA instrument.</summary>
[StructLayout(LayoutKind.Explicit, Size = 96)]
public unsafe struct CnetvWinSHViolationControl
{
    [FieldOffset(88)] internal int m_pDialog;
    [FieldOffset(92)] internal int m_pInstrument;
}

internal unsafe partial class Module1
{
    /// <summary>The Close button: the dialog holding the control is ended.</summary>
    internal static void eyh(CnetvWinSHViolationControl* self)
    {
        if (self->m_pDialog != 0)
            foe((CDialog*)self->m_pDialog);
    }

    /// <summary>CWinFormsControl::CreateManagedControl: hosts the control in the parent window, in the given rectangle.</summary>
    internal static void CWinFormsControl_CreateManagedControl(Microsoft.VisualC.MFC.ml* self, System.Windows.Forms.Control control, CRect* rect, CWnd* parent)
    {
        ConstructCWinFormsControlSite((Microsoft.VisualC.MFC.CWinFormsControlSite*)self, control);
        control.SetBounds(rect->left, rect->top, rect->Width(), rect->Height());
    }

    /// <summary>The site's size: a ml holds one CWinFormsControlSite.</summary>
    internal static Microsoft.VisualC.MFC.ml* NewCWinFormsControl()
    {
        return (Microsoft.VisualC.MFC.ml*)@new((uint)sizeof(Microsoft.VisualC.MFC.CWinFormsControlSite));
    }
}
