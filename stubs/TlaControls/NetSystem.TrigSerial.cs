// Stands in for the maker's system-services assembly: the form base of the Zalrotor.LogicAnalyzer.NetSystem namespace.
using System;
using System.Windows.Forms;

namespace Zalrotor.LogicAnalyzer.NetSystem
{
    /// <summary>
    /// A form that reports the calls that change its visibility, z-order and window state, so a host
    /// frame that shows it can follow them.
    /// </summary>
    public class TlaForm : Form
    {
        public event EventHandler ActivateCalled;
        public event EventHandler BringToFrontCalled;
        public event EventHandler ShowCalled;
        public event EventHandler SendToBackCalled;
        public event EventHandler HideCalled;
        public event EventHandler WindowStateSet;

        public new void Activate()
        {
            base.Activate();
            ActivateCalled?.Invoke(this, EventArgs.Empty);
        }

        public new void BringToFront()
        {
            base.BringToFront();
            BringToFrontCalled?.Invoke(this, EventArgs.Empty);
        }

        public new void Show()
        {
            base.Show();
            ShowCalled?.Invoke(this, EventArgs.Empty);
        }

        public new void SendToBack()
        {
            base.SendToBack();
            SendToBackCalled?.Invoke(this, EventArgs.Empty);
        }

        public new void Hide()
        {
            base.Hide();
            HideCalled?.Invoke(this, EventArgs.Empty);
        }

        public new FormWindowState WindowState
        {
            get { return base.WindowState; }
            set
            {
                base.WindowState = value;
                WindowStateSet?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
