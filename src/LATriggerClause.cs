#pragma warning disable 108

using System;
using System.Collections;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.TpiNet.Acq;
using Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig;

internal partial class LATriggerClause : TpiProxyCell, ILATriggerClause
{
    //
    // Instance Variables.
    protected LATriggerState m_LATriggerState;

    // unmanaged corresponding object
    protected unsafe  CjmTriggerClause*   m_AfcTriggerClause;
    /// <summary>
    /// Unmanaged event array read by HasEventResource and FillEventArray; m_cMaxIndex is taken as
    /// its element count, and a null pointer makes both treat the clause as having no events.
    /// </summary>
    protected unsafe  jj*    m_AfcEventArray;
    /// <summary>
    /// Action counterpart of m_AfcEventArray, read the same way by HasActionResource and
    /// FillActionArray.
    /// </summary>
    protected unsafe  jj*    m_AfcActionArray;

    // Array of ILATriggerEvent objects.
    protected ArrayList m_TriggerEvents;

    // Array of ILATriggerAction objects.
    protected ArrayList m_TriggerActions;

    // Bridge cells.
    protected unsafe  CnetmAfcBridgeCell*    m_DeletedNotifyBridgeCell;
    /// <summary>
    /// Each bridge cell identifies one unmanaged notification source, so notifications are told
    /// apart by comparing the incoming pointer against these fields, as LATriggerStorage.Update
    /// does with m_DeletedNotifyBridgeCell.
    /// </summary>
    protected unsafe  CnetmAfcBridgeCell*    m_EventArrayBridgeCell;
    protected unsafe  CnetmAfcBridgeCell*    m_ActionArrayBridgeCell;
    protected unsafe  CnetmAfcBridgeCell*    m_LabelBridgeCell;
    protected unsafe  CnetmAfcBridgeCell*    m_EventLogicBridgeCell;
    protected unsafe  CnetmAfcBridgeCell*    m_DefaultedBridgeCell;


    protected bool         m_DestroyAfcTriggerClause;

    //
    // Construction.
    public unsafe LATriggerClause()
        : base(AFC_STATE_PRIORITY)
    {
    }

    //
    // Destruction.
    private void DestroyCell()
    {
        // Reached only from Dispose(true), so this teardown runs on explicit disposal and not on
        // the finalizer path.
        CleanUp();
    }

    //
    // Properties

    //  Public.
	public virtual string Label
	{	
		// Reads go straight to GetLabel on the calling thread; only writes are routed through the
		// dispatcher.
		get { return GetLabel(); }
		set
		{
			// Invoke on set on proper thread.
			NetRoot.Dispatch(new LabelDelegate(OnLabel), value);
		}
    }

	/// <summary>
	/// Write-only here; the dispatched call also carries the full name of the assembly that set it.
	/// </summary>
	public virtual LogicOperator EventLogic
	{
		set 
		{
			// Invoke on set on proper thread.
			NetRoot.Dispatch(new EventLogicDelegate(OnEventLogic), 
				value, System.Reflection.Assembly.GetCallingAssembly().FullName);
		}
	}

    //
    // Events.

    //  LabelChanged.
    public delegate void LabelDelegate(string label);
	public virtual event ObjectEventHandler LabelChanged
	{
		// Handlers accumulate in the private field via Delegate.Combine; removing the last one
		// sets it back to null, so the field is null whenever nobody listens.
		add { _LabelChanged = (ObjectEventHandler)
			  Delegate.Combine(_LabelChanged, value); }
		remove { _LabelChanged = (ObjectEventHandler)
			     Delegate.Remove(_LabelChanged, value); }
	}
	private ObjectEventHandler _LabelChanged;

    //  EventLogicChanged.
    public delegate void EventLogicDelegate(LogicOperator logic, string assemblyName);
		
	public virtual event ObjectEventHandler EventLogicChanged
	{
		add { _EventLogicChanged = (ObjectEventHandler)
			  Delegate.Combine(_EventLogicChanged, value); }
		remove { _EventLogicChanged = (ObjectEventHandler)
			     Delegate.Remove(_EventLogicChanged, value); }
	}
	private ObjectEventHandler _EventLogicChanged;

	//
	// Methods
	   
	// AddEvent
    public delegate void AddEventDelegate(IDataSourceTriggerEvent @event, string assemblyName);
	/// <summary>
	/// GetCallingAssembly is evaluated here before dispatch, so OnAddEvent receives the assembly
	/// that called AddEvent, not one on the dispatcher's side.
	/// </summary>
	public virtual void AddEvent(IDataSourceTriggerEvent @event)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new AddEventDelegate(this.OnAddEvent),
                    @event, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// InsertEvent
    public delegate void InsertEventDelegate(int index, 
            IDataSourceTriggerEvent @event, string assemblyName);
        
	/// <summary>
	/// The index is forwarded unchecked; any range handling belongs to OnInsertEvent.
	/// </summary>
	public virtual void InsertEvent(int index, IDataSourceTriggerEvent @event)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new InsertEventDelegate(this.OnInsertEvent),
                index, @event, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// RemoveEvent
    public delegate void RemoveEventDelegate(int index, string assemblyName);
        
	public virtual void RemoveEvent(int index)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new RemoveEventDelegate(this.OnRemoveEvent),
                            index, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// CanAddEvent
    public delegate object CanAddEventDelegate(IDataSourceTriggerEvent @event);
        
    //  NumberOfEvents Changed.
		
	public virtual event ObjectEventHandler NumberOfEventsChanged
	{
        add { _NumberOfEventsChanged =
              (ObjectEventHandler) Delegate.Combine(_NumberOfEventsChanged, value); }
        remove { _NumberOfEventsChanged =
                 (ObjectEventHandler) Delegate.Remove(_NumberOfEventsChanged, value); }
	}
	private ObjectEventHandler _NumberOfEventsChanged;

	// AddAction
    public delegate void AddActionDelegate(IDataSourceTriggerAction action, string assemblyName);
	/// <summary>
	/// Action mutators follow the same dispatch pattern as the event ones; LATriggerStorage
	/// overrides all three to throw NotSupportedException.
	/// </summary>
	public virtual void AddAction(IDataSourceTriggerAction action)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new AddActionDelegate(this.OnAddAction),
                    action, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// InsertAction
    public delegate void InsertActionDelegate(int index, 
            IDataSourceTriggerAction action, string assemblyName);
        
	public virtual void InsertAction(int index, IDataSourceTriggerAction action)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new InsertActionDelegate(this.OnInsertAction),
             index, action, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// RemoveAction
    public delegate void RemoveActionDelegate(int index, string assemblyName);
        
	public virtual void RemoveAction(int index)
	{
		// Invoke on proper thread.
        NetRoot.Dispatch(new RemoveActionDelegate(this.OnRemoveAction),
                        index, System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

	// CanAddAction
    public delegate object CanAddActionDelegate(IDataSourceTriggerAction action);

    //  NumberOfActions Changed.
		
	public virtual event ObjectEventHandler NumberOfActionsChanged
	{
		add { _NumberOfActionsChanged =
			  (ObjectEventHandler) Delegate.Combine(_NumberOfActionsChanged, value); }
		remove { _NumberOfActionsChanged =
			     (ObjectEventHandler) Delegate.Remove(_NumberOfActionsChanged, value); }
	}
	private ObjectEventHandler _NumberOfActionsChanged;
 
    // Default
    // Caled on proper thread.
    public delegate void DefaultDelegate(string assemblyName);
    
    /// <summary>
    /// Only the caller's assembly name travels with the request, and nothing is returned to the
    /// caller.
    /// </summary>
    public virtual void Default()
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new DefaultDelegate(this.OnDefault),
                            System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

    /// <summary>
    /// Unlike the other events here, this one is typed as plain EventHandler rather than
    /// ObjectEventHandler.
    /// </summary>
    public virtual event EventHandler Defaulted
    {
        add { _Defaulted = (EventHandler) Delegate.Combine(_Defaulted, value); }
        remove { _Defaulted = (EventHandler) Delegate.Remove(_Defaulted, value); }
    }
    private EventHandler _Defaulted;

    //
    // Internal.
    public unsafe CjmTriggerClause* GetAfcTriggerClause()
    {
        return m_AfcTriggerClause;
    }

    public virtual unsafe CjmTrigger* GetAfcTrigger()
    {
        // Dereferences m_AfcTriggerClause without a null check, so the clause pointer must be set
        // first; LATriggerStorage overrides this to ask its LATrigger instead.
        return m_AfcTriggerClause->m_pTrigger;
    }
	
    /// <summary>
    /// Linear scan of the unmanaged action array by pointer identity: with m_cMaxIndex 3 and
    /// pResource stored at m_rgpArrayCell[1], the loop returns true on its second comparison; a
    /// null array or no match gives false.
    /// </summary>
    public unsafe bool HasActionResource(CjmTriggerResource* pResource)
    {
        int count;

        if( (jj*)0 != m_AfcActionArray)
        {
            count = m_AfcActionArray->m_cMaxIndex;
            for( int i =0; i < count; i++)
            {
                if (m_AfcActionArray->m_rgpArrayCell[i] == pResource)
                {
                    return true;
                }
            }
        }
 
        return false;
    }
 
    /// <summary>
    /// Same pointer-identity scan as HasActionResource, over the event array.
    /// </summary>
    public unsafe bool HasEventResource(CjmTriggerResource* pResource)
    {
        int count;

        if( (jj*)0 != m_AfcEventArray)
        {
            count = m_AfcEventArray->m_cMaxIndex;
            for( int i =0; i < count; i++)
            {
                if (m_AfcEventArray->m_rgpArrayCell[i] == pResource)
                {
                    return true;
                }
            }
        }
 
        return false;
    }
 

    //
    // Internal.
    private unsafe bool FillEventArray()
    {
        // A null event array leaves m_TriggerEvents untouched and makes the method return false.
        if( m_AfcEventArray != null )
        {
            // The list is cleared before rebuilding; the count check at the end relies on it
            // holding only the wrappers built below.
            ClearEventArray();

            // Create LATriggerEvent objects and add to class ArrayList.
            for( int i = 0, count = m_AfcEventArray->m_cMaxIndex; 
                i < count; i++ )
            {
                // Each wrapper is built from this clause and its slot index, so list positions
                // follow the unmanaged slot order except where invalid slots are skipped.
                LATriggerEvent evt = 
                    new LATriggerEvent(this, i);
                
                // Wrappers reporting IsValid false are dropped and never registered as child
                // cells.
                if (evt != null && evt.IsValid)
                {
	                m_TriggerEvents.Add(evt);
                    RegisterTpiChildCell(evt);
                }
            }
        }
        
        // True only when every slot yielded a valid wrapper: with m_cMaxIndex 4 and one invalid
        // slot the list holds 3 and the result is false, even though those 3 are kept.
        return (m_AfcEventArray != null ) 
            && (m_AfcEventArray->m_cMaxIndex == m_TriggerEvents.Count);
    }
        
    /// <summary>
    /// Mirrors FillEventArray for actions, with the same skip-invalid rule and the same count-based
    /// result.
    /// </summary>
    private unsafe bool FillActionArray()
    {
        if( m_AfcActionArray != null )
        {
            ClearActionArray();

            // Create LATriggerAction objects and add to class ArrayList.
            for( int i = 0, count = m_AfcActionArray->m_cMaxIndex; 
                i < count; i++ )
            {
                LATriggerAction action = 
                    new LATriggerAction(this, i);
                
                if (action != null && action.IsValid)
                {
	                m_TriggerActions.Add(action);
                    RegisterTpiChildCell(action);
                }
            }
        }
        
        return (m_AfcActionArray != null ) 
            && (m_AfcActionArray->m_cMaxIndex == m_TriggerActions.Count);
    }
            

    protected override void Dispose(bool disposing)
    {
        // On explicit disposal DestroyCell runs first, and the finally block still releases the
        // base if it throws; the finalizer path skips DestroyCell and only calls
        // base.Dispose(false).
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

}
