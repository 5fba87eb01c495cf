/*
 * Gives HeaderCell, a GridCell that implements IHeaderCell, a protected unsafe pointer to an
 * unmanaged CjmLabelGridCell, held in m_pHeaderCell for use by the class's other members.
 */
using Zalrotor.Gpib;
using Zalrotor.Gpib.Interop;
using Zalrotor.Gpib.Interop.Tla.Core;
using Zalrotor.Gpib.Interop.Tla.Core.IHeaderCell_Interface;
using Zalrotor.Gpib.Interop.Tla.Core.ILabelGridCell_Interface;
using Zalrotor.LogicAnalyzer.TpiNet;


namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace IHeaderCell_Interface
		{
			internal partial class HeaderCell : GridCell, IHeaderCell
			{
				protected unsafe CjmLabelGridCell* m_pHeaderCell;
			}
		}
	}
}
