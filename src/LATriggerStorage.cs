/*
 * Specializes LATriggerClause for trigger storage, backed by an unmanaged CjmStorage and tied to
 * an LATrigger through which it reaches the unmanaged trigger. It keeps the clause's event
 * handling but rejects labels, actions and cloning: those members throw NotSupportedException, and
 * both CanAddAction overloads return false. Two extra bridge cells carry global storage and
 * initial start/stop changes. Update handles those two cells, ignores the deleted notice and
 * passes anything else to the base. Disposing removes those two cells and drops the trigger
 * references before the clause's own teardown runs.
 */
using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.TpiNet.Acq;
using Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig;

internal partial class LATriggerStorage : LATriggerClause, ILATriggerStorage
{
    //
    // Instance Variables.
    protected LATrigger m_LATrigger;

    // unmanaged corresponding object
    protected unsafe CjmStorage*   m_AfcStorage;

    // Bridge cells.
    protected unsafe CnetmAfcBridgeCell*    m_GlobalStorageBridgeCell;
    protected unsafe CnetmAfcBridgeCell*    m_InitialStartStopBridgeCell;

    /// <summary>
    /// Set while global storage validity is being checked, so global storage notifications received
    /// during the check are not raised as GlobalStorageChanged.
    /// </summary>
    protected bool         m_CheckingGlobalStorageValidity;

    //
    // Construction.
    public unsafe LATriggerStorage() : base()
    {
        // This is a default constructor that should never be called.

        // Initialize to null.
        m_LATrigger = null;
        m_AfcStorage = null;

        // Default Bridge cells to null.
        m_GlobalStorageBridgeCell = null;
        m_InitialStartStopBridgeCell = null;

        m_CheckingGlobalStorageValidity = false;

        bool disposeParent = false;
        try
        {
            // The object is marked garbage before throwing, and the finally block disposes the
            // partially built base, so no usable storage ever comes out of this constructor.
            this.SetIsGarbage(true);

            throw new InvalidOperationException(
                "Default LATriggerStorage constructor not supported.");
        }
        finally
        {
            if( ! disposeParent )
                base.Dispose(true);
        }
    }

    //
    // Destruction.
    private void DestroyCell()
    {
        CleanUp();
    }

    //
    // Properties
    //  Public.
    public override string Label 
	{ 
		get
		{
			// Both accessors throw NotSupportedException, so code handling a general
			// LATriggerClause must not read or write Label on a storage instance.
			throw new NotSupportedException(
				"Trigger storage does not have a label property.");
		}

		set
        {
			throw new NotSupportedException(
				"Trigger storage does not have a label property.");
        }
	}

    //  GlobalStorage.
	public virtual GlobalStorageType GlobalStorage
	{
		// Write-only; dispatched to OnGlobalStorage with the setter's calling assembly name.
		set 
		{
			// Invoke on set on proper thread.
			NetRoot.Dispatch(new GlobalStorageDelegate(OnGlobalStorage),
				value, System.Reflection.Assembly.GetCallingAssembly().FullName);
		}
	}

	/// <summary>
	/// Write-only; dispatched to OnInitialStartStop with the setter's calling assembly name.
	/// </summary>
	public virtual StartStopStoreType InitialStartStop
	{
		set 
		{
			// Invoke on set on proper thread.
			NetRoot.Dispatch(new InitialStartStopDelegate(OnInitialStartStop),
				value, System.Reflection.Assembly.GetCallingAssembly().FullName);
		}
	}

    //
    // Events.

    //  GlobalStorageChanged.
    public delegate void GlobalStorageDelegate(GlobalStorageType storeType, string assemblyName);
	public virtual event ObjectEventHandler GlobalStorageChanged
	{
		add { _GlobalStorageChanged =
			  (ObjectEventHandler) Delegate.Combine(_GlobalStorageChanged, value); }
		remove { _GlobalStorageChanged =
			     (ObjectEventHandler) Delegate.Remove(_GlobalStorageChanged, value); }
	}
	private ObjectEventHandler _GlobalStorageChanged;

    //  InitialStartStopChanged.
    public delegate void InitialStartStopDelegate(StartStopStoreType storeType, string assemblyName);
	public virtual event ObjectEventHandler InitialStartStopChanged
	{
		add { _InitialStartStopChanged =
			  (ObjectEventHandler) Delegate.Combine(_InitialStartStopChanged, value); }
		remove { _InitialStartStopChanged =
			     (ObjectEventHandler) Delegate.Remove(_InitialStartStopChanged, value); }
	}
	private ObjectEventHandler _InitialStartStopChanged;

	//
	// Methods
    
	// AddEvent
	public override void AddEvent(IDataSourceTriggerEvent @event)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new LATriggerClause.AddEventDelegate(this.OnAddEvent),
                    @event, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// InsertEvent
	public override void InsertEvent(int index,	IDataSourceTriggerEvent @event)
	{
		// Invoke on proper thread.
		NetRoot.Dispatch(new LATriggerClause.InsertEventDelegate(this.OnInsertEvent),
			index, @event, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

    // RemoveEvent
	public override void RemoveEvent(int index)
	{
        // These overrides dispatch directly instead of calling the base method, so
        // GetCallingAssembly is evaluated in the external caller's frame; going through
        // base.RemoveEvent would report this assembly instead.
        NetRoot.Dispatch(new LATriggerClause.RemoveEventDelegate(this.OnRemoveEvent),
                        index, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	//
	// Actions.
	public override ILATriggerAction GetLAAction(int index)
		{
			// Storage has no actions, so every action accessor and mutator throws, and both
			// CanAddAction overloads return false.
			throw new NotSupportedException(
				"Trigger storage does not support trigger actions.");
		}
        
	// CanAddAction
	public override bool CanAddAction(IDataSourceTriggerAction action)
	{
		return false;
	}

	// CanAdd
	public override bool CanAddAction() 
	{
		return false;
	}

	// AddAction
	public override void AddAction(IDataSourceTriggerAction action)
	{
		throw new NotSupportedException(
			"Trigger storage does not support trigger actions.");

	}

	// InsertAction
	public override void InsertAction(int index, 
            IDataSourceTriggerAction action)
	{
        throw new NotSupportedException(
			"Trigger storage does not support trigger actions.");
	}

	// RemoveAction
	public override void RemoveAction(int index)
	{
		throw new NotSupportedException(
			"Trigger storage does not support trigger actions.");
	}

	// GetAction
	public override IDataSourceTriggerAction GetAction(int index)
	{
		throw new NotSupportedException(
			"Trigger storage does not support trigger actions.");

	}
    
    // Default
    public override void Default()
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new LATriggerClause.DefaultDelegate(OnDefault), 
                            System.Reflection.Assembly.GetCallingAssembly().FullName);
	}
 
    //
    // ICloneable Members

    public override object Clone()
    {
        // Cloning a storage is rejected outright.
        throw new NotSupportedException("ILATriggerStorage " +
            "does not support the ICloneable interface.");
    }

    //
    // Internal.
    public override unsafe CjmTrigger* GetAfcTrigger()
    {
        // Goes through the owning LATrigger instead of the clause's m_AfcTriggerClause, so
        // m_LATrigger must be non-null, which no longer holds after CleanUp.
        return m_LATrigger.GetAfcTrigger();
    }

    /// <summary>
    /// Routes notifications by pointer. After the deleted notice, the two storage cells are handled
    /// below, and anything else goes to base.Update.
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // The base deleted notify bridge cell is not
        // recorded in the bridge cell list so we cannot
        // determine if the error occured during our own
        // deletion process.
        // So test it if we received a deleted notification.
        if( bridgeCell == m_DeletedNotifyBridgeCell )
            return;

        if( bridgeCell == m_GlobalStorageBridgeCell )
        {
            if( ! m_CheckingGlobalStorageValidity)
            {
                NetRoot.RaiseEvent(_GlobalStorageChanged, 
                    this, new ObjectEventArgs(this));
            }
        }
        else if( bridgeCell == m_InitialStartStopBridgeCell )
        {
			// The start/stop change is raised only when the trigger state machine's from-state is
			// started; in any other from-state the notification is dropped.
			CjmTrigger* afcTrigger = m_LATrigger.GetAfcTrigger();
			CjmTriggerStateMachine* afcStateMachine =
				afcTrigger->GetTriggerStateMachineNoRef();

            if (CjmTriggerStateMachine.FromStateEnumerationEnum.started ==
					afcStateMachine->GetFromState())
            {
                NetRoot.RaiseEvent(_InitialStartStopChanged, 
                    this, new ObjectEventArgs(this));
            }
        }

		// Other notifications are handled by the clause.
        else
            base.Update(bridgeCell);
    }

    /// <summary>
    /// Removes each bridge cell that is still attached and nulls its field, so a second call does
    /// nothing more than clear the references.
    /// </summary>
    public unsafe void CleanUp()
    {
        // Stop receiving events from our Trigger State.
        if( m_GlobalStorageBridgeCell != null)
        {
            RemoveBridgeCell(m_GlobalStorageBridgeCell);
            m_GlobalStorageBridgeCell = null;
        }

        if( m_InitialStartStopBridgeCell != null)
        {
            RemoveBridgeCell(m_InitialStartStopBridgeCell);
            m_InitialStartStopBridgeCell = null;
        }

		// Once m_LATrigger is cleared, GetAfcTrigger and the start/stop branch of Update can no
		// longer be used.
		m_LATrigger = null;
		m_AfcStorage = null;
    }

    protected override void Dispose(bool disposing)
    {
        // Storage cleanup runs first; base.Dispose(true) then runs LATriggerClause's own teardown,
        // and it does so even if this cleanup throws.
        if (disposing)
        {
            try
            {
            DestroyCell();
            }
            finally
            {
            base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }

    // Validate the GlobalStorage type.
    // Caled on proper thread.
    public delegate object IsGlobalStorageTypeValidDelegate(GlobalStorageType storeType);
}
