using System;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Controls;
using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer
{
    /// <summary>
    /// Common class for spectral TPI display elements, plots and markers.
    /// </summary>
    internal abstract class DisplayElement :
        TpiProxyCell,
        IDisplayElement
    {
        #region Members
        /// <summary>
        /// The CInnerIF to delegate to.
        /// </summary>
        protected unsafe CcmElement* m_pAfcElement = null;

        /// <summary>
        /// The bridge cell for ChannelChanges.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pElementPropertyChangeBridge = null;
        #endregion //Members

        #region Event handlers

        #region CommonPropertyChanged
        #endregion CommonPropertyChanged
        #endregion //Event handlers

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
        #endregion //ctor/dtor

        #region Methods
        #region Public
        #region GetAfcElement
        /// <summary>
        /// Gets the underlying AfcElement.
        /// </summary>
        public unsafe CcmElement* GetAfcElement()
        {
            return m_pAfcElement;
        }
        #endregion //GetAfcElement

        #region Plot Data
        #endregion //Plot Data
        #endregion //Public

        #region Assorted Helpers
        #region Internal
        #region Update
        /// <summary>
        /// Only the element's own property bridge matters here, and only the name bit raises
        /// NameChanged.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (m_pElementPropertyChangeBridge == bridgeCell)
            {
                if ((bridgeCell->auxIFMask() & camValueBits.kName) > 0)
                {
                    NetRoot.RaiseEvent(NameChanged, this, EventArgs.Empty);
                }
            }
        }
        #endregion //Update
        #endregion //Internal
        #endregion //Assorted Helpers

        #region Protected
        #region Abstract
        #region UiUserName
        /// <summary>
        /// Supplies the text that Name returns; each subclass decides how it is formed.
        /// </summary>
        protected abstract string UIUserName();
        #endregion //UiUserName
        #endregion //Abstract

        #region CleanUp
        public unsafe void CleanUp()
        {
            if (m_pElementPropertyChangeBridge != null)
            {
                RemoveBridgeCell(m_pElementPropertyChangeBridge);

                m_pElementPropertyChangeBridge = null;
            }

            // The native element is only forgotten, not freed; Visible dereferences it afterwards
            // without a null check.
            m_pAfcElement = null;
        }
        #endregion //CleanUp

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
        #endregion //Methods

        #region Properties
        #region Accessors

        #region Public
        #region Visible: Bool
        /// <summary>
        /// If false - element is removed from the GUI design
        /// and treated as non-existing.
        /// </summary>
        public unsafe bool Visible
        {
            get
            {
                // Only an exact native value of 1 counts as visible.
                return 1 == m_pAfcElement->isVisible();
            }
        }
        #endregion Visible: Bool

        #region Name: string
        /// <summary>
        /// Element name, if applicable.
        /// </summary>
        /// <remarks>
        /// Element is only required to have a name if
        /// it can be viewed in MapView.
        /// </remarks>
        public virtual string Name
        {
            get
            {
                return UIUserName();
            }
        }

        /// <summary>
        /// Raised when our user name has changed
        /// </summary>
        public virtual event EventHandler NameChanged;
        #endregion //Name

        #endregion //Public

        #endregion //Accessors
        #endregion Properties
    }
}
