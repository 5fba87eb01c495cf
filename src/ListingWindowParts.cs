using System;

internal partial class ListingWindow
{
    /// <summary>
    /// A listing window over the system's view: Export is dispatched to OnExport, which shows the
    /// file being written as the progress caption and has the view write it.
    /// </summary>
    public unsafe ListingWindow(TlaSystem system, CsmDataView* sysDataView)
        : base(system, sysDataView)
    {
        m_argArray = new object[2];
        m_ExportDelegate = new OnExportDelegate(OnExport);
        m_displayUpdateProgressCaption = (ATL.i*)Module1.@new(4);
    }

    /// <summary>
    /// Runs on the main thread. The export arguments are the plug-in's own; the view writes the
    /// listing to the file.
    /// </summary>
    private unsafe void OnExport(string fileName, object args)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentException("A file name is required.", "fileName");
        }
        if (m_displayUpdateProgressCaption != null)
        {
            Module1.CString_Set(m_displayUpdateProgressCaption, fileName);
        }
        Module1.CsmDataView_Export(m_sysDataView, fileName);
    }
}
