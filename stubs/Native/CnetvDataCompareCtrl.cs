// Stands in for the native host application: the native data-compare control that owns a hosted DataCompareCtrl.
using System.Runtime.InteropServices;

/// <summary>
/// The stand-in keeps what the hosted control tells it: +0 the compare button state, +4 the check
/// box flag as handed over (1 when unchecked), +8 how many times the drop-down menu was asked for.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
public unsafe struct CnetvDataCompareCtrl
{
    [FieldOffset(0)] internal int m_buttonState;
    [FieldOffset(4)] internal int m_checkBoxUnchecked;
    [FieldOffset(8)] internal int m_menuRequests;
}

internal unsafe partial class Module1
{
    /// <summary>OnButtonClick: the compare button went up (0) or down (1).</summary>
    internal static void dml(int pOwner, int buttonState)
    {
        ((CnetvDataCompareCtrl*)pOwner)->m_buttonState = buttonState;
    }

    /// <summary>OnRightButtonClick: the drop-down button asks for the compare menu.</summary>
    internal static void dmm(int pOwner)
    {
        ((CnetvDataCompareCtrl*)pOwner)->m_menuRequests++;
    }

    /// <summary>OnCheckBoxClick: the check box state, 1 when it is unchecked.</summary>
    internal static void dmk(int pOwner, int isUnchecked)
    {
        ((CnetvDataCompareCtrl*)pOwner)->m_checkBoxUnchecked = isUnchecked;
    }
}
