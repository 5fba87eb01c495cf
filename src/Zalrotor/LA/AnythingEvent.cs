using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal class AnythingEvent : SearchEvent, IAnythingEvent
    {
        /// <summary>
        /// Anything events have no settings of their own; the base creates the native event for the
        /// given index.
        /// </summary>
        public AnythingEvent(int indexOfEvent,
                             SearchClause searchClause)
            : base(searchClause, FCEventTypes.ANYTHING_EVENT, indexOfEvent)
        {
        }

        // When the object is disposed, free the AFC object.
		// This is a noop because we can't free event objects 
		// created by search clauses.
        private void AFCFree()
        {
        }

        public override void Update(CnetmAfcBridgeCell* bridgeCell)
        {
        }
		
        /// <summary>
        /// Nothing to release; present so it matches the other event types.
        /// </summary>
        public void CleanUp()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    AFCFree();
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
    }
}
