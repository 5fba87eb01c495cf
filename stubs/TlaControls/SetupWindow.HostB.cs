// Stands in for the maker's LA setup-window assembly: the Zalrotor.LA.SetupWindow namespace.

namespace Zalrotor.LA.SetupWindow
{
    /// <summary>The managed setup window an LA setup frame hosts.</summary>
    public class SetupWindow : System.Windows.Forms.UserControl
    {
    }
}
