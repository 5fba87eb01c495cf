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

    // The compare data's fields the dialog edits.
    internal const int CM_CMP_START_SAMPLE = 1;
    internal const int CM_CMP_COUNT = 2;
    internal const int CM_CMP_ALI_START_OFFSET = 3;
    internal const int CM_CMP_COMPARE_POINT = 4;
    internal const int CM_CMP_ALIGNMENT = 5;

    // The edit controls of the three numeric fields, in the order of the fields above.
    static readonly (int control, int field)[] s_compareSetupEdits =
    {
        (5125, CM_CMP_START_SAMPLE),
        (5129, CM_CMP_COUNT),
        (5133, CM_CMP_ALI_START_OFFSET),
    };

    /// <summary>Binds the dialog to the compare data (a composite cell) it edits; kept at +760.</summary>
    internal static void CnetvLACompareSetup_Attach(CnetvLACompareSetup* self, CafcCompositeCell* compareData)
    {
        *(int*)((nint)self + 760) = (int)compareData;
    }

    static CafcCompositeCell* CnetvLACompareSetup_Data(CnetvLACompareSetup* self)
    {
        return (CafcCompositeCell*)(*(int*)((nint)self + 760));
    }

    /// <summary>The alignment combo (+500) into the compare data; with bSaveFirst the dialog data is collected first.</summary>
    internal static void elp(CnetvLACompareSetup* self, int bSaveFirst)
    {
        if (bSaveFirst != 0)
            fhr((CWnd*)self);
        flp(CnetvLACompareSetup_Data(self), CM_CMP_ALIGNMENT, SendMessageA(*(int*)((nint)self + 500), CB_GETCURSEL, 0u, 0));
    }

    /// <summary>The compare-point combo into the compare data; with bSaveFirst the dialog data is collected first.</summary>
    internal static void elr(CnetvLACompareSetup* self, int bSaveFirst)
    {
        if (bSaveFirst != 0)
            fhr((CWnd*)self);
        flp(CnetvLACompareSetup_Data(self), CM_CMP_COMPARE_POINT, (int)eli(self));
    }

    /// <summary>Shows the compare data: the numeric fields in their edits, then the controls enabled to match.</summary>
    internal static void els(CnetvLACompareSetup* self)
    {
        CafcCompositeCell* data = CnetvLACompareSetup_Data(self);
        foreach ((int control, int field) in s_compareSetupEdits)
            SetWindowTextA(fhz((CWnd*)self, control)->m_hWnd, fdp(data, field).ToString());
        elq(self);
    }

    /// <summary>Applies the dialog: the three edits and both combos into the compare data.</summary>
    internal static void elt(CnetvLACompareSetup* self)
    {
        foreach ((int control, int field) in s_compareSetupEdits)
            emm(self, control, field);
        elp(self, 0);
        elr(self, 0);
    }

    /// <summary>A spin of the edit's buddy: the field moves by delta, and the edit shows it.</summary>
    internal static void eml(CnetvLACompareSetup* self, int nControl, int nField, int delta)
    {
        CafcCompositeCell* data = CnetvLACompareSetup_Data(self);
        flp(data, nField, fdp(data, nField) + delta);
        SetWindowTextA(fhz((CWnd*)self, nControl)->m_hWnd, fdp(data, nField).ToString());
    }

    /// <summary>The edit's text into the field; text that is not a number leaves the field as it was.</summary>
    internal static void emm(CnetvLACompareSetup* self, int nControl, int nField)
    {
        if (int.TryParse(GetWindowTextA(fhz((CWnd*)self, nControl)->m_hWnd), out int value))
            flp(CnetvLACompareSetup_Data(self), nField, value);
    }
}
