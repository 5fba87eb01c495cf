// Stands in for the maker's controls assembly: the menu strip of the Zalrotor.LogicAnalyzer.TpiNet namespace that plug-in forms use.
using System;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>A menu strip whose items the host can rebuild into a native menu just before it opens.</summary>
    public class MenuStripEx : MenuStrip
    {
        /// <summary>Raises MenuActivate, so the owner can bring the items up to date first.</summary>
        public void InvokeMenuActivate()
        {
            OnMenuActivate(EventArgs.Empty);
        }
    }
}
