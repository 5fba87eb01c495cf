using System;
using Zalrotor.LogicAnalyzer.Common;

internal partial class DataSourcePlugIn
{
	/// <summary>
	/// Returns the pPlugInInstance member object cast as type IDataSourcePlugIn.
	/// </summary>
	protected Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn GetIDataSourcePlugIn()
	{
		return this.GetPlugInInstance() as Zalrotor.LogicAnalyzer.PlugIn.IDataSourcePlugIn;
	}

	/// <summary>
	/// Returns the mapped native cell as a data-source cell; null when the plug-in is not a data
	/// source or no cell is mapped.
	/// </summary>
	public unsafe CnetmDataSourcePlugIn* GetAfcDataSourcePlugIn()
	{
		if ( null == this.GetIDataSourcePlugIn() )
			return null;
		return (CnetmDataSourcePlugIn*)this.GetPlugInProxyCell();
	}

	/// <summary>
	/// The plug-in renamed itself: the native cell's watchers and this wrapper's listeners are told,
	/// with this wrapper as the sender.
	/// </summary>
	private unsafe void OnUserNameChanged(object sender, EventArgs e)
	{
		CnetmPlugInProxyCell* pCell = this.GetPlugInProxyCell();
		if ( null != pCell )
			Module1.CafcCell_NotifyWatchers((CafcCell*)pCell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);

		raise_UserNameChanged(this, e);
	}
};
