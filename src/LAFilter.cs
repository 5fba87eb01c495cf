/*
 * Managed wrapper for one filter of an LA module, holding raw pointers to the native filter
 * objects and to its module. Writes to Name and Description are not applied directly but packed
 * into an argument array and run through NetRoot.Dispatch on OnSetName and OnSetDescription.
 * Change events keep their handlers in private fields so that raising code can pass them on.
 * Dispose runs CleanUp before disposing the base cell.
 */
using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

partial class LAFilter : TpiProxyCell, IFilter
{
    protected LAModule m_LAModule;
    protected unsafe CcmFilters* m_AfcFilters;
    protected unsafe CcmFilter* m_AfcFilter;
    protected unsafe CcmFSCModuleProperties* m_AfcModProp;
    protected unsafe CjmInstrument* m_AfcInst;
    protected unsafe CcmDataSource* m_AfcDataSource;
    protected unsafe CcmFilterEngine* m_AfcFilterEngine;
    protected string m_AfcFilterName;
    protected string m_AfcFilterDescription;
    protected bool m_AfcFilterEnable;
    protected unsafe CcmFilterClauseDefs* m_AfcFilterClauses;
    protected unsafe CnetmAfcBridgeCell* m_FilterBridgeCell;
    private ObjectEventHandler _NameChanged;
    private ObjectEventHandler _DescriptionChanged;
    private ObjectEventHandler _DefinitionChanged;

    public LAFilter()
        : base(AFC_STATE_PRIORITY)
    {
    }

    public virtual string Name
    {
        set
        {
            // Set-only: the new value travels as the single element of the argument array,
            // matching the one string parameter of SetNameDelegate.
            SetNameDelegate pSetNameMethod = new SetNameDelegate(OnSetName);
            object[] pTmpObj = new object[1];
            pTmpObj[0] = value;

            NetRoot.Dispatch(pSetNameMethod, pTmpObj);
        }
    }

    public virtual string Description
    {
        set
        {
            SetDescriptionDelegate pSetDescriptionMethod = new SetDescriptionDelegate(OnSetDescription);
            object[] pTmpObj = new object[1];
            pTmpObj[0] = value;

            NetRoot.Dispatch(pSetDescriptionMethod, pTmpObj);
        }
    }

    public virtual unsafe bool ContainsShowOrHide()
    {
      bool found = false;

      FilterClauseType filterClauseType;
      // Scans every clause without stopping early and needs m_AfcFilter to be non-null. Example:
      // clauses of types other, FCC_HIDE, other give true; a filter with no clauses gives false.
      for (int index = 0; index < m_AfcFilter->GetCount(); index++)
      {
        filterClauseType = m_AfcFilter->GetClause(index)->GetType();
        switch (filterClauseType)
        {
        case FilterClauseType.FCC_SHOW:
        case FilterClauseType.FCC_HIDE:
          found = true;
          break;
        }
      }
      return found;
    }

    public virtual event ObjectEventHandler NameChanged
    {
        add { _NameChanged += value; }
        remove { _NameChanged -= value; }
    }

    public virtual event ObjectEventHandler DescriptionChanged
    {
        add { _DescriptionChanged += value; }
        remove { _DescriptionChanged -= value; }
    }

    public virtual event ObjectEventHandler DefinitionChanged
    {
        add { _DefinitionChanged += value; }
        remove { _DefinitionChanged -= value; }
    }

    public unsafe CcmFilter* GetAfcFilter()
    {
        return m_AfcFilter;
    }

    protected void ThrowReadOnlyException()
    {
        throw new InvalidOperationException("Instrument setup is read only.");
    }

    protected void ThrowDisposedException()
    {
        throw new InvalidOperationException("Object has been disposed.");
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                this.CleanUp();
            }
            finally
            {
                // In finally so the base cell is always disposed even when CleanUp throws; the
                // finalizer path skips CleanUp and only reaches the base.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    public delegate void SetDescriptionDelegate(string name);
    public delegate void SetNameDelegate(string name);
}
