#pragma warning disable 108

using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The handlers behind the dispatched LATriggerResource calls, and its set-up and clean-up.
/// </summary>
internal abstract partial class LATriggerResource
{
    //
    // Construction.

    /// <summary>
    /// Wraps a native event or action. The clause is null for a resource that belongs to no clause
    /// yet; such a resource owns its native object.
    /// </summary>
    protected unsafe LATriggerResource(LATriggerClause clause, CjmTriggerResource* afcResource)
        : this()
    {
        m_LAClause = clause;
        m_AfcTriggerResource = afcResource;
        m_DestroyAfcTriggerResource = (clause == null);
        CreateBridgeCells();
    }

    //
    // Properties.

    /// <summary>The definition as the native resource holds it.</summary>
    public unsafe string GetDefinition()
    {
        if (m_AfcTriggerResource == null)
            return null;
        return Module1.CjmTriggerResource_GetDefinition(m_AfcTriggerResource);
    }

    //
    // Methods.

    /// <summary>Asks the trigger program whether the expression would be accepted as a definition.</summary>
    public virtual bool IsExpressionValid(string expression)
    {
        object result = NetRoot.Dispatch(
            new IsExpressionValidDelegate(OnIsExpressionValid), expression);
        return result is bool && (bool)result;
    }

    //
    // Handlers (called on the proper thread).

    protected unsafe object OnIsExpressionValid(string expression)
    {
        if (m_AfcTriggerResource == null)
            return false;
        return Module1.CjmTriggerResource_IsExpressionValid(m_AfcTriggerResource, expression);
    }

    protected unsafe void OnDefinition(string expression, string assemblyName)
    {
        if (m_AfcTriggerResource == null)
            throw new InvalidOperationException("The trigger resource no longer exists.");

        if (!Module1.CjmTriggerResource_IsExpressionValid(m_AfcTriggerResource, expression))
        {
            HandleInvalidExpression();
            return;
        }

        JmTriggerResourceStatus status = default(JmTriggerResourceStatus);
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerResource_SetDefinition(m_AfcTriggerResource, expression, &status);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
        HandleAfcResourceStatus(&status);
    }

    protected unsafe void OnDefault(string assemblyName)
    {
        if (m_AfcTriggerResource == null)
            return;

        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmTriggerResource_Default(m_AfcTriggerResource);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    //
    // Clean up.

    /// <summary>Stops the updates from the native resource and drops the links to it.</summary>
    protected override unsafe void CleanUp()
    {
        if (m_DefinitionBridgeCell != null)
        {
            RemoveBridgeCell(m_DefinitionBridgeCell);
            m_DefinitionBridgeCell = null;
        }

        if (m_DefaultedBridgeCell != null)
        {
            RemoveBridgeCell(m_DefaultedBridgeCell);
            m_DefaultedBridgeCell = null;
        }

        m_LAClause = null;
        m_AfcTriggerResource = null;
        m_DestroyAfcTriggerResource = false;

        base.CleanUp();
    }
}
