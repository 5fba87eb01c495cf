using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal partial class TimestampEvent : SearchEvent, ITimestampEvent
    {
        #region Public Methods

        /// <summary>
        /// Timestamp events keep no managed state; operator, value and offset live in the native
        /// event.
        /// </summary>
        public TimestampEvent(
                             int eventIndex,
                             SearchClause searchClause
                             )
            : base(searchClause, FCEventTypes.TIMESTAMP_EVENT, eventIndex)
        {
        }

        /// <summary>
        /// Nothing of its own to release; the dispose chain only hands on to SearchEvent.
        /// </summary>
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

        #region Controller Methods - From Remoting (Client) Objects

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
        /// Empty because timestamp events register no hooks of their own.
        /// </summary>
        private void UnhookEvents()
        {
        }

        public void CleanUp()
        {
        }
        #endregion

        #region Private Member variables

        #endregion
    }

}
