/*
 * Wraps an unmanaged CjmTriggerState and its clause array as a managed proxy cell, with a managed
 * list for the clause wrappers. Label, AddClause, InsertClause, RemoveClause and Default route
 * their work through NetRoot.Dispatch to On handlers, and all but Label also pass the calling
 * assembly's full name. Label is the one path that reports failure back: its handler returns an
 * Exception that the setter rethrows to the caller. Changes are announced through hand-written
 * event accessors over private delegate fields, and Dispose tears the cell down before releasing
 * the base.
 */
#pragma warning disable 108

using System;
using System.Collections;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.TpiNet.Acq;
using Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig;

internal partial class LATriggerState : TpiProxyCell, ILATriggerState
{
    //
    // Instance Variables.
    protected LATrigger m_LATrigger;

    // unmanaged corresponding object
    protected unsafe CjmTriggerState*   m_AfcTriggerState;
    /// <summary>
    /// Unmanaged clause array held alongside the state itself; the managed list below holds the
    /// clause wrappers.
    /// </summary>
    protected unsafe CjmTriggerClauseArray* m_AfcTriggerClauseArray;

    // Array of ILATriggerClause objects.
    protected ArrayList m_TriggerClauses;
	
    // Bridge cells.
    protected unsafe CnetmAfcBridgeCell*    m_DeletedNotifyBridgeCell;
    /// <summary>
    /// One cell for each notification source on the state: label, clause array and defaulting, next
    /// to the deletion notice above.
    /// </summary>
    protected unsafe CnetmAfcBridgeCell*    m_LabelBridgeCell;
    protected unsafe CnetmAfcBridgeCell*    m_ClauseArrayBridgeCell;
    protected unsafe CnetmAfcBridgeCell*    m_DefaultedBridgeCell;

    protected bool         m_DestroyAfcTriggerState;

    //
    // Construction.
    public unsafe LATriggerState()
        : base(AFC_STATE_PRIORITY)
    {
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
    public virtual string Label
    { 
        // Unlike the other setters, no assembly name is passed. OnLabel's return value comes back
        // through Dispatch: an Exception is rethrown here, while null or any non-Exception result
        // counts as success.
        set {
            // Invoke on set on proper thread.
            Exception e = NetRoot.Dispatch(
                new LabelDelegate(OnLabel), value
                ) as Exception;
            
		    if (e != null)
			    throw e;
        }
    }

    //
    // Events

    // LabelChanged.
    public delegate Exception LabelDelegate(string label);
    
    public virtual event ObjectEventHandler LabelChanged
    {
        add { _LabelChanged =
            (ObjectEventHandler) Delegate.Combine(_LabelChanged, value);  }
        remove { _LabelChanged =
            (ObjectEventHandler) Delegate.Remove(_LabelChanged, value); }
    }
    private ObjectEventHandler _LabelChanged;

    //
    // methods

    // AddClause
    public delegate void AddClauseHandler(IDataSourceTriggerClause clause, string assemblyName);

    /// <summary>
    /// The clause mutators evaluate GetCallingAssembly before dispatch, so the handler sees the
    /// external caller's assembly; indices are passed on unchecked.
    /// </summary>
    public virtual void AddClause(IDataSourceTriggerClause clause)
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new AddClauseHandler(this.OnAddClause),
                    clause, System.Reflection.Assembly.GetCallingAssembly().FullName);
    }

    // InsertClause
    public delegate void InsertClauseHandler(int index, 
            IDataSourceTriggerClause clause, string assemblyName);
        
    public virtual void InsertClause(int index, IDataSourceTriggerClause clause)
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new InsertClauseHandler(this.OnInsertClause),
             index, clause, System.Reflection.Assembly.GetCallingAssembly().FullName);
    }

    // RemoveClause
    public delegate void RemoveClauseHandler(int index, string assemblyName);
        
    public virtual void RemoveClause(int index)
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new RemoveClauseHandler(this.OnRemoveClause),
                        index, System.Reflection.Assembly.GetCallingAssembly().FullName);
    }

    // NumberOfClauses Changed.

    public virtual event ObjectEventHandler NumberOfClausesChanged
    {
        add { _NumberOfClausesChanged =
              (ObjectEventHandler) Delegate.Combine(_NumberOfClausesChanged, value); }
        remove { _NumberOfClausesChanged =
                 (ObjectEventHandler) Delegate.Remove(_NumberOfClausesChanged, value); }
    }
    private ObjectEventHandler _NumberOfClausesChanged;

    // Default
    // Caled on proper thread.
    public delegate void DefaultHandler(string assemblyName);
    
    /// <summary>
    /// Resets the state through OnDefault; no result is returned to the caller.
    /// </summary>
    public virtual void Default()
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new DefaultHandler(this.OnDefault),
                            System.Reflection.Assembly.GetCallingAssembly().FullName);
    }

    /// <summary>
    /// Typed as plain EventHandler, unlike the ObjectEventHandler events above.
    /// </summary>
    public virtual event EventHandler Defaulted
    {
        add { _Defaulted = (EventHandler) Delegate.Combine(_Defaulted, value); }
        remove { _Defaulted = (EventHandler) Delegate.Remove(_Defaulted, value); }
    }
    private EventHandler _Defaulted;

    public unsafe CjmTriggerState* GetAfcTriggerState()
    {
        return m_AfcTriggerState;
    }
    
    //
    // Internal.
    protected override void Dispose(bool disposing)
    {
        // Explicit disposal runs DestroyCell, which calls CleanUp, then base.Dispose(true) in a
        // finally block; the finalizer path skips CleanUp.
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
