/*
 * Ties a setup form to the instrument's setup frame: the base gets no view and finds it through
 * View, and closing the form leaves the frame open.
 */
using System.Windows.Forms;

internal class NetEventSetupHelper : NetEventHelper
{
    protected unsafe CsmInstrument* m_inst;

    public unsafe NetEventSetupHelper(CsmInstrument* inst, Form form)
        : base(null, form)
    {
        m_inst = inst;
        bool constructed = false;
        try
        {
            // If this throws, the finally block disposes the base, detaching it from the form.
            SetAutoDeleteDocument(autoDeleteDocument: false);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                base.Dispose(true);
            }
        }
    }

    public override unsafe CView* View
    {
        get
        {
            // Looked up only until found, then cached; while it is null, the frame handlers do
            // nothing.
            if (m_view == null)
            {
                CsmInstrument* inst = m_inst;
                if (inst != null)
                {
                    CMDIChildWnd* setupFrame = Module1.fox(inst);
                    if (setupFrame != null)
                    {
                        m_view = Module1.ffk((CFrameWnd*)setupFrame);
                    }
                }
            }
            return m_view;
        }
    }
}
