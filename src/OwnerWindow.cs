using System;
using System.Windows.Forms;
 
/// <summary>
/// class to create IWin32Window from a handle.
/// </summary>
class OwnerWindow : IWin32Window
{
    IntPtr m_hwnd;
    
    public OwnerWindow(IntPtr handle)
    {
        m_hwnd = handle;
    }

    public IntPtr Handle
    {
        get { return m_hwnd; }
    }
}
