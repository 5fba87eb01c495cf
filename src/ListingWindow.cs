internal partial class ListingWindow : DataWindowExtension, Zalrotor.LogicAnalyzer.TpiNet.IListingWindow
{
    protected System.Delegate m_ExportDelegate;
    
    protected object[] m_argArray;
    
    protected unsafe ATL.i* m_displayUpdateProgressCaption;

    private delegate void OnExportDelegate(string fileName, object args);
    
    private void DisposeManaged() {
        CleanUp();
    }
    
    /// <summary>
    /// Packs both arguments into the reused two-slot array, runs m_ExportDelegate through
    /// NetRoot.Dispatch, then clears the slots so the array holds no references afterwards.
    /// </summary>
    public virtual void Export(string fileName, object args)
    {
        m_argArray[0] = fileName;
        m_argArray[1] = args;
        NetRoot.Dispatch(m_ExportDelegate, m_argArray);
        m_argArray[0] = null;
        m_argArray[1] = null;
    }
    
    public unsafe void CleanUp() {
        // Releases the caption with faw and then delete, and nulls the field, so a second call
        // does nothing.
        ATL.i* caption = m_displayUpdateProgressCaption;
        if (caption != null) {
            Module1.faw(caption);
            Module1.delete(caption);
            m_displayUpdateProgressCaption = null;
        }
    }
    
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // Managed cleanup runs only when disposing, and the base is disposed even if it throws.
        if (disposing)
        {
            try
            {
                DisposeManaged();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
