using System;
using System.Windows.Forms;
using Xunit;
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
