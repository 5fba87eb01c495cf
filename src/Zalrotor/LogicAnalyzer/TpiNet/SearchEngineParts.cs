using System ;
using System.Collections ;
using System.Runtime.InteropServices ;

using Zalrotor.LogicAnalyzer.Common ;
using Zalrotor.LogicAnalyzer.TpiNet ;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
unsafe internal partial class SearchEngine
{
    #region Construction

    /// <summary>
    /// Creates the native engine and its search definition under the given name, and the
    /// dispatched delegates and argument arrays the searches run through.
    /// </summary>
    private void
    Initialize(
        string p_pName
        )
    {
        m_pAfcSearchEngine = Module1.NewSearchEngine( p_pName ) ;
        m_pAfcSearchDefinition = Module1.CcmSearchEngineEx_GetDefinition( m_pAfcSearchEngine ) ;

        m_ModuleSearches = new ArrayList() ;
        m_pSearchResult = new SearchResult() ;

        m_pSearchDelegate = new OnDoSearchDelegate( OnDoSearch ) ;
        m_pSearchMultipleDelegate = new OnDoSearchMultipleDelegate( OnDoSearchMultiple ) ;

        m_pDoSearchArgArray = new object[ 7 ] ;
        m_pDoSampleSearchArgArray = new object[ 8 ] ;
        m_pDoSearchMultipleArgArray = new object[ 5 ] ;
    }

    #endregion Construction

    #region Native helpers

    private static ATL.i *
    CafcCell_GetDisplayName(
        CafcCell * p_pCell
        )
    {
        return Module1.CafcCell_GetDisplayName( p_pCell ) ;
    }

    #endregion Native helpers

    #region Module searches

    /// <summary>
    /// The data set a search data set stands for.
    /// </summary>
    protected DataSetValue
    SearchDataSetToDataSetValue(
        SearchDataSet p_eDataSet
        )
    {
        switch( p_eDataSet )
        {
            case SearchDataSet.Live:
                return DataSetValue.Live ;

            case SearchDataSet.PseudoLive:
                return DataSetValue.PseudoLive ;

            default:
                throw new ArgumentException( "Unknown search data set.", "p_eDataSet" ) ;
        }
    }

    /// <summary>
    /// Adds a search of the module's data set (through the filter, if any) at the index; -1
    /// appends. A module the data set does not apply to, or a search that is already there, is
    /// refused.
    /// </summary>
    protected IModuleSearch
    CreateModuleSearchObject(
        int l_nIndex,
        IModule p_pModule,
        DataSetValue p_eDataSet,
        IFilter p_pFilter
        )
    {
        if( null == p_pModule )
        {
            throw new ArgumentNullException( "p_pModule" ) ;
        }

        if( 0 == IsValidDataSet( p_pModule, p_eDataSet ) )
        {
            throw new ArgumentException( "The data set is not valid for this module.", "p_eDataSet" ) ;
        }

        if( 0 != IsDuplicateModuleSearch( p_pModule, p_eDataSet, p_pFilter ) )
        {
            throw new ArgumentException( "A search of this module, data set and filter already exists." ) ;
        }

        ModuleSearch aModuleSearch = new ModuleSearch( l_nIndex, p_pModule, this, p_eDataSet, p_pFilter ) ;

        if( l_nIndex < 0 || l_nIndex > m_ModuleSearches.Count )
        {
            m_ModuleSearches.Add( aModuleSearch ) ;
        }
        else
        {
            m_ModuleSearches.Insert( l_nIndex, aModuleSearch ) ;
        }

        return aModuleSearch ;
    }

    /// <summary>
    /// Takes the module search out of the engine and disposes it.
    /// </summary>
    protected void
    RemoveModuleSearch(
        ModuleSearch p_pModuleSearch
        )
    {
        if( null == p_pModuleSearch )
        {
            return ;
        }

        m_ModuleSearches.Remove( p_pModuleSearch ) ;

        CcmModuleSearchEx * pAfcModuleSearch = p_pModuleSearch.AfcModuleSearch ;
        if( null != pAfcModuleSearch && null != m_pAfcSearchDefinition )
        {
            Module1.CcmSearchEx_RemoveModuleSearch( m_pAfcSearchDefinition, pAfcModuleSearch ) ;
        }

        p_pModuleSearch.Dispose() ;
    }

    #endregion Module searches

    #region Search

    /// <summary>
    /// Searches from the timestamp, forward when p_bDirection is true, looking at no more than
    /// p_nMaxSamples samples (a negative count means all of them). The found time comes back in
    /// p_nFoundTimestamp. The search runs on the main thread.
    /// </summary>
    [ return: MarshalAs( UnmanagedType.U1 ) ]
    public virtual bool
    Search(
        [ MarshalAs( UnmanagedType.U1 ) ]
        bool p_bDirection,
        decimal p_nFromTimestamp,
        long p_nMaxSamples,
        ref decimal p_nFoundTimestamp
        )
    {
        bool bStatus = false ;

        ResetSearchResultBuf() ;

        InitSearchArgs(
            p_bDirection,
            false,                  // No event-transition search
            p_nFromTimestamp,
            p_nMaxSamples,
            p_nMaxSamples >= 0,     // Limit the search only when a count is given
            false,                  // The start sample may itself be found
            m_pSearchResult
            ) ;

        try
        {
            object oStatus = NetRoot.Dispatch( m_pSearchDelegate, m_pDoSearchArgArray ) ;
            bStatus = ( oStatus is bool ) && (bool) oStatus ;
        }
        finally
        {
            ClearSearchArgs() ;
        }

        if( bStatus )
        {
            p_nFoundTimestamp = m_pSearchResult.Timestamp ;
        }

        return bStatus ;
    }

    /// <summary>
    /// Runs on the main thread: the native engine looks for the first sample, from the timestamp
    /// in the direction given, on which a clause of a module search holds. The start sample is
    /// left out when p_bSkipStartSample is set.
    /// </summary>
    [ return: MarshalAs( UnmanagedType.U1 ) ]
    protected bool
    OnDoSearch(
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
        SearchResult p_pSearchResult
        )
    {
        if( null == m_ModuleSearches || 0 == m_ModuleSearches.Count )
        {
            return false ;
        }

        CcmSearchHit aHit = Module1.CcmSearchEngineEx_Search(
            m_pAfcSearchEngine,
            p_bDirection,
            p_nFromTimestamp,
            p_nMaxSamples,
            p_bSetSearchLimit,
            !p_bSkipStartSample
            ) ;

        if( null == aHit )
        {
            return false ;
        }

        if( null != p_pSearchResult )
        {
            p_pSearchResult.Timestamp = aHit.Timestamp ;
            p_pSearchResult.ClauseBitPattern = aHit.ClauseBits ;
        }

        return true ;
    }

    #endregion Search
}

}
