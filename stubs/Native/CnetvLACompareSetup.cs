// Stands in for the native host application: the LA compare-setup dialog's native handlers.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal unsafe partial class Module1
{
    // Per dialog: whether its compare controls are enabled, as the compare check box last set them.
    static readonly Dictionary<IntPtr, bool> s_compareSetupControlsEnabled = new Dictionary<IntPtr, bool>();

    /// <summary>
    /// OnCompareCheckBoxClick: the dialog reads the hosted compare check box (its site at +844)
    /// and enables or disables its compare controls to match.
    /// </summary>
    internal static void ema(CnetvLACompareSetup* self, object sender, EventArgs e)
    {
        Microsoft.VisualC.MFC.CWinFormsControlSite* site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((nint)self + 844));
        bool enable = ((CheckBox)(site != null ? dky(site) : null)).Checked;
        lock (s_compareSetupControlsEnabled)
            s_compareSetupControlsEnabled[(IntPtr)self] = enable;
    }

    internal static bool CnetvLACompareSetup_ControlsEnabled(CnetvLACompareSetup* self)
    {
        lock (s_compareSetupControlsEnabled)
            return s_compareSetupControlsEnabled.TryGetValue((IntPtr)self, out bool enable) && enable;
    }
}
