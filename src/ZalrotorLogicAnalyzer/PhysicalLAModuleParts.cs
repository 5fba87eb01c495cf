using System;
using Zalrotor.LogicAnalyzer;

namespace ZalrotorLogicAnalyzer
{
    internal partial class PhysicalLAModule
    {
        #region System model fields
        protected const int SM_MODULE_MAX_ASYNC_RATE = Module1.SM_MODULE_MAX_ASYNC_RATE;
        protected const int SM_MODULE_MAX_SYNC_RATE = Module1.SM_MODULE_MAX_SYNC_RATE;
        protected const int SM_INTERPROBE_MODEL = Module1.SM_INTERPROBE_MODEL;
        #endregion System model fields

        #region Interprobe
        /// <summary>
        /// Attaches the interprobe the system reports (its model field holds the interprobe) and
        /// reads how many analog outputs this module's card has through it.
        /// </summary>
        public unsafe void AfcInterprobeModel( int interprobeModel )
        {
            m_afcInterprobe = ( CsmInterprobe* )interprobeModel;
            m_card = m_afcPhysicalModule != null
                ? Module1.fdv( ( CafcCompositeCell* )m_afcPhysicalModule, Module1.SM_MODULE_SLOT_NO )
                : 0;
            m_numberAnalogOutputs = m_afcInterprobe != null && Module1.CsmInterprobeGetSectionFromCard( m_afcInterprobe, m_card ) > 0
                ? Module1.CsmInterprobe_GetAnalogOutputCount( m_afcInterprobe, m_card )
                : 0;
        }
        #endregion Interprobe

        #region Dispatchable Methods
        /// <summary>
        /// Routes the probe channel with the given hardware name to one of the module's analog
        /// outputs, under a transaction.
        /// </summary>
        public unsafe void OnSetAnalogFeedString( string feedName, int outputChannel )
        {
            if( feedName == null )
                throw new ArgumentNullException( "feedName" );
            if( outputChannel < 0 || outputChannel >= m_numberAnalogOutputs )
                throw new ArgumentOutOfRangeException( "outputChannel", "Invalid analog output given." );
            if( m_afcInterprobe == null )
                throw new InvalidOperationException( "The module has no interprobe to route analog outputs through." );
            try
            {
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CsmInterprobe_SetAnalogFeed( m_afcInterprobe, m_card, outputChannel, feedName );
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
        #endregion Dispatchable Methods
    }
}
