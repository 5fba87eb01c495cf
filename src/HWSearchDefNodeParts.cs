using System;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class HWSearchDefNode
{
    /// <summary>
    /// An event without group values matches every sample: it becomes True when it must pass and
    /// False when it must fail. A node without an event is False.
    /// </summary>
    private void OptimizeEvalNode()
    {
        if (m_pEvent == null)
        {
            m_nodeType = NodeType.False;
            return;
        }
        if (NativeApi.GetNumGroups(m_pEvent) == 0)
        {
            bool fails = NativeApi.GetConditionValue(m_pEvent->criteria) == (int)SearchCondition.Fails;
            m_nodeType = fails ? NodeType.False : NodeType.True;
            m_pEvent = null;
        }
    }

    /// <summary>
    /// Adds a search group to the sample definition for each group value of the event: the value
    /// bits go to Content and the bits that are not don't-care to Mask. False when there is no
    /// sample definition or the hardware has no such group.
    /// </summary>
    private bool CreateAndAddSearchGroup()
    {
        if (m_sampleDef == null || m_pEvent == null)
        {
            return false;
        }

        for (int i = 0, count = NativeApi.GetNumGroups(m_pEvent); i < count; i++)
        {
            IHWSearchGroup searchGroup = m_sampleDef.CreateSearchGroup(NativeApi.GetGroupName(m_pEvent, i));
            if (searchGroup == null)
            {
                return false;
            }

            string value = NativeApi.GetGroupValue(m_pEvent, i) ?? "";
            byte[] content = searchGroup.Content;
            byte[] mask = searchGroup.Mask;
            // The last character is bit 0.
            for (int bitPos = 0; bitPos < value.Length; bitPos++)
            {
                char bit = value[value.Length - 1 - bitPos];
                if (bit == '0' || bit == '1')
                {
                    SetBitVal(content, bitPos, bit - '0');
                    SetBitVal(mask, bitPos, 1);
                }
                else
                {
                    SetBitVal(content, bitPos, 0);
                    SetBitVal(mask, bitPos, 0);
                }
            }
            m_sampleDef.SearchGroups.Add(searchGroup);
        }
        return true;
    }

    /// <summary>
    /// The first sample from startSample on where every child matches. A child that ran out of
    /// stored matches first makes the node overflow there.
    /// </summary>
    private MatchType EvaluateResultsAndNode(Int64 startSample, bool searchForward, Int64* matchSample)
    {
        Int64 candidate = startSample;
        bool moved = true;
        while (moved)
        {
            moved = false;
            foreach (HWSearchDefNode node in m_childNodes)
            {
                Int64 childSample;
                MatchType childMatch = node.EvaluateResults(candidate, searchForward, &childSample);
                if (childMatch != MatchType.Match)
                {
                    *matchSample = (childMatch == MatchType.Overflow) ? childSample : startSample;
                    return childMatch;
                }
                if (childSample != candidate)
                {
                    // This child matches only later: every child is asked again from there.
                    candidate = childSample;
                    moved = true;
                    break;
                }
            }
        }
        *matchSample = candidate;
        return MatchType.Match;
    }

    /// <summary>
    /// The nearest sample from startSample on where any child matches. A child that ran out of
    /// stored matches before that sample makes the node overflow there, since a nearer match may
    /// lie beyond what it reported.
    /// </summary>
    private MatchType EvaluateResultsOrNode(Int64 startSample, bool searchForward, Int64* matchSample)
    {
        bool haveMatch = false;
        bool haveOverflow = false;
        Int64 bestMatch = startSample;
        Int64 firstOverflow = startSample;

        foreach (HWSearchDefNode node in m_childNodes)
        {
            Int64 childSample;
            MatchType childMatch = node.EvaluateResults(startSample, searchForward, &childSample);
            if (childMatch == MatchType.Match)
            {
                if (!haveMatch || (searchForward ? childSample < bestMatch : childSample > bestMatch))
                {
                    bestMatch = childSample;
                }
                haveMatch = true;
            }
            else if (childMatch == MatchType.Overflow)
            {
                if (!haveOverflow || (searchForward ? childSample < firstOverflow : childSample > firstOverflow))
                {
                    firstOverflow = childSample;
                }
                haveOverflow = true;
            }
        }

        if (haveOverflow && (!haveMatch || (searchForward ? firstOverflow <= bestMatch : firstOverflow >= bestMatch)))
        {
            *matchSample = firstOverflow;
            return MatchType.Overflow;
        }
        if (haveMatch)
        {
            *matchSample = bestMatch;
            return MatchType.Match;
        }
        *matchSample = startSample;
        return MatchType.NoMatch;
    }
}
