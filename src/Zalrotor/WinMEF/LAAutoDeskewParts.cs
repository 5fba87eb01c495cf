using System;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.WinMEF
{
    internal partial class LAAutoDeskew
    {
        #region Construction
        /// <summary>
        /// Watches the instrument's auto-deskew object and wraps the group card that fits the
        /// current standardization state. The setup's undo context is shared, not copied.
        /// </summary>
        public unsafe LAAutoDeskew(CjmInstrument* pInstrument, LASetup pLASetup)
        {
            m_pInstrument = pInstrument;
            m_pLASetup = pLASetup;
            m_pGlobalContextChannels = null;
            m_pLocalContextChannels = null;
            m_pCustomContextChannels = null;
            bool gotThrough = false;
            try
            {
                UndoRedo undoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
                m_pAFCUndoContext = undoRedo.UndoContext;
                CreateAfcLinks();
                SyncGroupCard();
                gotThrough = true;
            }
            finally
            {
                if (!gotThrough)
                {
                    Dispose(true);
                }
            }
        }
        #endregion

        #region Attribute member functions
        /// <summary>
        /// True while the module is standardized (BORG): the results are then shown on the
        /// capture group card.
        /// </summary>
        private unsafe bool IsBorg()
        {
            return Module1.CjmAutoDeskew_IsBorg(GetAutoDeskewObj()) != 0;
        }

        /// <summary>
        /// Routes the deskew object's notifications to the events. A completed analysis first
        /// rebuilds the group card, so handlers see the card the results are on.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (bridgeCell == m_AutoDeskewAnalysisCompletedBridge)
            {
                SyncGroupCard();
                raise_AnalysisCompleted(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_AutoDeskewAnalysisStoppedBridge)
            {
                raise_AnalysisStopped(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_AutoDeskewAnalysisErrorBridge)
            {
                raise_AnalysisError(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_undoDVWRangeSetupTicksBridge)
            {
                raise_RangeSetupTicksUndoNotify(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_undoDVWRangeHoldTicksBridge)
            {
                raise_RangeHoldTicksUndoNotify(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_undoDVWQualityBridge)
            {
                raise_DVWAQualityUndoNotify(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_undoCustomDeskewConfigNameBridge)
            {
                raise_CustomConfigNameUndoNotify(this, EventArgs.Empty);
            }
            else if (bridgeCell == m_undoCustomDeskewSetupNameBridge)
            {
                raise_CustomSetupNameUndoNotify(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Removes the deskew bridges and disposes the wrapped group cards before the base
        /// releases the rest.
        /// </summary>
        protected override unsafe void CleanUp()
        {
            ClearAfcLinks();
            IDisposable card = m_pLAGroupCard as IDisposable;
            if (card != null)
            {
                card.Dispose();
            }
            m_pLAGroupCard = null;
            card = m_pLACaptureGroupCard as IDisposable;
            if (card != null)
            {
                card.Dispose();
            }
            m_pLACaptureGroupCard = null;
            m_pLASetup = null;
            base.CleanUp();
        }
        #endregion
    }
}
