/*
 * Wraps one native filter of an LA module's instrument (LAFilter) and the instrument's filter list
 * (LAFilters). Each constructor finds its native object through the module, registers a bridge
 * cell on it, and disposes the base if anything throws partway. LAFilter.Update compares the
 * native name and description with cached copies to decide which events to raise. Its setters
 * check that the filter is writable, then write inside a global transaction. CleanUp removes
 * bridge cells and drops native pointers before the base cleanup; LAFilters also disposes every
 * filter it built.
 */
using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

partial class LAFilter
{
    /// <summary>
    /// The filter at the given index of the module's instrument, watched for changes.
    /// </summary>
    public unsafe LAFilter(LAModule laModule, int index)
        : base(AFC_STATE_PRIORITY)
    {
        // Stays false until every step succeeds, so the finally block disposes the half-built base
        // when an argument check or native call throws.
        bool constructed = false;
        try
        {
            if (laModule == null)
            {
                throw new ArgumentNullException("laModule");
            }
            m_LAModule = laModule;
            m_AfcInst = laModule.GetLAInstrument();
            m_AfcFilters = m_AfcInst != null ? Module1.LAInstrument_GetFilters(m_AfcInst) : null;
            // The index must lie in 0..count-1; for a list of 3 filters, index 3 throws here
            // before GetFilter is called.
            if (m_AfcFilters == null || index < 0 || index >= m_AfcFilters->GetCount())
            {
                throw new ArgumentOutOfRangeException("index", "The instrument has no filter at this index.");
            }
            m_AfcFilter = m_AfcFilters->GetFilter(index);
            m_FilterBridgeCell = AddBridgeCell((CafcCell*)m_AfcFilter, AFC_STATE_PRIORITY);
            m_AfcFilterName = Module1.CcmFilter_GetName(m_AfcFilter);
            m_AfcFilterDescription = Module1.CcmFilter_GetDescription(m_AfcFilter);
            m_AfcFilterEnable = true;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// A change of the native filter refreshes the cached name and description and raises the
    /// events of what changed; any change counts as a definition change.
    /// </summary>
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Only notifications from this filter's own bridge cell are handled; a disposed object or
        // a notification from another cell is ignored.
        if (IsGarbage || bridgeCell == null || bridgeCell != m_FilterBridgeCell)
        {
            return;
        }
        string name = Module1.CcmFilter_GetName(m_AfcFilter);
        // The comparison with the cached value means NameChanged fires only when the text really
        // differs, and the cache is updated before the event is raised.
        if (name != m_AfcFilterName)
        {
            m_AfcFilterName = name;
            NetRoot.RaiseEvent(_NameChanged, this, new ObjectEventArgs(this));
        }
        string description = Module1.CcmFilter_GetDescription(m_AfcFilter);
        if (description != m_AfcFilterDescription)
        {
            m_AfcFilterDescription = description;
            NetRoot.RaiseEvent(_DescriptionChanged, this, new ObjectEventArgs(this));
        }
        NetRoot.RaiseEvent(_DefinitionChanged, this, new ObjectEventArgs(this));
    }

    /// <summary>
    /// Throws first when the object is disposed or has no filter, then when the instrument is
    /// read-only; a null instrument pointer skips the read-only check.
    /// </summary>
    private unsafe void CheckWritable()
    {
        if (IsGarbage || m_AfcFilter == null)
        {
            ThrowDisposedException();
        }
        if (m_AfcInst != null && Module1.LAInstrument_IsReadOnly(m_AfcInst))
        {
            ThrowReadOnlyException();
        }
    }

    public unsafe void OnSetName(string name)
    {
        // The check runs before the transaction opens, so a refused write never begins one.
        CheckWritable();
        try
        {
            Module1.GblBeginTransaction(0, 0);
            Module1.CcmFilter_SetName(m_AfcFilter, name);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    public unsafe void OnSetDescription(string description)
    {
        CheckWritable();
        try
        {
            Module1.GblBeginTransaction(0, 0);
            Module1.CcmFilter_SetDescription(m_AfcFilter, description);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    protected override unsafe void CleanUp()
    {
        if (m_FilterBridgeCell != null)
        {
            // The bridge cell is removed and the field nulled, so a second CleanUp skips this
            // step.
            RemoveBridgeCell(m_FilterBridgeCell);
            m_FilterBridgeCell = null;
        }
        m_AfcFilter = null;
        m_AfcFilters = null;
        m_AfcInst = null;
        m_LAModule = null;
        base.CleanUp();
    }
}

partial class LAFilters
{
    /// <summary>
    /// The filters of the module's instrument, one LAFilter each, kept in step with the
    /// instrument's list.
    /// </summary>
    public unsafe LAFilters(LAModule laModule)
        : base(AFC_STATE_PRIORITY)
    {
        bool constructed = false;
        try
        {
            m_LAModule = laModule;
            m_FiltersList = new ArrayList();
            // A null module or instrument leaves the native list null; no bridge cell is added,
            // but CreateFiltersList is still called.
            CjmInstrument* instrument = laModule != null ? laModule.GetLAInstrument() : null;
            m_AfcFilters = instrument != null ? Module1.LAInstrument_GetFilters(instrument) : null;
            if (m_AfcFilters != null)
            {
                m_FiltersListBridgeCell = AddBridgeCell((CafcCell*)m_AfcFilters, AFC_STATE_PRIORITY);
            }
            CreateFiltersList();
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    protected override unsafe void CleanUp()
    {
        if (m_FiltersList != null)
        {
            // Each filter built for the list is disposed before the list is cleared.
            foreach (LAFilter filter in m_FiltersList)
            {
                filter.Dispose();
            }
            m_FiltersList.Clear();
        }
        if (m_FiltersListBridgeCell != null)
        {
            RemoveBridgeCell(m_FiltersListBridgeCell);
            m_FiltersListBridgeCell = null;
        }
        m_AfcFilters = null;
        m_LAModule = null;
        base.CleanUp();
    }
}
