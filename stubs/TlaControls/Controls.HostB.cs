// Stands in for the maker's controls assembly: the Zalrotor.LogicAnalyzer.Controls namespace.

namespace Zalrotor.LogicAnalyzer.Controls
{
    /// <summary>The maker's check box, hosted in native dialogs.</summary>
    public class CheckBox : System.Windows.Forms.CheckBox
    {
    }
}
