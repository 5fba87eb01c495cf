using Xunit;

[Collection("NetRoot")]
public unsafe class PlugInFrameTests
{
    const string Source = @"
public class Src : IDataSourcePlugIn
{
    public UserControl Control = new UserControl();
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public UserControl SystemWindowControl { get { return Control; } }
    public string UserName { get { return ""src""; } set { } }
    public string FilePath { get { return """"; } }
    public string FileName { get { return """"; } }
    public bool IsReference { get { return false; } }
    public bool IsReadOnlySetup { get { return false; } }
    public bool IsDataAvailable { get { return false; } }
    public event EventHandler UserNameChanged { add { } remove { } }
}
public class Win : IDataWindowPlugIn
{
    public UserControl Control = new UserControl();
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public UserControl SystemWindowControl { get { return Control; } }
    public string UserName { get { return ""win""; } set { } }
    public IDataSource[] GetDataSources() { return new IDataSource[0]; }
    public event EventHandler UserNameChanged { add { } remove { } }
    public bool IsValid { get { return true; } }
    public event EventHandler ValidityChanged { add { } remove { } }
}
public class Trig : IPlugIn, ITriggerPlugIn
{
    public Form PrimaryForm { get { return null; } }
    public bool Initialize(ITlaPlugInSupport support, bool userInit) { return true; }
    public bool CreateTriggerProgram(IDragDropTriggerProgram program) { return false; }
}";

    [Fact]
    public void SystemWindowControlsArePlacedInTheirPlugInDialogs()
    {
        using (var host = new PlugInHost(Source))
        {
            dynamic source = host.Create("Src"), window = host.Create("Win");
            int sourceWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataSourcePlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)source)));
            int windowWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataWindowPlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)window)));
            // A trigger plug-in shares the source dialog, but has no control to place there.
            int triggerWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataSourcePlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)host.Create("Trig"))));

            Assert.Equal(sourceWnd, (int)Module1.GetParent((HWND__*)(int)source.Control.Handle));
            Assert.Equal(windowWnd, (int)Module1.GetParent((HWND__*)(int)window.Control.Handle));
            Assert.Contains(Module1.StandInWindowOf(sourceWnd).Messages, m => m.msg == 0x127u && m.wParam == 0x30003u);
            Assert.Empty(Module1.StandInWindowOf(triggerWnd).Messages);
            source.Control.Dispose();
            window.Control.Dispose();
        }
    }
}
