// Stands in for the native host application: the application's theme colour table, read by TlaColors.
internal enum CapAppColor
{
    Background,
    AppToolbar,
    AppDockingArea,
    ChildToolbar,
    ChildDockingArea,
    UnselectedHeader,
    SelectedHeader,
    ExpandedHeader,
    UnselectedTab,
    SelectedTab,
    HeaderBackground,
    HeaderShadow,
    HeaderBorder,
    SelectedText,
    UnselectedText,
    Count,
}

internal unsafe partial class Module1
{
    // One Windows COLORREF (0x00BBGGRR) per theme colour, as the host's theme sets them.
    static readonly uint[] s_appColors = new uint[(int)CapAppColor.Count];

    internal static void CapAppColors_Set(CapAppColor color, uint colorRef)
    {
        s_appColors[(int)color] = colorRef;
    }

    internal static uint fpx() { return s_appColors[(int)CapAppColor.Background]; }
    internal static uint fpw() { return s_appColors[(int)CapAppColor.AppToolbar]; }
    internal static uint fpv() { return s_appColors[(int)CapAppColor.AppDockingArea]; }
    internal static uint fpu() { return s_appColors[(int)CapAppColor.ChildToolbar]; }
    internal static uint fpt() { return s_appColors[(int)CapAppColor.ChildDockingArea]; }
    internal static uint fps() { return s_appColors[(int)CapAppColor.UnselectedHeader]; }
    internal static uint fpr() { return s_appColors[(int)CapAppColor.SelectedHeader]; }
    internal static uint fpq() { return s_appColors[(int)CapAppColor.ExpandedHeader]; }
    internal static uint fpp() { return s_appColors[(int)CapAppColor.UnselectedTab]; }
    internal static uint fpo() { return s_appColors[(int)CapAppColor.SelectedTab]; }
    internal static uint fpn() { return s_appColors[(int)CapAppColor.HeaderBackground]; }
    internal static uint fpm() { return s_appColors[(int)CapAppColor.HeaderShadow]; }
    internal static uint fpl() { return s_appColors[(int)CapAppColor.HeaderBorder]; }
    internal static uint fpk() { return s_appColors[(int)CapAppColor.SelectedText]; }
    internal static uint fpj() { return s_appColors[(int)CapAppColor.UnselectedText]; }
}
