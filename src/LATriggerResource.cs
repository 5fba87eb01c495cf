/*
 * Base for managed proxies of unmanaged CjmTriggerResource objects that belong to an
 * LATriggerClause. Writes to Definition and calls to Default are handed to NetRoot.Dispatch with
 * the calling assembly's name. The unmanaged side reports changes back through two bridge cells
 * that CreateBridgeCells attaches. Update matches an incoming bridge cell by pointer against those
 * two and raises DefinitionChanged or Defaulted. Subclasses supply the handling for invalid
 * expressions and unmanaged resource status.
 */
#pragma warning disable 108

using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.TpiNet.Acq;
using Zalrotor.LogicAnalyzer.TpiNet.Acq.Trig;

internal abstract partial class LATriggerResource : TpiProxyCell
{
    //
    // Instance Variables.
    protected LATriggerClause m_LAClause;

    // unmanaged corresponding object
    protected unsafe CjmTriggerResource*   m_AfcTriggerResource;

    // Bridge cells.
    protected unsafe CnetmAfcBridgeCell*    m_DefinitionBridgeCell;
    /// <summary>
    /// Attached by CreateBridgeCells; Update compares incoming pointers against these two to decide
    /// which event to raise.
    /// </summary>
    protected unsafe CnetmAfcBridgeCell*    m_DefaultedBridgeCell;

    // Orphan Disposer.
    protected OrphanDisposer m_Orphanage;

    protected bool         m_DestroyAfcTriggerResource;

    //
    // Construction.
    public unsafe LATriggerResource()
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
    public virtual string Definition
    {
        // Invoke on proper thread.

        set {
            // Write-only; the new expression and the setter's calling assembly name go to
            // OnDefinition through the dispatcher, and the setter returns nothing about the
            // outcome.
            NetRoot.Dispatch(new DefinitionDelegate(OnDefinition), 
                value, System.Reflection.Assembly.GetCallingAssembly().FullName);
        }
    }

    //
    // Events.

    //  DefinitionChanged.
    public delegate void DefinitionDelegate(string expression, string assemblyName);
    
	public virtual event ObjectEventHandler DefinitionChanged
	{
		add { _DefinitionChanged =
			  (ObjectEventHandler) Delegate.Combine(_DefinitionChanged, value); }
		remove { _DefinitionChanged =
			     (ObjectEventHandler) Delegate.Remove(_DefinitionChanged, value); }
	}
	private ObjectEventHandler _DefinitionChanged;

    //  IsExpressionValidDelegate.
    public delegate object IsExpressionValidDelegate(string expression);
       
    // Default.
    public virtual void Default()
    {
		// Invoke on proper thread.
        NetRoot.Dispatch(new DefaultDelegate(OnDefault),
                            System.Reflection.Assembly.GetCallingAssembly().FullName);
	}

    public virtual event EventHandler Defaulted
    {
        add { _Defaulted = (EventHandler) Delegate.Combine(_Defaulted, value); }
        remove { _Defaulted = (EventHandler) Delegate.Remove(_Defaulted, value); }
    }

    public delegate void DefaultDelegate(string assemblyName);
    private EventHandler _Defaulted;

    //
    // Internal.
    protected unsafe void CreateBridgeCells()
    {
        // Starts true so that a null resource, a missing bridge list, a failed allocation or an
        // exception all leave the object marked as garbage in the finally block.
        bool disposeParent = true;
        try
        {
            if( m_AfcTriggerResource != null )
			{
				// Listen for a definition changes.
				if( null != m_AfcTriggerResource->m_rgpBridgeCellRelative )
				{
					// Definition changes arrive through the resource's relative bridge list and
					// defaulting through its delayed one, and each gets its own cell at
					// AFC_STATE_PRIORITY.
					m_DefinitionBridgeCell =
                        AddBridgeCell(m_AfcTriggerResource->m_rgpBridgeCellRelative,
                            AFC_STATE_PRIORITY);
                }

				if( null != m_AfcTriggerResource->m_rgpDelayedBridgeCellRelative )
				{
                    m_DefaultedBridgeCell =
                        AddBridgeCell(m_AfcTriggerResource->m_rgpDelayedBridgeCellRelative,
                            AFC_STATE_PRIORITY);

				}
                
				// Object is garbage if the AFC Resource is NULL or either
				// of the bridge cell allocations failed.
	            disposeParent =
		            m_AfcTriggerResource == null ||
		            m_DefinitionBridgeCell == null ||
		            m_DefaultedBridgeCell == null;
			}
        }
        finally
        {
            // Runs even when AddBridgeCell throws. With both lists present and both cells created,
            // disposeParent is false; a null delayed list leaves m_DefaultedBridgeCell null on a
            // first call, and the object is marked garbage.
            this.SetIsGarbage(disposeParent);
        }
    }

    //
    // Internal.

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Matches by pointer identity; a bridge cell equal to neither field is ignored, and
        // base.Update is not called.
        if( bridgeCell == m_DefinitionBridgeCell)
        {
            NetRoot.RaiseEvent(_DefinitionChanged, 
                this, new ObjectEventArgs(this));
        }
        else if (bridgeCell == m_DefaultedBridgeCell)
        {
            // Defaulted carries EventArgs.Empty, while DefinitionChanged carries an
            // ObjectEventArgs wrapping this resource.
            NetRoot.RaiseEvent(_Defaulted, this, EventArgs.Empty);
        }
    }

    public LATriggerClause GetLATriggerClause()
    {
        return m_LAClause;
    }

    public unsafe CjmTriggerResource* GetAfcTriggerResource()
    {
        return m_AfcTriggerResource;
    }

    /// <summary>
    /// Subclasses decide how an invalid expression and an unmanaged resource status are handled.
    /// </summary>
    protected abstract void HandleInvalidExpression();
        
    protected abstract unsafe void HandleAfcResourceStatus(
                                        JmTriggerResourceStatus* status);

    protected override void Dispose(bool disposing)
    {
        // Explicit disposal runs DestroyCell and then base.Dispose(true), even if DestroyCell
        // throws; finalization only calls base.Dispose(false).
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
