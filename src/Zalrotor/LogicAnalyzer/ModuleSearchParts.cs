using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA;

namespace Zalrotor.LogicAnalyzer
{
    partial class ModuleSearch
    {
        /// <summary>
        /// Creates the native module search over the module's data set (through the filter, if
        /// any) in the engine's search definition, at the index (-1 appends).
        /// </summary>
        private unsafe void Initialize(Int32 l_nIndex, DataSetValue p_eDataSet, IFilter p_pFilter)
        {
            if (m_Module == null)
            {
                throw new ArgumentException("The module is not one of the system's modules.", "p_pModule");
            }

            m_pFilter = p_pFilter;
            m_eRequestedDataSet = p_eDataSet;
            m_searchClauses = new ArrayList();

            CcmInstrument* pInstrument = m_Module.GetCommonInstrument();
            m_pAFCDataSource = Module1.CcmInstrument_GetDataSource(pInstrument, p_eDataSet);

            LAFilter laFilter = p_pFilter as LAFilter;
            CcmFilter* pFilter = (laFilter != null) ? laFilter.GetAfcFilter() : null;

            m_pAFCModuleSearch = Module1.CcmSearchEx_AddModuleSearch(m_pAFCSearchDefinition, l_nIndex, m_pAFCDataSource, pFilter);
            m_pAFCModuleSearchEngine = Module1.CcmModuleSearchEx_GetEngine(m_pAFCModuleSearch);
        }

        private DataSetValue m_eRequestedDataSet;

        /// <summary>
        /// The data set the search was created for (Live or PseudoLive); GetDataSet tells instead
        /// whether that data is state or timing data.
        /// </summary>
        public DataSetValue GetRequestedDataSet()
        {
            return m_eRequestedDataSet;
        }

        /// <summary>
        /// Disposes the clauses; the native module search is removed by the engine.
        /// </summary>
        private void CleanUp()
        {
            if (m_searchClauses != null)
            {
                foreach (object item in m_searchClauses)
                {
                    IDisposable clause = item as IDisposable;
                    if (clause != null)
                    {
                        clause.Dispose();
                    }
                }
                m_searchClauses.Clear();
            }
        }

        /// <summary>
        /// Keeps the clause at the index of the list (-1 or past the end appends), where the native
        /// clause was placed too.
        /// </summary>
        private SearchClause AddClause(Int32 l_nIndex)
        {
            SearchClause clause = new SearchClause(l_nIndex, this);
            if (l_nIndex < 0 || l_nIndex > m_searchClauses.Count)
            {
                m_searchClauses.Add(clause);
            }
            else
            {
                m_searchClauses.Insert(l_nIndex, clause);
            }
            return clause;
        }

        public ISearchClause CreateSearchClause(Int32 l_nIndex, SearchClauseTestCondition p_eTestcondition, Decimal p_nArg1, Decimal p_nArg2)
        {
            SearchClause clause = AddClause(l_nIndex);
            clause.SetTestCondition(p_eTestcondition, 2, p_nArg1, p_nArg2);
            return clause;
        }

        public ISearchClause CreateSearchClause(Int32 l_nIndex, SearchClauseTestCondition p_eTestcondition, Decimal p_nArg1)
        {
            SearchClause clause = AddClause(l_nIndex);
            clause.SetTestCondition(p_eTestcondition, 1, p_nArg1, 0);
            return clause;
        }

        public ISearchClause CreateSearchClause(Int32 l_nIndex)
        {
            return AddClause(l_nIndex);
        }
    }
}
