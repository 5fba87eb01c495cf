using System;
using Zalrotor.LogicAnalyzer;



namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// This module provides an interface for the main form to dynamically access the cnetm System model
    /// </summary>
    internal class PhysicalExternalOscilloscopeModule : PhysicalModule, Zalrotor.LogicAnalyzer.TpiNet.IPhysicalExternalOscilloscopeModule
    {
        #region Construction

        public PhysicalExternalOscilloscopeModule( TlaSystem system )
            : base( system )
        {
        }

        /// <summary>
        /// This class holds nothing of its own; disposal passes straight to the base.
        /// </summary>
        protected override void Dispose( bool explicitFlag )
        {
            if( !explicitFlag ) //GC call to destructor, therefore no need to CleanUp, GC will do finalizers
            {
                base.Dispose( false );
                return;
            }

            try
            {
            }
            finally
            {
                // Runs in finally so the base is always disposed on an explicit call.
                base.Dispose( true );
            }
        }
        #endregion Construction

    }// PhysicalExternalOscilloscopeModule
}// module ZalrotorLogicAnalyzer
