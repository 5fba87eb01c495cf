using System;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class CustomClocking
    {
        /// <summary>
        /// The state speed the native custom clock reports while it runs at the support
        /// package's maximum.
        /// </summary>
        protected const long JM_DEFAULT_MAX_SYNC_SPEED = Module1.JM_DEFAULT_MAX_SYNC_SPEED;

        /// <summary>
        /// Routes the custom clock's notifications. A new support package replaces the options,
        /// the data expansion and the asynchronous periods, so all three caches are dropped.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (bridgeCell == m_pSupportPkgNameBridge)
            {
                ClearCustomOptionStrings();
                ClearDataExpansionOffsets();
                ClearAsyncSamplePeriods();
            }
            else if (bridgeCell == m_pCustomOptionsBridge)
            {
                ClearCustomOptionStrings();
            }
            else if (bridgeCell == m_pDataExpansionOffsetBridge)
            {
                raise_DataExpansionOffsetChanged(this, null);
            }
            else if (bridgeCell == m_pAsyncSamplePeriodBridge)
            {
                raise_AsyncSamplePeriodChanged(this, null);
            }
            else if (bridgeCell == m_pStateSpeedBridge)
            {
                raise_StateSpeedChanged(this, null);
            }
            else if (bridgeCell == m_pMaxClockRateBridge)
            {
                raise_MaxClockRateChanged(this, null);
            }
        }
    }
}
