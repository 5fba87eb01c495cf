using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Serial;

partial class SystemOptionAccess
{
	/// <summary>
	/// The system options seen by serial plug-ins: the default number of cursors is watched, so
	/// DefaultNumberOfCursorsChanged is raised when the user changes it.
	/// </summary>
	unsafe public SystemOptionAccess()
	{
		m_numCursorsBridge = AddBridgeCell(Module1.GblDefaultNumberOfCursorsCell());
	}

	/// <summary>The default number of cursors of new data windows.</summary>
	unsafe public virtual int DefaultNumberOfCursors
	{
		get { return (int)Module1.CafcCell_GetValue(Module1.GblDefaultNumberOfCursorsCell()); }
	}
}
