using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class LASamplePoint
    {
        /// <summary>
        /// Wraps a native sample point; its edits go into the setup's undo context, and one bridge
        /// cell per watched cell raises the matching event.
        /// </summary>
        public unsafe LASamplePoint(CjmUISamplePoint* pSamplePoint, LASetup pLASetup)
        {
            m_pAFCSamplePoint = pSamplePoint;
            m_pLASetup = pLASetup;
            bool initialized = false;
            try
            {
                UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
                m_pAFCUndoContext = pUndoRedo.UndoContext;
                m_pStateBridgeCell = AddBridgeCell(&pSamplePoint->m_state);
                m_pSetupHoldBridgeCell = AddBridgeCell(&pSamplePoint->m_setupHold);
                m_pClockEdgeBridgeCell = AddBridgeCell(&pSamplePoint->m_clockEdge);
                m_pClockEdgePositionBridgeCell = AddBridgeCell(&pSamplePoint->m_clockEdgePosition);
                m_pBusformTypeBridgeCell = AddBridgeCell(&pSamplePoint->m_busformType);
                initialized = true;
            }
            finally
            {
                // A half-built sample point does not keep its bridge cells.
                if (!initialized)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// The state of the sample point (none, setup or hold).
        /// </summary>
        public virtual unsafe SamplePointState State
        {
            get { return (SamplePointState)Module1.CafcCell_GetValue(&m_pAFCSamplePoint->m_state); }
        }

        /// <summary>
        /// The setup time (ps); setting it writes the native sample point under a transaction.
        /// </summary>
        public virtual unsafe long SetupTime
        {
            get { return Module1.CjmUISamplePoint_GetSetupTime(m_pAFCSamplePoint); }
            set { OnSetSetupHoldTime(value, HoldTime); }
        }

        /// <summary>
        /// The hold time (ps); setting it writes the native sample point under a transaction.
        /// </summary>
        public virtual unsafe long HoldTime
        {
            get { return Module1.CjmUISamplePoint_GetHoldTime(m_pAFCSamplePoint); }
            set { OnSetSetupHoldTime(SetupTime, value); }
        }

        protected unsafe void OnSetSetupHoldTime(long setupTime, long holdTime)
        {
            Module1.GblSetUndoContext(m_pAFCUndoContext);
            Module1.GblBeginTransaction(0, 0);
            try
            {
                Module1.CjmUISamplePoint_SetSetupHoldTime(m_pAFCSamplePoint, setupTime, holdTime);
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        /// <summary>
        /// The clock edge the sample point belongs to.
        /// </summary>
        public virtual unsafe LAClockEdgeType ClockEdge
        {
            get { return (LAClockEdgeType)Module1.CafcCell_GetValue(&m_pAFCSamplePoint->m_clockEdge); }
        }

        /// <summary>
        /// The position of the sample point on its clock edge.
        /// </summary>
        public virtual unsafe LAClockEdgePos ClockEdgePosition
        {
            get { return (LAClockEdgePos)Module1.CafcCell_GetValue(&m_pAFCSamplePoint->m_clockEdgePosition); }
        }
    }
}
