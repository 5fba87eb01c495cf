/*
 * Managed list of LAFilter wrappers mirroring the filter collection of a native CcmFilters object.
 * CreateFiltersList builds the list from scratch, one wrapper per native index, while
 * SyncFiltersList later matches only its length to the native count. Update runs the sync when its
 * own bridge cell reports a change and then raises ListChanged.
 */
using System.Collections;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

partial class LAFilters : TpiProxyCell, IFilters
{
    protected ArrayList m_FiltersList;
    protected LAModule m_LAModule;
    protected unsafe CcmFilters* m_AfcFilters;
    protected unsafe CnetmAfcBridgeCell* m_FiltersListBridgeCell;
    private ObjectEventHandler _ListChanged;

    public virtual ArrayList List
    {
        get { return m_FiltersList; }
    }

    public virtual event ObjectEventHandler ListChanged
    {
        add { _ListChanged += value; }
        remove { _ListChanged -= value; }
    }

    protected unsafe bool SyncFiltersList()
    {
        // Only the counts are compared, and wrappers at indices both sides share are kept as they
        // are. Example: native 3 and list 5 removes and disposes entries 4 then 3; native 5 and
        // list 3 appends wrappers for indices 3 and 4.
        int numFilters = m_AfcFilters->GetCount();

        int numFiltersActual = m_FiltersList.Count;

        if (numFiltersActual > numFilters)
        {
            //remove unused filters
            for (int nFilterIndex = numFiltersActual - 1;
                nFilterIndex >= numFilters;
                nFilterIndex--)
            {
                LAFilter laFilter;
                laFilter = m_FiltersList[nFilterIndex] as LAFilter;
                if (laFilter != null)
                {
                    m_FiltersList.RemoveAt(nFilterIndex);
                    laFilter.Dispose();
                }
            }

        }
        else if (numFiltersActual < numFilters)
        {
            for (int nFilterIndex = numFiltersActual; nFilterIndex < numFilters; nFilterIndex++)
            {
                LAFilter laFilter = new LAFilter(m_LAModule, nFilterIndex);
                if (laFilter != null)
                {
                    m_FiltersList.Add(laFilter);
                }
            }
        }

        // Always true, so every matching Update raises ListChanged.
        return true;
    }

    protected unsafe void CreateFiltersList()
    {
        // Clear any existing contents.
        m_FiltersList.Clear();


        // With no module or no native collection the list is left empty.
        if(m_LAModule!= null)
        {
            CcmFilters* pFilters = m_AfcFilters;
            if(pFilters != null)
            {
                for(int nFilterIndex = 0;
                    nFilterIndex < m_AfcFilters->GetCount();
                    nFilterIndex++)
                {
                    LAFilter laFilter = new LAFilter(m_LAModule, nFilterIndex);

                    if (laFilter != null)
                    {
                        m_FiltersList.Add(laFilter);
                    }
                }
            }

        }

    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Updates for any other bridge cell are ignored.
        if ((bridgeCell != null) && (bridgeCell == m_FiltersListBridgeCell) &&
            SyncFiltersList())
        {
            NetRoot.RaiseEvent(_ListChanged, this,
                new ObjectEventArgs(this));
        }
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
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
