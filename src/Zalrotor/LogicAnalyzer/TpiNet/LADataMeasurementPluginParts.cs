using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	unsafe internal partial class LADataMeasurementPlugin
	{
		/// <summary>
		/// Returns the mapped native cell as a data-measurement cell; null when the plug-in is not
		/// an ILDM or no cell is mapped.
		/// </summary>
		protected CnetmLADataMeasurementPlugIn* GetAfcLADataMeasurementPlugin()
		{
			if (GetILDMPlugin() == null)
				return null;
			return (CnetmLADataMeasurementPlugIn*)GetPlugInProxyCell();
		}
	}
}
