#pragma warning disable 108

using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// An action of a trigger clause: the wrapper of one entry of the clause's native action array.
/// </summary>
internal partial class LATriggerAction : LATriggerResource, ILATriggerAction, IDataSourceTriggerAction, ICloneable
{
    //
    // Construction.

    /// <summary>Wraps the action at the index of the clause's action array.</summary>
    public unsafe LATriggerAction(LATriggerClause clause, int index)
        : base(clause, clause.GetAfcActionAt(index))
    {
    }

    /// <summary>Wraps an action that belongs to no clause yet.</summary>
    public unsafe LATriggerAction(CjmTriggerResource* afcAction)
        : base(null, afcAction)
    {
    }

    //
    // ICloneable Members

    /// <summary>A copy of the action that belongs to no clause.</summary>
    public virtual unsafe object Clone()
    {
        if (m_AfcTriggerResource == null)
            throw new InvalidOperationException("The trigger action no longer exists.");
        return new LATriggerAction(Module1.CjmTriggerResource_Clone(m_AfcTriggerResource));
    }

    //
    // Internal.

    protected override void HandleInvalidExpression()
    {
        throw new ArgumentException("The action definition is not a valid trigger action expression.");
    }

    /// <summary>A conflict the trigger program reports becomes the SDK's resource exception.</summary>
    protected override unsafe void HandleAfcResourceStatus(JmTriggerResourceStatus* status)
    {
        TlaTriggerResourceException e = Module1.dka(TriggerResource.Action, status->m_actionStatus);
        if (e != null)
            throw e;
    }
}
