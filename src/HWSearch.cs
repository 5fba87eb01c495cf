/*
 * Converts a native state-search definition into a tree of And/Or/Eval nodes, then into a hardware
 * sample-search definition from the setup's search engine. SetupSearch drives the order: it
 * discards earlier results, calls CreateSearchTree to pick the one non-local clause and fold its
 * events into a tree, then calls CreateHWSearchDef to find a sample search engine and let the tree
 * write sample definitions into it. The second step succeeds only when m_hwSetup also implements
 * ISearchEngineProvider. SetIHWSetup can swap the setup between searches, and DumpHwSearchDef
 * writes the built definition to debug output.
 */
using System;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class HWSearch : IDisposable
{
    public enum ResultType : int
    {
        Success,
        FailEndBlock,
        FailEndAcq,
    }

    // origins
    protected IHWSetup                  m_hwSetup;
    /// <summary>
    /// Root of the tree built by CreateSearchTree; it is null until a search is set up and is
    /// rebuilt on every SetupSearch.
    /// </summary>
    protected HWSearchDefNode           m_searchTree;
    /// <summary>
    /// Hardware definition from the last CreateHWSearchDef; it is assigned before its null check,
    /// so a failed creation leaves it null.
    /// </summary>
    protected IHWSampleSearch           m_sampleSearchDef;

    // blocks
    protected bool                      m_searchForward;
    protected Int64                     m_blockSize;

    // results
    protected SampleSearchEventArgs     m_searchResults;

    /// <summary>
    /// Defaults to a forward search; the tree and the hardware definition stay null until
    /// SetupSearch runs.
    /// </summary>
    public HWSearch(IHWSetup hwSetup)
    {
        m_hwSetup = hwSetup;
        m_searchForward = true;
    }

    /// <summary>
    /// Returns false when the native definition has no usable state clause or no hardware
    /// definition can be built; earlier results are cleared first so they are never paired with the
    /// new tree.
    /// </summary>
    public bool SetupSearch(CcmModuleSearch* pSearchDef, bool searchForward, Int64 blockSize)
    {
        m_searchForward = searchForward;
        m_blockSize     = blockSize;
        m_searchResults = null;

        // convert the native afc search defn to a custom c# object
        if (!CreateSearchTree(pSearchDef))
        {
            return false;
        }

        // create the zalrotor hw specific structures
        return CreateHWSearchDef();
    }

    public void SetIHWSetup(IHWSetup hwSetup)
    {
        m_hwSetup = hwSetup;
    }

    protected bool CreateSearchTree(CcmModuleSearch* pSearchDef) 
    {
        // find the single search clause to use
        CcmSearchClause2* pStateSearchClause = null;
        // Clauses whose local option is nonzero are skipped; only one remaining clause is allowed,
        // so a second one fails the whole setup.
        for (int index = 0; index < NativeApi.GetClauseCount(pSearchDef->InstList); ++index)
        {
            CcmSearchClause2* pClause = NativeApi.GetClauseAt(pSearchDef->InstList, index);
            if (NativeApi.GetOptionValue(pClause->local) != 0) continue;
            if (null != pStateSearchClause) return false;
            pStateSearchClause = pClause;
            if (0 != NativeApi.GetConditionValue(pClause->conditions)) return false; // fail if condition mask isn't state search

        }
        if (null == pStateSearchClause) return false;

        // at this point if there is no "state" search, then there is no search

        m_searchTree = null;

        // for each event
        int numEvents = NativeApi.GetNumEvents(pStateSearchClause);
        // Events are folded from first to last: each new node takes the event's Eval node as its
        // first child and the tree so far as its second. With events A, B, C the root is C's node
        // over Eval C and B's node, which holds Eval B and A's node with only Eval A.
        for (int iEvent = 0; iEvent < numEvents; ++iEvent)
        {
            CcmFSEventProperties* pEvent = NativeApi.GetEventAtIndex(pStateSearchClause, iEvent);

            // create an and or node for the event
            HWSearchDefNode newAndOrNode = new HWSearchDefNode();
            // An option value of zero makes this event combine with the earlier ones by Or; any
            // other value uses And.
            newAndOrNode.SearchNodeType = (0 == NativeApi.GetOptionValue(pEvent->options) ? HWSearchDefNode.NodeType.Or : HWSearchDefNode.NodeType.And);

            // create an eval node for the event
            HWSearchDefNode evalNode = new HWSearchDefNode();
            evalNode.SearchEvent = pEvent;
            evalNode.SearchNodeType = HWSearchDefNode.NodeType.Eval;
            newAndOrNode.AddChild(evalNode);

            if (m_searchTree != null)
            {
                newAndOrNode.AddChild(m_searchTree);
            }

            // the next node is the new search tree
            m_searchTree = newAndOrNode;
        }

        // A clause with zero events leaves the tree null.
        if (m_searchTree == null)
        {
            return false;
        }

        // optimize the search tree
        m_searchTree.OptimizeTree();

        return true;
    }

    /// <summary>
    /// Needs m_searchTree from CreateSearchTree, because the tree is used here without a null
    /// check.
    /// </summary>
    protected bool CreateHWSearchDef()
    {
        // create a sample search engine
        IHWSampleSearchEngine searchEngine = null;
        // Without ISearchEngineProvider on the setup there is no engine to search with.
        ISearchEngineProvider dataSource = m_hwSetup as ISearchEngineProvider;
        if (dataSource == null)
        {
            return false;
        }

        IDataSourceSearchEngine[] dataSourceEngines = dataSource.SearchEngines;
        if (dataSourceEngines == null)
        {
            return false;
        }

        // find the engine that is a sample search engine
        foreach (IDataSourceSearchEngine engine in dataSourceEngines)
        {
            // The first engine that implements IHWSampleSearchEngine is used, and any later ones
            // are ignored.
            searchEngine = engine as IHWSampleSearchEngine;
            if (searchEngine != null)
            {
                break;
            }
        }
        if (searchEngine == null)
        {
            return false;
        }

        // create a sample search definition
        IHWSampleSearch searchDef   = searchEngine.CreateSampleSearch();
        m_sampleSearchDef           = searchDef;

        if (searchDef == null)
        {
            return false;
        }

        // create the hw search def from the search tree
        return m_searchTree.AddToSearchDef(searchDef);
    }

    /// <summary>
    /// Writes each sample definition with its index, prefixed with '!' when it is inverted,
    /// followed by each group's name, value and mask in uppercase hex.
    /// </summary>
    protected void DumpHwSearchDef()
    {
        System.Diagnostics.Debug.WriteLine("");
        System.Diagnostics.Debug.WriteLine("HW Search Definition:");

        IHWSampleSearch sampleSearchDef = m_sampleSearchDef;
        if (sampleSearchDef == null)
        {
            return;
        }

        // for each sample
        List<IHWSampleDef> sampleDefs = sampleSearchDef.SampleDefs;
        if (sampleDefs == null)
        {
            return;
        }

        for (int sampleIndex = 0; sampleIndex < sampleDefs.Count; ++sampleIndex)
        {
            string strNot = "  Sample ";
            IHWSampleDef sampleDef = sampleDefs[sampleIndex];
            if (sampleDef.NOT)
            {
                strNot = "  !Sample ";
            }

            System.Diagnostics.Debug.WriteLine(strNot + sampleIndex);

            // for each search group
            List<IHWSearchGroup> searchGroups = sampleDef.SearchGroups;
            if (searchGroups == null)
            {
                continue;
            }

            foreach (IHWSearchGroup searchGroup in searchGroups)
            {
                string strHex;

                // Write adds no newline; the line ends only when a mask is printed, so a group
                // without content or mask runs into the next group's output.
                System.Diagnostics.Debug.Write("    Group " + searchGroup.Group.Name);

                byte[] content  = searchGroup.Content;

                if (content != null)
                {
                    strHex = "  Value=0x";
                    for (int byteIndex = 0; byteIndex < content.Length; ++byteIndex)
                    {
                        byte oneByte = content[byteIndex];
                        // PadLeft keeps each byte two digits wide: bytes 0x0A and 0xFF give
                        // "0AFF".
                        strHex += System.Convert.ToString(oneByte, 16).ToUpper().PadLeft(2, '0');
                    }
                    System.Diagnostics.Debug.Write(strHex);

                    byte[] mask     = searchGroup.Mask;

                    if (mask != null)
                    {
                        strHex = "  Mask=0x";
                        for (int byteIndex = 0; byteIndex < mask.Length; ++byteIndex)
                        {
                            byte oneByte = mask[byteIndex];
                            strHex += System.Convert.ToString(oneByte, 16).ToUpper().PadLeft(2, '0');
                        }
                        System.Diagnostics.Debug.WriteLine(strHex);
                    }
                }
            }
        }
    }

    #region IDisposable Members

    /// <summary>
    /// Holds no resources of its own; derived classes can override this to release theirs.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Standard dispose pattern: explicit disposal, with finalization suppressed afterwards.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
