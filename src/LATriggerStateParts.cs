/*
 * Wraps one native trigger state. It keeps an LATriggerClause for each valid clause in the native
 * clause array and watches four native cells through bridge cells: the state itself, its label,
 * its defaulted flag and the clause array. Update maps each notification to an action: deletion
 * marks the object garbage, a clause-array change rebuilds the wrappers and raises
 * NumberOfClausesChanged, and label or default changes raise their events. The On handlers change
 * native data inside global transactions and leave m_TriggerClauses for Update to rebuild. CleanUp
 * removes every bridge cell and disposes the clause wrappers.
 */
#pragma warning disable 108

using System;
using System.Collections;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The handlers behind the dispatched LATriggerState calls, the read side of the state, and its
/// set-up, update and clean-up.
/// </summary>
internal partial class LATriggerState
{
    //
    // Construction.

    /// <summary>Wraps a native state of the trigger and builds a wrapper for each of its clauses.</summary>
    public unsafe LATriggerState(LATrigger trigger, CjmTriggerState* afcState)
        : this()
    {
        m_LATrigger = trigger;
        m_AfcTriggerState = afcState;
        m_DestroyAfcTriggerState = false;
        m_TriggerClauses = new ArrayList();

        // The object ends up marked garbage unless both the state and its clause array exist. If
        // anything in the try throws, disposeParent is still true, so the finally marks it garbage
        // as well.
        bool disposeParent = true;
        try
        {
            if (afcState != null)
            {
                m_AfcTriggerClauseArray = Module1.CjmTriggerState_GetClauseArray(afcState);
                // The state's own cell is watched so that Update can mark this object garbage when
                // the native state is deleted.
                m_DeletedNotifyBridgeCell = AddBridgeCell(&afcState->m_cell, AFC_STATE_PRIORITY);
                m_LabelBridgeCell = AddBridgeCell(&afcState->m_label, AFC_STATE_PRIORITY);
                m_DefaultedBridgeCell = AddBridgeCell(&afcState->m_defaulted, AFC_STATE_PRIORITY);
                if (m_AfcTriggerClauseArray != null)
                {
                    m_ClauseArrayBridgeCell = AddBridgeCell(&m_AfcTriggerClauseArray->m_cell, AFC_STATE_PRIORITY);
                    FillClauseArray();
                }
            }
            disposeParent = (afcState == null || m_AfcTriggerClauseArray == null);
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
        if (m_AfcTriggerState == null)
            return null;
        return Module1.CjmTriggerState_GetLabel(m_AfcTriggerState);
    }

    public virtual int NumberOfClauses
    {
        // Counts only the wrappers kept, so clauses whose wrapper was invalid are not included.
        get { return m_TriggerClauses.Count; }
    }

    public virtual IDataSourceTriggerClause GetClause(int index)
    {
        // There is no range check here; an out-of-range index throws from ArrayList.
        return (IDataSourceTriggerClause) m_TriggerClauses[index];
    }

    public virtual ILATriggerClause GetLAClause(int index)
    {
        return (ILATriggerClause) m_TriggerClauses[index];
    }

    //
    // Internal.

    /// <summary>
    /// Rebuilds the clause wrappers from the native array; true when every native clause got a
    /// valid wrapper.
    /// </summary>
    private unsafe bool FillClauseArray()
    {
        if (m_AfcTriggerClauseArray == null)
            return false;

        // Existing wrappers are disposed first, so each rebuild starts from an empty list and
        // never holds two wrappers for one native clause.
        ClearClauseArray();
        for (int i = 0, count = Module1.CjmTriggerClauseArray_GetSize(m_AfcTriggerClauseArray); i < count; i++)
        {
            LATriggerClause clause = new LATriggerClause(this,
                Module1.CjmTriggerClauseArray_GetAt(m_AfcTriggerClauseArray, i));
            // Only valid wrappers are kept and registered as child cells. With 3 native clauses of
            // which one is invalid, the list holds 2 and the method returns false.
            if (clause.IsValid)
            {
                m_TriggerClauses.Add(clause);
                RegisterTpiChildCell(clause);
            }
        }
        return Module1.CjmTriggerClauseArray_GetSize(m_AfcTriggerClauseArray) == m_TriggerClauses.Count;
    }

    private void ClearClauseArray()
    {
        foreach (LATriggerClause clause in m_TriggerClauses)
        {
            clause.Dispose();
        }
        m_TriggerClauses.Clear();
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (bridgeCell == m_DeletedNotifyBridgeCell)
        {
            // After the native state is deleted, only the garbage flag is set and no event is
            // raised.
            SetIsGarbage(true);
        }
        else if (bridgeCell == m_ClauseArrayBridgeCell)
        {
            FillClauseArray();
            NetRoot.RaiseEvent(_NumberOfClausesChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_LabelBridgeCell)
        {
            NetRoot.RaiseEvent(_LabelChanged, this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_DefaultedBridgeCell)
        {
            NetRoot.RaiseEvent(_Defaulted, this, EventArgs.Empty);
        }
    }

    //
    // Handlers (called on the proper thread).

    /// <summary>A label another state already has is refused; the error goes back to the caller.</summary>
    protected unsafe Exception OnLabel(string label)
    {
        // Errors are returned, not thrown; null means the label was set.
        if (m_AfcTriggerState == null)
            return new InvalidOperationException("The trigger state no longer exists.");

        bool accepted;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            accepted = Module1.CjmTriggerState_SetLabel(m_AfcTriggerState, label);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
        // accepted is read after the transaction has ended, so the ArgumentException is built
        // outside it.
        if (!accepted)
            return new ArgumentException("The label is empty or already used by another state.", "label");
        return null;
    }

    protected void OnAddClause(IDataSourceTriggerClause clause, string assemblyName)
    {
        // Appends by inserting at the wrapper count, which OnInsertClause checks against the
        // native array size.
        OnInsertClause(m_TriggerClauses.Count, clause, assemblyName);
    }

    /// <summary>
    /// Puts the clause's native clause into the clause array. A clause that is not a free clone is
    /// copied first, so one native clause is never in two states.
    /// </summary>
    protected unsafe void OnInsertClause(int index, IDataSourceTriggerClause clause, string assemblyName)
    {
        LATriggerClause laClause = clause as LATriggerClause;
        // Storage clauses and wrappers with no native clause are refused, along with clause types
        // from elsewhere.
        if (laClause == null || laClause is LATriggerStorage || laClause.GetAfcTriggerClause() == null)
            throw new ArgumentException("The clause was not created by this trigger.", "clause");
        if (m_AfcTriggerClauseArray == null)
            throw new InvalidOperationException("The trigger state no longer exists.");
        // The index may equal the size, which appends; for a 2-clause array, 0 to 2 are accepted.
        if (index < 0 || index > Module1.CjmTriggerClauseArray_GetSize(m_AfcTriggerClauseArray))
            throw new ArgumentOutOfRangeException("index");

        CjmTriggerClause* afcClause = laClause.GetAfcTriggerClause();
        // Releasing ownership hands the wrapper's native clause to the array; otherwise the array
        // receives a clone and the original stays where it is.
        if (laClause.OwnsAfcTriggerClause)
            laClause.ReleaseAfcTriggerClauseOwnership();
        else
            afcClause = Module1.CjmTriggerClause_Clone(afcClause);

        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerClauseArray_InsertAt(m_AfcTriggerClauseArray, index, afcClause);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe void OnRemoveClause(int index, string assemblyName)
    {
        if (m_AfcTriggerClauseArray == null)
            throw new InvalidOperationException("The trigger state no longer exists.");
        if (index < 0 || index >= Module1.CjmTriggerClauseArray_GetSize(m_AfcTriggerClauseArray))
            throw new ArgumentOutOfRangeException("index");

        // The pointer is fetched before removal, because it can no longer be reached by index
        // afterwards, and is deleted once it has left the array.
        CjmTriggerClause* afcClause = Module1.CjmTriggerClauseArray_GetAt(m_AfcTriggerClauseArray, index);
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerClauseArray_RemoveAt(m_AfcTriggerClauseArray, index);
            Module1.CjmTriggerClause_Delete(afcClause);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected unsafe void OnDefault(string assemblyName)
    {
        // A state that is already gone makes this a no-op, whereas OnLabel returns an error and
        // the clause handlers throw.
        if (m_AfcTriggerState == null)
            return;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerState_Default(m_AfcTriggerState);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    //
    // Clean up.

    protected override unsafe void CleanUp()
    {
        if (m_DeletedNotifyBridgeCell != null)
        {
            RemoveBridgeCell(m_DeletedNotifyBridgeCell);
            m_DeletedNotifyBridgeCell = null;
        }
        if (m_LabelBridgeCell != null)
        {
            RemoveBridgeCell(m_LabelBridgeCell);
            m_LabelBridgeCell = null;
        }
        if (m_ClauseArrayBridgeCell != null)
        {
            RemoveBridgeCell(m_ClauseArrayBridgeCell);
            m_ClauseArrayBridgeCell = null;
        }
        if (m_DefaultedBridgeCell != null)
        {
            RemoveBridgeCell(m_DefaultedBridgeCell);
            m_DefaultedBridgeCell = null;
        }

        // The clause wrappers are disposed after all bridge cells have been removed.
        if (m_TriggerClauses != null)
            ClearClauseArray();

        m_LATrigger = null;
        m_AfcTriggerState = null;
        m_AfcTriggerClauseArray = null;
        m_DestroyAfcTriggerState = false;

        base.CleanUp();
    }
}
