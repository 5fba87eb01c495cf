using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// CWinFormsEventHelper plays the role of the connection point and the event sink for all WinForms
/// events. Although the WinForms controls already expose the .NET events, it can be convenient
/// for the native code in the interop library to hook into a common collection of native event handlers.
/// </summary>
namespace Microsoft.VisualC.MFC
{
    /// <summary>
    /// CWinFormsEventsHelper class
    /// </summary>
    [ComVisible(false)]
    public class CWinFormsEventsHelper
    { 
        #region Data Members

        /// <summary>
        /// Public fields because native interop code writes the control and the sink directly.
        /// </summary>
        public Control m_pControl;
        public unsafe IHandleEvents* m_pSink;
        
        #endregion Data Members

        #region Constructors

        /// <summary>
        /// CWinFormsEventsHelper constructor
        /// </summary>
        public unsafe CWinFormsEventsHelper()
        { 
            // The sink stays null until native code attaches one; handlers must check it before
            // calling through.
            m_pSink = null;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Control property
        /// </summary>
        public Control Control
        {
            get
            {
                // Returns null until native code sets the control.
                return m_pControl;
            }
        }
        
        #endregion Properties
    }
}
