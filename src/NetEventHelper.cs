/*
 * Mirrors a WinForms form onto the native frame around a view. The constructor attaches handlers
 * to the form's activation, closing, size and title events, and for a TlaForm also to its
 * activate, show, hide, z-order and window-state calls. UnsubscribeFromEvents detaches the same
 * set. Closing or disposing the form, and Dispose, all end in CleanUp, which unsubscribes and
 * drops the form and view.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer.NetSystem;

internal partial class NetEventHelper : IDisposable
{
    protected unsafe CView* m_view;

    protected Form m_form;

    /// <summary>
    /// When true, a closing form posts WM_CLOSE to its frame; NetEventSetupHelper turns it off.
    /// </summary>
    protected bool m_autoDeleteDocument;

    public unsafe NetEventHelper(CView* view, Form form)
    {
        m_view = view;
        m_form = form;
        m_autoDeleteDocument = true;
        if (m_form != null)
        {
            m_form.Activated += OnFormActivated;
            m_form.Closing += OnFormClosing;
            m_form.Closed += OnFormClosed;
            // Disposed also goes to the close handler, so a form disposed without closing still
            // releases the helper.
            m_form.Disposed += OnFormClosed;
            m_form.SizeChanged += OnFormSizeChanged;
            m_form.TextChanged += OnTextChanged;
        }
        TlaForm tlaForm = m_form as TlaForm;
        if (tlaForm != null)
        {
            tlaForm.ActivateCalled += OnFormActivated;
            tlaForm.BringToFrontCalled += OnFormBringToFrontCalled;
            tlaForm.ShowCalled += OnFormShowCalled;
            tlaForm.SendToBackCalled += OnFormSendToBackCalled;
            tlaForm.HideCalled += OnFormHideCalled;
            tlaForm.WindowStateSet += OnFormWindowStateSet;
        }
    }

    private void ReleaseResources()
    {
        CleanUp();
    }

    /// <summary>
    /// Virtual so a subclass can find the view late; FrameWindow reads this property, not the
    /// field.
    /// </summary>
    public virtual unsafe CView* View => m_view;

    public void SetAutoDeleteDocument([MarshalAs(UnmanagedType.U1)] bool autoDeleteDocument)
    {
        m_autoDeleteDocument = autoDeleteDocument;
    }

    public void UnsubscribeFromEvents()
    {
        if (m_form != null)
        {
            m_form.Activated -= OnFormActivated;
            m_form.Closing -= OnFormClosing;
            m_form.Closed -= OnFormClosed;
            m_form.Disposed -= OnFormClosed;
            m_form.SizeChanged -= OnFormSizeChanged;
            m_form.TextChanged -= OnTextChanged;
            TlaForm tlaForm = m_form as TlaForm;
            if (tlaForm != null)
            {
                tlaForm.ActivateCalled -= OnFormActivated;
                tlaForm.BringToFrontCalled -= OnFormBringToFrontCalled;
                tlaForm.ShowCalled -= OnFormShowCalled;
                tlaForm.SendToBackCalled -= OnFormSendToBackCalled;
                tlaForm.HideCalled -= OnFormHideCalled;
                tlaForm.WindowStateSet -= OnFormWindowStateSet;
            }
        }
    }

    public void OnFormClosed(object sender, EventArgs e)
    {
        CleanUp();
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseResources();
        }
    }

    /// <summary>
    /// Repeated calls do no harm: after the first, m_form is null and unsubscribing does nothing.
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
