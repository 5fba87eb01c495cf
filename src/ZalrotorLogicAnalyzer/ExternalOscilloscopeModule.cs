using System;
using Zalrotor.LogicAnalyzer;


namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// ExternalOscilloscope module provides an IExternalOscilloscopeModule interface for the main form to invoke
    /// </summary>
    internal class ExternalOscilloscopeModule : Module, Zalrotor.LogicAnalyzer.TpiNet.IExternalOscilloscopeModule
    {
        #region Construction
        /// <summary>
        /// The acquisition object starts null; CleanUp handles null fields.
        /// </summary>
        public ExternalOscilloscopeModule( TlaSystem tlaSystem )
            : base( tlaSystem )
        {
            m_pAcquisitionDataObject = null;
        }

        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            base.Update( bridgeCell );
        }

        /// <summary>
        /// Disposes and nulls each held object; calling it again is a no-op.
        /// </summary>
        public void CleanUp()
        {
            if( m_pAcquisitionDataObject != null )
            {
                m_pAcquisitionDataObject.Dispose();
                m_pAcquisitionDataObject = null;
            }
            if( m_pChannelGroupingObject != null )
            {
                m_pChannelGroupingObject.Dispose();
                m_pChannelGroupingObject = null;
            }
        }

        protected override void Dispose( bool explicitFlag )
        {
            // On a finalizer pass, skips CleanUp and disposes only the base.
            if( !explicitFlag ) //GC call to destructor, therefore no need to CleanUp, GC will do finalizers
            {
                base.Dispose( false );
                return;
            }

            try
            {
                CleanUp();
            }
            finally
            {
                // Runs in finally so the base is disposed even when CleanUp fails.
                base.Dispose( true );
            }
        }
        #endregion Construction

        /// <summary>
        /// The acquisition of the module's instrument, made on first use; null without an instrument.
        /// </summary>
        public override unsafe Zalrotor.LogicAnalyzer.Common.IAcquisitionData GetAcquisitionDataObject()
        {
            CcmInstrument* pInstrument = GetCommonInstrument();
            if( pInstrument == null )
            {
                return null;
            }
            if( m_pAcquisitionDataObject == null )
            {
                m_pAcquisitionDataObject = new ScopeAcquisitionData( pInstrument );
            }
            return m_pAcquisitionDataObject;
        }

        #region attributes
        protected ScopeAcquisitionData m_pAcquisitionDataObject;
        protected ExternalOscilloscopeChannelGrouping m_pChannelGroupingObject;
        #endregion attributes
    }// ExternalOscilloscopeModule
}// module ZalrotorLogicAnalyzer
