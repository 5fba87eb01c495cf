using System;
using Zalrotor.LogicAnalyzer;



namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// This module provides an interface for the main form to dynamically access the cnetm System model
    /// </summary>
    internal class PhysicalDSOModule : PhysicalInternalModule, Zalrotor.LogicAnalyzer.TpiNet.IPhysicalDSOModule
    {
        #region Construction

        public PhysicalDSOModule( TlaSystem system )
            : base( system )
        {
        }

        /// <summary>
        /// This class holds nothing of its own, so both paths only pass on to the base.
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

    }// DSOModule
}// module ZalrotorLogicAnalyzer
