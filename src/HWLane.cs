/*
 * Pairs a plug-in's IHWLane with a natively allocated CnetmHWLane proxy, and registers the proxy
 * with CellMapper so the proxy can be mapped back to this object. The constructor allocates and
 * sets up the proxy. CleanUp drops the lane and removes the association, and Dispose(true) runs
 * CleanUp.
 */
using System;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

/// <summary>
/// Managed half of a native lane proxy (CnetmHWLane): the host reads the lane's status through
/// the plug-in's IHWLane that this object holds.
/// </summary>
partial class HWLane : IDisposable
{
    protected IHWLane m_hwLaneObject;

	unsafe protected CnetmHWLane * m_unmanagedProxy;

    unsafe public HWLane(IHWLane hwLaneObject)
    {
        m_hwLaneObject = hwLaneObject;
		CnetmHWLane * tmp;

		tmp = (CnetmHWLane *) Module1.@new((uint) sizeof(CnetmHWLane));
		// If Module1.epg throws, the raw allocation is deleted before the exception is rethrown. A
		// null allocation leaves the proxy null and skips registration.
		try {
			if (tmp != null) {
				m_unmanagedProxy = Module1.epg(tmp);
			} else {
				m_unmanagedProxy = (CnetmHWLane *) 0;
			}
		} catch {
			Module1.delete(tmp);
			throw;
		}

		if (m_unmanagedProxy != null) {
			CellMapper.AddAssociation((CafcCell *) m_unmanagedProxy, this);
		}
    }

    unsafe public void CleanUp()
    {
        m_hwLaneObject = null;
		CnetmHWLane * tmp = m_unmanagedProxy;
		if (tmp != null) {
			CellMapper.RemoveAssociation((CafcCell *) tmp);
			m_unmanagedProxy = (CnetmHWLane *) 0;
		}
    }

	public IHWLane GetIHWLane()
	{
		return m_hwLaneObject;
	}

	unsafe public CnetmHWLane * GetCnetmHWLane()
	{
		return m_unmanagedProxy;
	}

    //----------------------------------------------------
    // IDisposable implementation
    //
    protected virtual void Dispose(bool disposing) {
		if (disposing) {
			CleanUp();
		}
	}
    public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
    }
}
