/*
 * Wraps a native search engine and its search definition, and keeps a list of per-module searches
 * that the overloads of CreateModuleSearch feed through CreateModuleSearchObject. The simpler
 * Search overload hands off to a fuller overload. That overload and its multiple, sample and
 * min/max variants run through stored delegates, which take their arguments from positional object
 * arrays filled by the Init*Args helpers and emptied by the Clear*Args helpers. OnDoSearchMultiple
 * chains single searches, each one starting from the timestamp the previous one found. Disposing
 * the object runs CleanUp, which deletes the native engine and then removes every module search.
 */
using System ;
using System.Collections ;
using System.Runtime.Remoting.Contexts ;
using System.Runtime.InteropServices ;

using Zalrotor.LogicAnalyzer.Common ;
using Zalrotor.LogicAnalyzer.TpiNet ;
using ZalrotorLogicAnalyzer ;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
[ Synchronization ]
unsafe internal partial class SearchEngine : TpiProxyCell, ISearchEngine
{

    /// <summary>
    /// Holds the module searches created on this engine; IsDuplicateModuleSearch and
    /// RemoveAllModuleSearches walk it, and the ModuleSearches property copies it into an array.
    /// </summary>
    private ArrayList m_ModuleSearches = null ;
    /// <summary>
    /// Native search definition pointer; the Name property reads its display name through it.
    /// </summary>
    private CcmSearchEx * m_pAfcSearchDefinition = (CcmSearchEx *) 0 ;
    /// <summary>
    /// Native engine pointer; Abort and CleanUp pass it to native calls.
    /// </summary>
    private CcmSearchEngineEx * m_pAfcSearchEngine = (CcmSearchEngineEx *) 0 ;

    // SearchResult to store the found timestamp
    private SearchResult m_pSearchResult = null ;

    // Delegate to do search
    private Delegate m_pSearchDelegate = null ;

    // Delegate to do Search for muliple occurrences.
    private Delegate m_pSearchMultipleDelegate = null ;

    // Delegate to do Search for sample based search
    private Delegate m_pSearchSampleDelegate = null ;
    
    // Delegate to do min/max value search
    private Delegate m_pSearchMinMaxDelegate = null ;

    // Argument array passed to DoSearchDelegate
    private object [] m_pDoSearchArgArray = null ;

    // Argument array passed to DoSampleSearchDelegate
    private object [] m_pDoSampleSearchArgArray = null ;

    // Argument array passed to DoMultipleSearchDelegate
    private object [] m_pDoSearchMultipleArgArray = null ;

    // Argument array passed to SearchMinMaxDelegate
    private object [] m_pSearchMinMaxArgArray = null ;

    /// <summary>
    /// Pointers and the list are reset before Initialize runs, so a failing Initialize leaves
    /// Dispose looking at known values rather than at whatever was set earlier.
    /// </summary>
    public SearchEngine( string p_pName )
    {
        m_ModuleSearches = null ;
        m_pAfcSearchDefinition = (CcmSearchEx *) 0 ;
        m_pAfcSearchEngine = (CcmSearchEngineEx *)0 ;

        try
        {
            Initialize( p_pName ) ;
        }
        catch
        {
            // The override runs CleanUp, which passes over a native engine or module search list
            // that Initialize did not get to create.
            Dispose( true ) ;
            // A bare throw rethrows the Initialize exception with its original stack after the
            // partial state has been released.
            throw ;
        }
    }

    /// <summary>
    /// The native engine goes to the delete call before the module searches are removed.
    /// </summary>
    private void CleanUp()
    {
        #line hidden
        MgdNativeMethods.ModSearchDeleteEx_Safe_A ( m_pAfcSearchEngine ) ;

        RemoveAllModuleSearches() ;
        #line default
    }

    /// <summary>
    /// With disposing true, the base Dispose runs in a finally block, so it still runs if CleanUp
    /// throws; with false (the finalizer path), native cleanup is skipped and only the base class
    /// is told.
    /// </summary>
    protected override void
    Dispose(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDisposing
        )
    {
        if( p_bDisposing )
        {
            try
            {
                CleanUp() ;
            }
            finally
            {
                base.Dispose( true ) ;
            }
        }
        else
        {
            base.Dispose( false ) ;
        }
    }

    public virtual string
    Name
    {
        get
        {
            // Casts the definition pointer to its CafcCell base to get the display name, then
            // copies the native string into a new managed String, so the result does not point
            // into native memory.
            return new String(MfcAfxDllstubNativeMethods.CString_op_LPCTSTR_Safe_H ( CafcCell_GetDisplayName ( (CafcCell *) m_pAfcSearchDefinition ) )) ;
        }
    }

    public virtual IModuleSearch[]
    ModuleSearches
    {
        get
        {
            // Each call returns a new array typed as IModuleSearch[], so a caller that changes the
            // array leaves the internal list untouched.
            return m_ModuleSearches.ToArray( typeof( IModuleSearch ) ) as IModuleSearch[] ;
        }
    }

    /// <summary>
    /// Every overload converts the public SearchDataSet into the internal DataSetValue before
    /// calling the common creator. Overloads without an index pass -1, and overloads without a
    /// filter pass null.
    /// </summary>
    public virtual IModuleSearch
    CreateModuleSearch(
        int l_nIndex,
        IModule p_pModule,
        IFilter p_pFilter,
        SearchDataSet p_eDataSet
        )
    {
        return CreateModuleSearchObject(
            l_nIndex,
            p_pModule,
            SearchDataSetToDataSetValue( p_eDataSet ),
            p_pFilter
            ) ;
    }

    /// <summary>
    /// With a null filter, IsDuplicateModuleSearch treats this search as different from a search on
    /// the same module and data set that has a filter.
    /// </summary>
    public virtual IModuleSearch 
    CreateModuleSearch(
        int l_nIndex,
        IModule p_pModule,
        SearchDataSet p_eDataSet
        )
    {
        // Call into the main routine with an null Filter
        return CreateModuleSearchObject(
            l_nIndex,
            p_pModule,
            SearchDataSetToDataSetValue( p_eDataSet ),
            null
            ) ;

    }

    public virtual IModuleSearch
    CreateModuleSearch(
        IModule p_pModule,
        IFilter p_pFilter,
        SearchDataSet p_eDataSet
        )
    {
        return CreateModuleSearchObject(
            -1,                                         // Index
            p_pModule,
            SearchDataSetToDataSetValue( p_eDataSet ),
            p_pFilter
            ) ;
    }

    public virtual IModuleSearch
    CreateModuleSearch(
        IModule p_pModule,
        SearchDataSet p_eDataSet
        )
    {
        // Call into the main routine with an null Filter
        return CreateModuleSearchObject(
            -1,                                         // Index
            p_pModule,
            SearchDataSetToDataSetValue( p_eDataSet ),
            null
            ) ;

    }

    /// <summary>
    /// A maximum sample count of -1 asks the fuller Search overload for no sample limit. The result
    /// is false unless that call returns true.
    /// </summary>
    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public virtual bool
    Search( 
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        decimal p_nFromTimestamp,
        
        // Out
        ref decimal p_nFoundTmiestamp
        )
    {
        bool bStatus ;

        bStatus = false ;

        #line hidden

        try
        {
            bStatus = Search(
                p_bDirection,           // Search Direction
                p_nFromTimestamp,       // From Timestamp
                -1,                     // Use the maximum Samples possible
                ref p_nFoundTmiestamp   // Out : Found timestamp
                ) ;
        }
        finally
        {
        }

        #line default
        return bStatus ;
    }

    /// <summary>
    /// Forwards only the engine pointer; the native side decides what stops.
    /// </summary>
    public virtual void
    Abort()
    {
        #line hidden
        MgdNativeMethods.ModSearchAbort_Safe_A(
            m_pAfcSearchEngine
            ) ;
        #line default
    }

    /// <summary>
    /// The empty override means bridge-cell notifications change nothing in this class.
    /// </summary>
    public override void 
    Update(CnetmAfcBridgeCell * p_pBridgeCell)
    {
    }

    /// <summary>
    /// Returns the raw pointer without transferring ownership; it remains this object's pointer.
    /// </summary>
    public CcmSearchEx *
    GetAFCSearchDefinition()
    {
        return m_pAfcSearchDefinition ;
    }

    /// <summary>
    /// The same pointer is passed to the native delete call in CleanUp, so callers should not hold
    /// it past disposal.
    /// </summary>
    public CcmSearchEngineEx *
    GetAFCSearchEngine()
    {
        return m_pAfcSearchEngine ;
    }

    /// <summary>
    /// The count is read once before the loop, and every pass takes the element at index 0. The
    /// list is cleared at the end, so it is empty afterward whatever RemoveModuleSearch does to it.
    /// A null list is skipped.
    /// </summary>
    protected void
    RemoveAllModuleSearches()
    {
        int i, nSize ;
        ArrayList aModuleSearches = m_ModuleSearches ;
        ModuleSearch aModuleSearch ;

        if( null != aModuleSearches )
        {
            nSize = aModuleSearches.Count ;

            if( 0 < nSize )
            {
                for( i = 0 ; i < nSize ; i++ )
                {
                    aModuleSearch = m_ModuleSearches[ 0 ] as ModuleSearch ;

                    // Dispose the ModuleSearch
                    RemoveModuleSearch( aModuleSearch ) ;
                }
            }

            // Clear off the ArrayList
            m_ModuleSearches.Clear() ;
        }
    }

    /// <summary>
    /// Does nothing when no result buffer exists. Otherwise it zeroes the timestamp and drops the
    /// clause bit pattern, so a following search does not report stale data.
    /// </summary>
    protected void
    ResetSearchResultBuf()
    {
        // Reset the internal buffer, if necessary
        if( null != m_pSearchResult )
        {
            // Reset Timestamp
            m_pSearchResult.Timestamp = 0 ;

            // Release the clause bit data
            m_pSearchResult.ClauseBitPattern = null ;
        }
    }

    /// <summary>
    /// Returns 0 for a null module search; otherwise it returns whatever that search's own check
    /// returns.
    /// </summary>
    protected int
    ValidateViolationData(
        ModuleSearch p_pModuleSearch
        )
    {
        int bResult = 0 ;
        if ( null != p_pModuleSearch )
        {
            bResult = p_pModuleSearch.ValidateViolationData();
        }
        return bResult;
    }

    /// <summary>
    /// The two pointers are handed to the module search unchanged, and nothing is written through
    /// them when the module search is null.
    /// </summary>
    protected int
    ValidateDataCompare(
        ModuleSearch p_pModuleSearch
        #line hidden
        , int *p_bDataCompareEnabled
        , int *p_bValidDataCompareRange             
        #line default
        )
    {
        int bResult = 0 ;
        if ( null != p_pModuleSearch )
        {
            bResult = p_pModuleSearch.ValidateDataCompare(
                            #line hidden
                            p_bDataCompareEnabled,
                            p_bValidDataCompareRange
                            #line default
                            );
        }
        return bResult;
    }

    /// <summary>
    /// Returns 1 only when the data exists, reports itself valid, supports the requested data set
    /// and holds at least one sample in that set. Null data or an empty timebase gives 0.
    /// </summary>
    protected int
    IsAcquisitionDataValid(
        IAcquisitionData p_pAcqData,
        DataSetValue p_eDataSet
        )
    {
        int bIsValid ;

        // Init
        bIsValid = 0 ;

        if( null != p_pAcqData )
        {
            if(
                p_pAcqData.IsValid &&
                p_pAcqData.IsDataSetSupported( p_eDataSet ) &&
                p_pAcqData.TimebaseSummary(p_eDataSet).NumberOfSamples > 0
                )
            {
                bIsValid = 1 ;
            }
            else
            {
                bIsValid = 0 ;
            }
        }

        return bIsValid ;
    }

    /// <summary>
    /// Example: an ILAModule with PseudoLive gives 1. Any other module gives 0 for PseudoLive and 1
    /// only for Live.
    /// </summary>
    protected int
    IsValidDataSet(
        IModule p_pModule,
        DataSetValue p_eDataSet
        )
    {
        ILAModule pLAModule ;
        int bValid ;

        pLAModule = p_pModule as ILAModule ;

        if( null != pLAModule )
        {
            switch( p_eDataSet )
            {
                case DataSetValue.Live:
                case DataSetValue.PseudoLive:
                    bValid = 1 ;
                    break ;

                default:
                    bValid = 0 ;
                    break ;
            }
        }
        else
        {
            // For all the other modules the only valid data set is DataSetValue.Live 
            bValid = ( p_eDataSet == DataSetValue.Live ) ? 1 : 0 ;
        }

        return bValid ;
    }

    #region Search Management Functions

    // Initialize Search Args
    protected void
    InitSearchArgs(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        IModule p_module,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bEnableEventTransitionSearch,
        long p_nStartSample,
        long p_nMaxSamples,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSetSearchLimit,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSkipStartSample,
        SearchResult p_pSearchResult
        )
    {
        m_pDoSampleSearchArgArray[ 0 ] = p_bDirection ;
        m_pDoSampleSearchArgArray[ 1 ] = p_module ;
        m_pDoSampleSearchArgArray[ 2 ] = p_bEnableEventTransitionSearch ;
        m_pDoSampleSearchArgArray[ 3 ] = p_nStartSample ;
        m_pDoSampleSearchArgArray[ 4 ] = p_nMaxSamples ;
        m_pDoSampleSearchArgArray[ 5 ] = p_bSetSearchLimit ;
        m_pDoSampleSearchArgArray[ 6 ] = p_bSkipStartSample ;
        m_pDoSampleSearchArgArray[ 7 ] = p_pSearchResult ;
    }

    /// <summary>
    /// Fills the seven slots in the parameter order of OnDoSearchDelegate; ClearSearchArgs empties
    /// exactly these seven.
    /// </summary>
    protected void
    InitSearchArgs(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bEnableEventTransitionSearch,
        decimal p_nFromTimestamp,
        long p_nMaxSamples,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSetSearchLimit,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSkipStartSample,
        SearchResult p_pSearchResult
        )
    {
        m_pDoSearchArgArray[ 0 ] = p_bDirection ;
        m_pDoSearchArgArray[ 1 ] = p_bEnableEventTransitionSearch;
        m_pDoSearchArgArray[ 2 ] = p_nFromTimestamp ;
        m_pDoSearchArgArray[ 3 ] = p_nMaxSamples ;
        m_pDoSearchArgArray[ 4 ] = p_bSetSearchLimit ;
        m_pDoSearchArgArray[ 5 ] = p_bSkipStartSample ;
        m_pDoSearchArgArray[ 6 ] = p_pSearchResult ;
    }

    // Clear Search Args
    protected void
    ClearSearchArgs()
    {
        int i ;

        // The bound of 7 matches the slots InitSearchArgs writes for the timestamp-based search.
        for( i = 0 ; i < 7 ; i++ )
        {
            m_pDoSearchArgArray[ i ] = null ;
        }
    }

    // Clear Sample Search Args
    protected void
    ClearSampleSearchArgs()
    {
        int i ;

        // The bound of 8 matches the slots of the sample-based search, which carries the module
        // and the start sample.
        for( i = 0 ; i < 8 ; i++ )
        {
            m_pDoSampleSearchArgArray[ i ] = null ;
        }
    }

    // Initialize Plugin Search Args
    protected void
    InitMultipleSearchArgs(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bEnableEventTransitionSearch,
        decimal p_nFromTimestamp,
        long p_nMaxSamples,   
        SearchResult[] p_aSearchResults
        )
    {
        m_pDoSearchMultipleArgArray[ 0 ] = p_bDirection ;
        m_pDoSearchMultipleArgArray[ 1 ] = p_bEnableEventTransitionSearch;
        m_pDoSearchMultipleArgArray[ 2 ] = p_nFromTimestamp ;
        m_pDoSearchMultipleArgArray[ 3 ] = p_nMaxSamples ;
        m_pDoSearchMultipleArgArray[ 4 ] = p_aSearchResults ;
    }

    // Clear Plugin Search Args
    protected void
    ClearMultipleSearchArgs()
    {
        int i ;

        for( i = 0 ; i < 5 ; i++ )
        {
            m_pDoSearchMultipleArgArray[ i ] = null ;
        }
    }

    /// <summary>
    /// Module and filter are compared by reference, and a null filter matches only a null filter.
    /// Returns 1 at the first search with the same module, requested data set and filter. The list
    /// is read without a null check, so it must already exist.
    /// </summary>
    protected int
    IsDuplicateModuleSearch(
        IModule p_pModule,
        DataSetValue p_eDataSet,
        IFilter p_pFilter
        )
    {
        int nCount, i ;
        ArrayList aModuleSearches ;
        ModuleSearch aModuleSearch ;
        IModule aModule ;
        int bDuplicate ;

        // Get the number of ModuleSearches we currently have
        aModuleSearches = m_ModuleSearches ;
        nCount = aModuleSearches.Count ;

        bDuplicate = 0 ;

        if( 0 < nCount )
        {
            for( i = 0 ; i < nCount ; i++ )
            {
                // Get IModuleSearch
                aModuleSearch = aModuleSearches[ i ] as ModuleSearch ;

                if( null != aModuleSearch )
                {
                    // Lets see if this one has the same module and
                    // Data set
                    aModule = aModuleSearch.GetModule() ;

                    if(
                        null   != aModule &&
                        aModule == p_pModule &&
                        aModuleSearch.GetRequestedDataSet() == p_eDataSet &&
                        aModuleSearch.GetFilter() == p_pFilter
                        )
                    {
                        bDuplicate = 1 ;
                        break ;
                    }
                }
            }
        }
        
        return bDuplicate ;
    }

    /// <summary>
    /// The delegate signatures fix the order of the argument arrays; changing a parameter means
    /// changing the matching Init and Clear helpers too.
    /// </summary>
    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public delegate bool OnDoSampleSearchDelegate (
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        IModule p_module,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bSearchEventTransitions,
        long startSample,
        long maxSamples,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSetSearchLimit,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSkipStartSample,
        SearchResult p_pSearchResult );

    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public delegate bool OnDoSearchDelegate (
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bSearchEventTransitions,
        decimal p_nFromTimestamp,
        long p_nMaxSamples,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSetSearchLimit,
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bSkipStartSample,        
        SearchResult p_pSearchResult );

    public delegate long OnDoSearchMultipleDelegate (
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bSearchEventTransitions,
        decimal p_nFromTimestamp,
        long p_nMaxSamples, 
        SearchResult[] p_aSearchResults );

    public delegate long OnSearchMinMaxValueDelegate (
        MinMaxSettings p_pMinMaxSettings);

    /// <summary>
    /// Example: with a result array of 3 slots, the first search sets the limit and includes the
    /// start sample. Each later search skips the start sample and starts from the last found
    /// timestamp. If the second search fails, the method returns 1.
    /// </summary>
    protected long
    OnDoSearchMultiple(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        [ MarshalAs( UnmanagedType.U1 ) ]    
        bool p_bSearchEventTransitions,
        decimal p_nFromTimestamp,
        long p_nMaxSamples, 
        SearchResult[] p_aSearchResults
        )
    {
        bool bStatus ;
        long nNumberOfOccurrences ;
        bool bFrom, bInclusiveSearch ;
        SearchResult aSearchResult ;
        SearchResult aChecker = new SearchResult() ;
        int i, j ;

        // Init
        nNumberOfOccurrences = 0 ;

        // Start off exclusive search
        bFrom = true ;

        // This will be true for all subsequent searches
        bInclusiveSearch = false ;

        try
        {
            // Determine the upper limit.
            if( null != p_aSearchResults )
            {
                // With a result array, its length caps the number of occurrences; without one, the
                // maximum sample count is used, cast to int.
                j = p_aSearchResults.GetLength( 0 ) ;
            }
            else
            {
                j = (int) p_nMaxSamples ;
            }
        
            // Loop to find all occurances
            for( i = 0 ; i < j ; i++ )
            {
                // Get the Current SearchResult block
                if( null != p_aSearchResults )
                {
                    aSearchResult = p_aSearchResults[ i ] ;
                }
                else
                {
                    // No SearchResult array was provided, so use a dummy
                    aSearchResult = aChecker ;
                }

                bStatus = 
                    OnDoSearch(
                        // Direction
                        p_bDirection,
                        p_bSearchEventTransitions,
                        p_nFromTimestamp,
                        p_nMaxSamples,

                        // Init Search Limit if this is the first search
                        // of multiple searches
                        bFrom,

                        // Skip Start Sample on all but the first search
                        bInclusiveSearch,

                        aSearchResult
                        ) ;

                // From now on its inclusive search
                bFrom = false ;
                // The value passed as the skip-start-sample argument becomes true after the first
                // pass. Without it, each search would find the occurrence it started on again.
                bInclusiveSearch = true ;

                if( bStatus != true )
                {
                    break ;
                }
                else
                {
                    // Increment Number of occurrences
                    nNumberOfOccurrences ++ ;

                    // Get the timestamp
                    if( null != aSearchResult )
                    {
                        // A null slot in the caller's array still counts as an occurrence, but the
                        // start timestamp then stays unchanged for the next pass.
                        p_nFromTimestamp = aSearchResult.Timestamp ;
                    }
                }
            }
        }
        finally
        {
        }

        return nNumberOfOccurrences ;
    }


    #endregion Search Management Functions
}

}
