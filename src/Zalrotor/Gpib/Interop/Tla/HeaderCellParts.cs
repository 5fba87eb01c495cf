using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.Gpib.Interop.Tla
{
	namespace Core
	{
		namespace IHeaderCell_Interface
		{
			internal partial class HeaderCell
			{
				/// <summary>
				/// Wraps a native label cell that heads a column of the grid.
				/// </summary>
				public unsafe HeaderCell( LASetup pLASetup, CjmLabelGridCell* pHeaderCell )
					: base( pLASetup, ( CjmGridCell* )pHeaderCell )
				{
					m_pHeaderCell = pHeaderCell;
				}
			}
		}
	}
}
