using System.Windows.Forms;

internal partial class ModuleConfigPlugIn
{
    /// <summary>
    /// Wraps a serial module's configuration plug-in; its setup and trigger windows are hosted in
    /// the system instrument's setup and trigger frames.
    /// </summary>
    public unsafe ModuleConfigPlugIn(object plugIn, CsmInstrument* systemInst)
        : base(plugIn)
    {
        m_systemInst = systemInst;
        m_eventHelperSetup = null;
        m_eventHelperTrigger = null;
        SynchronizeSetupEventHelper();
        SynchronizeTriggerEventHelper();
    }

    public unsafe CsmInstrument* GetSystemInstrument()
    {
        return m_systemInst;
    }

    /// <summary>Follows the setup window of the plug-in with a helper, unless one already follows it.</summary>
    private unsafe void SynchronizeSetupEventHelper()
    {
        Form setupWindow = SetupWindow;
        if (m_eventHelperSetup != null && m_eventHelperSetup.Form == setupWindow)
        {
            return;
        }
        if (m_eventHelperSetup != null)
        {
            m_eventHelperSetup.Dispose();
            m_eventHelperSetup = null;
        }
        if (setupWindow != null)
        {
            m_eventHelperSetup = new NetEventSetupHelper(m_systemInst, setupWindow);
        }
    }

    /// <summary>Follows the trigger window of the plug-in with a helper, unless one already follows it.</summary>
    private unsafe void SynchronizeTriggerEventHelper()
    {
        Form triggerWindow = TriggerWindow;
        if (m_eventHelperTrigger != null && m_eventHelperTrigger.Form == triggerWindow)
        {
            return;
        }
        if (m_eventHelperTrigger != null)
        {
            m_eventHelperTrigger.Dispose();
            m_eventHelperTrigger = null;
        }
        if (triggerWindow != null)
        {
            m_eventHelperTrigger = new NetEventTriggerHelper(m_systemInst, triggerWindow);
        }
    }
}
