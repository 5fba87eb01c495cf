using System;





namespace ZalrotorLogicAnalyzer
{
    /// <summary>
    /// Represents one mainframe; it derives from MarshalByRefObject so remoting clients reach
    /// this instance through a proxy rather than a copy.
    /// </summary>
    public class TlaMainframe : MarshalByRefObject, Zalrotor.LogicAnalyzer.TpiNet.ITlaMainframe, IDisposable
    {
        /// <summary>
        /// Only stores the index; nothing is dispatched or looked up until a member is used.
        /// </summary>
        public TlaMainframe(int index)
        {

            //no dispatch here, just record it and wait for a first call to use it
            m_mainframeIndex = index;
        }

        #region ITlaMainframe Members

        public virtual int MainframeNumber
        {
            get
            {
                // Returns the index given at construction unchanged.
                return m_mainframeIndex;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing to release here; subclasses override to add cleanup.
        /// </summary>
        protected virtual void Dispose(bool explicitFlag)
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose( true );
            // Dispose(true) has already run, so finalization is skipped.
            GC.SuppressFinalize( this );
        }

        #endregion

        private int m_mainframeIndex;  // index of the instrument in the afc array
    }

} // ZalrotorLogicAnalyzer
