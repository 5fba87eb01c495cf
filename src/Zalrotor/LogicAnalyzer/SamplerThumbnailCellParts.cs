using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class SamplerThumbnailCell
    {
        /// <summary>
        /// Wraps the native thumbnail cell of a group card; its value is the sampler diagram type,
        /// and a bridge cell on it raises SamplerDiagramChanged.
        /// </summary>
        public unsafe SamplerThumbnailCell(LASetup pLASetup, CjmGridCell* pThumbnailCell)
            : base(pLASetup, pThumbnailCell)
        {
            m_pSamplerDiagramTypeBridge = AddBridgeCell((CafcCell*)pThumbnailCell);
        }
    }
}
