#pragma warning disable 108

using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.TpiNet.Acq;
using Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig;

/// <summary>
/// An event of a trigger clause: the wrapper of one entry of the clause's native event array.
/// </summary>
internal partial class LATriggerEvent : LATriggerResource, ILATriggerEvent, ICloneable
{
    //
    // Construction.

    /// <summary>Wraps the event at the index of the clause's event array.</summary>
    public unsafe LATriggerEvent(LATriggerClause clause, int index)
        : base(clause, clause.GetAfcEventAt(index))
    {
    }

    /// <summary>Wraps an event that belongs to no clause yet.</summary>
    public unsafe LATriggerEvent(CjmTriggerResource* afcEvent)
        : base(null, afcEvent)
    {
    }

    //
    // ICloneable Members

    /// <summary>A copy of the event that belongs to no clause.</summary>
    public virtual unsafe object Clone()
    {
        if (m_AfcTriggerResource == null)
            throw new InvalidOperationException("The trigger event no longer exists.");
        return new LATriggerEvent(Module1.CjmTriggerResource_Clone(m_AfcTriggerResource));
    }

    //
    // Internal.

    protected override void HandleInvalidExpression()
    {
        throw new ArgumentException("The event definition is not a valid trigger event expression.");
    }

    protected override unsafe void HandleAfcResourceStatus(JmTriggerResourceStatus* status)
    {
        if (status->m_actionStatus != (JmTrigActionStatus)0)
        {
            throw new ArgumentException("The event definition conflicts with the current trigger definition.");
        }
    }
}
