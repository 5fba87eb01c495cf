using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;

partial class ImportExportPlugIn {

    /// <summary>
    /// Wraps an import/export plug-in; an instance that does not implement IImportExportPlugIn
    /// leaves the wrapper as garbage.
    /// </summary>
    public ImportExportPlugIn(object pPlugInInstance) : base(pPlugInInstance) {
        if (null == GetIImportExportPlugIn()) {
            SetIsGarbage(true);
        }
    }
}
