/*
 * Represents the physical logic-analyzer module and maps feed-selection requests and rate queries
 * onto the system model. Each SetAnalogFeed overload packs its arguments into a new two-element
 * array and hands a delegate to NetRoot.Dispatch. The channel-bit handler checks the bit against
 * the logical module's channel grouping and forwards the bit's hardware name to the string
 * handler. The rate properties read floats from the physical module pointer and return 0 when that
 * pointer is null. AfcSystemModule reads the interprobe model from the system model after the base
 * class has taken the module.
 */
using System;
using Zalrotor.LogicAnalyzer;



namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// This module provides an interface for the main form to dynamically access the cnetm System model
    /// </summary>
    internal partial class PhysicalLAModule : PhysicalInternalModule, Zalrotor.LogicAnalyzer.TpiNet.IPhysicalLAModule
    {
        #region Construction

        public unsafe PhysicalLAModule( TlaSystem system )
            : base( system )
        {
            // initialize these in case there are problems momentarily while setting this up
            m_afcInterprobe = null;
            m_card = 0;
            m_numberAnalogOutputs = 0;

            // Set only after both delegates are created, so if either creation throws, the finally
            // block disposes the base before the exception leaves the constructor.
            bool isConstructed = false;

            try
            {
                // Prepare for dispatch
                m_SetAnalogFeedIChannelDelegate = new SetAnalogFeedIChannelDelegate( this.OnSetAnalogFeedIChannel );
                m_SetAnalogFeedStringDelegate = new SetAnalogFeedStringDelegate( this.OnSetAnalogFeedString );
                isConstructed = true;
            }
            finally
            {
                if( !isConstructed ) // destructors are never called on exception
                    base.Dispose( true );
            }
        }

        /// <summary>
        /// Only drops the interprobe pointer; nothing is freed through it here.
        /// </summary>
        public unsafe void CleanUp()
        {
            if( m_afcInterprobe != null )
                m_afcInterprobe = null;
        }

        public virtual int NumberAnalogOutputs
        {
            get
            {
                return this.m_numberAnalogOutputs;
            }
        }

        public virtual unsafe int MaxAsyncRateMHz
        {
            get
            {
                // The stored float is divided into 1.0e6 and the result truncated, so a stored
                // value of 4000 gives 250.
                return this.m_afcPhysicalModule == null ? 0 :
                       ( int )( 1.0e6 / this.m_afcPhysicalModule->Getfloat( SM_MODULE_MAX_ASYNC_RATE )
                      );
            }
        }

        /// <summary>
        /// The float is divided by 1.0e6 and truncated, so 200,000,000 gives 200 and anything under
        /// 1,000,000 gives 0.
        /// </summary>
        public virtual unsafe int MaxSyncRateMHz
        {
            get
            {
                // Getfloat for a sync AFCW is MaxSynchHz
                return this.m_afcPhysicalModule == null ? 0 :
                        ( int )( this.m_afcPhysicalModule->Getfloat( SM_MODULE_MAX_SYNC_RATE ) / 1.0e6 );
           }
        }

        //-----------------------------------------------------
        // String-based feed setting, the workhorse.
        public virtual void SetAnalogFeed( string feedName, int outputChannel )
        {
            // A new array is made for each call, so calls never share argument slots. The element
            // order must match the parameters of the string delegate.
            object[] argArr = new object[ 2 ];
            argArr[ 0 ] = feedName;
            argArr[ 1 ] = outputChannel;
            NetRoot.Dispatch( m_SetAnalogFeedStringDelegate, argArr );
        }

        //-----------------------------------------------------
        // Analog probe to go onto a certain D/A output pod
        public virtual void SetAnalogFeed(
            Zalrotor.LogicAnalyzer.Common.IChannelBit feed, int outputChannel )
        {
            object[] argArr = new object[ 2 ];
            argArr[ 0 ] = feed;
            argArr[ 1 ] = outputChannel;
            NetRoot.Dispatch( m_SetAnalogFeedIChannelDelegate, argArr );
        }

        public void OnSetAnalogFeedIChannel(
            Zalrotor.LogicAnalyzer.Common.IChannelBit feed, int outputChannel )
        {
            // The explicit cast throws InvalidCastException if the logical module is not an
            // IStandardDataSource. A valid bit goes straight to the string handler, not through a
            // second dispatch.
            if( feed == null )
                throw new System.ArgumentNullException( "feed" );
            else if( ( ( Zalrotor.LogicAnalyzer.Common.IStandardDataSource )LogicalModule ).
                GetChannelGroupingObject().Bits.Contains( feed ) )
                this.OnSetAnalogFeedString( feed.HardwareName, outputChannel );
            else
                throw new System.ArgumentException( "Invalid probe channel given." );
        }
        #endregion Construction

        #region Update
        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            base.Update( bridgeCell ); //do nothing
        }

        public override unsafe void AfcSystemModule( CsmModule* systemModule )
        {
            base.AfcSystemModule( systemModule );


            // If there is no system or no system model, the interprobe model is left unchanged.
            CsmSystemModel* system = m_system != null ? m_system.AfcSystemModel() : null;
            if( system != null )
                this.AfcInterprobeModel( system->Getint( SM_INTERPROBE_MODEL ) );
        }
        #endregion Update

        #region Disposal
        protected override void Dispose( bool explicitFlag )
        {
            if( !explicitFlag ) //GC call to destructor, therefore no need to CleanUp
            {
                base.Dispose( false );
                return;
            }

            try
            {
                this.CleanUp();
            }
            finally
            {
                base.Dispose( true );
            }
        }
        #endregion Disposal

        #region Attributes
        protected unsafe CsmInterprobe* m_afcInterprobe;
        protected int m_moduleInstrumentIndex; // index of this instrument afc array
        protected int m_card;
        protected int m_numberAnalogOutputs;
        #endregion Attributes

        #region Dispatchable Methods
        public delegate void SetAnalogFeedStringDelegate( string feedName, int outputChannel );
        public delegate void SetAnalogFeedIChannelDelegate(
            Zalrotor.LogicAnalyzer.Common.IChannelBit feed, int outputChannel );

        /// <summary>
        /// Both delegates are created once in the constructor and reused by every SetAnalogFeed
        /// call.
        /// </summary>
        public SetAnalogFeedIChannelDelegate m_SetAnalogFeedIChannelDelegate;
        public SetAnalogFeedStringDelegate m_SetAnalogFeedStringDelegate;
        #endregion Dispatchable Methods
    }// PhysicalLAModule

}// module ZalrotorLogicAnalyzer
