/*
 * A search event that tests a channel group. It registers with the base as a GROUP_EVENT under its
 * clause and index, and it answers its query properties by reading the AFC event that GetAfcEvent
 * returns. ArgRadix translates the stored radix into a GroupRadix, and MatchCase combines two AFC
 * attributes. The channel group and symbol file references start null, and CleanUp clears the
 * group reference during disposal.
 */
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;



namespace Zalrotor.LA
{
    [System.Runtime.Remoting.Contexts.Synchronization]
    unsafe internal partial class GroupEvent : SearchEvent, IGroupEvent
    {
        #region Public Methods

        public GroupEvent(
                          int       indexOfEvent,
                          SearchClause  searchClause
                          )
            : base(searchClause, FCEventTypes.GROUP_EVENT, indexOfEvent)
        {
            // If setup throws, initializedOK stays false and the finally block disposes the
            // half-built event before the exception propagates.
            bool initializedOK = false;
            try
            {
                m_pChannelGroup = null;
                m_pSymbolFile = null;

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
                // UnhookEvents runs inside try so the base disposal still happens if cleanup
                // throws; the finalizer path goes straight to the base.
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

        public IChannelGroup ChannelGroup
        {
            get
            {
                return m_pChannelGroup;
            }
        }

        public GroupRadix ArgRadix
        {
            get
            {
                // Hex is both the starting value and the fallback, so an unrecognized Radix read
                // from the AFC event comes back as GROUPRADIX_HEX.
                GroupRadix radix = GroupRadix.GROUPRADIX_HEX;

                try
                {
                    // Each Radix maps one-to-one onto a GroupRadix; for example, BINARY_RADIX
                    // yields GROUPRADIX_BINARY and SYMBOL_RADIX yields GROUPRADIX_SYMBOL.
                    switch (AfcGetAttribRadix(GetAfcEvent()))
                    {
                        case Radix.BINARY_RADIX:
                            radix = GroupRadix.GROUPRADIX_BINARY;
                            break;
                        case Radix.DECIMAL_RADIX:
                            radix = GroupRadix.GROUPRADIX_DECIMAL;
                            break;
                        case Radix.HEX_RADIX:
                            radix = GroupRadix.GROUPRADIX_HEX;
                            break;
                        case Radix.OCTAL_RADIX:
                            radix = GroupRadix.GROUPRADIX_OCTAL;
                            break;
                        case Radix.SYMBOL_RADIX:
                            radix = GroupRadix.GROUPRADIX_SYMBOL;
                            break;
                        case Radix.ASCII_RADIX:
                            radix = GroupRadix.GROUPRADIX_ASCII;
                            break;
                        default:
                            // Should never go here
                            radix = GroupRadix.GROUPRADIX_HEX;
                            break;
                    }
                }
                finally
                {
                }
                return radix;
            }
        }

        public ISymbolFile SymbolTable
        {
            get
            {
                return m_pSymbolFile;
            }
        }

        public bool MatchCase
        {
            get
            {
                // Both attributes are read from the same AFC event pointer. Only the lower limit's
                // case setting is consulted, and with data compare disabled the result is false
                // even if that lower limit has case on.
                CcmFSEventProperties* pAFCgroupEvent = GetAfcEvent();

                // Check the Data Compare state
                if (AfcGetAttribCompareState(pAFCgroupEvent) == DataCompare.DATACOMPARE_ENABLED)
                {
                    // Get the Data Compare lower limit's case sensitivity setting
                    if (AfcGetAttribLowerLimitUseCase(pAFCgroupEvent) == LimitTypes.LIMIT_CASE_ON)
                    {
						return true;
                    }
                }

                // Data Compare state is off or the Data Compare lower limit's case sensitivity setting is off
               return false;
            }
        }

        #endregion

        #region TPI Methods - Non-standard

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

        private void UnhookEvents()
        {
            CleanUp();
        }

        /// <summary>
        /// Clears only the channel group reference; m_pSymbolFile keeps whatever it holds.
        /// </summary>
        public void CleanUp()
        {
            m_pChannelGroup = null;
        }
        #endregion

        #region Private Member variables
        /// <summary>
        /// Both references start null in the constructor, and ChannelGroup and SymbolTable return
        /// them as they stand.
        /// </summary>
        private IChannelGroup m_pChannelGroup;
        private ISymbolFile m_pSymbolFile;
        #endregion
    }

}
