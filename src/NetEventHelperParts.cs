using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Keeps the native frame that shows a plug-in form in step with the form: activation, title,
/// size, visibility, z-order and window state go to the frame of the view.
/// </summary>
internal partial class NetEventHelper
{
    public Form Form
    {
        get { return m_form; }
    }

    /// <summary>The window handle of the frame around the view; 0 while there is no view.</summary>
    protected unsafe HWND__* FrameWindow()
    {
        CView* view = View;
        if (view == null)
        {
            return null;
        }
        int viewWnd = Module1.CWnd_GetSafeHandle((CWnd*)view);
        if (viewWnd == 0)
        {
            return null;
        }
        return Module1.GetParent((HWND__*)viewWnd);
    }

    /// <summary>The frame becomes the active MDI child (WM_MDIACTIVATE to the MDI client).</summary>
    public unsafe void OnFormActivated(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            HWND__* mdiClient = Module1.GetParent(frame);
            Module1.SendMessageA(mdiClient != null ? mdiClient : frame, WM_MDIACTIVATE, (uint)frame, 0);
        }
    }

    /// <summary>A form that closes takes its frame along: the frame is asked to close.</summary>
    public unsafe void OnFormClosing(object sender, CancelEventArgs e)
    {
        if (e != null && e.Cancel)
        {
            return;
        }
        HWND__* frame = FrameWindow();
        if (frame != null && m_autoDeleteDocument)
        {
            Module1.PostMessageA((int)frame, WM_CLOSE, 0, 0);
        }
    }

    public unsafe void OnFormSizeChanged(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            Module1.SetWindowPos(frame, null, 0, 0, m_form.Width, m_form.Height,
                Module1.SWP_NOMOVE | Module1.SWP_NOZORDER | Module1.SWP_NOACTIVATE);
        }
    }

    /// <summary>The frame's title follows the form's text.</summary>
    public unsafe void OnTextChanged(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            Module1.SetWindowTextA((int)frame, m_form.Text);
        }
    }

    public unsafe void OnFormBringToFrontCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.BringWindowToTop(frame);
        }
    }

    public unsafe void OnFormShowCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.ShowWindow(frame, Module1.SW_SHOW);
        }
    }

    public unsafe void OnFormSendToBackCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.SetWindowPos(frame, Module1.HWND_BOTTOM, 0, 0, 0, 0,
                Module1.SWP_NOMOVE | Module1.SWP_NOSIZE | Module1.SWP_NOACTIVATE);
        }
    }

    public unsafe void OnFormHideCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.ShowWindow(frame, Module1.SW_HIDE);
        }
    }

    /// <summary>The frame is minimized, maximized or restored as the form is.</summary>
    public unsafe void OnFormWindowStateSet(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            int nCmdShow;
            switch (m_form.WindowState)
            {
                case FormWindowState.Minimized:
                    nCmdShow = Module1.SW_SHOWMINIMIZED;
                    break;
                case FormWindowState.Maximized:
                    nCmdShow = Module1.SW_SHOWMAXIMIZED;
                    break;
                default:
                    nCmdShow = Module1.SW_RESTORE;
                    break;
            }
            Module1.ShowWindow(frame, nCmdShow);
        }
    }

    /// <summary>Stops following the form and lets go of it and of the view.</summary>
    public unsafe void CleanUp()
    {
        UnsubscribeFromEvents();
        m_form = null;
        m_view = null;
    }

    const uint WM_CLOSE = 0x0010;
    const uint WM_MDIACTIVATE = 0x0222;
}
