/*
 * Base for the search event classes: it holds the owning SearchClause and the AFC event properties
 * pointer that GetAfcEvent exposes to subclasses such as GroupEvent. GetAfcModuleSearch reaches
 * the module search through the clause, and Dispose(true) runs UnhookEvents, which calls CleanUp,
 * before the base disposal.
 */
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal partial class SearchEvent : TpiProxyCell, ISearchEvent
    {
        protected SearchClause m_searchClause;
        protected CcmFSEventProperties* m_AFCevent;

        private void UnhookEvents()
        {
            CleanUp();
        }

        public CcmFSEventProperties* GetAfcEvent()
        {
            return m_AFCevent;
        }

        public override void Update(CnetmAfcBridgeCell* bridgeCell)
        {
        }

        protected CcmModuleSearchEx* GetAfcModuleSearch()
        {
            // m_searchClause must be set; a null clause here throws NullReferenceException.
            return m_searchClause.GetAfcModuleSearch();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnhookEvents();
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
}
