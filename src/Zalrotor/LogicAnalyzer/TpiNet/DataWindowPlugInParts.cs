using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	unsafe internal partial class DataWindowPlugIn
	{
		/// <summary>
		/// Returns the plug-in instance as IDataWindowPlugIn; null if it does not implement it.
		/// </summary>
		protected Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn GetIDataWindowPlugIn()
		{
			return this.GetPlugInInstance() as Zalrotor.LogicAnalyzer.PlugIn.IDataWindowPlugIn;
		}

		/// <summary>
		/// Returns the mapped native cell as a data-window cell; null when the plug-in is not a
		/// data window or no cell is mapped.
		/// </summary>
		public CnetmDataWindowPlugIn* GetAfcDataWindowPlugIn()
		{
			if (this.GetIDataWindowPlugIn() == null)
				return null;
			return (CnetmDataWindowPlugIn*)this.GetPlugInProxyCell();
		}

		/// <summary>
		/// The plug-in renamed itself: the native cell's watchers and this wrapper's listeners are
		/// told, with this wrapper as the sender.
		/// </summary>
		private void OnUserNameChanged(object sender, EventArgs e)
		{
			CnetmPlugInProxyCell* pCell = this.GetPlugInProxyCell();
			if (pCell != null)
				Module1.CafcCell_NotifyWatchers((CafcCell*)pCell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);

			EventHandler handler = this.UserNameChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
