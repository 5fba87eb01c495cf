// Stands in for the maker's controls assembly: the group-value combo box of the Zalrotor.LogicAnalyzer.Serial namespace.
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer.Serial
{
    /// <summary>A combo box that edits the value of a channel group in a radix.</summary>
    public class GroupValueControlEx : ComboBox
    {
        private string m_binaryValue = "";
        private int m_noOfChannels;
        private GroupRadix m_radix;
        private ISymbolFile m_symbolFile;

        /// <summary>The value as a string of binary digits (0, 1, X), one per channel.</summary>
        public string BinaryValue
        {
            get { return m_binaryValue; }
            set { m_binaryValue = value ?? ""; }
        }

        /// <summary>The number of channels the value spans.</summary>
        public int NoOfChannels
        {
            get { return m_noOfChannels; }
            set { m_noOfChannels = value; }
        }

        public GroupRadix Radix
        {
            get { return m_radix; }
        }

        public ISymbolFile SymbolFile
        {
            get { return m_symbolFile; }
        }

        /// <summary>Sets the radix the value is shown in; a symbol radix names the symbol file.</summary>
        public void SetRadix(GroupRadix radix, ISymbolFile symbolFile)
        {
            m_radix = radix;
            m_symbolFile = symbolFile;
        }

        /// <summary>Empties the list and the edited text.</summary>
        public void ResetContent()
        {
            Items.Clear();
            Text = "";
        }
    }
}
