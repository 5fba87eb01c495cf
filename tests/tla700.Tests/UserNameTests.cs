/*
 * Checks how names are kept unique among data windows and among data sources, comparing names
 * without regard to case. A clash is settled by giving the window or source that has just been
 * named or renamed the next free " (n)" suffix, whether it belongs to the host or to a plug-in.
 * Window names and source names are checked separately. The plug-in source text is compiled into a
 * window and a source whose name setter raises the change event.
 */
using Xunit;
using Zalrotor.LogicAnalyzer.TpiNet;

[Collection("NetRoot")]
public unsafe class UserNameTests
{
    /// <summary>A plug-in window and a plug-in data source whose names the user edits.</summary>
    const string Source = @"
public abstract class Named
{
    protected string m_name;
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public UserControl SystemWindowControl => null;
    public string UserName { get => m_name; set { m_name = value; UserNameChanged?.Invoke(this, EventArgs.Empty); } }
    public event EventHandler UserNameChanged;
}
public class NamedWindow : Named, IDataWindowPlugIn
{
    public NamedWindow() { m_name = ""listing 1""; }
    public IDataSource[] GetDataSources() => new IDataSource[0];
    public bool IsValid => true;
    public event EventHandler ValidityChanged { add { } remove { } }
}
public class NamedSource : Named, IDataSourcePlugIn
{
    public NamedSource() { m_name = ""Probe""; }
    public string FilePath => """";
    public string FileName => """";
    public bool IsReference => false;
    public bool IsReadOnlySetup => false;
    public bool IsDataAvailable => false;
}";

    /// <summary>
    /// Reads a data window's user name from the host.
    /// </summary>
    static string Name(CsmDataView* view) => Module1.CsmDataView_GetUserName(view);

    /// <summary>
    /// Reads the host's name list in window order.
    /// </summary>
    static string[] NameList()
    {
        CStringArray* list = Module1.dvu()->m_pNameList;
        var names = new string[list->count];
        for (int i = 0; i < names.Length; i++)
            names[i] = new string(list->get(i)->Data());
        return names;
    }

    [Fact]
    public void HostWindowsWithTheSameNameInAnyCaseAreNumbered()
    {
        using (var host = new InProcessHost("Listing 1", "Waveform 1"))
        {
            Assert.True(Module1.dvu() != null);

            // A new window named as an old one is the one renamed.
            CsmDataView* added = host.AddView("LISTING 1");
            // The new name matches the old one apart from case, so the newcomer gets the suffix
            // and the old window keeps its name.
            Assert.Equal("LISTING 1 (2)", Name(added));
            Assert.Equal("Listing 1", Name(host.View(0)));

            // A rename onto a used name renames the window just renamed, to the next free number.
            CsmDataView* third = host.AddView("Bus");
            Module1.CafcCell_SetString((CafcCell*)third, "listing 1 (2)");
            // The name "listing 1 (2)" is taken by "LISTING 1 (2)", so " (2)" is added after the
            // whole name.
            Assert.Equal("listing 1 (2) (2)", Name(third));
            Module1.CafcCell_SetString((CafcCell*)host.View(1), "listing 1");
            // Both "listing 1" and "listing 1 (2)" are taken, so the renamed window gets 3.
            Assert.Equal("listing 1 (3)", Name(host.View(1)));
            Assert.Equal("LISTING 1 (2)", Name(added));
            Assert.Equal(new[] { "Listing 1", "listing 1 (3)", "LISTING 1 (2)", "listing 1 (2) (2)" }, NameList());
        }
    }

    [Fact]
    public void PlugInWindowsAndSourcesAreNumberedAgainstTheHostsOwn()
    {
        using (var host = new PlugInHost(Source))
        {
            // A native window and a native source are added to the current system model before any
            // plug-in exists.
            CsmSystemModel* system = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
            CsmDataView* listing = Module1.NewDataView("Listing 1");
            Module1.CafcArrayCell_Add(Module1.CsmSystemModel_DataWindowArray(system), listing);
            CafcCell* nativeSource = Module1.NewCell(0);
            Module1.CafcCell_SetString(nativeSource, "LA 1");
            Module1.CafcArrayCell_Add(Module1.CsmSystemModel_DataSourceArray(system), nativeSource);

            dynamic window = host.Create("NamedWindow");
            // The plug-in window starts as "listing 1", which the host's window already uses.
            Assert.Equal("listing 1 (2)", window.UserName);
            Assert.Equal("Listing 1", Name(listing));

            dynamic source = host.Create("NamedSource");
            // "Probe" clashes with nothing and is kept.
            Assert.Equal("Probe", source.UserName);
            source.UserName = "la 1";
            // A rename by the plug-in that clashes with the native source's name is numbered, and
            // the native source keeps its name.
            Assert.Equal("la 1 (2)", source.UserName);
            Assert.Equal("LA 1", Module1.CafcCell_GetString(nativeSource));

            // A window name may equal a source name: they are kept apart.
            window.UserName = "LA 1";
            Assert.Equal("LA 1", window.UserName);

            // The host renaming its own window onto the plug-in's renames the host's.
            Module1.CafcCell_SetString((CafcCell*)listing, "la 1");
            // This time the host's window is the one just renamed, so it is the one that takes the
            // suffix.
            Assert.Equal("la 1 (2)", Name(listing));
            Assert.Equal("LA 1", window.UserName);
        }
    }
}
