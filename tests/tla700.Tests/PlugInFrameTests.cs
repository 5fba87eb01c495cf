using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

public unsafe class PlugInFrameTests
{
    class SourceWithControl : IDataSourcePlugIn
    {
        public UserControl Control = new UserControl();
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => Control;
        public string UserName { get; set; } = "src";
        public string FilePath => "";
        public string FileName => "";
        public bool IsReference => false;
        public bool IsReadOnlySetup => false;
        public bool IsDataAvailable => false;
        public event EventHandler UserNameChanged { add { } remove { } }
    }

    class WindowWithControl : IDataWindowPlugIn
    {
        public UserControl Control = new UserControl();
        public Form PrimaryForm => null;
        public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
        public UserControl SystemWindowControl => Control;
        public string UserName { get; set; } = "win";
        public Zalrotor.LogicAnalyzer.Common.IDataSource[] GetDataSources() => new Zalrotor.LogicAnalyzer.Common.IDataSource[0];
        public event EventHandler UserNameChanged { add { } remove { } }
        public bool IsValid => true;
        public event EventHandler ValidityChanged { add { } remove { } }
    }

    [Fact]
    public void SystemCloseReachesTheFormOnlyWhenItHasAControlBox()
    {
        CnetvPlugInFrame* frame = (CnetvPlugInFrame*)Module1.eeo();
        int frameWnd = Module1.CWnd_GetSafeHandle((CWnd*)frame);
        Form boxless = new Form { ControlBox = false };
        CellMapper.AddAssociation((CafcCell*)((byte*)frame + 336), boxless);

        Module1.efy(frame, 0xF061u, 0);
        Assert.False(boxless.IsDisposed);
        Module1.efy(frame, 0xF020u, 0);
        Assert.Equal(new[] { 0xF020u }, Module1.StandInWindowOf(frameWnd).Messages.Where(m => m.msg == 0x112u).Select(m => m.wParam));

        Form form = new Form();
        CellMapper.AddAssociation((CafcCell*)((byte*)frame + 336), form);
        Module1.efy(frame, 0xF061u, 0);
        Assert.True(form.IsDisposed);
        Assert.Single(Module1.StandInWindowOf(frameWnd).Messages, m => m.msg == 0x112u);

        Module1.efr(frame);
        Assert.Null(Module1.eeu(frame));
        boxless.Dispose();
    }

    [Fact]
    public void FormViewHelperKeepsTheFrameInStepUntilTheViewLetsGo()
    {
        CWnd* frame = (CWnd*)Module1.@new(604u);
        CWnd* mdiClient = (CWnd*)Module1.@new(84u);
        CnetvFormView* view = (CnetvFormView*)Module1.ebh();
        Module1.CWnd_SetParentWnd(frame, mdiClient);
        Module1.CWnd_SetParentWnd((CWnd*)view, frame);
        int frameWnd = Module1.CWnd_GetSafeHandle(frame);
        using (TlaForm form = new TlaForm())
        {
            CellMapper.AddAssociation((CafcCell*)((byte*)frame + 336), form);
            Module1.ebu(view);
            Assert.True(Module1.ebw(view, false));

            form.Text = "Bus view";
            form.WindowState = FormWindowState.Maximized;
            form.Activate();
            Assert.Equal("Bus view", Module1.GetWindowTextA(frameWnd));
            Assert.Contains(Module1.StandInWindowOf(mdiClient->m_hWnd).Messages, m => m.msg == 0x222u && m.wParam == (uint)frameWnd);
            Assert.NotEqual(0, Module1.GetWindowLongA((HWND__*)frameWnd, -16) & 0x01000000);

            Module1.ebv(view);
            form.Text = "Renamed";
            Assert.Equal("Bus view", Module1.GetWindowTextA(frameWnd));
            Assert.False(Module1.ebw(view, true));

            // The frame closes: the form goes back to being a top-level window.
            form.TopLevel = false;
            Assert.Equal(1, Module1.ebe((CnetvFormFrame*)frame));
            Assert.True(form.TopLevel);
            Assert.True(form.ShowInTaskbar);
            CellMapper.RemoveAssociation((CafcCell*)((byte*)frame + 336));
        }
    }

    [Fact]
    public void SystemWindowControlsArePlacedInTheirPlugInDialogs()
    {
        SourceWithControl source = new SourceWithControl();
        WindowWithControl window = new WindowWithControl();
        DataSourcePlugIn sourceProxy = new DataSourcePlugIn(source);
        DataWindowPlugIn windowProxy = new DataWindowPlugIn(window);
        byte* sourceDlg = (byte*)Module1.@new(144u), windowDlg = (byte*)Module1.@new(144u), emptyDlg = (byte*)Module1.@new(144u);
        int sourceWnd = Module1.CWnd_GetSafeHandle((CWnd*)sourceDlg), windowWnd = Module1.CWnd_GetSafeHandle((CWnd*)windowDlg);
        *(int*)(sourceDlg + 136) = (int)sourceProxy.GetPlugInProxyCell();
        *(int*)(windowDlg + 140) = (int)windowProxy.GetPlugInProxyCell();
        *(int*)(emptyDlg + 136) = (int)windowProxy.GetPlugInProxyCell();
        try
        {
            Assert.Equal(1, Module1.CcfDataSourceTriggerPlugInDlgInitDlg((CnetvDataSourcePlugInDlg*)sourceDlg));
            Assert.Equal(1, Module1.CcfDataWindowPlugInDlgInitDlg((CnetvDataWindowPlugInDlg*)windowDlg));
            Assert.Equal(1, Module1.CcfDataSourceTriggerPlugInDlgInitDlg((CnetvDataSourcePlugInDlg*)emptyDlg));

            Assert.Equal(sourceWnd, (int)Module1.GetParent((HWND__*)(int)source.Control.Handle));
            Assert.Equal(windowWnd, (int)Module1.GetParent((HWND__*)(int)window.Control.Handle));
            Assert.Contains(Module1.StandInWindowOf(sourceWnd).Messages, m => m.msg == 0x127u && m.wParam == 0x30003u);
            Assert.Empty(Module1.StandInWindowOf(Module1.CWnd_GetSafeHandle((CWnd*)emptyDlg)).Messages);
        }
        finally
        {
            sourceProxy.Dispose();
            windowProxy.Dispose();
            source.Control.Dispose();
            window.Control.Dispose();
        }
    }
}
