/*
 * Checks that the host's native plug-in dialogs adopt the WinForms control a plug-in exposes as
 * SystemWindowControl. PlugInHost builds the Source classes and Create makes instances of them.
 * PlugInHost.Cell gives the native plug-in that each dialog is opened for.
 */
using Xunit;

[Collection("NetRoot")]
public unsafe class PlugInFrameTests
{
    /// <summary>
    /// Src and Win each expose a UserControl field that the test reaches through dynamic; Trig has
    /// no SystemWindowControl.
    /// </summary>
    const string Source = @"
public class Src : IDataSourcePlugIn
{
    public UserControl Control = new UserControl();
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => Control;
    public string UserName { get => ""src""; set { } }
    public string FilePath => """";
    public string FileName => """";
    public bool IsReference => false;
    public bool IsReadOnlySetup => false;
    public bool IsDataAvailable => false;
    public event EventHandler UserNameChanged { add { } remove { } }
}
public class Win : IDataWindowPlugIn
{
    public UserControl Control = new UserControl();
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => Control;
    public string UserName { get => ""win""; set { } }
    public IDataSource[] GetDataSources() => new IDataSource[0];
    public event EventHandler UserNameChanged { add { } remove { } }
    public bool IsValid => true;
    public event EventHandler ValidityChanged { add { } remove { } }
}
public class Trig : IPlugIn, ITriggerPlugIn
{
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public bool CreateTriggerProgram(IDragDropTriggerProgram program) => false;
}";

    [Fact]
    public void SystemWindowControlsArePlacedInTheirPlugInDialogs()
    {
        using (var host = new PlugInHost(Source))
        {
            dynamic source = host.Create("Src"), window = host.Create("Win");
            // Casting to object makes the Cell call bind at compile time; with a dynamic argument
            // it would be bound at run time and could not feed the pointer cast.
            int sourceWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataSourcePlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)source)));
            int windowWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataWindowPlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)window)));
            // A trigger plug-in shares the source dialog, but has no control to place there.
            int triggerWnd = Module1.CWnd_GetSafeHandle((CWnd*)Module1.CnetvDataSourcePlugInDlg_Open((CnetmPlugIn*)PlugInHost.Cell((object)host.Create("Trig"))));

            // Each control's parent window must be its own dialog's window, compared as int
            // handles.
            Assert.Equal(sourceWnd, (int)Module1.GetParent((HWND__*)(int)source.Control.Handle));
            Assert.Equal(windowWnd, (int)Module1.GetParent((HWND__*)(int)window.Control.Handle));
            // The source dialog must have been sent a message with exactly these msg and wParam
            // values. The trigger dialog, having nothing to place, must have received none.
            Assert.Contains(Module1.StandInWindowOf(sourceWnd).Messages, m => m.msg == 0x127u && m.wParam == 0x30003u);
            Assert.Empty(Module1.StandInWindowOf(triggerWnd).Messages);
            // The controls are disposed inside the using block, before the host itself.
            source.Control.Dispose();
            window.Control.Dispose();
        }
    }
}
