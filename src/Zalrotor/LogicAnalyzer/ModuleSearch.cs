/*
 * Represents a search over one logic-analyzer module and forwards validation to its search
 * clauses. The constructor takes the search definition from the given SearchEngine and then calls
 * Initialize with the index, data set and filter. If either step throws, the object disposes
 * itself before the exception propagates. Clauses are kept in m_searchClauses, which the
 * constructor starts as null, and the two Validate methods walk it in order. Dispose(true) runs
 * CleanUp before disposing the base class.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA;

namespace Zalrotor.LogicAnalyzer
{
    // This class handles all the search/filter class functions as well

    [Synchronization]
    partial class ModuleSearch : TpiProxyCell, IModuleSearch
    {
        private ArrayList m_searchClauses;
        private Module m_Module;
        private SearchEngine m_searchEngine;

        private unsafe CcmSearchEx* m_pAFCSearchDefinition;
        private unsafe CcmModuleSearchEx* m_pAFCModuleSearch;
        private unsafe CcmModSearchEngineEx* m_pAFCModuleSearchEngine;
        private unsafe CcmDataSource* m_pAFCDataSource;
        private IFilter m_pFilter;

        public unsafe ModuleSearch(Int32 l_nIndex, IModule p_pModule, SearchEngine p_pSearchEngine, DataSetValue p_eDataSet, IFilter p_pFilter)
        {
            m_searchClauses = null;

            m_searchEngine = p_pSearchEngine;

            Boolean initialized = false;
            try
            {
                // The as cast leaves m_Module null when p_pModule is not a Module, without
                // throwing.
                m_Module = p_pModule as Module;

                // A null p_pSearchEngine makes this call throw, and the finally block then
                // disposes the object.
                m_pAFCSearchDefinition = m_searchEngine.GetAFCSearchDefinition();

                Initialize(l_nIndex, p_eDataSet, p_pFilter);

                initialized = true;
            }
            finally
            {
                if (initialized == false)
                {
                    Dispose(true);
                }
            }
        }

        private void Constructor_Cleanup()
        {
            CleanUp();
        }

        #region ISearch Members

        public ISearchClause [] SearchClauses
        {
            get
            {
                return (m_searchClauses.ToArray(typeof(ISearchClause)) as ISearchClause[]);
            }
        }

        #endregion

        public IModule TpiNetModule
        {
            get
            {
                return m_Module;
            }
        }

        public unsafe CcmModuleSearchEx* AfcModuleSearch
        {
            get
            {
                return m_pAFCModuleSearch;
            }
        }

        public ISearchClause CreateSearchClause(SearchClauseTestCondition p_eTestcondition, Decimal p_nArg1, Decimal p_nArg2)
        {
            // The three-argument, one-argument and no-argument forms all forward to overloads that
            // take a leading Int32, passing -1 for it.
            return CreateSearchClause(-1, p_eTestcondition, p_nArg1, p_nArg2);
        }

        public ISearchClause CreateSearchClause(SearchClauseTestCondition p_eTestcondition, Decimal p_nArg1)
        {
            return CreateSearchClause(-1, p_eTestcondition, p_nArg1);
        }

        public ISearchClause CreateSearchClause()
        {
            return CreateSearchClause(-1);
        }

        public unsafe Int32 GetProgress()
        {
            // Reads the engine's nPercentProgress field directly on each call.
            return m_pAFCModuleSearchEngine->nPercentProgress;
        }

        public Module GetModule()
        {
            return m_Module;
        }

        public unsafe DataSetValue GetDataSet()
        {
            // Any result from Module1.fgt other than Timebase.eOFF reports State; only eOFF
            // reports Timing.
            if (Timebase.eOFF != Module1.fgt(m_pAFCDataSource))
                return DataSetValue.State;
            else
                return DataSetValue.Timing;
        }

        public IFilter GetFilter()
        {
            return m_pFilter;
        }

        public Int32 ValidateViolationData()
        {
            // Stays 0 when there are no clauses, whether m_searchClauses is null or empty.
            Int32 nReturnVal = 0;

            if (m_searchClauses != null)
            {
                Int32 i;
                Int32 lengthArray;
                lengthArray = m_searchClauses.Count;

                for (i = 0; i < lengthArray; ++i)
                {
                    // Entries that are not SearchClause are skipped and leave the running result
                    // unchanged.
                    SearchClause thisClause = m_searchClauses[i] as SearchClause;
                    if (thisClause != null)
                    {
                        nReturnVal = thisClause.ValidateViolationData();

                        // The first clause that returns 0 ends the walk; for results 1, 0, 1 the
                        // method stops at the second clause and returns 0, and if no clause
                        // returns 0 the last SearchClause's result is returned.
                        if (nReturnVal == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return nReturnVal;
        }

        public unsafe Int32 ValidateDataCompare(Int32* p_bDataCompareEnabled,
                                                 Int32* p_bValidDataCompareRange)
        {
            Int32 nReturnVal = 0;

            if (m_searchClauses != null)
            {
                Int32 i;
                Int32 lengthArray;
                lengthArray = m_searchClauses.Count;

                for (i = 0; i < lengthArray; ++i)
                {
                    SearchClause thisClause = m_searchClauses[i] as SearchClause;
                    if (thisClause != null)
                    {
                        // Same rule as ValidateViolationData: both pointers go to each clause
                        // visited, and the walk ends at the first 0.
                        nReturnVal = thisClause.ValidateDataCompare(p_bDataCompareEnabled, p_bValidDataCompareRange);

                        if (nReturnVal == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return nReturnVal;
        }

        public override unsafe void Update(CnetmAfcBridgeCell* p_pBridgeCell)
        {
        }

        protected override void Dispose(Boolean bDisposing)
        {
            // Cleanup precedes base.Dispose(true), which sits in a finally so it runs even if
            // cleanup throws; the finalizer path disposes only the base class.
            if (bDisposing == true)
            {
                try
                {
                    Constructor_Cleanup();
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
    };
}
