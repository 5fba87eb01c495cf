using System;

using Zalrotor.LogicAnalyzer.Common;

namespace Zalrotor.LogicAnalyzer
{
    /// <summary>
    /// A module is one of the system's data sources: its name is the instrument's user name,
    /// watched through the instrument's user-name cell.
    /// </summary>
    internal partial class Module : IDataSource
    {
        #region Members
        /// <summary>
        /// Watches the instrument's user-name cell; rebuilt with the instrument references.
        /// </summary>
        protected unsafe CnetmAfcBridgeCell* m_pUserNameBridge;

        private EventHandler m_userNameChanged;
        #endregion Members

        #region User name
        /// <summary>
        /// The cell holding the user name of the module's instrument, or null without one.
        /// </summary>
        protected virtual unsafe CafcCell* GetUserNameCell()
        {
            CcmInstrument* instrument = GetCommonInstrument();
            return instrument != null ? Module1.CcmInstrument_GetUserNameCell(instrument) : null;
        }

        /// <summary>
        /// Moves the user-name watch to the current instrument's cell.
        /// </summary>
        protected unsafe void ResetUserNameBridge()
        {
            if (m_pUserNameBridge != null)
            {
                RemoveBridgeCell(m_pUserNameBridge);
                m_pUserNameBridge = null;
            }
            CafcCell* cell = GetUserNameCell();
            if (cell != null)
            {
                m_pUserNameBridge = AddBridgeCell(cell);
            }
        }
        #endregion User name

        #region IDataSource
        public virtual unsafe string UserName
        {
            get
            {
                CafcCell* cell = GetUserNameCell();
                return cell != null ? Module1.CafcCell_GetString(cell) : null;
            }
        }

        /// <summary>
        /// True while the instrument's setup cannot be changed; a module without an instrument has
        /// no setup to change.
        /// </summary>
        public virtual unsafe bool IsReadOnlySetup
        {
            get
            {
                CcmInstrument* instrument = GetCommonInstrument();
                return instrument == null || Module1.CcmInstrument_IsReadOnly(instrument);
            }
        }

        public virtual event EventHandler UserNameChanged
        {
            add { m_userNameChanged += value; }
            remove { m_userNameChanged -= value; }
        }

        /// <summary>
        /// Raises UserNameChanged on the plug-ins' side.
        /// </summary>
        protected void OnUserNameChanged()
        {
            NetRoot.RaiseEvent(m_userNameChanged, this, EventArgs.Empty);
        }
        #endregion IDataSource
    }
}
