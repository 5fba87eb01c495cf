using System;
using System.Collections;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// Base of the scope modules' sub-objects: each one belongs to a module and watches the
    /// module's instrument.
    /// </summary>
    internal abstract class ScopeModuleObject : TpiProxyCell
    {
        protected Module m_module;
        protected unsafe CnetmAfcBridgeCell* m_pBridge;

        protected unsafe ScopeModuleObject( Module module )
            : base( AFC_STATE_PRIORITY )
        {
            if( module == null )
                throw new ArgumentNullException( "module" );
            m_module = module;
            CcmInstrument* instrument = module.GetCommonInstrument();
            m_pBridge = instrument != null ? AddBridgeCell( ( CafcCell* )instrument ) : null;
            SetIsValid( instrument != null );
        }

        protected unsafe CcmInstrument* Instrument()
        {
            CcmInstrument* instrument = m_module != null ? m_module.GetCommonInstrument() : null;
            if( instrument == null )
                throw new InvalidOperationException( "Module status values are not valid at this time." );
            return instrument;
        }

        protected override unsafe void CleanUp()
        {
            if( m_pBridge != null )
            {
                RemoveBridgeCell( m_pBridge );
                m_pBridge = null;
            }
            m_module = null;
            base.CleanUp();
        }

        protected override void Dispose( bool explicitFlag )
        {
            if( !explicitFlag )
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
                base.Dispose( true );
            }
        }
    }

    /// <summary>
    /// A DSO module's record length.
    /// </summary>
    internal class DSOMemoryDepth : ScopeModuleObject, Zalrotor.LogicAnalyzer.TpiNet.IMemoryDepth
    {
        public delegate void SetMemoryDepthDelegate( long depth );

        public DSOMemoryDepth( Module module )
            : base( module )
        {
        }

        public virtual unsafe long MaximumMemoryDepth
        {
            get { return Module1.CcmInstrument_GetMaxMemoryDepth( Instrument() ); }
        }

        public virtual unsafe long MemoryDepth
        {
            get { return Module1.CcmInstrument_GetMemoryDepth( Instrument() ); }
            set { NetRoot.Dispatch( new SetMemoryDepthDelegate( OnSetMemoryDepth ), new object[] { value } ); }
        }

        public unsafe void OnSetMemoryDepth( long depth )
        {
            if( depth <= 0 || depth > MaximumMemoryDepth )
                throw new ArgumentOutOfRangeException( "depth", "Memory depth is outside the range the module supports." );
            try
            {
                Module1.GblBeginTransaction( 0, 0 );
                Module1.CcmInstrument_SetMemoryDepth( Instrument(), depth );
            }
            finally
            {
                Module1.GblEndTransaction();
            }
        }
    }

    /// <summary>
    /// A DSO module's sample period, in picoseconds.
    /// </summary>
    internal class DSOSamplePeriod : ScopeModuleObject
    {
        public DSOSamplePeriod( Module module )
            : base( module )
        {
        }

        public virtual unsafe long SamplePeriod
        {
            get { return Module1.CcmInstrument_GetSamplePeriod( Instrument() ); }
        }
    }

    /// <summary>
    /// A DSO module's channel grouping: the names of its channels.
    /// </summary>
    internal class DSOChannelGrouping : ScopeModuleObject, IChannelGrouping
    {
        protected ArrayList m_groups = new ArrayList();
        protected ArrayList m_bits = new ArrayList();

        public DSOChannelGrouping( Module module )
            : base( module )
        {
            Rebuild();
        }

        public virtual ArrayList Groups { get { return m_groups; } }

        public virtual ArrayList Bits { get { return m_bits; } }

        protected unsafe void Rebuild()
        {
            m_groups.Clear();
            m_bits.Clear();
            CcmInstrument* instrument = m_module != null ? m_module.GetCommonInstrument() : null;
            if( instrument == null )
                return;
            int groupCount = Module1.CcmInstrument_GetGroupCount( instrument );
            for( int i = 0; i < groupCount; i++ )
                m_groups.Add( Module1.CcmInstrument_GetGroupName( instrument, i ) );
            int channelCount = Module1.CcmInstrument_GetChannelCount( instrument );
            for( int i = 0; i < channelCount; i++ )
                m_bits.Add( Module1.CcmInstrument_GetChannelName( instrument, i ) );
        }

        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            if( !IsGarbage && bridgeCell == m_pBridge )
                Rebuild();
        }
    }

    /// <summary>
    /// An external oscilloscope's channel grouping: one read-only channel group per scope
    /// channel.
    /// </summary>
    internal class ExternalOscilloscopeChannelGrouping : ScopeModuleObject, IChannelGrouping
    {
        protected ArrayList m_groups = new ArrayList();
        protected ArrayList m_bits = new ArrayList();

        public ExternalOscilloscopeChannelGrouping( Module module )
            : base( module )
        {
            Rebuild();
        }

        public virtual ArrayList Groups { get { return m_groups; } }

        public virtual ArrayList Bits { get { return m_bits; } }

        protected unsafe void Rebuild()
        {
            DisposeGroups();
            CcmInstrument* instrument = m_module != null ? m_module.GetCommonInstrument() : null;
            if( instrument == null )
                return;
            int channelCount = Module1.CcmInstrument_GetExternalChannelCount( instrument );
            for( int i = 0; i < channelCount; i++ )
            {
                Zalrotor.LA.ExternalOscilloscopeChannelGroup group = new Zalrotor.LA.ExternalOscilloscopeChannelGroup( true );
                group.AfcSystemChannelGroup( Module1.CcmInstrument_GetExternalChannel( instrument, i ) );
                m_groups.Add( group );
            }
        }

        private void DisposeGroups()
        {
            foreach( IDisposable group in m_groups )
                group.Dispose();
            m_groups.Clear();
        }

        /// <summary>
        /// Only a channel added to or removed from the instrument rebuilds the groups, so the
        /// groups plug-ins hold stay in use across other instrument changes.
        /// </summary>
        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            if( IsGarbage || bridgeCell == null || bridgeCell != m_pBridge )
                return;
            AfcChangeReason reason = Module1.ddv( bridgeCell );
            if( reason == AfcChangeReason.AFC_AFTER_LIST_ADD_ITEM || reason == AfcChangeReason.AFC_AFTER_LIST_DELETE_ITEM )
                Rebuild();
        }

        protected override unsafe void CleanUp()
        {
            DisposeGroups();
            base.CleanUp();
        }
    }
}
