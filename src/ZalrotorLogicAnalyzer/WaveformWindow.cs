using System;




namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// This module provides an interface for access to a TLA window via the cnetm System model
    /// </summary>
    internal partial class WaveformWindow : DataWindowExtension, Zalrotor.LogicAnalyzer.TpiNet.IWaveformWindow
    {
        #region Construction

        /// <summary>
        /// Passes straight through to the base.
        /// </summary>
        public override unsafe void Update( CnetmAfcBridgeCell* bridgeCell )
        {
            base.Update( bridgeCell ); //do nothing
        }

        /// <summary>
        /// Empty, but Dispose still calls it, so subclasses keep a single cleanup point.
        /// </summary>
        public void CleanUp()
        {
        }

        protected override void Dispose( bool explicitFlag )
        {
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
                // Runs in finally so the base is always disposed on an explicit call.
                base.Dispose( true );
            }
        }
        #endregion Construction

    }// WaveformWindow
}// module ZalrotorLogicAnalyzer
