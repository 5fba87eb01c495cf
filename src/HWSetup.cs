/*
 * Wraps a hardware-setup object with an unmanaged CnetmHWSetup proxy, one HWTimebase proxy per
 * timebase and an HWSearch helper. The constructor and SetIHWSetup build the timebase proxies,
 * call bind_ccm_module_setup on the unmanaged proxy and then subscribe to the wrapped object's
 * events. Change events rebuild the timebase proxies where needed and report the matching field of
 * the unmanaged proxy through ChangeAFCCell. CleanUp and SetIHWSetup unsubscribe and dispose the
 * timebase proxies while m_hwSetupObject still refers to the old object, because unsubscribing and
 * disposing act on whatever that field holds.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

partial class HWSetup : IDisposable
{
    /// <summary>
    /// The wrapped object; it is null after CleanUp, and every method that reads it checks for null
    /// first except SetIHWSetup's search update.
    /// </summary>
    protected IHWSetup m_hwSetupObject;

	/// <summary>
	/// Unmanaged proxy allocated in the constructor; CleanUp removes its CellMapper association and
	/// sets it to zero.
	/// </summary>
	unsafe protected CnetmHWSetup * m_unmanagedProxy;
	/// <summary>
	/// Timebase proxies in the same order as the wrapped object's Timebases; slots whose timebase
	/// was null stay null.
	/// </summary>
	protected HWTimebase[] m_timebaseProxies;
	protected HWSearch m_hwSearch;

    unsafe public HWSetup(IHWSetup hwSetupObject)
    {
        m_hwSetupObject = hwSetupObject;
		CnetmHWSetup * tmp;

		// The raw allocation is kept in tmp so it can be released if construction throws.
		tmp = (CnetmHWSetup *) Module1.@new((uint) sizeof(CnetmHWSetup));
		try {
			if (tmp != null) {
				m_unmanagedProxy = Module1.ConstructCnetmHWSetup(tmp);
			} else {
				// A failed allocation leaves the proxy as a zero pointer rather than throwing.
				m_unmanagedProxy = (CnetmHWSetup *) 0;
			}
		} catch {
			// Releases the raw block only when the construct call throws, then rethrows the
			// original exception.
			Module1.delete(tmp);
			throw;
		}
		
		m_timebaseProxies = null;

		CellMapper.AddAssociation((CafcCell *) m_unmanagedProxy, this);
		// Timebase proxies are built before the unmanaged proxy is bound, the same order
		// SetIHWSetup and SynchronizeTimebases keep.
		CreateTimebaseProxies();
		Module1.bind_ccm_module_setup(m_unmanagedProxy);
		m_hwSearch = new HWSearch(m_hwSetupObject);
        // Subscribing comes last, once every field a handler touches has been set.
        SubscribeToEvents();
    }

    ///////////////////////////////////////////////////////////

    private void DestructHWSetup()
    {
        CleanUp();
    }

    unsafe public void CleanUp()
    {
        // Must run before m_hwSetupObject is set to null, otherwise the handlers stay attached to
        // the old object.
        UnsubscribeFromEvents();
		DisposeTimebaseProxies();

		IAppComm appObj = m_hwSetupObject as IAppComm;
		if (appObj != null) {
			// Only objects that also implement IAppComm are told to invalidate.
			appObj.Invalidate();
		}
        m_hwSetupObject = null;
		m_hwSearch = null;
		CnetmHWSetup * tmp = m_unmanagedProxy;
		if (tmp != null) {
			CellMapper.RemoveAssociation((CafcCell *) tmp);
			// The association is removed and the pointer zeroed, so a second CleanUp skips this
			// block.
			m_unmanagedProxy = (CnetmHWSetup *) 0;
		}
    }

	//------------------------------------------------------
	// Access to underlying ICE objects
	//------------------------------------------------------
	public IHWSetup GetIHWSetup()
	{
		return m_hwSetupObject;
	}

    unsafe public void SetIHWSetup(IHWSetup hwSetup)
    {
        // Detach from the old object before the field is replaced; the timebase proxies are
        // rebuilt for the new one.
        UnsubscribeFromEvents();
		DisposeTimebaseProxies();
        m_hwSetupObject = hwSetup;
		m_hwSearch.SetIHWSetup(hwSetup);
		CreateTimebaseProxies();
		CnetmHWSetup * tmp = m_unmanagedProxy;
		if (tmp != null) {
			// The unmanaged proxy is bound again only if construction produced one.
			Module1.bind_ccm_module_setup(tmp);
		}
        SubscribeToEvents();
    }

	unsafe public CnetmHWSetup * GetCnetmHWSetup()
	{
		return m_unmanagedProxy;
	}

	public HWTimebase[] TimebaseProxies
	{
		get { return m_timebaseProxies; }
	}



	//----------------------
	unsafe public bool SetupSearch(CcmModuleSearch *pSearchDef, bool searchForward, long blockSize)
	{
		return m_hwSearch.SetupSearch(pSearchDef, searchForward, blockSize);
	}

//----------------------
	unsafe public HWSearch.ResultType Search(long * sampleNumber)
	{
		return m_hwSearch.Search(sampleNumber);
	}

	//-------------------
	public virtual bool IsBusy
	{
		get
		{
			IBusy busyObj = null;

			// Returns false when there is no wrapped object or it does not implement IBusy.
			if (m_hwSetupObject is IBusy) {
				busyObj = (IBusy) m_hwSetupObject;
			}

			bool busy = false;
			if (busyObj != null) {
				busy = busyObj.IsBusy;
			}

			return busy;
		}
	}

	//////////////////////////////////////////////////////////
	// Event handlers

	protected void OnValidityChanged(object sender, EventArgs e)
	{
		if (m_hwSetupObject != null)
		{
			// Cleans up only when the object reports itself garbage; other validity changes are
			// ignored.
			if (m_hwSetupObject.IsGarbage)
			{
				CleanUp();
			}
		}
	}

    unsafe protected void OnDefaulted(object sender, EventArgs e)
    {
        // Timebase proxies are brought up to date before the change is reported for the
        // default-timebase field.
        SynchronizeTimebases();
        ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fDefaultTimebase, 0);
    }

    unsafe protected void OnTimebasesChanged(object sender, EventArgs e)
    {
        SynchronizeTimebases();
        ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fTimebaseList, 0);
    }
 
    unsafe protected void OnArmTargetChanged(object sender, EventArgs e)
    {
        ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fArmTarget, 0);
    }
  
    unsafe protected void OnInstrumentTriggerChanged(object sender, EventArgs e)
    {
        ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fInstrumentTriggerAbbrev, 0);

    }

    unsafe protected void OnIsBusyChanged(object sender, EventArgs args)
    {
        ChangeAFCCell((CafcCell *) &m_unmanagedProxy->fIsBusy, 0);
    }

    //---------------------------------------------------------------

	protected void CreateTimebaseProxies()
	{
		if (m_hwSetupObject != null)
		{
			// Each timebase gets its own proxy at the same index; a null Timebases array leaves
			// m_timebaseProxies unchanged.
			IHWTimebase[] ihwTimebases = m_hwSetupObject.Timebases;
			if (ihwTimebases != null)
			{
				m_timebaseProxies = new HWTimebase[ihwTimebases.Length];
				for (int i = 0; i < ihwTimebases.Length; i++)
				{
					if (ihwTimebases[i] != null)
					{
						m_timebaseProxies[i] = new HWTimebase(ihwTimebases[i]);
					}
				}
			}
		}
	}

	protected void DisposeTimebaseProxies()
	{
		if (m_timebaseProxies != null)
		{
			for (int proxyCounter = 0; proxyCounter < m_timebaseProxies.Length; proxyCounter++)
			{
				if (m_timebaseProxies[proxyCounter] != null)
				{
					m_timebaseProxies[proxyCounter].Dispose();
				}
			}
			// Cleared so that a later Synchronize or Create starts from no proxies.
			m_timebaseProxies = null;
		}
	}

	/// <summary>
	/// Reconciles the existing proxies with the object's current Timebases, keeping proxies whose
	/// timebase is still present and creating proxies for new ones.
	/// </summary>
	unsafe protected void SynchronizeTimebases()
	{
		ArrayList timebaseProxies = new ArrayList();
		ArrayList ihwTimebases = new ArrayList();
		if (m_hwSetupObject != null)
		{
			IHWTimebase[] ihwTimebasesTemp = m_hwSetupObject.Timebases;
			if (ihwTimebasesTemp != null)
			{
				for (int i = 0; i < ihwTimebasesTemp.Length; i++)
				{
					ihwTimebases.Add(ihwTimebasesTemp[i]);
				}
			}
			
			if (m_timebaseProxies != null)
			{
				for (int i = 0; i < m_timebaseProxies.Length; i++)
				{
					timebaseProxies.Add(m_timebaseProxies[i]);
				}
			}
			m_timebaseProxies = null;
	
			// See if we can match proxies to ICE objects
			for (int i = timebaseProxies.Count - 1; i >= 0; i--)
			{
				HWTimebase tbProxy = timebaseProxies[i] as HWTimebase;
				int indexOfObj = (tbProxy != null) ? ihwTimebases.IndexOf(tbProxy.GetIHWTimebase()) : -1;
				if (indexOfObj >= 0)
				{
					// Removing the matched timebase leaves only unmatched ones for the creation
					// loop and stops a second proxy from matching it.
					ihwTimebases.RemoveAt(indexOfObj);
					tbProxy.SyncToHWLanes();
				}
				else
				{
					if (tbProxy != null) {
						tbProxy.Dispose();
					}
					// Null proxy slots are dropped here as well as unmatched proxies.
					timebaseProxies.RemoveAt(i);
				}
			}

			// If there are any unmatched ICE objects, create proxies for them
			for (int i = 0; i < ihwTimebases.Count; i++)
			{
				IHWTimebase tbObj = ihwTimebases[i] as IHWTimebase;
				HWTimebase newProxy = new HWTimebase(tbObj);
				timebaseProxies.Add(newProxy);
			}
			
			// Now set them
			m_timebaseProxies = (timebaseProxies.ToArray(typeof(HWTimebase)) as HWTimebase[]);
			Module1.bind_ccm_module_setup(m_unmanagedProxy);
		}
	}

    protected void SubscribeToEvents()
    {
        if (m_hwSetupObject != null)
        {
            m_hwSetupObject.ValidityChanged += new EventHandler(OnValidityChanged);
            m_hwSetupObject.Defaulted += new EventHandler(OnDefaulted);
            m_hwSetupObject.TimebasesChanged += new EventHandler(OnTimebasesChanged);
            m_hwSetupObject.SignalChanged += new SignalSetupHandler(OnSignalChanged);
            m_hwSetupObject.ArmTargetChanged += new EventHandler(OnArmTargetChanged);

			IAppComm appObj = m_hwSetupObject as IAppComm;
			if (appObj != null) {
				appObj.InstrumentTriggerChanged += new EventHandler(OnInstrumentTriggerChanged);
			}

			IBusy busyObj = m_hwSetupObject as IBusy;
			if (busyObj != null) {
				busyObj.IsBusyChanged += new EventHandler(OnIsBusyChanged);
			}
        }
    }

    protected void UnsubscribeFromEvents()
    {
        if (m_hwSetupObject != null)
        {
            // Removal works with new delegate instances because delegates compare equal when
            // target and method match.
            m_hwSetupObject.ValidityChanged -= new EventHandler(OnValidityChanged);
            m_hwSetupObject.Defaulted -= new EventHandler(OnDefaulted);
            m_hwSetupObject.TimebasesChanged -= new EventHandler(OnTimebasesChanged);
            m_hwSetupObject.SignalChanged -= new SignalSetupHandler(OnSignalChanged);
            m_hwSetupObject.ArmTargetChanged -= new EventHandler(OnArmTargetChanged);

			IAppComm appObj = m_hwSetupObject as IAppComm;
			if (appObj != null) {
				appObj.InstrumentTriggerChanged -= new EventHandler(OnInstrumentTriggerChanged);
			}

			IBusy busyObj = m_hwSetupObject as IBusy;
			if (busyObj != null) {
				busyObj.IsBusyChanged -= new EventHandler(OnIsBusyChanged);
			}

        }
    }

    //----------------------------------------------------
    // IDisposable implementation
    //
    protected virtual void Dispose(bool disposing) {
		if (disposing) {
			// Dispose(false) does nothing in this class; cleanup runs only on an explicit Dispose.
			DestructHWSetup();
		}
	}
    public void Dispose() {
		Dispose(true);
		// No finalizer needs to run once cleanup has been done.
		GC.SuppressFinalize(this);
    }
}
