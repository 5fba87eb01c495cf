using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal partial class ChannelEvent : SearchEvent, IChannelEvent
    {
        #region Public Methods

        /// <summary>
        /// The channel bit starts null, so Channel returns null until it is assigned.
        /// </summary>
        public ChannelEvent(
                           int eventIndex,
                           SearchClause searchClause
                           )
            : base(searchClause, FCEventTypes.CHANNEL_EVENT, eventIndex)
        {
            // Same guard as the other constructors: a failed setup disposes the partly built
            // event.
            bool initializedOK = false;
            try
            {
                m_pChannelBit = null;
       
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
        public IChannelBit Channel
        {
            get
            {
                return m_pChannelBit;
            }
        }

   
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
        /// Nothing to release, because this class keeps no hooks or native handles of its own.
        /// </summary>
        private void UnhookEvents()
        {
        }

        public void CleanUp()
        {

        }
        #endregion

        #region Private Member variables
        private IChannelBit m_pChannelBit;
        #endregion
    }

}
