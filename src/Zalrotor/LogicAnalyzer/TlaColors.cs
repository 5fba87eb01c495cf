/*
 * Supplies fifteen application UI colors, each read once in the constructor from a Module1
 * function and converted from a packed integer to a System.Drawing.Color by FromColorRef. The
 * values are captured at construction, so an instance keeps reporting the same colors even if the
 * source values later change. The properties only return the stored fields.
 */
using System.Drawing;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    class TlaColors : ITlaColors
    {
        /// <summary>
        /// Each field is written only by the constructor, so its value does not change after
        /// construction.
        /// </summary>
        private Color m_background;
        private Color m_appToolbar;
        private Color m_appDockingArea;
        private Color m_childToolbar;
        private Color m_childDockingArea;
        private Color m_unselectedHeader;
        private Color m_selectedHeader;
        private Color m_expandedHeader;
        private Color m_unselectedTab;
        private Color m_selectedTab;
        private Color m_headerbackground;
        private Color m_headershadow;
        private Color m_headerborder;
		private Color m_SelectedText;
		private Color m_UnselectedText;


		// Constructor -------------------------------------------------------
		//
        public TlaColors()
        {
			# region COLORS

            // Every field is filled the same way, so adding a color means a new field, a line here
            // and a property below.
            m_background = FromColorRef(Module1.fpx());

            m_appToolbar = FromColorRef(Module1.fpw());

            m_appDockingArea = FromColorRef(Module1.fpv());

            m_childToolbar = FromColorRef(Module1.fpu());

            m_childDockingArea = FromColorRef(Module1.fpt());

            m_unselectedHeader = FromColorRef(Module1.fps());

            m_selectedHeader = FromColorRef(Module1.fpr());

            m_expandedHeader = FromColorRef(Module1.fpq());

            m_unselectedTab = FromColorRef(Module1.fpp());

            m_selectedTab = FromColorRef(Module1.fpo());

            m_headerbackground = FromColorRef(Module1.fpn());

            m_headershadow = FromColorRef(Module1.fpm());

            m_headerborder = FromColorRef(Module1.fpl());

            m_SelectedText = FromColorRef(Module1.fpk());

            m_UnselectedText = FromColorRef(Module1.fpj());

			# endregion
		}

        // Converts a 0x00BBGGRR color value into a Color
        private static Color FromColorRef(uint colorRef)
        {
            // Bits 0 to 7 become red, 8 to 15 green and 16 to 23 blue, and the top byte is
            // ignored; the three-argument FromArgb gives full alpha. Example: 0x00336699 yields R
            // 0x99, G 0x66, B 0x33.
            return Color.FromArgb((byte)colorRef, (byte)(colorRef >> 8), (byte)(colorRef >> 16));
        }

        #region ITlaColors Members

        /// <summary>
        /// Each property returns the value captured in the constructor and never recomputes it.
        /// </summary>
        public Color BackgroundColor
        {
            get { return m_background; }
        }


        public Color AppToolbarColor
        {
            get { return m_appToolbar; }
        }

        public Color AppDockingAreaColor
        {
            get { return m_appDockingArea; }
        }

        public Color ChildToolbarColor
        {
            get { return m_childToolbar; }
        }

        public Color ChildDockingAreaColor
        {
            get { return m_childDockingArea; }
        }

        public Color UnselectedHeaderColor
        {
            get { return m_unselectedHeader; }
        }

        public Color SelectedHeaderColor
        {
            get { return m_selectedHeader; }
        }

        public Color ExpandedHeaderColor
        {
            get { return m_expandedHeader; }
        }

        public Color UnselectedTabColor
        {
            get { return m_unselectedTab; }
        }

        public Color SelectedTabColor
        {
            get { return m_selectedTab; }
        }

        public Color HeaderBackgroundColor
        {
            get { return m_headerbackground; }
        }

        public Color HeaderShadowColor
        {
            get { return m_headershadow; }
        }

        public Color HeaderBorderColor
        {
            get { return m_headerborder; }
        }

		public Color SelectedTextColor
		{
			get { return m_SelectedText; }
		}
		
		public Color UnselectedTextColor
		{
			get { return m_UnselectedText; }
		}
        #endregion
    }
}
