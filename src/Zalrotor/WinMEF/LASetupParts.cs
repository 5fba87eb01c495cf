using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.WinMEF
{
    internal partial class LASetup
    {
        #region Construction
        /// <summary>
        /// Builds the setup of one LA instrument: its undo context first (the sub-objects take
        /// their undo context from it), then the channel grid, the group cards, the clocking, the
        /// thresholds and auto-deskew, and last the bridges on the instrument's and the storage's
        /// cells. If any step throws, the finally block releases what was built.
        /// </summary>
        public unsafe LASetup(CjmInstrument* pInstrument)
        {
            m_pInstrument = pInstrument;
            m_pStorage = Module1.fyd(m_pInstrument);
            bool bSuccess = false;
            try
            {
                m_pAfcCell = Module1.CjmInstrument_GetUserNameCell(m_pInstrument);

                // One undo context per LA module, named after the module.
                m_undoRedo = new UndoRedo(UserName);

                m_pChannelGrid = new LAChannelGrid(this);
                m_pGroupCardManager = new LAGroupCardManager(this, m_pChannelGrid);
                m_pClocking = new Clocking(Module1.CjmInstrument_GetProxyNub(m_pInstrument), m_pInstrument,
                    Module1.CjmInstrument_GetClock(m_pInstrument), this);
                m_pThresholds = new ChannelThresholds(this, m_pInstrument);
                m_pAutoDeskew = new LAAutoDeskew(m_pInstrument, this);

                m_pUserNameBridge = AddBridgeCell(m_pAfcCell);
                m_pTriggerModelChangedBridgeCell = AddBridgeCell(Module1.CjmInstrument_GetTriggerModelCell(m_pInstrument));
                m_pProbeActivityBridge = AddBridgeCell(Module1.CjmInstrument_GetProbeActivityCell(m_pInstrument));

                // The same four storage bridges that Update rebuilds when the storage is swapped.
                m_pSamplesPerChannelBridge = AddBridgeCell(m_pStorage->pNumSamplesPerChannelAFCCell);
                m_pAcquireModeBridge = AddBridgeCell((CafcCell*)m_pStorage->pJmAcqMode);
                m_pSupportedAcquireModesBridge = AddBridgeCell(m_pStorage->pJm_AcquisitionSupportedModesList);
                m_pSupportedSamplesPerChannelBridge = AddBridgeCell(m_pStorage->pJm_AcquisitionSamplesPerChannelList);

                bSuccess = true;
            }
            finally
            {
                if (!bSuccess)
                {
                    Dispose(true);
                }
            }
        }
        #endregion

        #region Attribute member functions
        /// <summary>
        /// The module's user name, read from the instrument's name cell; UserNameChanged tells of
        /// each change to it.
        /// </summary>
        public virtual unsafe string UserName
        {
            get
            {
                if (m_pAfcCell == null)
                {
                    return null;
                }
                return Module1.CafcCell_GetString(m_pAfcCell);
            }
        }

        /// <summary>
        /// Ctrl+Z undoes and Ctrl+Y redoes the newest step of the setup's undo context. Other keys
        /// are left to the caller.
        /// </summary>
        public virtual bool HandleAcceleratorKeyEvent(KeyEventArgs e)
        {
            if (m_undoRedo == null || e.Modifiers != Keys.Control)
            {
                return false;
            }
            if (e.KeyCode == Keys.Z)
            {
                if (m_undoRedo.UndoItems.Length == 0)
                {
                    return false;
                }
                m_undoRedo.Undo(1);
                return true;
            }
            if (e.KeyCode == Keys.Y)
            {
                if (m_undoRedo.RedoItems.Length == 0)
                {
                    return false;
                }
                m_undoRedo.Redo(1);
                return true;
            }
            return false;
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Disposes the sub-objects (they hold bridges of their own), then lets the base remove
        /// this object's bridges.
        /// </summary>
        protected override unsafe void CleanUp()
        {
            IDisposable[] parts = { m_pSignalSampler, m_pAutoDeskew, m_pThresholds, m_pClocking,
                m_pGroupCardManager as IDisposable, m_pChannelGrid as IDisposable, m_undoRedo };
            m_pSignalSampler = null;
            m_pAutoDeskew = null;
            m_pThresholds = null;
            m_pClocking = null;
            m_pGroupCardManager = null;
            m_pChannelGrid = null;
            m_undoRedo = null;
            foreach (IDisposable part in parts)
            {
                if (part != null)
                {
                    part.Dispose();
                }
            }

            m_pUserNameBridge = null;
            m_pTriggerModelChangedBridgeCell = null;
            m_pProbeActivityBridge = null;
            m_pSamplesPerChannelBridge = null;
            m_pAcquireModeBridge = null;
            m_pSupportedAcquireModesBridge = null;
            m_pSupportedSamplesPerChannelBridge = null;
            base.CleanUp();
        }
        #endregion
    }
}
