/*
 * Node of a boolean search tree: And and Or nodes combine their children, an Eval node wraps one
 * native event, and True and False are constants produced by optimization. Nodes are used in
 * order: built through AddChild and the properties, simplified by OptimizeTree, written out by
 * AddToSearchDef as hardware sample definitions and groups, given results by ApplySearchResults,
 * and finally asked by EvaluateResults for a matching sample from a start position. Eval children
 * of the same And/Or parent can share one sample definition.
 */
using System;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class HWSearchDefNode : IDisposable
{
    public enum NodeType : int
    {
        And,
        Or,
        True,
        False,
        Eval,
    }

    /// <summary>
    /// Overflow means the hardware counted more matches than it returned, so the reported position
    /// lies just past the last returned sample and is not itself a confirmed match.
    /// </summary>
    public enum MatchType : int
    {
        Match,
        NoMatch,
        Overflow,
    }

    protected NodeType m_nodeType;
    protected List<HWSearchDefNode> m_childNodes;

    // hw search defn data
    protected CcmFSEventProperties* m_pEvent;
    /// <summary>
    /// Sample definition this Eval node's group was written into; ApplySearchResults also uses it,
    /// by reference, as the key to find this node's result.
    /// </summary>
    protected IHWSampleDef m_sampleDef;
    /// <summary>
    /// Result attached by ApplySearchResults; while it is null, EvaluateResultsEvalNode reports
    /// NoMatch.
    /// </summary>
    protected SampleSearchEventArgs.Result m_result;

    public HWSearchDefNode()
    {
        m_childNodes = new List<HWSearchDefNode>();
    }

    public void AddChild(HWSearchDefNode node)
    {
        m_childNodes.Add(node);
    }

    public NodeType SearchNodeType
    {
        set { m_nodeType = value; }
        get { return m_nodeType; }
    }

    public CcmFSEventProperties* SearchEvent
    {
        set { m_pEvent = value; }
        get { return m_pEvent; }
    }

    public IHWSampleDef SampleDef
    {
        set { m_sampleDef = value; }
        get { return m_sampleDef; }
    }

    /// <summary>
    /// Children are optimized first, so a parent only simplifies over children that have already
    /// collapsed to constants or been flattened.
    /// </summary>
    public void OptimizeTree()
    {
        foreach (HWSearchDefNode node in m_childNodes)
        {
            node.OptimizeTree();
        }

        switch (m_nodeType)
        {
            case NodeType.Eval:
                OptimizeEvalNode();
                break;

            case NodeType.And:
            case NodeType.Or:
                OptimizeAndOrNode();
                break;
        }
    }

    /// <summary>
    /// An Eval node gets its own sample definition, inverted when the event's criteria is Fails;
    /// True and False nodes return false, so a tree reduced to a constant can't be written out.
    /// </summary>
    public bool AddToSearchDef(IHWSampleSearch searchDef)
    {
        if (searchDef == null)
        {
            return false;
        }

        switch (m_nodeType)
        {
            case NodeType.And:
            case NodeType.Or:
                return AddToSearchDefAndOrNode(searchDef);

            case NodeType.Eval:
                int condition = NativeApi.GetConditionValue(m_pEvent->criteria);
                m_sampleDef = CreateAndAddSampleDef(searchDef, condition == (int)SearchCondition.Fails);
                return CreateAndAddSearchGroup();
        }

        return false;
    }

    /// <summary>
    /// An Eval node succeeds when some result refers to the same sample definition object; And and
    /// Or nodes succeed only when every child does, and stop at the first failure; constants always
    /// succeed.
    /// </summary>
    public bool ApplySearchResults(SampleSearchEventArgs results)
    {
        switch (m_nodeType)
        {
            case NodeType.Eval:
                if (results != null)
                {
                    SampleSearchEventArgs.Result[] sampleSearchResults = results.Results;
                    if (sampleSearchResults != null)
                    {
                        foreach (SampleSearchEventArgs.Result res in sampleSearchResults)
                        {
                            if (res.SampleDef == m_sampleDef)
                            {
                                m_result = res;
                                return true;
                            }
                        }
                    }
                }
                return false;

            case NodeType.And:
            case NodeType.Or:
                {
                    // An And or Or node with no children reports success.
                    bool returnVal = true;

                    foreach (HWSearchDefNode node in m_childNodes)
                    {
                        returnVal = node.ApplySearchResults(results);
                        if (!returnVal)
                        {
                            break;
                        }
                    }

                    return returnVal;
                }

            default:
                return true;
        }
    }

    /// <summary>
    /// The position is written through matchSample; constant nodes report startSample for both
    /// outcomes.
    /// </summary>
    public MatchType EvaluateResults(Int64 startSample, bool searchForward, Int64* matchSample)
    {

        switch (m_nodeType)
        {
            case NodeType.Eval:
                return EvaluateResultsEvalNode(startSample, searchForward, matchSample);

            case NodeType.And:
                return EvaluateResultsAndNode(startSample, searchForward, matchSample);

            case NodeType.Or:
                return EvaluateResultsOrNode(startSample, searchForward, matchSample);

            case NodeType.True:
                *matchSample = startSample;
                return MatchType.Match;

            case NodeType.False:
            default:
                *matchSample = startSample;
                return MatchType.NoMatch;
        }
    }

    /// <summary>
    /// A False child makes an And node False, and a True child makes an Or node True; otherwise
    /// neutral children are dropped and children of the same type are flattened into this node.
    /// </summary>
    private void OptimizeAndOrNode()
    {
        NodeType conflictNodeType = ((m_nodeType == NodeType.And) ? NodeType.False : NodeType.True);

        // if any child decides the result on its own
        foreach (HWSearchDefNode child in m_childNodes)
        {
            if (child.m_nodeType == conflictNodeType)
            {
                m_childNodes.Clear();
                m_nodeType = conflictNodeType;
                m_pEvent = null;
                return;
            }
        }

        NodeType removeNodeType = ((m_nodeType == NodeType.And) ? NodeType.True : NodeType.False);

        NodeType combineNodeType = m_nodeType;

        // remove nodes that don't affect the result
        // combine child nodes of the same search type
        for (int index = m_childNodes.Count - 1; index >= 0; --index)
        {
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, and
            // grandchildren appended by AddRange land past the current index and are not
            // revisited. Example: And(Eval a, And(Eval b, Eval c), True) drops True and then
            // becomes And(a, b, c).
            HWSearchDefNode node = m_childNodes[index];

            NodeType type = node.m_nodeType;
            if (type == removeNodeType)
            {
                // this node doesn't affect the result
                m_childNodes.RemoveAt(index);
            }
            else if (type == combineNodeType)
            {
                // combine this node's children with the parent node's nodes
                m_childNodes.AddRange(node.m_childNodes);

                // delete this node since it will be replaced by the children nodes
                m_childNodes.RemoveAt(index);
            }
        }

        // if there are no children
        if (m_childNodes.Count == 0)
        {
            // Only neutral children were dropped: an And of them always matches, an Or never.
            m_nodeType = removeNodeType;
            m_pEvent = null;
        }

        // if there is only one child
        else if (m_childNodes.Count == 1)
        {
            // mimic that child
            HWSearchDefNode child = m_childNodes[0];
            // Only the type, event and children are copied; optimization runs before
            // AddToSearchDef, so no sample definition or result is set yet.
            m_nodeType = child.m_nodeType;
            m_pEvent = child.m_pEvent;
            m_childNodes.Clear();
            m_childNodes.AddRange(child.m_childNodes);
        }
    }

    /// <summary>
    /// Eval children whose criteria match the node's condition (Passes for And, Fails for Or) share
    /// one sample definition, created on first use and inverted for Or; all other children are
    /// added recursively. Or(a Fails, b Fails, c Passes) gives one inverted definition holding a
    /// and b, and a separate one for c.
    /// </summary>
    bool AddToSearchDefAndOrNode(IHWSampleSearch searchDef)
    {
        IHWSampleDef andOrSampleDef = null;
        SearchCondition andOrCondition = ((m_nodeType == NodeType.And) ? SearchCondition.Passes : SearchCondition.Fails);

        // merge all the child nodes that can be included in this sample
        foreach (HWSearchDefNode node in m_childNodes)
        {
            if ((node.m_nodeType == NodeType.Eval) &&
                (NativeApi.GetConditionValue(node.m_pEvent->criteria) == (int)andOrCondition))
            {
                if (andOrSampleDef == null)
                {
                    andOrSampleDef = CreateAndAddSampleDef(searchDef, (andOrCondition == SearchCondition.Fails));
                }
                node.m_sampleDef = andOrSampleDef;

                if (!node.CreateAndAddSearchGroup())
                {
                    return false;
                }
            }
            else
            {
                if (!node.AddToSearchDef(searchDef))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns null when searchDef is null, when MaxNumSampleDefs definitions already exist, or
    /// when the engine creates none; otherwise it adds the new definition to the list and returns
    /// it.
    /// </summary>
    IHWSampleDef CreateAndAddSampleDef(IHWSampleSearch searchDef, bool invert)
    {
        if (searchDef == null)
        {
            return null;
        }

        if (searchDef.SampleDefs.Count >= searchDef.MaxNumSampleDefs)
        {
            return null;
        }

        IHWSampleDef sampleDef = searchDef.CreateSampleDef();
        if (sampleDef == null)
        {
            return null;
        }

        sampleDef.NOT = invert;
        searchDef.SampleDefs.Add(sampleDef);

        return sampleDef;
    }

    /// <summary>
    /// Bits count from the least significant bit of the last byte: in a 2-byte vector, position 9
    /// gives index 2-1-1 = 0 and bit 1. Negative or out-of-range positions and values other than 0
    /// or 1 are ignored.
    /// </summary>
    void SetBitVal(byte[] bitVector, int bitPos, int bitVal)
    {
        if ((bitVector != null) && (bitPos >= 0))
        {
            int totalBits = bitVector.Length;
            if (bitPos < totalBits * 8)
            {
                int index = totalBits - 1 - (bitPos / 8);
                int modBit = bitPos % 8;
                if (bitVal == 0)
                {
                    bitVector[index] &= (byte)~(1U << modBit);
                }
                else if (bitVal == 1)
                {
                    bitVector[index] |= (byte)((1U << modBit));
                }
            }
        }
    }

    /// <summary>
    /// Returns the first stored sample at or after the start when searching forward, or at or
    /// before it when searching backward. If none qualifies and NumMatches exceeds the stored
    /// count, for example forward over samples [10, 20] with 5 matches from start 25, it reports 21
    /// as Overflow.
    /// </summary>
    MatchType EvaluateResultsEvalNode(Int64 startSample, bool searchForward, Int64* matchSample)
    {
        SampleSearchEventArgs.Result result = m_result;
        if (result != null)
        {
            Int64[] samples = result.Samples;
            foreach (Int64 sample in samples)
            {
                if (((searchForward) && (sample >= startSample)) ||
                    ((!searchForward) && (sample <= startSample)))
                {
                    *matchSample = sample;
                    return MatchType.Match;
                }
            }

            int numSamples = m_result.Samples.Length;
            if (m_result.NumMatches > numSamples)
            {
                Int64 overflowCorrection = ((searchForward) ? 1 : -1);
                *matchSample = m_result.Samples[numSamples - 1] + overflowCorrection;
                return MatchType.Overflow;
            }
        }

        *matchSample = startSample;
        return MatchType.NoMatch;
    }

    #region IDisposable Members

    /// <summary>
    /// Holds no resources of its own; derived classes can override this.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
