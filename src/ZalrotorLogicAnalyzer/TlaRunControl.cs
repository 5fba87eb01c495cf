/*
 * Exposes run control for the system model. The constructor registers bridge cells for run state,
 * repetitive iteration and the two default settings, then builds the handler delegates. Run, Stop
 * and the repetitive setters go through NetRoot.Dispatch rather than calling the handlers.
 * IsRunning reads the run-state bridge value straight from the global system model. Explicit
 * disposal removes any registered cells before the base class disposes.
 */
using System;
using Zalrotor.LogicAnalyzer;
using System.Diagnostics;


namespace ZalrotorLogicAnalyzer
{
    internal partial class TlaRunControl : TpiProxyCell, Zalrotor.LogicAnalyzer.TpiNet.ITlaRunControl
    {
        public unsafe TlaRunControl( CsmSystemModel* system )
            :base( AFC_STATE_PRIORITY )
        {
            m_pRunControl = system->RunControl();
            // A failure while adding cells is only traced, so construction goes on with the cells
            // added so far and leaves the rest null. The null checks in CleanUp allow for that.
            try
            {
                unsafe
                {
                    // The pointers are kept so CleanUp can pass each one back to RemoveBridgeCell.
                    m_runStateCell = AddBridgeCell( SM_RUN_STATE );
                    m_repetitiveIterationCell = AddBridgeCell( SM_REPETITIVE_ITERATION );
                    m_systemStartDefaultCell = AddBridgeCell( SM_SYSTEM_START_DEFAULT );
                    m_systemDefaultCell = AddBridgeCell( SM_SYSTEM_DEFAULT );
                }
            }
            catch( Exception ex )
            {
                // this would be weird.
                Trace.WriteLine( "Error in TlaRunControl construction: " + ex.ToString() );
            }
            #region Prepare for dispatch
            m_onRunDelegate = new OnVoidMethodHandler( OnRun );
            m_onStopDelegate = new OnVoidMethodHandler( OnStop );
            m_onIsRepetitiveDelegate = new OnIsRepetitiveHandler( OnSetIsRepetitive );
            m_onRepetitivePropertiesDelegate = new OnRepetitivePropertiesHandler( OnSetRepetitiveProperties );

            // For objects requiring a single argument need one entry for the arg
            m_argArray = new object[1];
            #endregion
        }

        /// <summary>
        /// Each cell is removed and set to null only if it is not null, so repeated calls do
        /// nothing more.
        /// </summary>
        public void CleanUp()
        {
            unsafe
            {
                if( m_systemStartDefaultCell != null )
                {
                    RemoveBridgeCell( m_systemStartDefaultCell );
                    m_systemStartDefaultCell = null;
                }
                if( m_systemDefaultCell != null )
                {
                    RemoveBridgeCell( m_systemDefaultCell );
                    m_systemDefaultCell = null;
                }
                if( m_runStateCell != null )
                {
                    RemoveBridgeCell( m_runStateCell );
                    m_runStateCell = null;
                }
                if( m_repetitiveIterationCell != null )
                {
                    RemoveBridgeCell( m_repetitiveIterationCell );
                    m_repetitiveIterationCell = null;
                }
            }
        }
        protected override void Dispose( bool explicitFlag )
        {
            if( !explicitFlag )  // If called from GC, do not do any cleanup
            {
                base.Dispose( false );
                return;
            }

            // The finally block makes the base disposal run even if removing a cell throws;
            // explicitFlag is always true at this point.
            try
            {
                this.CleanUp();
            }
            finally
            {
                base.Dispose( explicitFlag );
            }
        }

        #region ITlaRunControl Members

        public virtual bool IsRepetitive
        {
            set
            {
                // Both setters share this single-slot array and clear it after dispatch, so it
                // does not keep the last value alive.
                m_argArray[ 0 ] = value;
                NetRoot.Dispatch( m_onIsRepetitiveDelegate, m_argArray );
                m_argArray[ 0 ] = null;
            }
        }

        public virtual Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSetup RepetitiveProperties
        {
            set
            {
                m_argArray[ 0 ] = value;
                NetRoot.Dispatch( m_onRepetitivePropertiesDelegate, m_argArray );
                m_argArray[ 0 ] = null;
            }
        }

        public virtual unsafe bool IsRunning
        {
            get
            {
                // Any nonzero run-state bridge value counts as running: 1 or 2 returns true, and 0
                // returns false.
                return CnetmSys.GetSystemModel().Bridge( SM_RUN_STATE ) != 0;
            }
        }

        /// <summary>
        /// Dispatches with no argument array, which matches the parameterless OnVoidMethodHandler.
        /// </summary>
        public virtual void Run()
        {
            NetRoot.Dispatch( m_onRunDelegate );
        }

        public virtual void Stop()
        {
            NetRoot.Dispatch( m_onStopDelegate );
        }

        public virtual event EventHandler RunStarted;

        public virtual event EventHandler RunCompleted;

        public virtual event EventHandler RepetitiveIterationStopped;

        public virtual event Zalrotor.LogicAnalyzer.TpiNet.RepetitiveStopHandler RepetitiveRunStopped;
        #endregion

        private unsafe CnetmAfcBridgeCell*
            m_runStateCell,
            m_repetitiveIterationCell,
            m_systemStartDefaultCell,
            m_systemDefaultCell;

        private bool m_runIsRepetitive, m_isDefaulting;

        #region Dispatch Helpers

        private delegate void OnIsRepetitiveHandler( bool p0 );
        private delegate void OnRepetitivePropertiesHandler( Zalrotor.LogicAnalyzer.TpiNet.RepetitiveSetup p0 );
        private delegate void OnVoidMethodHandler();

        /// <summary>
        /// The fields are typed as System.Delegate so that one field type fits all three handler
        /// signatures.
        /// </summary>
        private System.Delegate
            m_onRunDelegate,
            m_onStopDelegate,
            m_onIsRepetitiveDelegate,
            m_onRepetitivePropertiesDelegate;

        object[] m_argArray;
        #endregion
    }

} // ZalrotorLogicAnalyzer
