// Stands in for the native host application: the Win32 window and menu calls, recorded on stand-in windows and menus.
using System;
using System.Collections.Generic;

/// <summary>A stand-in window: what the Win32 calls on its handle were asked to set.</summary>
internal sealed class StandInWindow
{
    internal int Parent;
    internal int Object;
    internal string Text = "";
    internal int DialogItemId;
    internal readonly Dictionary<int, int> Longs = new Dictionary<int, int>();
    internal bool Enabled = true;
    internal int ComboSelection = -1;
    internal readonly List<(uint msg, uint wParam, int lParam, bool posted)> Messages = new List<(uint, uint, int, bool)>();
}

/// <summary>A stand-in menu: its items in order.</summary>
internal sealed class StandInMenu
{
    internal readonly List<(uint flags, uint id, int subMenu, string text)> Items = new List<(uint, uint, int, string)>();
}

internal unsafe partial class Module1
{
    const uint CB_GETCURSEL = 0x147;
    const uint CB_SETCURSEL = 0x14E;
    const uint MF_BYPOSITION = 0x400;
    const uint MF_POPUP = 0x10;

    static readonly Dictionary<int, StandInWindow> s_windows = new Dictionary<int, StandInWindow>();
    static readonly Dictionary<int, StandInMenu> s_menus = new Dictionary<int, StandInMenu>();

    /// <summary>A new window handle, unique for the process.</summary>
    internal static HWND__* CreateStandInWindow(int parent, int dialogItemId)
    {
        HWND__* hwnd = (HWND__*)@new(4);
        lock (s_windows)
            s_windows[(int)hwnd] = new StandInWindow { Parent = parent, DialogItemId = dialogItemId };
        return hwnd;
    }

    internal static StandInWindow StandInWindowOf(int hwnd)
    {
        lock (s_windows)
        {
            if (!s_windows.TryGetValue(hwnd, out StandInWindow w))
                s_windows[hwnd] = w = new StandInWindow();
            return w;
        }
    }

    internal static int GetWindowLongA(HWND__* hWnd, int nIndex)
    {
        StandInWindow w = StandInWindowOf((int)hWnd);
        lock (w)
            return w.Longs.TryGetValue(nIndex, out int value) ? value : 0;
    }

    /// <summary>Stores the value and returns the one it replaces.</summary>
    internal static int SetWindowLongA(HWND__* hWnd, int nIndex, int dwNewLong)
    {
        StandInWindow w = StandInWindowOf((int)hWnd);
        lock (w)
        {
            w.Longs.TryGetValue(nIndex, out int old);
            w.Longs[nIndex] = dwNewLong;
            return old;
        }
    }

    /// <summary>Gives the window a new parent and returns the old one.</summary>
    internal static HWND__* SetParent(HWND__* hWndChild, HWND__* hWndNewParent)
    {
        StandInWindow w = StandInWindowOf((int)hWndChild);
        lock (w)
        {
            int old = w.Parent;
            w.Parent = (int)hWndNewParent;
            return (HWND__*)old;
        }
    }

    internal static HWND__* GetParent(HWND__* hWnd)
    {
        StandInWindow w = StandInWindowOf((int)hWnd);
        lock (w)
            return (HWND__*)w.Parent;
    }

    internal static int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam)
    {
        return SendMessageA((int)hWnd, msg, wParam, lParam);
    }

    /// <summary>Records the message; a combo box keeps its selection (CB_SETCURSEL, CB_GETCURSEL).</summary>
    internal static int SendMessageA(int hWnd, uint msg, uint wParam, int lParam)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
        {
            w.Messages.Add((msg, wParam, lParam, false));
            switch (msg)
            {
                case CB_GETCURSEL:
                    return w.ComboSelection;
                case CB_SETCURSEL:
                    w.ComboSelection = (int)wParam;
                    return w.ComboSelection;
            }
            return 0;
        }
    }

    /// <summary>Queues the message on the window; the stand-in records it as posted.</summary>
    internal static int PostMessageA(int hWnd, uint msg, uint wParam, int lParam)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
            w.Messages.Add((msg, wParam, lParam, true));
        return 1;
    }

    internal static void SetWindowTextA(int hWnd, string text)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
            w.Text = text ?? "";
    }

    internal static string GetWindowTextA(int hWnd)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
            return w.Text;
    }

    internal static int EnableWindow(int hWnd, int bEnable)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
        {
            bool wasDisabled = !w.Enabled;
            w.Enabled = bEnable != 0;
            return wasDisabled ? 1 : 0;
        }
    }

    internal static int IsWindowEnabled(int hWnd)
    {
        StandInWindow w = StandInWindowOf(hWnd);
        lock (w)
            return w.Enabled ? 1 : 0;
    }

    #region Menus
    internal static StandInMenu StandInMenuOf(HMENU__* hMenu)
    {
        lock (s_menus)
        {
            if (!s_menus.TryGetValue((int)hMenu, out StandInMenu m))
                s_menus[(int)hMenu] = m = new StandInMenu();
            return m;
        }
    }

    internal static HMENU__* CreatePopupMenu()
    {
        HMENU__* hMenu = (HMENU__*)@new(4);
        lock (s_menus)
            s_menus[(int)hMenu] = new StandInMenu();
        return hMenu;
    }

    /// <summary>Appends an item: with MF_POPUP the id is the submenu's handle.</summary>
    internal static int AppendMenuA(HMENU__* hMenu, uint uFlags, uint uIDNewItem, sbyte* lpNewItem)
    {
        StandInMenu m = StandInMenuOf(hMenu);
        string text = lpNewItem != null ? new string(lpNewItem) : null;
        lock (m)
        {
            if ((uFlags & MF_POPUP) != 0)
                m.Items.Add((uFlags, uint.MaxValue, (int)uIDNewItem, text));
            else
                m.Items.Add((uFlags, uIDNewItem, 0, text));
        }
        return 1;
    }

    internal static int GetMenuItemCount(HMENU__* hMenu)
    {
        if (hMenu == null)
            return -1;
        StandInMenu m = StandInMenuOf(hMenu);
        lock (m)
            return m.Items.Count;
    }

    /// <summary>The item's command id; 0xFFFFFFFF for an item that opens a submenu or a position past the end.</summary>
    internal static uint GetMenuItemID(HMENU__* hMenu, int nPos)
    {
        StandInMenu m = StandInMenuOf(hMenu);
        lock (m)
            return nPos >= 0 && nPos < m.Items.Count ? m.Items[nPos].id : uint.MaxValue;
    }

    internal static HMENU__* GetSubMenu(HMENU__* hMenu, int nPos)
    {
        StandInMenu m = StandInMenuOf(hMenu);
        lock (m)
            return nPos >= 0 && nPos < m.Items.Count ? (HMENU__*)m.Items[nPos].subMenu : null;
    }

    /// <summary>Deletes an item by position (MF_BYPOSITION) or by command id.</summary>
    internal static int DeleteMenu(HMENU__* hMenu, uint uPosition, uint uFlags)
    {
        StandInMenu m = StandInMenuOf(hMenu);
        lock (m)
        {
            int at = (uFlags & MF_BYPOSITION) != 0 ? (int)uPosition : m.Items.FindIndex(i => i.id == uPosition);
            if (at < 0 || at >= m.Items.Count)
                return 0;
            m.Items.RemoveAt(at);
            return 1;
        }
    }
    #endregion
    const int GWL_STYLE = -16;
    const int WS_MINIMIZE = 0x20000000;
    const uint WM_PAINT = 0x000F;

    /// <summary>Whether the window's style has WS_MINIMIZE.</summary>
    internal static int IsIconic(HWND__* hWnd)
    {
        return (GetWindowLongA(hWnd, GWL_STYLE) & WS_MINIMIZE) != 0 ? 1 : 0;
    }

    /// <summary>Marks the window for repainting: a paint is queued on it (wParam the erase flag).</summary>
    internal static int InvalidateRect(HWND__* hWnd, CRect* lpRect, int bErase)
    {
        return PostMessageA((int)hWnd, WM_PAINT, (uint)bErase, (int)lpRect);
    }

    const int WS_VISIBLE = 0x10000000;
    const int WS_MAXIMIZE = 0x01000000;
    const uint WM_SHOWWINDOW = 0x0018;
    const uint WM_WINDOWPOSCHANGED = 0x0047;
    internal const int SW_HIDE = 0;
    internal const int SW_SHOWMINIMIZED = 2;
    internal const int SW_SHOWMAXIMIZED = 3;
    internal const int SW_SHOW = 5;
    internal const int SW_RESTORE = 9;
    internal const uint SWP_NOSIZE = 0x0001;
    internal const uint SWP_NOMOVE = 0x0002;
    internal const uint SWP_NOZORDER = 0x0004;
    internal const uint SWP_NOACTIVATE = 0x0010;
    internal static readonly HWND__* HWND_TOP = (HWND__*)0;
    internal static readonly HWND__* HWND_BOTTOM = (HWND__*)1;

    /// <summary>
    /// Sets the visible, minimized and maximized style bits the command asks for and records a
    /// WM_SHOWWINDOW; returns 1 when the window was visible before.
    /// </summary>
    internal static int ShowWindow(HWND__* hWnd, int nCmdShow)
    {
        int style = GetWindowLongA(hWnd, GWL_STYLE);
        int wasVisible = (style & WS_VISIBLE) != 0 ? 1 : 0;
        int newStyle = style & ~(WS_MINIMIZE | WS_MAXIMIZE);
        if (nCmdShow == SW_HIDE)
            newStyle = style & ~WS_VISIBLE;
        else if (nCmdShow == SW_SHOWMINIMIZED)
            newStyle |= WS_VISIBLE | WS_MINIMIZE;
        else if (nCmdShow == SW_SHOWMAXIMIZED)
            newStyle |= WS_VISIBLE | WS_MAXIMIZE;
        else if (nCmdShow == SW_SHOW)
            newStyle = style | WS_VISIBLE;
        else
            newStyle |= WS_VISIBLE;
        SetWindowLongA(hWnd, GWL_STYLE, newStyle);
        SendMessageA(hWnd, WM_SHOWWINDOW, nCmdShow == SW_HIDE ? 0u : 1u, 0);
        return wasVisible;
    }

    /// <summary>Records the placement asked for as a WM_WINDOWPOSCHANGED (wParam the flags, lParam the window it goes after).</summary>
    internal static int SetWindowPos(HWND__* hWnd, HWND__* hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
    {
        SendMessageA(hWnd, WM_WINDOWPOSCHANGED, uFlags, (int)hWndInsertAfter);
        if ((uFlags & SWP_NOSIZE) == 0)
        {
            StandInWindow w = StandInWindowOf((int)hWnd);
            lock (w)
            {
                w.Longs[WindowWidthSlot] = cx;
                w.Longs[WindowHeightSlot] = cy;
            }
        }
        return 1;
    }

    // Where the stand-in keeps a window's size among its longs (past the Win32 GWL_ indices).
    const int WindowWidthSlot = 0x10000;
    const int WindowHeightSlot = 0x10001;

    internal static int BringWindowToTop(HWND__* hWnd)
    {
        return SetWindowPos(hWnd, HWND_TOP, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
    }
}
