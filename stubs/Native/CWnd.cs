// Stands in for the native host application: MFC's CWnd, CMenu and dialog plumbing over the stand-in windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>MFC's CWnd: +32 the window handle.</summary>
[StructLayout(LayoutKind.Explicit, Size = 84)]
public unsafe struct CWnd
{
    [FieldOffset(32)] internal int m_hWnd;
}

/// <summary>MFC's CMenu: +4 the menu handle.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CMenu
{
    [FieldOffset(4)] internal int m_hMenu;
}

/// <summary>A menu handle; the stand-in's menus are kept by handle in User32.cs.</summary>
public unsafe struct HMENU__
{
}

internal unsafe partial class Module1
{
    const int IDOK = 1;
    const uint WM_SYSCOMMAND = 0x112;

    // The child window objects GetDlgItem hands out, by parent handle and control id.
    static readonly Dictionary<(int, int), IntPtr> s_dialogItems = new Dictionary<(int, int), IntPtr>();
    // The CMenu objects for menu handles (CMenu::FromHandle).
    static readonly Dictionary<int, IntPtr> s_menuObjects = new Dictionary<int, IntPtr>();
    // The result each dialog was ended with.
    static readonly Dictionary<int, int> s_dialogResults = new Dictionary<int, int>();

    /// <summary>The window's handle; a window object without one is given one.</summary>
    internal static int CWnd_GetSafeHandle(CWnd* wnd)
    {
        if (wnd->m_hWnd == 0)
        {
            wnd->m_hWnd = (int)CreateStandInWindow(0, 0);
            StandInWindowOf(wnd->m_hWnd).Object = (int)wnd;
        }
        return wnd->m_hWnd;
    }

    /// <summary>CWnd::GetDlgItem: the child window with the control id, the same object on each call.</summary>
    internal static CWnd* fhz(CWnd* self, int nID)
    {
        int parent = CWnd_GetSafeHandle(self);
        lock (s_dialogItems)
        {
            if (!s_dialogItems.TryGetValue((parent, nID), out IntPtr p))
            {
                CWnd* child = NativeNew<CWnd>();
                child->m_hWnd = (int)CreateStandInWindow(parent, nID);
                s_dialogItems[(parent, nID)] = p = (IntPtr)child;
            }
            return (CWnd*)p;
        }
    }

    /// <summary>The window object whose window is the parent of this one's (CWnd::GetParent).</summary>
    internal static CWnd* CWnd_GetParentWnd(CWnd* self)
    {
        if (self->m_hWnd == 0)
            return null;
        int parent = StandInWindowOf(self->m_hWnd).Parent;
        return parent == 0 ? null : (CWnd*)StandInWindowOf(parent).Object;
    }

    /// <summary>Places the child window object in the parent one, as creating it in the parent does.</summary>
    internal static void CWnd_SetParentWnd(CWnd* child, CWnd* parent)
    {
        SetParent((HWND__*)CWnd_GetSafeHandle(child), (HWND__*)CWnd_GetSafeHandle(parent));
    }

    /// <summary>CWnd::EnableWindow.</summary>
    internal static int foh(CWnd* self, int bEnable)
    {
        return EnableWindow(CWnd_GetSafeHandle(self), bEnable);
    }

    /// <summary>DDX_Control: subclasses the dialog's control with the id into the window object once.</summary>
    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        CWnd* dialog = (CWnd*)(*(int*)((nint)pDX + 4));
        if (rControl->m_hWnd == 0)
            rControl->m_hWnd = fhz(dialog, nIDC)->m_hWnd;
    }

    /// <summary>The shared dialog's DoDataExchange: binds the dialog the exchange runs on.</summary>
    internal static void fhv(CcdSharedDialog* self, CDataExchange* pDX)
    {
        *(int*)((nint)pDX + 4) = (int)self;
        CWnd_GetSafeHandle((CWnd*)self);
    }

    /// <summary>CWnd::UpdateData(TRUE): the controls' data is saved; the exchange direction is recorded.</summary>
    internal static int fhr(CWnd* self)
    {
        CDataExchange* pDX = (CDataExchange*)@new(8);
        *(int*)pDX = 1;
        fhv((CcdSharedDialog*)self, pDX);
        return 1;
    }

    /// <summary>CDialog::OnOK: ends the dialog with IDOK.</summary>
    internal static void foe(CDialog* self)
    {
        int hwnd = CWnd_GetSafeHandle((CWnd*)self);
        lock (s_dialogResults)
            s_dialogResults[hwnd] = IDOK;
    }

    internal static int CDialog_GetResult(CDialog* self)
    {
        lock (s_dialogResults)
            return s_dialogResults.TryGetValue(((CWnd*)self)->m_hWnd, out int result) ? result : 0;
    }

    /// <summary>CWnd::UnsubclassWindow: the object lets go of its window.</summary>
    internal static HWND__* CWnd_WinUnsubclass(CWnd* self)
    {
        int hwnd = self->m_hWnd;
        self->m_hWnd = 0;
        return (HWND__*)hwnd;
    }

    /// <summary>CMenu::FromHandle: the same menu object for a handle on each call.</summary>
    internal static CMenu* fsu(HMENU__* hMenu)
    {
        if (hMenu == null)
            return null;
        lock (s_menuObjects)
        {
            if (!s_menuObjects.TryGetValue((int)hMenu, out IntPtr p))
            {
                CMenu* menu = NativeNew<CMenu>();
                menu->m_hMenu = (int)hMenu;
                s_menuObjects[(int)hMenu] = p = (IntPtr)menu;
            }
            return (CMenu*)p;
        }
    }

    /// <summary>CMDIChildWnd::PreCreateWindow: the frame takes the create parameters as given.</summary>
    internal static int fsr(CMDIChildWnd* self, tagCREATESTRUCTA* cs)
    {
        return cs != null ? 1 : 0;
    }

    /// <summary>CMDIChildWnd's close handler: the frame's window goes away.</summary>
    internal static int fsf(CMDIChildWnd* self)
    {
        if (((CWnd*)self)->m_hWnd == 0)
            return 0;
        CWndDelete((CWnd*)self);
        return 1;
    }

    /// <summary>CFrameWnd::OnSysCommand: the default handling of a system command on the frame's window.</summary>
    internal static void fsp(CcvFrame* self, uint nID, int lParam)
    {
        SendMessageA(CWnd_GetSafeHandle((CWnd*)self), WM_SYSCOMMAND, nID, lParam);
    }

    /// <summary>CWnd::PreSubclassWindow with the view's style bits: the style is kept on its window.</summary>
    internal static void PreSubclassWindow(CnetvLASetupView* self, uint style)
    {
        SetWindowLongA((HWND__*)CWnd_GetSafeHandle((CWnd*)self), -16, (int)style);
    }
    /// <summary>The window object's deleting destructor: its window goes away with it.</summary>
    internal static void CWndDelete(CWnd* self)
    {
        if (self->m_hWnd != 0)
        {
            lock (s_windows)
                s_windows.Remove(self->m_hWnd);
            self->m_hWnd = 0;
        }
    }

    internal static int CWnd_EnableWindow(CWnd* self, int bEnable)
    {
        return foh(self, bEnable);
    }

    internal static CWnd* CnetdWindow_GetDlgItem(CWnd* self, int nID)
    {
        return fhz(self, nID);
    }

    internal static void CDialog_OnOK(CDialog* self)
    {
        foe(self);
    }

    internal static void CcdSharedDialog_DoDataExchange(CcdSharedDialog* self, CDataExchange* pDX)
    {
        fhv(self, pDX);
    }

    /// <summary>The plug-in dialog hands its system command to the AFC dialog's handler: recorded on its window, with the flag as wParam.</summary>
    internal static void CcfSysWindowPlugInDlgCallAfcOnSysCommand(CnetvSysWindowPlugInDlg* self, bool flag)
    {
        SendMessageA(CWnd_GetSafeHandle((CWnd*)self), WM_SYSCOMMAND, flag ? 1u : 0u, 0);
    }
}
