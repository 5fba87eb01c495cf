using System;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// This class is an extention of the LAElement. This class
    /// provides Channel Group specific functionality.
    /// </summary>
    internal partial class ChannelGroupElement : LAElement, 
        IChannelGroupElement
    {
        #region Members

        /// <summary>
        /// Store a reference to the Channel group class.
        /// </summary>
        protected IChannelGroup m_pChannelGroup = null;

        /// <summary>
        /// Bridge cell for radix chages.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pRadixChangeBridge = null;
        #endregion //Members


        #region ctor/dtor
        #region IDispose
        /// <summary>
        /// Dispose local variables.
        /// </summary>
        private void Dispose()
        {
            CleanUp();
        }
        #endregion //IDispose
        #endregion ctor/dtor

        #region Methods
        #region Public
        #region IDispose
        /// <summary>
        ///  Clean up the allocated bridge cells
        /// </summary>
        public unsafe void CleanUp()
        {
            // Clean up Bridge Cells
            if (m_pRadixChangeBridge != null)
            {
                // The radix bridge is released before the base cleanup, which releases the filter
                // and element bridges.
                this.RemoveBridgeCell(m_pRadixChangeBridge);
                m_pRadixChangeBridge = null;
            }

            m_pChannelGroup = null;

            base.CleanUp();
        }
        #endregion //IDispose

        #region Update
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (m_pRadixChangeBridge == bridgeCell)
            {
                // Any update on the radix bridge raises RadixChanged, whatever bits are set in its
                // mask.
                NetRoot.RaiseEvent(RadixChanged, this, EventArgs.Empty);
            }

            base.Update(bridgeCell);
        }
        #endregion //Update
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
        /// Gets a reference to the container of this channel group.
        /// </summary>
        public virtual IChannelGroup ChannelGroup
        {
            get
            {
                return m_pChannelGroup;
            }
        }
        
        /// <summary>
        /// Gets a value that specifies wether this is expanded.
        /// </summary>
        public virtual unsafe bool IsExpanded
        {
            get
            {
                // Dereferences the native element, so this fails once CleanUp has nulled it.
                return m_pAfcElement->isExpanded() != 0;
            }
        }

        /// <summary>
        /// Raised when the radix has changed.
        /// </summary>
        public virtual event EventHandler RadixChanged;

        #endregion

        #endregion Properties

    }
}
