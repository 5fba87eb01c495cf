/*
 * Gives the main form a DSO module whose acquisition data object is built from the module's
 * instrument on first request and then reused. The module also holds memory-depth, sample-period
 * and channel-grouping objects. Explicit disposal runs CleanUp, which disposes each of these and
 * sets it to null, and then the base class disposes. Finalizer-driven disposal skips CleanUp.
 */
using System;
using Zalrotor.LogicAnalyzer;
using ZalrotorLogicAnalyzer;

namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// DSO module provides an IDSOModule interface for the main form to invoke
    /// </summary>
    internal class DSOModule : Module, Zalrotor.LogicAnalyzer.TpiNet.IDSOModule
    {

        #region Construction
        public DSOModule( TlaSystem tlaSystem )
            : base( tlaSystem )
        {
            m_pAcquisitionDataObject = null;
            m_pMemoryDepthObject = null;
        }

        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            base.Update( bridgeCell );//do nothing
        }

        /// <summary>
        /// Each object is disposed and set to null only if it is not null, so CleanUp can run more
        /// than once and copes with objects that were never made.
        /// </summary>
        public void CleanUp()
        {
            if( m_pAcquisitionDataObject != null )
            {
                m_pAcquisitionDataObject.Dispose();
                m_pAcquisitionDataObject = null;
            }
            if( m_pMemoryDepthObject != null )
            {
                m_pMemoryDepthObject.Dispose();
                m_pMemoryDepthObject = null;
            }
            if( m_pSamplePeriodObject != null )
            {
                m_pSamplePeriodObject.Dispose();
                m_pSamplePeriodObject = null;
            }
            if( m_pChannelGroupingObject != null )
            {
                m_pChannelGroupingObject.Dispose();
                m_pChannelGroupingObject = null;
            }
        }

        protected override void Dispose( bool explicitFlag )
        {
            if( !explicitFlag ) //GC call to destructor, therefore no need to CleanUp, GC will do finalizers
            {
                base.Dispose( false );
                return;
            }

            // The finally block makes the base class dispose even when disposing one of the held
            // objects throws.
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose( true );
            }
        }
        #endregion Construction

        /// <summary>
        /// The acquisition of the module's instrument, made on first use; null without an instrument.
        /// </summary>
        public override unsafe Zalrotor.LogicAnalyzer.Common.IAcquisitionData GetAcquisitionDataObject()
        {
            // The instrument is looked up on every call, so null comes back while there is none,
            // even after the object has been cached. The cached object keeps the instrument it was
            // built with.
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
        protected DSOMemoryDepth m_pMemoryDepthObject;
        protected DSOSamplePeriod m_pSamplePeriodObject;
        protected DSOChannelGrouping m_pChannelGroupingObject;
        #endregion attributes
    }// DSOModule
}// module ZalrotorLogicAnalyzer
