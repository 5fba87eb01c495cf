// Stands in for the maker's components assembly: the Zalrotor.LogicAnalyzer.NetComponents namespace.
using System;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.NetComponents
{
    /// <summary>
    /// The data-compare control of a data window: a two-state compare button, a drop-down button
    /// beside it and a check box.
    /// </summary>
    public class DataCompareCtrl : UserControl
    {
        private CheckBox m_button;
        private Button m_rightButton;
        private CheckBox m_checkBox;

        public DataCompareCtrl()
        {
            m_button = new CheckBox();
            m_button.Appearance = Appearance.Button;
            m_rightButton = new Button();
            m_checkBox = new CheckBox();
            Controls.Add(m_button);
            Controls.Add(m_rightButton);
            Controls.Add(m_checkBox);
        }

        /// <summary>1 while the compare button is down, else 0.</summary>
        public int GetButtonState()
        {
            return m_button.Checked ? 1 : 0;
        }

        /// <summary>1 while the check box is checked, else 0.</summary>
        public int GetCheckBoxState()
        {
            return m_checkBox.Checked ? 1 : 0;
        }
    }
}
