using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using System.Windows.Forms;

 [
    System.Runtime.Remoting.Contexts.SynchronizationAttribute
 ]
partial class ImportExportPlugIn : PlugIn {

    /// <summary>
    /// Left empty; callers may call it whether or not a dialog is open.
    /// </summary>
    public void CloseImportDialog() {
    }

    public void CloseExportDialog() {
    }

    public new void Dispose() {
        base.Dispose();
    }

    public override string ToString() {
        return base.ToString();
    }

    /// <summary>
    /// Gets a reference to the associated IImportExportPlugIn
    /// Returns null if plug-in instance not available
    /// </summary>
    protected IImportExportPlugIn GetIImportExportPlugIn() {
        return GetPlugInInstance() as IImportExportPlugIn;
    }

}
