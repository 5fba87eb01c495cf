using System;
using System.Collections;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

/// <summary>
/// Managed half of a native timebase proxy (CnetmHWTimebase): holds the plug-in's IHWTimebase and
/// one HWLane proxy per lane, which the host reads back through EnableLanes.
/// </summary>
partial class HWTimebase : IDisposable
{
    protected IHWTimebase m_hwTimebaseObject;

	unsafe protected CnetmHWTimebase * m_unmanagedProxy;
	protected HWLane[] m_laneProxies;

    unsafe public HWTimebase(IHWTimebase hwTimebaseObject)
    {
        m_hwTimebaseObject = hwTimebaseObject;
		CnetmHWTimebase * tmp;

		// Same allocation pattern as HWSetup: the raw block is freed if the native constructor
		// throws.
		tmp = (CnetmHWTimebase *) Module1.@new((uint) sizeof(CnetmHWTimebase));
		try {
			if (tmp != null) {
				m_unmanagedProxy = Module1.CnetmHWTimebase_CnetmHWTimebase(tmp);
			} else {
				m_unmanagedProxy = (CnetmHWTimebase *) 0;
			}
		} catch {
			Module1.delete(tmp);
			throw;
		}

		m_laneProxies = null;

		// Registered first so the host can find this object from the native timebase.
		if (m_unmanagedProxy != null) {
			CellMapper.AddAssociation((CafcCell *) m_unmanagedProxy, this);
		}
		CreateLaneProxies();
    }

    ///////////////////////////////////////////////////////////

    unsafe public void CleanUp()
    {
		DisposeLaneProxies();
        m_hwTimebaseObject = null;
		CnetmHWTimebase * tmp = m_unmanagedProxy;
		if (tmp != null) {
			CellMapper.RemoveAssociation((CafcCell *) tmp);
			m_unmanagedProxy = (CnetmHWTimebase *) 0;
		}
    }

	//------------------------------------------------------
	// Access to underlying objects
	//------------------------------------------------------
	public IHWTimebase GetIHWTimebase()
	{
		return m_hwTimebaseObject;
	}

	unsafe public CnetmHWTimebase * GetCnetmHWTimebase()
	{
		return m_unmanagedProxy;
	}

	public HWLane[] LaneProxies
	{
		get { return m_laneProxies; }
	}

    //---------------------------------------------------------------

	protected void CreateLaneProxies()
	{
		if (m_hwTimebaseObject != null)
		{
			IHWLane[] ihwLanes = m_hwTimebaseObject.Lanes;
			if (ihwLanes != null)
			{
				// Same length and order as the timebase's lanes; a null lane leaves a null slot.
				m_laneProxies = new HWLane[ihwLanes.Length];
				for (int i = 0; i < ihwLanes.Length; i++)
				{
					if (ihwLanes[i] != null)
					{
						m_laneProxies[i] = new HWLane(ihwLanes[i]);
					}
				}
			}
		}
	}

	protected void DisposeLaneProxies()
	{
		if (m_laneProxies != null)
		{
			for (int i = 0; i < m_laneProxies.Length; i++)
			{
				if (m_laneProxies[i] != null)
				{
					m_laneProxies[i].Dispose();
				}
			}
			m_laneProxies = null;
		}
	}

	/// <summary>
	/// Keeps the proxies of lanes the timebase still has, disposes the others and adds proxies for
	/// new lanes, the same way HWSetup.SynchronizeTimebases matches timebases. The owning setup
	/// rebinds the native side afterwards.
	/// </summary>
	public void SyncToHWLanes()
	{
		ArrayList laneProxies = new ArrayList();
		ArrayList ihwLanes = new ArrayList();
		if (m_hwTimebaseObject == null)
		{
			return;
		}

		IHWLane[] ihwLanesTemp = m_hwTimebaseObject.Lanes;
		if (ihwLanesTemp != null)
		{
			for (int i = 0; i < ihwLanesTemp.Length; i++)
			{
				ihwLanes.Add(ihwLanesTemp[i]);
			}
		}

		if (m_laneProxies != null)
		{
			for (int i = 0; i < m_laneProxies.Length; i++)
			{
				if (m_laneProxies[i] != null)
				{
					laneProxies.Add(m_laneProxies[i]);
				}
			}
		}
		m_laneProxies = null;

		for (int i = laneProxies.Count - 1; i >= 0; i--)
		{
			HWLane laneProxy = (HWLane) laneProxies[i];
			int indexOfObj = ihwLanes.IndexOf(laneProxy.GetIHWLane());
			if (indexOfObj >= 0)
			{
				ihwLanes.RemoveAt(indexOfObj);
			}
			else
			{
				laneProxy.Dispose();
				laneProxies.RemoveAt(i);
			}
		}

		for (int i = 0; i < ihwLanes.Count; i++)
		{
			IHWLane laneObj = ihwLanes[i] as IHWLane;
			if (laneObj != null)
			{
				laneProxies.Add(new HWLane(laneObj));
			}
		}

		m_laneProxies = (HWLane[]) laneProxies.ToArray(typeof(HWLane));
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
