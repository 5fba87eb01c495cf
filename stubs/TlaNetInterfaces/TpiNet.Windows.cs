// Stands in for the SDK assembly: the Zalrotor.LogicAnalyzer.TpiNet namespace.
using System.Drawing;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    public enum SortOrder
    {
        Ascending,
        Descending,
    }

    /// <summary>The application's theme colours, as plug-ins read them.</summary>
    public interface ITlaColors
    {
        Color BackgroundColor { get; }
        Color AppToolbarColor { get; }
        Color AppDockingAreaColor { get; }
        Color ChildToolbarColor { get; }
        Color ChildDockingAreaColor { get; }
        Color UnselectedHeaderColor { get; }
        Color SelectedHeaderColor { get; }
        Color ExpandedHeaderColor { get; }
        Color UnselectedTabColor { get; }
        Color SelectedTabColor { get; }
        Color HeaderBackgroundColor { get; }
        Color HeaderShadowColor { get; }
        Color HeaderBorderColor { get; }
        Color SelectedTextColor { get; }
        Color UnselectedTextColor { get; }
    }
}
