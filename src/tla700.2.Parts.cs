using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.TpiNet;

// The missing halves of the classes in tla700.2.cs: constructors, handlers and helpers the
// classes call on themselves.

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
            ((IDisposable)m_eventHelperSetup).Dispose();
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
            ((IDisposable)m_eventHelperTrigger).Dispose();
            m_eventHelperTrigger = null;
        }
        if (triggerWindow != null)
        {
            m_eventHelperTrigger = new NetEventTriggerHelper(m_systemInst, triggerWindow);
        }
    }
}

/// <summary>
/// Keeps the native frame that shows a plug-in form in step with the form: activation, title,
/// size, visibility, z-order and window state go to the frame of the view.
/// </summary>
internal partial class NetEventHelper
{
    public Form Form
    {
        get { return m_form; }
    }

    /// <summary>The window handle of the frame around the view; 0 while there is no view.</summary>
    protected unsafe HWND__* FrameWindow()
    {
        CView* view = View;
        if (view == null)
        {
            return null;
        }
        int viewWnd = Module1.CWnd_GetSafeHandle((CWnd*)view);
        if (viewWnd == 0)
        {
            return null;
        }
        return Module1.GetParent((HWND__*)viewWnd);
    }

    /// <summary>The frame becomes the active MDI child (WM_MDIACTIVATE to the MDI client).</summary>
    public unsafe void OnFormActivated(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            HWND__* mdiClient = Module1.GetParent(frame);
            Module1.SendMessageA(mdiClient != null ? mdiClient : frame, WM_MDIACTIVATE, (uint)frame, 0);
        }
    }

    /// <summary>A form that closes takes its frame along: the frame is asked to close.</summary>
    public unsafe void OnFormClosing(object sender, CancelEventArgs e)
    {
        if (e != null && e.Cancel)
        {
            return;
        }
        HWND__* frame = FrameWindow();
        if (frame != null && m_autoDeleteDocument)
        {
            Module1.PostMessageA((int)frame, WM_CLOSE, 0, 0);
        }
    }

    public unsafe void OnFormSizeChanged(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            Module1.SetWindowPos(frame, null, 0, 0, m_form.Width, m_form.Height,
                Module1.SWP_NOMOVE | Module1.SWP_NOZORDER | Module1.SWP_NOACTIVATE);
        }
    }

    /// <summary>The frame's title follows the form's text.</summary>
    public unsafe void OnTextChanged(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            Module1.SetWindowTextA((int)frame, m_form.Text);
        }
    }

    public unsafe void OnFormBringToFrontCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.BringWindowToTop(frame);
        }
    }

    public unsafe void OnFormShowCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.ShowWindow(frame, Module1.SW_SHOW);
        }
    }

    public unsafe void OnFormSendToBackCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.SetWindowPos(frame, Module1.HWND_BOTTOM, 0, 0, 0, 0,
                Module1.SWP_NOMOVE | Module1.SWP_NOSIZE | Module1.SWP_NOACTIVATE);
        }
    }

    public unsafe void OnFormHideCalled(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null)
        {
            Module1.ShowWindow(frame, Module1.SW_HIDE);
        }
    }

    /// <summary>The frame is minimized, maximized or restored as the form is.</summary>
    public unsafe void OnFormWindowStateSet(object sender, EventArgs e)
    {
        HWND__* frame = FrameWindow();
        if (frame != null && m_form != null)
        {
            int nCmdShow;
            switch (m_form.WindowState)
            {
                case FormWindowState.Minimized:
                    nCmdShow = Module1.SW_SHOWMINIMIZED;
                    break;
                case FormWindowState.Maximized:
                    nCmdShow = Module1.SW_SHOWMAXIMIZED;
                    break;
                default:
                    nCmdShow = Module1.SW_RESTORE;
                    break;
            }
            Module1.ShowWindow(frame, nCmdShow);
        }
    }

    /// <summary>Stops following the form and lets go of it and of the view.</summary>
    public unsafe void CleanUp()
    {
        UnsubscribeFromEvents();
        m_form = null;
        m_view = null;
    }

    const uint WM_CLOSE = 0x0010;
    const uint WM_MDIACTIVATE = 0x0222;
}

internal abstract partial class RecordAccess
{
    /// <summary>Empty provider and sample-buffer arrays; the instrument is set by the data that makes the reader.</summary>
    protected unsafe RecordAccess()
        : base(AFC_STATE_PRIORITY)
    {
        m_sampleBufLock = new object();
        m_polarize = false;
        m_dataSet = DataSetValue.Acquired;
        m_stringSeparator = ",";
        m_providers = (CObArray*)Module1.@new((uint)sizeof(CObArray));
        m_sampleBufs = (en*)Module1.@new((uint)sizeof(CPtrArray));
        m_clientBytesPerRecord = 0;
        m_instRef = new NativeInstRef();
        m_instRefHandler = new EventHandler(InstRefHandler);
        m_instRef.Removed += m_instRefHandler;
    }

    /// <summary>Reads from the instrument and hears when it is removed.</summary>
    public unsafe void SetInstrument(CcmInstrument* instrument)
    {
        m_instRef.SetInstrument(instrument);
        if (instrument != null)
        {
            AddBridgeCell((CafcCell*)instrument);
        }
    }

    private void InstRefHandler(object sender, EventArgs e)
    {
        CleanUp();
    }

    /// <summary>Lets go of the instrument's cells; later calls see IsGarbage and do nothing.</summary>
    protected override void CleanUp()
    {
        base.CleanUp();
        SetIsGarbage(true);
    }

    /// <summary>
    /// The number of records of the data set that can be read: the fewest samples any provider of
    /// the format holds; 0 without a format.
    /// </summary>
    public virtual long NumberOfRecords(DataSetValue which)
    {
        if (IsGarbage || !IsDataSetSupported(which))
        {
            return 0;
        }
        ValidateFormatProvider();
        int providers = NumProviders();
        if (providers == 0)
        {
            return 0;
        }
        long records = long.MaxValue;
        for (int i = 0; i < providers; i++)
        {
            records = Math.Min(records, NumProviderSamples(i, which));
        }
        return records;
    }

    /// <summary>The number of samples of the data set the provider at the index holds.</summary>
    protected abstract long NumProviderSamples(int index, DataSetValue which);

    protected unsafe int NumProviders()
    {
        return *(int*)((nint)m_providers + 8);
    }

    protected abstract void CopyToClientStrings(long startSample, int startElement, int numElements, string[] clientStrings);
}

internal partial class ScopeAcquisitionData
{
    /// <summary>
    /// The acquisition of a scope instrument: it follows the instrument and is valid while the
    /// instrument reports data that can be processed.
    /// </summary>
    public unsafe ScopeAcquisitionData(CcmInstrument* instrument)
        : this()
    {
        TrackInstrument(instrument);
    }

    /// <summary>A reader of the scope records of the module's instrument.</summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        return AdoptRecordAccess(new ScopeRecordAccess());
    }
}

/// <summary>
/// Reads scope records: each record holds one 16-bit sample (2 bytes, high byte first) per
/// channel of the format.
/// </summary>
internal partial class ScopeRecordAccess
{
    protected unsafe CcmInstrument* GetInstrument()
    {
        return GetCommonInstrument();
    }

    protected unsafe CcmScopeChannel* GetProvider(int index)
    {
        return (CcmScopeChannel*)Module1.CObArray_GetAt(m_providers, index);
    }

    protected unsafe CcmSampleBuffer* GetSampleBuffer(int index)
    {
        return (CcmSampleBuffer*)Module1.CPtrArray_GetAt((CPtrArray*)m_sampleBufs, index);
    }

    /// <summary>Drops the channels and buffers of the format.</summary>
    protected unsafe void ClearMemberData()
    {
        Module1.CObArray_RemoveAll(m_providers);
        Module1.fed((CPtrArray*)m_sampleBufs);
        m_clientBytesPerRecord = 0;
    }

    protected unsafe CcmScopeChannel* GetChannelByName(string name)
    {
        CcmInstrument* instrument = GetInstrument();
        if (instrument == null || name == null)
        {
            return null;
        }
        int count = Module1.CcmInstrument_GetScopeChannelCount(instrument);
        for (int i = 0; i < count; i++)
        {
            CcmScopeChannel* channel = Module1.CcmInstrument_GetScopeChannelAt(instrument, i);
            if (channel != null && string.Equals(Module1.CcmScopeChannel_GetName(channel), name, StringComparison.OrdinalIgnoreCase))
            {
                return channel;
            }
        }
        return null;
    }

    /// <summary>The raw format: every channel of the instrument, in channel order.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatRaw()
    {
        CcmInstrument* instrument = GetInstrument();
        if (instrument == null)
        {
            return false;
        }
        int count = Module1.CcmInstrument_GetScopeChannelCount(instrument);
        string[] names = new string[count];
        for (int i = 0; i < count; i++)
        {
            names[i] = Module1.CcmScopeChannel_GetName(Module1.CcmInstrument_GetScopeChannelAt(instrument, i));
        }
        return ValidateFormatLogical(names);
    }

    /// <summary>The samples the channel holds; none for a missing channel.</summary>
    protected override unsafe long NumProviderSamples(int index, DataSetValue which)
    {
        CcmScopeChannel* channel = GetProvider(index);
        return channel != null ? Module1.CcmScopeChannel_GetNumSamples(channel) : 0;
    }

    protected override unsafe void FillSourceBuffers(long startSample, int numSamples)
    {
        ValidateFormatProvider();
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmScopeChannel* channel = GetProvider(i);
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            if (channel != null && buffer != null)
            {
                Module1.CcmScopeChannel_FillSampleBuffer(channel, buffer, startSample, numSamples);
            }
        }
    }

    protected override unsafe void CopyToClientBytes(long startSample, int startElement, int numElements, byte[,] clientBytes)
    {
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            for (int n = 0; n < numElements; n++)
            {
                short sample = buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0;
                clientBytes[startElement + n, 2 * i] = (byte)(sample >> 8);
                clientBytes[startElement + n, 2 * i + 1] = (byte)sample;
            }
        }
    }

    protected override unsafe void CopyToClientBytes1D(long startSample, int startElement, int numElements, byte[] clientBytes)
    {
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            for (int n = 0; n < numElements; n++)
            {
                short sample = buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0;
                int at = (startElement + n) * m_clientBytesPerRecord + 2 * i;
                clientBytes[at] = (byte)(sample >> 8);
                clientBytes[at + 1] = (byte)sample;
            }
        }
    }

    /// <summary>Each record as its samples in decimal, joined by the string separator.</summary>
    protected override unsafe void CopyToClientStrings(long startSample, int startElement, int numElements, string[] clientStrings)
    {
        int count = NumProviders();
        for (int n = 0; n < numElements; n++)
        {
            StringBuilder record = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    record.Append(m_stringSeparator);
                }
                CcmSampleBuffer* buffer = GetSampleBuffer(i);
                record.Append(buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0);
            }
            clientStrings[startElement + n] = record.ToString();
        }
    }
}

internal partial class TriggerPlugIn
{
    /// <summary>The native trigger plug-in; null when the instance is not a trigger plug-in.</summary>
    public unsafe CnetmTriggerPlugIn* GetAfcTriggerPlugIn()
    {
        if (GetITriggerPlugin() == null)
        {
            return null;
        }
        return (CnetmTriggerPlugIn*)GetAfcPlugIn();
    }
}

internal partial class PlugInRecord
{
    /// <summary>Disposes the proxy and, when it is disposable, the plug-in instance.</summary>
    public void Dispose()
    {
        if (Proxy != null)
        {
            Proxy.Dispose();
            Proxy = null;
        }
        IDisposable disposable = Instance as IDisposable;
        Instance = null;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }
}
