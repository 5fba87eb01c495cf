using System;
using Zalrotor.LogicAnalyzer.Common;

internal partial class AcquisitionPlugIn
{
	/// <summary>
	/// Returns the mapped native cell as an acquisition cell; null when the plug-in is not an
	/// acquisition plug-in or no cell is mapped.
	/// </summary>
	public unsafe CnetmAcquisitionPlugIn* GetAfcAcquisitionPlugIn()
	{
		if ( null == this.GetIAcquisitionPlugIn() )
			return null;
		return (CnetmAcquisitionPlugIn*)this.GetPlugInProxyCell();
	}

	/// <summary>
	/// The plug-in's run state changed: the native cell's watchers and this wrapper's listeners are
	/// told, with this wrapper as the sender.
	/// </summary>
	private unsafe void OnRunStateChanged(object sender, RunStateEventArgs e)
	{
		CnetmPlugInProxyCell* pCell = this.GetPlugInProxyCell();
		if ( null != pCell )
			Module1.CafcCell_NotifyWatchers((CafcCell*)pCell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);

		raise_RunStateChanged(this, e);
	}
};
