using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// This is a helper class that allows native window handles to be
/// referenced in managed code as if they are being supplied by a Win32
/// and IWin32WindowInterface. An increasing number of UI operations are
/// being managed such as tooltips.
/// </summary>
namespace Microsoft.VisualC.MFC
{
    /// <summary>
    /// The C++ HWND will be cast to and CWin32Window will be
    /// handed out.
    /// </summary>
    [ComVisible(false)]
    public class CWin32Window : System.Windows.Forms.IWin32Window
    {
        #region Data Members

        /// <summary>
        /// The handle is not owned. It is never closed here and must outlive this wrapper.
        /// </summary>
        private unsafe HWND__*    m_hWnd;     // The raw HWND (it's actually a literal int in the native app world.

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// CWin32Window constructor
        /// </summary>
        public unsafe CWin32Window(HWND__* hWnd)
        {
            m_hWnd = hWnd;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// CWin32Window properties
        /// </summary>
        public virtual unsafe System.IntPtr Handle
        {
            get
            { 
                // Returns the native handle value unchanged, so it is only as valid as the native
                // window it came from.
                return (IntPtr)(void*) m_hWnd;
            }
        }

        #endregion Properties
    }
}
