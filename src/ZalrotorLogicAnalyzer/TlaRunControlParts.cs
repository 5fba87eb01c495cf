/*
 * Connects the native run control to the ITlaRunControl events. Update receives a bridge cell made
 * by AddBridgeCell, reads the watched field's current value through Field, and raises RunStarted,
 * RunCompleted, RepetitiveRunStopped or RepetitiveIterationStopped. The flag m_isDefaulting is set
 * and cleared by the two defaulting cells and drops every other change while it is set. Each On
 * handler wraps its native call in a global transaction that finally always ends, even when the
 * call throws. OnSetIsRepetitive also caches the repetitive flag that Update reads when a run
 * completes.
 */
using System;
using Zalrotor.LogicAnalyzer;

namespace ZalrotorLogicAnalyzer
{
    internal partial class TlaRunControl
    {
        #region System model fields
        private const int SM_RUN_STATE = Module1.SM_RUN_STATE;
        private const int SM_REPETITIVE_ITERATION = Module1.SM_REPETITIVE_ITERATION;
        private const int SM_SYSTEM_START_DEFAULT = Module1.SM_SYSTEM_START_DEFAULT;
        private const int SM_SYSTEM_DEFAULT = Module1.SM_SYSTEM_DEFAULT;
        #endregion

        /// <summary>
        /// The system's run control, whose fields the bridge cells watch.
        /// </summary>
        private unsafe CsmRunControl* m_pRunControl;

        /// <summary>
        /// Watches one field of the run control.
        /// </summary>
        private unsafe CnetmAfcBridgeCell* AddBridgeCell( int nField )
        {
            // Every field cell is created with the same AFC_STATE_PRIORITY, so cells differ only
            // in which run-control field they watch.
            return AddBridgeCell( Module1.CsmRunControl_GetField( m_pRunControl, nField ), AFC_STATE_PRIORITY );
        }

        private unsafe int Field( int nField )
        {
            // Reads the field's value now rather than a value carried by the cell, so Update sees
            // the latest state even if the field changed again.
            return Module1.fdp( ( CafcCompositeCell* )m_pRunControl, nField );
        }

        /// <summary>
        /// Turns run-control changes into the ITlaRunControl events. While the system is being
        /// defaulted the run state changes are the defaulting's own and raise nothing.
        /// </summary>
        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            // A garbage object or a null cell raises nothing.
            if( IsGarbage || bridgeCell == null )
                return;

            // The two defaulting cells are tested before the m_isDefaulting gate. If the gate came
            // first, the cell that ends a default would be dropped and suppression would never
            // lift.
            if( bridgeCell == m_systemStartDefaultCell )
            {
                // A nonzero value starts suppression. A zero value ends it, so the start-default
                // field alone can also clear the flag.
                m_isDefaulting = Field( SM_SYSTEM_START_DEFAULT ) != 0;
            }
            else if( bridgeCell == m_systemDefaultCell )
            {
                // Only a nonzero value clears the flag. A zero value leaves suppression as it was.
                if( Field( SM_SYSTEM_DEFAULT ) != 0 )
                    m_isDefaulting = false;
            }
            else if( m_isDefaulting )
            {
                // Changes dropped here are not replayed when defaulting ends.
                return;
            }
            else if( bridgeCell == m_runStateCell )
            {
                // Any nonzero run state counts as started, and zero counts as completed.
                if( Field( SM_RUN_STATE ) != 0 )
                {
                    NetRoot.RaiseEvent( RunStarted, this, EventArgs.Empty );
                }
                else
                {
                    NetRoot.RaiseEvent( RunCompleted, this, EventArgs.Empty );
                    // Raised after RunCompleted, and only when the last OnSetIsRepetitive passed
                    // true. It carries the iteration count as read at this moment.
                    if( m_runIsRepetitive )
                    {
                        NetRoot.RaiseEvent( RepetitiveRunStopped, this,
                            new Zalrotor.LogicAnalyzer.TpiNet.RepetitiveStopEventArgs( Field( SM_REPETITIVE_ITERATION ) ) );
                    }
                }
            }
            else if( bridgeCell == m_repetitiveIterationCell )
            {
                // A change of the iteration count back to zero raises nothing.
                if( Field( SM_REPETITIVE_ITERATION ) != 0 )
                    NetRoot.RaiseEvent( RepetitiveIterationStopped, this, EventArgs.Empty );
            }
        }

        #region Dispatched handlers
        private unsafe void OnRun()
        {
            try
            {
                // The transaction is begun before the native call, and the finally ends it even if
                // the call throws.
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CsmRunControl_Run( m_pRunControl );
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        private unsafe void OnStop()
        {
            try
            {
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CsmRunControl_Stop( m_pRunControl );
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        private unsafe void OnSetIsRepetitive( bool isRepetitive )
        {
            try
            {
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CsmRunControl_SetRepetitive( m_pRunControl, isRepetitive );
                // The cache is updated only after the native call returns. If the call throws,
                // Update keeps using the old flag.
                m_runIsRepetitive = isRepetitive;
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }

        private unsafe void OnSetRepetitiveProperties( Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSetup setup )
        {
            // The null check comes before the try, so no transaction is begun for a null setup.
            if( setup == null )
                throw new ArgumentNullException( "setup" );
            try
            {
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CsmRunControl_SetRepetitiveSetup( m_pRunControl, setup );
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
        #endregion
    }
}
