// Stands in for the SDK assembly: types of Zalrotor.Gpib.Interop.Tla.Core.ILabelGridCell_Interface that the bridge names.

namespace Zalrotor.Gpib.Interop.Tla.Core.ILabelGridCell_Interface
{
    public interface IHeaderCell
    {
    }
}
