/*
 * An event helper bound to a native instrument and a form, whose view is resolved from the
 * instrument's trigger frame. Construction passes no document to the base and turns off automatic
 * document deletion; if that call throws, the base is disposed.
 */
using System.Windows.Forms;

internal class NetEventTriggerHelper : NetEventHelper
{
    protected unsafe CsmInstrument* m_inst;

    public unsafe NetEventTriggerHelper(CsmInstrument* inst, Form form)
        : base(null, form)
    {
        m_inst = inst;
        bool constructed = false;
        try
        {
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
            // The native view is looked up lazily from the instrument's trigger frame and then
            // cached.
            if (m_view == null)
            {
                // A null instrument or frame leaves the view null, so the lookup is tried again on
                // the next get.
                CsmInstrument* inst = m_inst;
                if (inst != null)
                {
                    CMDIChildWnd* triggerFrame = Module1.fow(inst);
                    if (triggerFrame != null)
                    {
                        m_view = Module1.ffk((CFrameWnd*)triggerFrame);
                    }
                }
            }
            return m_view;
        }
    }
}
