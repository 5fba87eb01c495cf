/*
 * Exposes the probe set's default threshold to managed callers. The constructor registers a bridge
 * cell on that threshold. Update turns notifications from that cell into ThresholdChanged events,
 * and GetThresholdMinMax reads the supported range. When disposing, Destroy and CleanUp remove the
 * bridge cell before the base Dispose runs.
 */
using System;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class ChannelThresholds : TpiProxyCell, IChannelThresholds
    {
        protected unsafe CjmInstrument* m_instr = null;
        protected LASetup m_pLASetup = null;
        /// <summary>
        /// Registered by the constructor; Update matches incoming cells against it, and CleanUp
        /// removes it and resets it to null.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pDefaultThresholdBridgeCell = null;

        protected UndoRedo m_undoRedo = null;

        public unsafe ChannelThresholds(LASetup p_LASetup, CjmInstrument* p_instr)
        {
            m_instr = p_instr;
            m_pLASetup = p_LASetup;

            // Set only after every step succeeds; if any step throws, the finally block calls
            // base.Dispose(true) so partial setup is released before the exception leaves the
            // constructor.
            bool gotThrough = false;
            try
            {
                m_undoRedo = m_pLASetup.UndoRedoObject as UndoRedo;

                ProbeSet* pProbeSet = (ProbeSet*)GetProbeSet();
                CafcCell* pDefaultThreshCell = (CafcCell*)pProbeSet->m_defaultThreshold;
                m_pDefaultThresholdBridgeCell = AddBridgeCell(pDefaultThreshCell);

                gotThrough = true;
            }
            finally
            {
                if (gotThrough == false)
                {
                    base.Dispose(true);
                }
            }
        }

        #region Destructor

        private void Destroy()
        {
            CleanUp();
        }

        protected unsafe void CleanUp()
        {
            CnetmAfcBridgeCell* pBridgeCell = m_pDefaultThresholdBridgeCell;
            // The null check and reset let CleanUp run more than once without removing the same
            // bridge cell twice.
            if (pBridgeCell != null)
            {
                RemoveBridgeCell(pBridgeCell);
                m_pDefaultThresholdBridgeCell = null;
            }
            m_undoRedo = null;
        }

        protected override void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally makes base.Dispose run even if removing the bridge cell throws.
                try
                {
                    Destroy();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                // On the finalizer path only the base runs, so the bridge cell is not touched
                // here.
                base.Dispose(disposing);
            }
        }

        #endregion

        #region IChannelThresholds Members

        public virtual unsafe void GetThresholdMinMax(ref double p_minValue, ref double p_maxValue, ref double p_stepSize)
        {
            ProbeSet* pProbeSet = (ProbeSet*)this.GetProbeSet();

            // Each value is stored as a 64-bit integer and converted to double without scaling, so
            // a stored 50 becomes 50.0.
            Int64 tempMinVal = pProbeSet->m_minimumThresholdSupported;
            p_minValue = Convert.ToDouble(tempMinVal);

            Int64 tempMaxVal = pProbeSet->m_maximumThresholdSupported;
            p_maxValue = Convert.ToDouble(tempMaxVal);

            Int64 tempStepSize = pProbeSet->m_thresholdStepSize;
            p_stepSize = Convert.ToDouble(tempStepSize);
        }

        #endregion

        #region IThresholdSelectable Members

        /// <summary>
        /// event: ThresholdChanged (pass-through version)
        /// defers to:  internal CafcLongLongCell.ValueChanged
        /// </summary>
        public virtual event System.EventHandler ThresholdChanged;

        /// <summary>
        /// event: ThresholdChanged (pass-through version)
        /// </summary>
        public virtual void raise_ThresholdChanged(object sender, System.EventArgs ea)
        {
            // Copying to a local keeps a handler removed after the null check from causing a null
            // call.
            System.EventHandler CallbackDelegate = ThresholdChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        #endregion

        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Only the default threshold's bridge cell raises ThresholdChanged, with this as
            // sender and null arguments; other cells are ignored.
            if (m_pDefaultThresholdBridgeCell == bridgeCell)
            {
                raise_ThresholdChanged(this, null);
            }
        }
    }
}
