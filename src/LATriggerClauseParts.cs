/*
 * Wraps a native trigger clause and keeps managed wrapper lists of its events and actions in step
 * with the clause's native arrays. The constructor stores the native pointers and calls
 * InitializeClause, which registers bridge cells on the clause and both arrays; Update later
 * matches the cell that changed against those fields to refill a list or raise a change event. The
 * On handlers change the native clause inside a GblBeginTransaction/GblEndTransaction pair, and
 * the CanAdd queries reach their handlers through NetRoot.Dispatch. A clause with no state owns
 * its native clause until ReleaseAfcTriggerClauseOwnership, and CleanUp deletes that clause only
 * while the ownership flag is still set.
 */
#pragma warning disable 108

using System;
using System.Collections;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The handlers behind the dispatched LATriggerClause calls, the read side of the clause, and its
/// set-up, update and clean-up.
/// </summary>
internal partial class LATriggerClause : ICloneable
{
    //
    // Construction.

    /// <summary>
    /// Wraps a native clause. The state is null for a clause that belongs to no state yet (a clone);
    /// such a clause owns its native object.
    /// </summary>
    public unsafe LATriggerClause(LATriggerState state, CjmTriggerClause* afcClause)
        : this()
    {
        m_LATriggerState = state;
        m_AfcTriggerClause = afcClause;
        m_DestroyAfcTriggerClause = (state == null);
        if (afcClause != null)
        {
            // The array pointers must be stored before InitializeClause, which reads them to
            // choose the bridge cells it adds and to decide whether the object is garbage; with a
            // null clause they are not set here.
            m_AfcEventArray = afcClause->m_pEventArray;
            m_AfcActionArray = afcClause->m_pActionArray;
        }
        InitializeClause();
    }

    /// <summary>
    /// Listens to the native clause and its arrays and builds the event and action wrappers. The
    /// object is garbage when a native part it needs is missing.
    /// </summary>
    protected unsafe void InitializeClause()
    {
        // The lists are made before any bridge cell or fill, so the Fill calls have somewhere to
        // put wrappers and the count properties work even on a garbage clause.
        m_TriggerEvents = new ArrayList();
        m_TriggerActions = new ArrayList();

        // Starting at true means an exception from AddBridgeCell or a fill still marks the object
        // garbage in the finally block, while the exception itself propagates.
        bool disposeParent = true;
        try
        {
            if (m_AfcTriggerClause != null)
            {
                m_DeletedNotifyBridgeCell = AddBridgeCell(&m_AfcTriggerClause->m_cell, AFC_STATE_PRIORITY);
                m_LabelBridgeCell = AddBridgeCell(&m_AfcTriggerClause->m_label, AFC_STATE_PRIORITY);
                m_EventLogicBridgeCell = AddBridgeCell(&m_AfcTriggerClause->m_eventLogic, AFC_STATE_PRIORITY);
                m_DefaultedBridgeCell = AddBridgeCell(&m_AfcTriggerClause->m_defaulted, AFC_STATE_PRIORITY);
            }
            if (m_AfcEventArray != null)
            {
                m_EventArrayBridgeCell = AddBridgeCell(&m_AfcEventArray->m_cell, AFC_STATE_PRIORITY);
                FillEventArray();
            }
            if (m_AfcActionArray != null)
            {
                m_ActionArrayBridgeCell = AddBridgeCell(&m_AfcActionArray->m_cell, AFC_STATE_PRIORITY);
                FillActionArray();
            }
            // Only a missing event array makes the clause garbage; a clause without an action
            // array stays usable, with no action wrappers and CanAddAction false.
            disposeParent = (m_AfcEventArray == null);
        }
        finally
        {
            SetIsGarbage(disposeParent);
        }
    }

    //
    // Read side.

    public unsafe string GetLabel()
    {
        if (m_AfcTriggerClause == null)
            return null;
        return Module1.CjmTriggerClause_GetLabel(m_AfcTriggerClause);
    }

    public virtual int NumberOfEvents
    {
        get { return m_TriggerEvents.Count; }
    }

    public virtual int NumberOfActions
    {
        get { return m_TriggerActions.Count; }
    }

    public virtual IDataSourceTriggerEvent GetEvent(int index)
    {
        return (IDataSourceTriggerEvent) m_TriggerEvents[index];
    }

    public virtual IDataSourceTriggerAction GetAction(int index)
    {
        return (IDataSourceTriggerAction) m_TriggerActions[index];
    }

    public virtual ILATriggerAction GetLAAction(int index)
    {
        return (ILATriggerAction) m_TriggerActions[index];
    }

    /// <summary>True while the clause has room for one more action.</summary>
    public virtual unsafe bool CanAddAction()
    {
        // Example: if the limit were 4, a clause whose m_cMaxIndex is 3 has room and one at 4 does
        // not; a clause with no action array never has room.
        return m_AfcActionArray != null
            && m_AfcActionArray->m_cMaxIndex < Module1.TRIGGER_CLAUSE_MAX_ACTIONS;
    }

    /// <summary>True when the trigger program would accept the action in this clause.</summary>
    public virtual bool CanAddAction(IDataSourceTriggerAction action)
    {
        // Dispatch runs OnCanAddAction through NetRoot and hands back its result as an object; a
        // null or any non-bool result reads as false.
        object result = NetRoot.Dispatch(new CanAddActionDelegate(OnCanAddAction), action);
        return result is bool && (bool)result;
    }

    /// <summary>True when the event is one this trigger made.</summary>
    public virtual bool CanAddEvent(IDataSourceTriggerEvent @event)
    {
        object result = NetRoot.Dispatch(new CanAddEventDelegate(OnCanAddEvent), @event);
        return result is bool && (bool)result;
    }

    //
    // ICloneable Members

    /// <summary>A copy of the clause, with copies of its events and actions, in no state.</summary>
    public virtual unsafe object Clone()
    {
        if (m_AfcTriggerClause == null)
            throw new InvalidOperationException("The trigger clause no longer exists.");
        // The native copy is wrapped with a null state, so the new wrapper owns it and deletes it
        // in CleanUp unless a state later calls ReleaseAfcTriggerClauseOwnership.
        return new LATriggerClause(null, Module1.CjmTriggerClause_Clone(m_AfcTriggerClause));
    }

    //
    // Internal.

    public unsafe CjmTriggerResource* GetAfcEventAt(int index)
    {
        if (m_AfcEventArray == null)
            return null;
        // The index is passed straight to the native array with no range check here; callers keep
        // it within the array.
        return (CjmTriggerResource*) Module1.jj_GetAt(m_AfcEventArray, index);
    }

    public unsafe CjmTriggerResource* GetAfcActionAt(int index)
    {
        if (m_AfcActionArray == null)
            return null;
        return (CjmTriggerResource*) Module1.jj_GetAt(m_AfcActionArray, index);
    }

    /// <summary>True when this clause owns the native clause (a clone not yet in a state).</summary>
    public bool OwnsAfcTriggerClause
    {
        get { return m_DestroyAfcTriggerClause; }
    }

    /// <summary>Called when a state takes the native clause of this clone over.</summary>
    public void ReleaseAfcTriggerClauseOwnership()
    {
        // After this call CleanUp of this wrapper no longer deletes the native clause, which then
        // belongs to the state that took it.
        m_DestroyAfcTriggerClause = false;
    }

    private void ClearEventArray()
    {
        // Each wrapper is disposed before the list is cleared, so no wrapper removed here stays
        // usable through the clause.
        foreach (LATriggerEvent evt in m_TriggerEvents)
        {
            evt.Dispose();
        }
        m_TriggerEvents.Clear();
    }

    private void ClearActionArray()
    {
        foreach (LATriggerAction action in m_TriggerActions)
        {
            action.Dispose();
        }
        m_TriggerActions.Clear();
    }

    protected void RaiseDefaulted()
    {
        NetRoot.RaiseEvent(_Defaulted, this, EventArgs.Empty);
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Each branch compares against one stored bridge cell, so a cell this clause did not
        // register falls through all of them and changes nothing.
        if (bridgeCell == m_DeletedNotifyBridgeCell)
        {
            // The native clause has been deleted: this wrapper can no longer be used.
            SetIsGarbage(true);
        }
        else if (bridgeCell == m_EventArrayBridgeCell)
        {
            // The list is refilled before the event is raised, so handlers that read
            // NumberOfEvents see the new count.
            FillEventArray();
            NetRoot.RaiseEvent(_NumberOfEventsChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_ActionArrayBridgeCell)
        {
            FillActionArray();
            NetRoot.RaiseEvent(_NumberOfActionsChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_LabelBridgeCell)
        {
            NetRoot.RaiseEvent(_LabelChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_EventLogicBridgeCell)
        {
            NetRoot.RaiseEvent(_EventLogicChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_DefaultedBridgeCell)
        {
            RaiseDefaulted();
        }
    }

    //
    // Handlers (called on the proper thread).

    protected unsafe void OnLabel(string label)
    {
        if (m_AfcTriggerClause == null)
            return;
        // With no native clause the call returns quietly, unlike the insert and remove handlers,
        // which throw.
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerClause_SetLabel(m_AfcTriggerClause, label);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe void OnEventLogic(LogicOperator logic, string assemblyName)
    {
        if (m_AfcTriggerClause == null)
            return;
        // The logic operator is converted before the transaction opens, so if the conversion
        // throws, no transaction is left open.
        JtmClauseType clauseType = Module1.dkc(logic);
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerClause_SetClauseType(m_AfcTriggerClause, clauseType);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected object OnCanAddEvent(IDataSourceTriggerEvent @event)
    {
        // This accepts any live event this trigger made; whether it already sits in a clause does
        // not matter, because OnInsertEvent copies such an event.
        return (@event is LATriggerEvent) && !((LATriggerEvent) @event).IsGarbage;
    }

    protected void OnAddEvent(IDataSourceTriggerEvent @event, string assemblyName)
    {
        // Appending is an insert at the wrapper count, which matches the native array as long as
        // the list was refilled after its last change.
        OnInsertEvent(m_TriggerEvents.Count, @event, assemblyName);
    }

    /// <summary>
    /// Puts the event's native resource into the event array. An event that already belongs to a
    /// clause is copied first, so one native event is never in two clauses.
    /// </summary>
    protected unsafe void OnInsertEvent(int index, IDataSourceTriggerEvent @event, string assemblyName)
    {
        LATriggerEvent evt = @event as LATriggerEvent;
        if (evt == null || evt.GetAfcTriggerResource() == null)
            throw new ArgumentException("The event was not created by this trigger.", "event");
        if (m_AfcEventArray == null)
            throw new InvalidOperationException("The trigger clause no longer exists.");
        // Insertion accepts 0 through m_cMaxIndex, the last being an append; for example, with
        // m_cMaxIndex 3 the indexes 0 to 3 pass and 4 throws.
        if (index < 0 || index > m_AfcEventArray->m_cMaxIndex)
            throw new ArgumentOutOfRangeException("index");

        CjmTriggerResource* afcEvent = evt.GetAfcTriggerResource();
        // An event already in a clause is replaced by a native copy; a free event's own resource
        // goes into the array as it is.
        if (evt.GetLATriggerClause() != null)
            afcEvent = Module1.CjmTriggerResource_Clone(afcEvent);

        Module1.GblBeginTransaction(0, 0);
        try
        {
            // The wrapper list is not touched here; it changes when the event array's bridge cell
            // reaches Update.
            Module1.jj_InsertAt(m_AfcEventArray, index, afcEvent);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe void OnRemoveEvent(int index, string assemblyName)
    {
        if (m_AfcEventArray == null)
            throw new InvalidOperationException("The trigger clause no longer exists.");
        // Removal accepts 0 up to m_cMaxIndex minus one; for example, with m_cMaxIndex 3 the
        // indexes 0 to 2 pass.
        if (index < 0 || index >= m_AfcEventArray->m_cMaxIndex)
            throw new ArgumentOutOfRangeException("index");

        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.jj_RemoveAt(m_AfcEventArray, index);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe object OnCanAddAction(IDataSourceTriggerAction action)
    {
        LATriggerAction laAction = action as LATriggerAction;
        if (laAction == null || laAction.GetAfcTriggerResource() == null || m_AfcTriggerClause == null)
            return false;
        // Only a zero status counts as acceptance; any other status the native clause returns
        // makes this false.
        return Module1.CjmTriggerClause_CanAddAction(m_AfcTriggerClause, laAction.GetAfcTriggerResource())
            == (JmTrigActionStatus)0;
    }

    protected unsafe void OnAddAction(IDataSourceTriggerAction action, string assemblyName)
    {
        OnInsertAction(m_TriggerActions.Count, action, assemblyName);
    }

    /// <summary>
    /// Puts the action's native resource into the action array; a conflict the trigger program
    /// reports is thrown as a TlaTriggerResourceException.
    /// </summary>
    protected unsafe void OnInsertAction(int index, IDataSourceTriggerAction action, string assemblyName)
    {
        LATriggerAction laAction = action as LATriggerAction;
        if (laAction == null || laAction.GetAfcTriggerResource() == null)
            throw new ArgumentException("The action was not created by this trigger.", "action");
        if (m_AfcTriggerClause == null || m_AfcActionArray == null)
            throw new InvalidOperationException("The trigger clause no longer exists.");
        if (index < 0 || index > m_AfcActionArray->m_cMaxIndex)
            throw new ArgumentOutOfRangeException("index");

        CjmTriggerResource* afcAction = laAction.GetAfcTriggerResource();
        if (laAction.GetLATriggerClause() != null)
            afcAction = Module1.CjmTriggerResource_Clone(afcAction);

        // The status is kept outside the try so it can be checked after the transaction has
        // closed.
        JmTrigActionStatus status;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            status = Module1.CjmTriggerClause_InsertAction(m_AfcTriggerClause, index, afcAction);
        }
        finally
        {
            Module1.GblEndTransaction();
        }

        // The conflict is turned into an exception only after GblEndTransaction, so a rejected
        // insert still closes its transaction; a null result means no conflict.
        TlaTriggerResourceException e = Module1.dka(TriggerResource.Action, status);
        if (e != null)
            throw e;
    }

    protected unsafe void OnRemoveAction(int index, string assemblyName)
    {
        if (m_AfcActionArray == null)
            throw new InvalidOperationException("The trigger clause no longer exists.");
        if (index < 0 || index >= m_AfcActionArray->m_cMaxIndex)
            throw new ArgumentOutOfRangeException("index");

        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.jj_RemoveAt(m_AfcActionArray, index);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected virtual unsafe void OnDefault(string assemblyName)
    {
        if (m_AfcTriggerClause == null)
            return;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            // No event is raised here; Defaulted is raised from Update when the clause's defaulted
            // cell reports a change.
            Module1.CjmTriggerClause_Default(m_AfcTriggerClause);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    //
    // Clean up.

    /// <summary>Stops the updates from the native clause, disposes the wrappers and drops the links.</summary>
    protected override unsafe void CleanUp()
    {
        // Every bridge cell is removed before the wrappers are disposed, so no Update can refill
        // the lists or raise events during clean-up.
        if (m_DeletedNotifyBridgeCell != null)
        {
            RemoveBridgeCell(m_DeletedNotifyBridgeCell);
            m_DeletedNotifyBridgeCell = null;
        }
        if (m_EventArrayBridgeCell != null)
        {
            RemoveBridgeCell(m_EventArrayBridgeCell);
            m_EventArrayBridgeCell = null;
        }
        if (m_ActionArrayBridgeCell != null)
        {
            RemoveBridgeCell(m_ActionArrayBridgeCell);
            m_ActionArrayBridgeCell = null;
        }
        if (m_LabelBridgeCell != null)
        {
            RemoveBridgeCell(m_LabelBridgeCell);
            m_LabelBridgeCell = null;
        }
        if (m_EventLogicBridgeCell != null)
        {
            RemoveBridgeCell(m_EventLogicBridgeCell);
            m_EventLogicBridgeCell = null;
        }
        if (m_DefaultedBridgeCell != null)
        {
            RemoveBridgeCell(m_DefaultedBridgeCell);
            m_DefaultedBridgeCell = null;
        }

        if (m_TriggerEvents != null)
            ClearEventArray();
        if (m_TriggerActions != null)
            ClearActionArray();

        // A clone that never went into a state takes its native clause with it.
        if (m_DestroyAfcTriggerClause && m_AfcTriggerClause != null)
            Module1.CjmTriggerClause_Delete(m_AfcTriggerClause);

        // The links are dropped after the optional delete, which still needs the clause pointer;
        // the ownership flag is cleared so a second CleanUp deletes nothing.
        m_LATriggerState = null;
        m_AfcTriggerClause = null;
        m_AfcEventArray = null;
        m_AfcActionArray = null;
        m_DestroyAfcTriggerClause = false;

        // The base clean-up runs last, once this clause has released its own cells and wrappers.
        base.CleanUp();
    }
}
