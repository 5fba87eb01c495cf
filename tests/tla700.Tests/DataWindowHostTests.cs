using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

// J13: the host's own entries for data windows: a plug-in window's mark by the window's name,
// and drags over the waveform and listing views.
[Collection("NetRoot")]
public unsafe class DataWindowHostTests
{
    const string Source = @"
public class MarkedWindow : IDataWindowPlugIn, IDataWindow, IDataWindowMarkAccess
{
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => null;
    public string UserName { get => ""Bus view""; set { } }
    public IDataSource[] GetDataSources() => new IDataSource[0];
    public event EventHandler UserNameChanged { add { } remove { } }
    public bool IsValid => true;
    public event EventHandler ValidityChanged { add { } remove { } }
    public decimal MarkPosition(string markName) => markName == ""M1"" ? 1234m : 1e20m;
    public void MarkPosition(string markName, decimal position) { }
    public int NumberOfMarks => 2;
    public void AddMark(string markName) { }
    public void DeleteMark(string markName) { }
    public bool AllowMarkDelete(string markName) => false;
    public void MarkDescription(string markName, string description) { }
    public void MarkColor(string markName, System.Drawing.Color color) { }
    public event EventHandler NumberOfMarksChanged { add { } remove { } }
}";

    static int Mark(string window, string mark)
    {
        long position = -1;
        int found = Module1.daw(Module1.NativeString(window), Module1.NativeString(mark), &position);
        Assert.Equal(found == 1 ? 1234L : 0L, position);
        return found;
    }

    [Fact]
    public void TheHostReadsAPlugInWindowsMarkAndPassesOnlyItsOwnDragsToTheViews()
    {
        using (var host = new PlugInHost(Source))
        {
            host.Create("MarkedWindow");
            Assert.Equal(1, Mark("Bus view", "M1"));
            // No such window, or a mark beyond a 64-bit position: 0, and the position is 0.
            Assert.Equal(0, Mark("Other view", "M1"));
            Assert.Equal(0, Mark("Bus view", "Far"));

            // Each view takes the drags of its own clipboard format.
            const ushort format = 0xC123;
            var waveform = Module1.NewWaveformView(format);
            var listing = Module1.NewListingView(format);
            COleDataObject* ours = Module1.NativeNew<COleDataObject>();
            Module1.COleDataObject_AddFormat(ours, format);
            COleDataObject* foreign = Module1.NativeNew<COleDataObject>();
            Module1.COleDataObject_AddFormat(foreign, 0xC001);
            var at = new CPoint { x = 10, y = 20 };
            const uint copy = 1;

            Assert.Equal(0u, Module1.ejb(waveform, foreign, 0, at));
            Assert.Equal(copy, Module1.ejb(waveform, ours, 0, at));
            Assert.Equal(copy, Module1.ejc(waveform, ours, 0, at));
            Assert.Equal(1, Module1.ejd(waveform, ours, copy, at));
            // The drop ended the drag: the view follows no more moves.
            Assert.Equal(0u, Module1.ejc(waveform, ours, 0, at));

            Assert.Equal(0u, Module1.ejf(listing, foreign, 0, at));
            Assert.Equal(copy, Module1.ejf(listing, ours, 0, at));
            Module1.eji(listing);
            // Left the view: moves and the drop are refused.
            Assert.Equal(0u, Module1.ejg(listing, ours, 0, at));
            Assert.Equal(0, Module1.ejh(listing, ours, copy, at));
            Module1.ejb(waveform, ours, 0, at);
            Module1.eje(waveform);
            Assert.Equal(0, Module1.ejd(waveform, ours, copy, at));
        }
    }
}
