// Stands in for the native host application: the system window's plug-in dialogs (CnetvDataSourcePlugInDlg, CnetvDataWindowPlugInDlg).
internal unsafe partial class Module1
{
    /// <summary>
    /// The host opens the dialog of a source or trigger plug-in: the dialog (144 bytes) keeps the
    /// plug-in's cell at +136; once its window is made, its OnInitDialog runs the bridge's init.
    /// </summary>
    internal static CnetvDataSourcePlugInDlg* CnetvDataSourcePlugInDlg_Open(CnetmPlugIn* plugIn)
    {
        CnetvDataSourcePlugInDlg* dlg = (CnetvDataSourcePlugInDlg*)@new(144u);
        *(int*)((byte*)dlg + 136) = (int)plugIn;
        CWnd_GetSafeHandle((CWnd*)dlg);
        CcfDataSourceTriggerPlugInDlgInitDlg(dlg);
        return dlg;
    }

    /// <summary>The dialog of a data window plug-in: as above, with the plug-in's cell at +140.</summary>
    internal static CnetvDataWindowPlugInDlg* CnetvDataWindowPlugInDlg_Open(CnetmPlugIn* plugIn)
    {
        CnetvDataWindowPlugInDlg* dlg = (CnetvDataWindowPlugInDlg*)@new(144u);
        *(int*)((byte*)dlg + 140) = (int)plugIn;
        CWnd_GetSafeHandle((CWnd*)dlg);
        CcfDataWindowPlugInDlgInitDlg(dlg);
        return dlg;
    }
}
