using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal partial class SampleEvent : SearchEvent, ISampleEvent
    {
        #region Public Methods

        /// <summary>
        /// The sample operator starts at SAMPLEOP_AUTO until something sets another value.
        /// </summary>
        public SampleEvent(
                           int eventIndex,
                           SearchClause searchClause
                           )
            : base(searchClause, FCEventTypes.SAMPLE_EVENT, eventIndex)
        {
            // Same guard as the other constructors: a failed setup disposes the partly built
            // event.
            bool initializedOK = false;
            try
            {
                m_eSampleEventOp = SampleEventOperator.SAMPLEOP_AUTO;
 
                initializedOK = true;
            }
            finally
            {
                if (!initializedOK)
                {
                    Dispose(true);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnhookEvents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        #endregion

        #region TPI Methods - standard

   
        #endregion

        #region TPI Methods - Non-standard

        // none

        #endregion


        #region Controller Methods - Callbacks from AFC

        // Nothing to do here.  The object points directly to the AFC object,
        // whose state changes will get updated through calls in the object.
        //
        // This will get called when a user modifies the AFC object and
        // a callback is called with the new state.
        public override void Update(CnetmAfcBridgeCell* bridgeCell)
        {
        }


        #endregion

        #region private methods
        /// <summary>
        /// Empty because the sample event keeps no handlers or native resources of its own.
        /// </summary>
        private void UnhookEvents()
        {
        }

        public void CleanUp()
        {
        }
        #endregion

        #region Private Member variables
        private SampleEventOperator m_eSampleEventOp;
        #endregion
    }

}
