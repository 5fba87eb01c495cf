using System;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

/// <summary>
/// The helpers HWSetup calls on itself: marking a cell of the native setup changed, and the
/// handler of the setup's signal changes.
/// </summary>
partial class HWSetup
{
	/// <summary>
	/// Tells the watchers of a cell of the native setup that it changed, inside a transaction so
	/// the host refreshes once. The hint is the transaction's flags.
	/// </summary>
	unsafe protected void ChangeAFCCell(CafcCell * cell, int hint)
	{
		if (m_unmanagedProxy == null || cell == null) {
			return;
		}
		Module1.GblBeginTransaction(0, hint);
		try {
			Module1.CafcCell_NotifyWatchers(cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
		} finally {
			Module1.GblEndTransaction();
		}
	}

	/// <summary>
	/// A change in the use of an internal signal changes the setup's signal reservations: the
	/// setup cell the host maps to the IHWSetup is marked changed.
	/// </summary>
	unsafe protected void OnSignalChanged(object sender, SignalSetupEventArgs e)
	{
		ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fSetup, 0);
	}
}
