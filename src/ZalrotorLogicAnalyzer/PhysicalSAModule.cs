using System;
using Zalrotor.LogicAnalyzer;



namespace ZalrotorLogicAnalyzer
{
    // This module provides an interface for the main form to dynamically access the
    // cnetm System model
    //
    internal class PhysicalSAModule : PhysicalInternalModule,
        Zalrotor.LogicAnalyzer.TpiNet.IPhysicalSAModule
    {
        #region Construction

        public PhysicalSAModule( TlaSystem system )
            : base( system )
        {
        }


        /// <summary>
        /// This class holds nothing of its own; both paths only pass on to the base.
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

    }// SAModule

}// module ZalrotorLogicAnalyzer
