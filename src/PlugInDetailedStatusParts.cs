using System;
using Zalrotor.LogicAnalyzer.Common;

internal partial class PlugInDetailedStatus
{
	/// <summary>
	/// Returns the mapped native cell as a detailed-status cell; null when there is no status or
	/// no cell is mapped.
	/// </summary>
	public unsafe CnetmPlugInDetailedStatus* GetAfcPlugInDetailedStatus()
	{
		if ( null == this.GetIDetailedStatus() )
			return null;
		return (CnetmPlugInDetailedStatus*)this.GetPlugInProxyCell();
	}

	/// <summary>
	/// The wrapped status, not the (absent) plug-in instance, carries the validity.
	/// </summary>
	protected override IValidity GetIValidity()
	{
		return this.GetIDetailedStatus() as IValidity;
	}
};
