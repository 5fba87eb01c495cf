// Stands in for the maker's controls assembly: the polarity (activity) buttons hosted in native dialogs.
using System.Drawing;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.Controls
{
    /// <summary>A button showing a signal's activity and whether its polarity is inverted.</summary>
    public class PolarityButton : System.Windows.Forms.Button
    {
        /// <summary>The activity the button shows.</summary>
        public enum PolarityState
        {
        }

        static readonly Size s_controlSize = new Size(24, 24);

        PolarityState m_state;
        bool m_inverse;

        public PolarityButton()
        {
            Size = DefaultSize;
        }

        /// <summary>The size a native window makes room for.</summary>
        public static Size ControlSize
        {
            get { return s_controlSize; }
        }

        protected override Size DefaultSize
        {
            get { return s_controlSize; }
        }

        public PolarityState State
        {
            get { return m_state; }
            set
            {
                if (m_state == value)
                    return;
                m_state = value;
                Invalidate();
            }
        }

        public bool Inverse
        {
            get { return m_inverse; }
            set
            {
                if (m_inverse == value)
                    return;
                m_inverse = value;
                Invalidate();
            }
        }
    }

    /// <summary>The small form of the polarity button.</summary>
    public class PolaritySmallButton : PolarityButton
    {
        static readonly Size s_smallControlSize = new Size(16, 16);

        public static Size SmallControlSize
        {
            get { return s_smallControlSize; }
        }

        protected override Size DefaultSize
        {
            get { return s_smallControlSize; }
        }
    }
}
