using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// This class is an extention of the LAElement. This class
    /// provides Channel specific functionality.
    /// </summary>
    internal partial class ChannelElement : LAElement,
        IChannelElement
    {
        #region Members
        /// <summary>
        /// Store a reference to the Channel class.
        /// </summary>
        protected IChannelBit m_pChannel = null;

        #endregion Members
        #region ctor/dtor

        /// <summary>
        /// If the channel lookup throws, the base part is disposed before the exception is
        /// rethrown, so no bridge cells are left behind.
        /// </summary>
        public unsafe ChannelElement(CcmElement *p_pElement, TlaSystem system) : base(p_pElement, system)
        {
            try
            {
                m_pChannel = FindChannel(p_pElement);
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        #region IDispose
        /// <summary>
        /// Dispose local variables.
        /// </summary>
        private void Dispose()
        {
            CleanUp();
        }
        #endregion //IDispose
        #endregion //ctor/dtor

        #region Methods
        #region Public
        #region IDispose
        public void CleanUp()
        {
            m_pChannel = null;

            base.CleanUp();
        }
        #endregion //IDispose
        #region Update
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // Adds nothing; filter and name updates are handled by the base classes.
            base.Update(bridgeCell);
        }
        #endregion//Update
        #endregion //Public

        #region Protected
        #region Dispose
        protected override void Dispose(bool fromApp)
        {
            if (fromApp)
            {
                try
                {
                    Dispose();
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
        #endregion //Dispose
        #endregion //Protected
        #endregion Methods
       
        #region Properties
        #region Public
        /// <summary>
        /// Gets the referenced ILAChannel.
        /// </summary>
        public virtual IChannelBit Channel
        {
            get
            {
                return m_pChannel;
            }
        }

        /// <summary>
        /// Determines whether the channel is the child of the a bus element.
        /// </summary>
        public virtual unsafe bool IsChild
        {
            get
            {
                // Dereferences the native element without a null check; any nonzero value means
                // the channel sits under a bus element.
                return m_pAfcElement->isChild() != 0;
            }
        }
        #endregion //Public

        #endregion Properties

    }
}
