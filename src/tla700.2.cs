using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Microsoft.VisualC;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA.SetupWindow;

[Synchronization]
internal partial class ModuleConfigPlugIn : PlugIn, IModuleConfigPlugIn
{
    protected unsafe CsmInstrument* m_systemInst;

    protected NetEventHelper m_eventHelperSetup;

    protected NetEventHelper m_eventHelperTrigger;

    /// <summary>
    /// The GetIModuleConfigPlugIn object
    /// </summary>
    /// <returns> Returns the IModuleConfigPlugIn object</returns>
    public IModuleConfigPlugIn GetIModuleConfigPlugIn()
    {
        return GetPlugInInstance() as IModuleConfigPlugIn;
    }

    /// <summary>
    /// The SetupWindow object
    /// </summary>
    /// <returns> Returns the SetupWindow object</returns>
    public virtual Form SetupWindow
    {
        get
        {
            Form _result = null;
            // A false argument is passed here; the SetupWindow, TriggerWindow and DataSource
            // getters and both bool-returning methods do the same. A null plug-in instance, or one
            // that does not implement IModuleConfigPlugIn, gives null.
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.SetupWindow;
            }
            return _result;
        }
    }

    /// <summary>
    /// Gets the TriggerWindow.
    /// </summary>
    public virtual Form TriggerWindow
    {
        get
        {
            Form _result = null;
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.TriggerWindow;
            }
            return _result;
        }
    }

    /// <summary>
    /// Gets the DataSource.
    /// </summary>
    public virtual IDataSource DataSource
    {
        get
        {
            IDataSource _result = null;
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.DataSource;
            }
            return _result;
        }
    }

    /// <returns> Returns bool</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool InitializeDataSource(IDataSource dataSource)
    {
        bool _result = false;
        CaughtException(false);
        IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
        if (iModuleConfigIf != null)
        {
            // Only argument exceptions from the plug-in are caught and logged, and they give
            // false. Other exceptions still propagate.
            try
            {
                _result = iModuleConfigIf.InitializeDataSource(dataSource);
            }
            catch (ArgumentNullException e)
            {
                LogException(e);
            }
            catch (ArgumentException e2)
            {
                LogException(e2);
            }
        }
        return _result;
    }

    /// <returns> Returns bool</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ActivateSetupPage(string pagename)
    {
        bool _result = false;
        CaughtException(false);
        IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
        if (iModuleConfigIf != null)
        {
            try
            {
                _result = iModuleConfigIf.ActivateSetupPage(pagename);
            }
            catch (ArgumentNullException e)
            {
                LogException(e);
            }
            catch (ArgumentException e2)
            {
                LogException(e2);
            }
        }
        return _result;
    }

    /// <summary>
    /// Set the plugin instance
    /// </summary>
    public override void SetPlugInInstance(object plugIn)
    {
        base.SetPlugInInstance(plugIn);
        // The old helpers are tied to the old instance's windows, so they are disposed first and
        // then built again for the new instance.
        DeleteEventHelpers();
        SynchronizeSetupEventHelper();
        SynchronizeTriggerEventHelper();
    }

    /// <summary>
    /// Checks if two objects are equal
    /// </summary>
    /// <returns> Return true if they are, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool Equals(object pObject1, object pObject2)
    {
        if (!PlugIn.Equals(pObject1, pObject2))
        {
            return false;
        }
        ModuleConfigPlugIn moduleConfigPlugIn = pObject1 as ModuleConfigPlugIn;
        ModuleConfigPlugIn moduleConfigPlugIn2 = pObject2 as ModuleConfigPlugIn;
        // Both objects must be ModuleConfigPlugIn instances and must pass the instance comparison,
        // not just the base one.
        return moduleConfigPlugIn != null && moduleConfigPlugIn2 != null && moduleConfigPlugIn.Equals((object)moduleConfigPlugIn2);
    }

    /// <summary>
    /// Checks if the object pObject is equal to this one
    /// </summary>
    /// <returns> Returns true if they are, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public override bool Equals(object pObject)
    {
        if (!base.Equals(pObject))
        {
            return false;
        }
        ModuleConfigPlugIn moduleConfigPlugIn = pObject as ModuleConfigPlugIn;
        // Equality also needs reference-equal setup and trigger windows and data source, each
        // fetched from the plug-in at call time.
        return moduleConfigPlugIn != null && (object)SetupWindow == moduleConfigPlugIn.SetupWindow && (object)TriggerWindow == moduleConfigPlugIn.TriggerWindow && (object)DataSource == moduleConfigPlugIn.DataSource;
    }

    private void ReleaseResources()
    {
        DeleteEventHelpers();
    }

    /// <summary>
    /// Delete the event helpers used by the class
    /// </summary>
    private void DeleteEventHelpers()
    {
        // Each field is cleared after disposal, so calling this again does nothing.
        NetEventHelper eventHelperSetup = m_eventHelperSetup;
        if (eventHelperSetup != null)
        {
            ((IDisposable)eventHelperSetup).Dispose();
            m_eventHelperSetup = null;
        }
        NetEventHelper eventHelperTrigger = m_eventHelperTrigger;
        if (eventHelperTrigger != null)
        {
            ((IDisposable)eventHelperTrigger).Dispose();
            m_eventHelperTrigger = null;
        }
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                // The base is always disposed, even if releasing the helpers throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal partial class NetEventHelper : IDisposable
{
    protected unsafe CView* m_view;

    protected Form m_form;

    protected bool m_autoDeleteDocument;

    /// <summary>
    /// The helper attaches to the form's events for its lifetime. UnsubscribeFromEvents detaches
    /// the same set.
    /// </summary>
    public unsafe NetEventHelper(CView* view, Form form)
    {
        m_view = view;
        m_form = form;
        // By default the helper deletes the document. The setup and trigger helpers turn this off
        // in their constructors.
        m_autoDeleteDocument = true;
        if (m_form != null)
        {
            m_form.Activated += OnFormActivated;
            m_form.Closing += OnFormClosing;
            m_form.Closed += OnFormClosed;
            // Disposed is routed to the same handler as Closed, so a form that is disposed without
            // closing still triggers cleanup.
            m_form.Disposed += OnFormClosed;
            m_form.SizeChanged += OnFormSizeChanged;
            m_form.TextChanged += OnTextChanged;
        }
        // TlaForm raises extra events for calls that change visibility or z-order, and these are
        // forwarded to the same kind of handlers.
        TlaForm tlaForm = m_form as TlaForm;
        if (tlaForm != null)
        {
            tlaForm.ActivateCalled += OnFormActivated;
            tlaForm.BringToFrontCalled += OnFormBringToFrontCalled;
            tlaForm.ShowCalled += OnFormShowCalled;
            tlaForm.SendToBackCalled += OnFormSendToBackCalled;
            tlaForm.HideCalled += OnFormHideCalled;
            tlaForm.WindowStateSet += OnFormWindowStateSet;
        }
    }

    private void ReleaseResources()
    {
        CleanUp();
    }

    public virtual unsafe CView* View => m_view;

    public void SetAutoDeleteDocument([MarshalAs(UnmanagedType.U1)] bool autoDeleteDocument)
    {
        m_autoDeleteDocument = autoDeleteDocument;
    }

    public void UnsubscribeFromEvents()
    {
        if (m_form != null)
        {
            m_form.Activated -= OnFormActivated;
            m_form.Closing -= OnFormClosing;
            m_form.Closed -= OnFormClosed;
            m_form.Disposed -= OnFormClosed;
            m_form.SizeChanged -= OnFormSizeChanged;
            m_form.TextChanged -= OnTextChanged;
            TlaForm tlaForm = m_form as TlaForm;
            if (tlaForm != null)
            {
                tlaForm.ActivateCalled -= OnFormActivated;
                tlaForm.BringToFrontCalled -= OnFormBringToFrontCalled;
                tlaForm.ShowCalled -= OnFormShowCalled;
                tlaForm.SendToBackCalled -= OnFormSendToBackCalled;
                tlaForm.HideCalled -= OnFormHideCalled;
                tlaForm.WindowStateSet -= OnFormWindowStateSet;
            }
        }
    }

    public void OnFormClosed(object sender, EventArgs e)
    {
        CleanUp();
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            ReleaseResources();
        }
    }

    public void Dispose()
    {
        Dispose(e: true);
        GC.SuppressFinalize(this);
    }
}
internal class NetEventSetupHelper : NetEventHelper
{
    protected unsafe CsmInstrument* m_inst;

    public unsafe NetEventSetupHelper(CsmInstrument* inst, Form form)
        : base(null, form)
    {
        m_inst = inst;
        bool flag = false;
        try
        {
            SetAutoDeleteDocument(autoDeleteDocument: false);
            flag = true;
        }
        finally
        {
            // If the constructor body throws, the base is disposed so the form event subscriptions
            // made by the base constructor do not remain.
            if (!flag)
            {
                base.Dispose(true);
            }
        }
    }

    public override unsafe CView* View
    {
        get
        {
            // The native view is looked up lazily from the instrument's setup frame and then
            // cached. It stays null while there is no instrument or frame.
            if (m_view == null)
            {
                CsmInstrument* inst = m_inst;
                if (inst != null)
                {
                    CMDIChildWnd* addr = Module1.fox(inst);
                    if (addr != null)
                    {
                        m_view = Module1.ffk((CFrameWnd*)addr);
                    }
                }
            }
            return m_view;
        }
    }
}
internal class NetEventTriggerHelper : NetEventHelper
{
    protected unsafe CsmInstrument* m_inst;

    public unsafe NetEventTriggerHelper(CsmInstrument* inst, Form form)
        : base(null, form)
    {
        m_inst = inst;
        bool flag = false;
        try
        {
            SetAutoDeleteDocument(autoDeleteDocument: false);
            flag = true;
        }
        finally
        {
            if (!flag)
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
                CsmInstrument* inst = m_inst;
                if (inst != null)
                {
                    CMDIChildWnd* addr = Module1.fow(inst);
                    if (addr != null)
                    {
                        m_view = Module1.ffk((CFrameWnd*)addr);
                    }
                }
            }
            return m_view;
        }
    }
}
internal class PhysicalInternalModule : PhysicalModule, IPhysicalInternalModule
{
    public PhysicalInternalModule(TlaSystem system)
        : base(system)
    {
    }

    public virtual unsafe int Slot
    {
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            // -1 means there is no native module behind this object.
            return (afcPhysicalModule != null) ? Module1.fdv((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_SLOT_NO) : (-1);
        }
    }

    public virtual unsafe int MainframeNumber
    {
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            // The frame number is narrowed to a signed byte before it is returned, and -1 means
            // there is no native module.
            return (afcPhysicalModule != null) ? ((sbyte)Module1.fdv((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_FRAME_NO)) : (-1);
        }
    }

    public virtual unsafe bool CanMergeLeft
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            // Merging is reported as impossible when no native module is attached.
            return afcPhysicalModule != null && Module1.fdp((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_CONNECTED_LEFT) != 0;
        }
    }

    public virtual unsafe bool CanMergeRight
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            CsmModule* afcPhysicalModule = m_afcPhysicalModule;
            return afcPhysicalModule != null && Module1.fdp((CafcCompositeCell*)afcPhysicalModule, Module1.SM_MODULE_CONNECTED_RIGHT) != 0;
        }
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal abstract partial class RecordAccess : TpiProxyCell, IRecordAccess
{
    protected bool m_polarize;

    protected DataSetValue m_dataSet;

    protected string m_stringSeparator;

    protected unsafe CObArray* m_providers;

    protected unsafe en* m_sampleBufs;

    protected int m_clientBytesPerRecord;

    protected readonly object m_sampleBufLock;

    protected NativeInstRef m_instRef;

    protected EventHandler m_instRefHandler;

    protected abstract void FillSourceBuffers(long startSample, int numSamples);

    protected abstract void CopyToClientBytes(long startSample, int startElement, int numElements, byte[,] clientBytes);

    protected abstract void CopyToClientBytes1D(long startSample, int startElement, int numElements, byte[] clientBytes);

    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatRaw();

    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatLogical(string[] groupings);

    [return: MarshalAs(UnmanagedType.U1)]
    protected abstract bool ValidateFormatObjects(object[] objects);

    private void ReleaseResources()
    {
        CleanUp();
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // When the native instrument is gone, the proxy cleans itself up so later calls see
        // IsGarbage and do nothing.
        if (!IsGarbage && m_instRef.GetInstrument() == null)
        {
            CleanUp();
        }
    }

    public virtual bool Polarize
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_polarize;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (!IsGarbage)
            {
                m_polarize = value;
            }
        }
    }

    public virtual DataSetValue DataSet
    {
        get
        {
            return m_dataSet;
        }
        set
        {
            if (!IsGarbage)
            {
                // An unsupported data set throws, and the current data set stays unchanged.
                if (!IsDataSetSupported(value))
                {
                    throw new ArgumentException("Acquisition data for the given data set is not supported.");
                }
                m_dataSet = value;
            }
        }
    }

    public virtual string StringSeparator
    {
        get
        {
            return m_stringSeparator;
        }
        set
        {
            if (!IsGarbage)
            {
                m_stringSeparator = value;
            }
        }
    }

    public virtual string TimestampGroupName => string.Empty;

    public virtual decimal RawTimestampMultiplier => 0;

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool IsDataSetSupported(DataSetValue which)
    {
        bool flag = false;
        // Only acquired data is supported here, and never once the object is garbage.
        if (!IsGarbage && DataSetValue.Acquired == which)
        {
            flag = true;
        }
        return flag;
    }

    public virtual void FormatRaw()
    {
        if (!IsGarbage)
        {
            // Validation rebuilds the providers and sample buffers, so it holds the same lock that
            // guards reads of those buffers.
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatRaw())
                {
                    throw new ArgumentException("Invalid grouping specified for record access.");
                }
            }
        }
    }

    public virtual void FormatLogical(string[] groupings)
    {
        if (!IsGarbage)
        {
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatLogical(groupings))
                {
                    throw new ArgumentException("Invalid grouping specified for record access.");
                }
            }
        }
    }

    public virtual void FormatObjects(object[] objects)
    {
        if (!IsGarbage)
        {
            lock (m_sampleBufLock)
            {
                if (!ValidateFormatObjects(objects))
                {
                    throw new ArgumentException("Invalid objects specified for record access.");
                }
            }
        }
    }

    protected unsafe void ValidateFormatProvider()
    {
        // The value read at offset 8 of the provider array is used as its element count. If no
        // format has set up providers, the raw format is applied as the default.
        if (*(int*)((nint)m_providers + 8) == 0)
        {
            ValidateFormatRaw();
        }
    }

    /// <summary>
    /// Clamps a request to the records left after start. For example, 100 records with start 90 and
    /// count 50 gives 10. A start that is negative or at or past the end, or a count of 0 or less,
    /// throws.
    /// </summary>
    protected int NumOutputRecords(long start, int count)
    {
        if (IsGarbage)
        {
            return 0;
        }
        long num = NumberOfRecords(DataSet);
        if (num > start && 0 <= start)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Narrowed to int only once capped by count, which is an int.
            long num2 = num - start;
            if (count < num2)
            {
                num2 = count;
            }
            return (int)num2;
        }
        throw new ArgumentOutOfRangeException("start");
    }

    protected void GetClientBytes(byte[] clientBytes, long start)
    {
        if (!IsGarbage)
        {
            long num = start;
            // Whole records that fit in the buffer are counted here. Trailing bytes beyond a full
            // record are left alone, and m_clientBytesPerRecord must be nonzero.
            int num2 = clientBytes.Length / m_clientBytesPerRecord;
            int num3 = 0;
            if (0 < num2)
            {
                int num4;
                do
                {
                    // Data is read in chunks no larger than SampleRequestLimit allows. The sample
                    // position and the client offset move forward together, so with a limit of
                    // 1000, 2500 records are read as 1000, 1000 and 500.
                    num4 = SampleRequestLimit(num2);
                    FillSourceBuffers(num, num4);
                    CopyToClientBytes1D(num, num3, num4, clientBytes);
                    num += num4;
                    num3 = num4 + num3;
                    num2 -= num4;
                }
                while (0 < num2);
            }
        }
    }

    protected void GetClientBytes(byte[,] clientBytes, long start)
    {
        if (!IsGarbage)
        {
            long num = start;
            int length = clientBytes.GetLength(0);
            int num2 = 0;
            if (0 < length)
            {
                int num3;
                do
                {
                    // Each row of the 2-D array is one record, and the rows are filled chunk by
                    // chunk in the same way as the 1-D overload.
                    num3 = SampleRequestLimit(length);
                    FillSourceBuffers(num, num3);
                    CopyToClientBytes(num, num2, num3, clientBytes);
                    num += num3;
                    num2 = num3 + num2;
                    length -= num3;
                }
                while (0 < length);
            }
        }
    }

    protected void GetClientStrings(string[] clientStrings, long start)
    {
        if (!IsGarbage)
        {
            long num = start;
            int length = clientStrings.GetLength(0);
            int num2 = 0;
            if (0 < length)
            {
                int num3;
                do
                {
                    // Each string element is one record, filled in chunks like the byte overloads.
                    num3 = SampleRequestLimit(length);
                    FillSourceBuffers(num, num3);
                    CopyToClientStrings(num, num2, num3, clientStrings);
                    num += num3;
                    num2 = num3 + num2;
                    length -= num3;
                }
                while (0 < length);
            }
        }
    }

    protected int ClientBytesPerRecord()
    {
        if (IsGarbage)
        {
            return 0;
        }
        return m_clientBytesPerRecord;
    }

    /// <summary>
    /// By default the whole request is served in one chunk. Overrides can cap the chunk so native
    /// buffers stay bounded.
    /// </summary>
    protected virtual int SampleRequestLimit(int samplesRequested)
    {
        return samplesRequested;
    }

    protected virtual unsafe CcmInstrument* GetCommonInstrument()
    {
        return m_instRef.GetInstrument();
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal class SampleBit : TpiProxyCell, ISampleBit
{
    public string m_strUsername;
    public string m_strHardwarename;
    public long m_nAlignment;

    public virtual event ObjectEventHandler NameChanged;

    public SampleBit(string strUsername, string strHardwarename, long nAlignment)
    {
        bool flag = false;
        try
        {
            m_strUsername = strUsername;
            m_strHardwarename = strHardwarename;
            m_nAlignment = nAlignment;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                base.Dispose(true);
            }
        }
    }

    public SampleBit([MarshalAs(UnmanagedType.U1)] bool bReadOnlySetup)
    {
    }

    public virtual string Name => m_strUsername;

    public virtual string HardwareName => m_strHardwarename;

    public virtual long Alignment
    {
        get
        {
            return m_nAlignment;
        }
        set
        {
            m_nAlignment = value;
        }
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
    }

    public void CleanUp()
    {
    }

    protected virtual void raise_NameChanged(object value0, ObjectEventArgs value1)
    {
        NameChanged?.Invoke(value0, value1);
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal partial class ScopeAcquisitionData : AcquisitionData, IScopeAcquisitionData
{
    public ScopeAcquisitionData()
    {
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal partial class ScopeRecordAccess : RecordAccess
{
    public ScopeRecordAccess()
    {
    }

    private void ReleaseResources()
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatLogical(string[] groupings)
    {
        if (GetInstrument() == null)
        {
            return false;
        }
        // Clearing first keeps a second format call from stacking on the layout of the one before
        // it.
        ClearMemberData();
        if (groupings != null && 0 < groupings.Length)
        {
            int num = 0;
            while (true)
            {
                string name = groupings[num];
                CcmScopeChannel* channelByName = GetChannelByName(name);
                if (channelByName == null)
                {
                    // The first name that matches no channel stops the loop, and the whole format
                    // is rejected.
                    break;
                }
                CObArray* providers = m_providers;
                // This appends the channel at the current provider count, so providers keep the
                // order of the groupings.
                Module1.feh(providers, *(int*)((nint)providers + 8), (CObject*)channelByName);
                // Room for a 64-byte native sample buffer is allocated here. If construction does
                // not complete, the finally block frees that memory.
                CcmSampleBuffer* addr = (CcmSampleBuffer*)Module1.@new(64u);
                CcmSampleBuffer* result;
                bool flag2 = false;
                try
                {
                    if (addr != null)
                    {
                        result = Module1.feg(addr);
                        flag2 = true;
                    }
                    else
                    {
                        // A failed allocation is stored as a null buffer entry, which keeps the
                        // buffer and provider counts equal.
                        result = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete(addr);
                    }
                }
                en* sampleBufs = m_sampleBufs;
                // This appends one sample buffer per provider at the buffer count, so buffer i
                // always pairs with provider i.
                Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), result);
                m_clientBytesPerRecord += 2;
                num++;
                if (num < groupings.Length)
                {
                    continue;
                }
                return true;
            }
            // This clears the providers and buffers already added for earlier names, so a rejected
            // format never leaves a partial layout behind.
            ClearMemberData();
            return false;
        }
        // A null or empty grouping list is rejected, so at least one channel is always needed.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatObjects(object[] objects)
    {
        if (GetInstrument() == null)
        {
            return false;
        }
        ClearMemberData();
        if (objects != null)
        {
            int num = objects.Length;
            if (num > 0)
            {
                int num2 = 0;
                while (true)
                {
                    object obj = objects[num2];
                    // Each entry must be an IChannelGroup, and its Name is looked up the same way
                    // as a logical grouping name.
                    if (!(obj is IChannelGroup channelGroup))
                    {
                        break;
                    }
                    string name = channelGroup.Name;
                    CcmScopeChannel* channelByName = GetChannelByName(name);
                    if (channelByName == null)
                    {
                        break;
                    }
                    CObArray* providers = m_providers;
                    Module1.feh(providers, *(int*)((nint)providers + 8), (CObject*)channelByName);
                    CcmSampleBuffer* addr = (CcmSampleBuffer*)Module1.@new(64u);
                    CcmSampleBuffer* result;
                    bool flag2 = false;
                    try
                    {
                        if (addr != null)
                        {
                            result = Module1.feg(addr);
                            flag2 = true;
                        }
                        else
                        {
                            result = null;
                            flag2 = true;
                        }
                    }
                    finally
                    {
                        if (!flag2)
                        {
                            Module1.delete(addr);
                        }
                    }
                    en* sampleBufs = m_sampleBufs;
                    Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), result);
                    // Each accepted channel group adds 2 bytes per record, the same as in
                    // ValidateFormatLogical.
                    m_clientBytesPerRecord += 2;
                    num2++;
                    if (num2 < objects.Length)
                    {
                        continue;
                    }
                    return true;
                }
                // A non-group entry or an unknown name rolls back every channel added before it.
                ClearMemberData();
                return false;
            }
        }
        // A null or empty object list is rejected.
        return false;
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal class CSystemLog : ILog
{
    public virtual void CloseLog()
    {
    }

    public CSystemLog()
    {
    }
}
[Synchronization]
internal partial class TriggerPlugIn : PlugIn, ITriggerPlugIn
{
    public unsafe TriggerPlugIn(object pPlugInInstance)
        : base(pPlugInInstance)
    {
        bool flag = false;
        try
        {
            if (GetITriggerPlugin() != null)
            {
                CnetmPlugIn* afcPlugIn = GetAfcPlugIn();
                if (afcPlugIn != null)
                {
                    // Any existing native proxy is unmapped before a trigger-specific one is
                    // mapped in its place.
                    UnmapPlugInProxyCell((CnetmPlugInProxyCell*)afcPlugIn);
                }
                CnetmTriggerPlugIn* addr = (CnetmTriggerPlugIn*)Module1.@new(292u);
                CnetmTriggerPlugIn* addr2;
                bool flag2 = false;
                try
                {
                    if (addr != null)
                    {
                        addr2 = Module1.dit(addr);
                        flag2 = true;
                    }
                    else
                    {
                        addr2 = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        // If construction throws, the partly constructed native object is
                        // destroyed and freed.
                        Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.dbf), addr);
                    }
                }
                MapPlugInProxyCell((CnetmPlugInProxyCell*)addr2);
            }
            // Without a native trigger plug-in, the object is built but stays invalid, because
            // SetIsValid is skipped.
            if (GetAfcTriggerPlugIn() == null)
            {
                flag = true;
                return;
            }
            SetIsValid(isValid: true);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                base.Dispose(true);
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool CreateTriggerProgram(IDragDropTriggerProgram pDragDropTriggerProgram)
    {
        bool result = false;
        ITriggerPlugIn iTriggerPlugin = GetITriggerPlugin();
        if (iTriggerPlugin != null)
        {
            // Returns false when the instance is not an ITriggerPlugIn.
            result = iTriggerPlugin.CreateTriggerProgram(pDragDropTriggerProgram);
        }
        return result;
    }

    public void CleanUp()
    {
    }

    public override string ToString()
    {
        return base.ToString();
    }

    protected ITriggerPlugIn GetITriggerPlugin()
    {
        return GetPlugInInstance() as ITriggerPlugIn;
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
internal partial class PlugInRecord
{
    public IPlugIn Instance;

    public PlugInProxy Proxy;
}
