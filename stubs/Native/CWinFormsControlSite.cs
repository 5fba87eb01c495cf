// Stands in for the native host application: MFC's site of a WinForms control hosted in a native window.
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.VisualC.MFC
{
    /// <summary>+0 the GCHandle of the hosted control.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    public unsafe struct CWinFormsControlSite
    {
        [FieldOffset(0)] internal int m_control;
    }
}

internal unsafe partial class Module1
{
    /// <summary>Hosts the control at the site, as the native window does when it creates it.</summary>
    internal static Microsoft.VisualC.MFC.CWinFormsControlSite* ConstructCWinFormsControlSite(Microsoft.VisualC.MFC.CWinFormsControlSite* _this, Control control)
    {
        _this->m_control = (int)GCHandle.ToIntPtr(GCHandle.Alloc(control));
        return _this;
    }

    internal static void DestructCWinFormsControlSite(Microsoft.VisualC.MFC.CWinFormsControlSite* _this)
    {
        if (_this->m_control != 0)
        {
            GCHandle.FromIntPtr((System.IntPtr)_this->m_control).Free();
            _this->m_control = 0;
        }
    }

    /// <summary>CWinFormsControlSite::GetControl: the hosted control, or null before one is hosted.</summary>
    internal static Control dky(Microsoft.VisualC.MFC.CWinFormsControlSite* site)
    {
        if (site->m_control == 0)
            return null;
        return (Control)GCHandle.FromIntPtr((System.IntPtr)site->m_control).Target;
    }
}
