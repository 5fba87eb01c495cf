using System;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
using Zalrotor.LogicAnalyzer.TpiNet;

unsafe internal partial class HWSearch
{
    /// <summary>
    /// Searches one block from *sampleNumber on in the set-up direction. On success the matching
    /// sample is stored there. When the block has no match the sample after the block is stored
    /// and FailEndBlock comes back; FailEndAcq when the acquisition has no samples left.
    /// </summary>
    public ResultType Search(Int64* sampleNumber)
    {
        if (m_sampleSearchDef == null || m_searchTree == null)
        {
            return ResultType.FailEndAcq;
        }

        Int64 startSample = *sampleNumber;
        Int64 endSample = m_searchForward ? startSample + m_blockSize : startSample - m_blockSize;

        while (m_searchForward ? startSample < endSample : startSample > endSample)
        {
            Int64 numSamples = m_searchForward ? endSample - startSample : startSample - endSample;
            m_searchResults = m_sampleSearchDef.Search(startSample, m_searchForward, numSamples);
            if (m_searchResults == null)
            {
                return ResultType.FailEndAcq;
            }
            if (!m_searchTree.ApplySearchResults(m_searchResults))
            {
                return ResultType.FailEndAcq;
            }

            Int64 matchSample;
            switch (m_searchTree.EvaluateResults(startSample, m_searchForward, &matchSample))
            {
                case HWSearchDefNode.MatchType.Match:
                    if (m_searchForward ? matchSample < endSample : matchSample > endSample)
                    {
                        *sampleNumber = matchSample;
                        return ResultType.Success;
                    }
                    break;

                case HWSearchDefNode.MatchType.Overflow:
                    // The hardware kept fewer matches than it found: search again from the
                    // first sample it did not report.
                    startSample = matchSample;
                    continue;
            }
            break;
        }

        *sampleNumber = endSample;
        return ResultType.FailEndBlock;
    }
}
