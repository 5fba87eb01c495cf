/*
 * Checks that the host turns a state search into sample definitions on a serial module's search
 * hardware and walks the hardware's reports to find a match. The constructor builds a support
 * package from PackageSource into a fresh temporary folder and points the plug-in manager at it.
 * It then creates setup objects for the firmware identity the package declares and casts the
 * result to Hardware. Hardware records what the host asks of it and answers searches from its
 * Matches table, one list of sample positions per sample-definition index. The tests build
 * searches with Event, E and StateSearch, start them with Search and read the results through
 * SearchWait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;

// J10: the host searches the hardware of a serial module whose setup the installed support
// package made.
[Collection("NetRoot")]
public unsafe class HWSearchTests : IDisposable
{
    /// <summary>
    /// One group of a sample definition, holding the two pattern bytes the host fills in.
    /// </summary>
    class HWGroup : IHWSearchGroup
    {
        public string Name;
        public IChannelGroup Group => null;
        public byte[] Content { get; } = new byte[2];
        public byte[] Mask { get; } = new byte[2];
    }

    class SampleDef : IHWSampleDef
    {
        public bool NOT { get; set; }
        public List<IHWSearchGroup> SearchGroups { get; } = new List<IHWSearchGroup>();
        /// <summary>
        /// Returning null for "Missing" acts as hardware that lacks the group, and the host then
        /// refuses the search.
        /// </summary>
        public IHWSearchGroup CreateSearchGroup(string name) => name == "Missing" ? null : new HWGroup { Name = name };
    }

    // A serial module's search hardware: matches per sample definition, at most Kept of them
    // reported per search.
    public class Hardware : IHWSetup, ISearchEngineProvider, IHWSampleSearchEngine, IHWSampleSearch
    {
        /// <summary>
        /// Matches lists sample positions per index into SampleDefs, and an index with no entry
        /// reports nothing. Kept caps how many positions one search reports, AcqEnd is where the
        /// acquisition stops, and Starts logs every start sample the host asks for.
        /// </summary>
        public Dictionary<int, long[]> Matches = new Dictionary<int, long[]>();
        public int Kept = 100;
        public long AcqEnd = 1000;
        public List<long> Starts = new List<long>();
        public List<IHWSampleDef> SampleDefs { get; } = new List<IHWSampleDef>();
        public int MaxNumSampleDefs => 4;
        public IHWSampleDef CreateSampleDef() => new SampleDef();
        /// <summary>
        /// Clearing here leaves only the latest search's definitions, so each assertion sees those
        /// alone.
        /// </summary>
        public IHWSampleSearch CreateSampleSearch() { SampleDefs.Clear(); return this; }
        public IDataSourceSearchEngine[] SearchEngines => new IDataSourceSearchEngine[] { this };
        public SampleSearchEventArgs Search(long start, bool forward, long num)
        {
            Starts.Add(start);
            // A null answer at or past AcqEnd is what the host turns into SearchFailAcqEnded.
            if (start >= AcqEnd) return null;
            // Forward covers [start, start + num) and backward (start - num, start]: from 10 with
            // num 100 the window is 10 to 109.
            long end = forward ? start + num : start - num;
            return new SampleSearchEventArgs(SampleDefs.Select((d, i) =>
            {
                long[] all = (Matches.TryGetValue(i, out long[] m) ? m : new long[0])
                    .Where(s => forward ? s >= start && s < end : s <= start && s > end).ToArray();
                // The result carries at most Kept positions but the full count, so the host can
                // tell that more matches were left out.
                return new SampleSearchEventArgs.Result(d, all.Take(Kept).ToArray(), all.Length);
            }).ToArray());
        }
        public bool IsValid => true;
        public bool IsGarbage => false;
        public event EventHandler ValidityChanged { add { } remove { } }
        public event EventHandler Defaulted { add { } remove { } }
        public void Default() { }
        public event EventHandler TimebasesChanged { add { } remove { } }
        public event SignalSetupHandler SignalChanged { add { } remove { } }
        public event EventHandler ArmTargetChanged { add { } remove { } }
        public IHWLink[] Links => null;
        public string BaseDirectory => null;
        public IHWTimebase[] Timebases => null;
        public IDataSource ArmTarget => null;
        public void ClearSignalIn(InternalSignals s) { }
        public void ClearSignalOut(InternalSignals s) { }
        public bool UsesSignalIn(InternalSignals s) => false;
        public bool UsesSignalOut(InternalSignals s) => false;
    }

    // The support package: its setup is the search hardware above.
    const string PackageSource = @"
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.Serial;
[FirmwareIdentity(""FW-SEARCH"")]
public class SearchSetup : HWSearchTests.Hardware { public SearchSetup(IHWAccess access, bool noGroup) { } }
public class SearchConfig : IModuleConfigPlugIn {
  public Form SetupWindow { get { return null; } }
  public Form TriggerWindow { get { return null; } }
  public IDataSource DataSource { get { return null; } }
  public bool InitializeDataSource(IDataSource source) { return true; }
  public bool ActivateSetupPage(string page) { return false; }
  public void Dispose() { }
}";

    /// <summary>
    /// A fresh folder per test instance, deleted in Dispose with everything built into it.
    /// </summary>
    readonly string m_folder = Path.Combine(Path.GetTempPath(), "tla700-hwsearch-" + Guid.NewGuid().ToString("N"));
    readonly InProcessHost m_host;
    readonly CnetmHWSetup* m_native;
    readonly Hardware m_hw;

    public HWSearchTests()
    {
        Directory.CreateDirectory(m_folder);
        PlugInManagerJobTests.Build(m_folder, PackageSource);
        m_host = new InProcessHost();
        NetRoot.PlugInManagerObject.PlugInDirectory = m_folder;
        // The firmware identity given here is the one SearchSetup carries in PackageSource; the
        // cast on the next line holds only if the created setup is that class.
        m_native = Module1.CreateHWSetupObjects(Module1.NativeString("FW-SEARCH"), null, Module1.NewCcymConfig("Serial 1", new[] { 34 }));
        m_hw = (Hardware)Module1.epq(m_native);
    }

    public void Dispose()
    {
        // The host is disposed before its plug-in folder is deleted.
        m_host.Dispose();
        Directory.Delete(m_folder, true);
    }

    /// <summary>
    /// Passes and Fails are the event criteria; Or and And are the option that joins an event to
    /// the ones before it.
    /// </summary>
    const int Passes = (int)SearchCondition.Passes, Fails = (int)SearchCondition.Fails, Or = 0, And = 1;

    /// <summary>
    /// A null group gives an event with no group values, which the last test shows matches every
    /// sample.
    /// </summary>
    static CcmFSEventProperties* Event(int criteria, int option, string group, string value) =>
        Module1.NewCcmFSEventProperties(criteria, option, group == null ? new KeyValuePair<string, string>[0]
            : new[] { new KeyValuePair<string, string>(group, value) });

    /// <summary>
    /// Events come in as IntPtr and are cast back to pointers, then placed in one clause whose
    /// first two arguments are 0; the last test shows that a 1 in the second makes the clause
    /// local, which is refused.
    /// </summary>
    static CcmModuleSearch* StateSearch(params IntPtr[] events)
    {
        var list = new CcmFSEventProperties*[events.Length];
        for (int i = 0; i < events.Length; i++) list[i] = (CcmFSEventProperties*)events[i];
        return Module1.NewCcmModuleSearch(new[] { Module1.NewCcmSearchClause2(0, 0, list) });
    }

    static IntPtr E(int criteria, int option, string group, string value) => (IntPtr)Event(criteria, option, group, value);

    [Fact]
    public void HostSearchesTheModuleHardwareForAPattern()
    {
        // Arguments 1 and 100 pick a forward search in blocks of 100 samples, and the return of 1
        // means the search was accepted.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Passes, Or, "Addr", "1x0")), 1, 100));
        var def = (SampleDef)Assert.Single(m_hw.SampleDefs);
        Assert.False(def.NOT);
        var group = (HWGroup)Assert.Single(def.SearchGroups);
        Assert.Equal("Addr", group.Name);
        // "1x0" gives content 4 (binary 100) and mask 5 (binary 101): the x bit is masked out, and
        // the value sits in the last of the two bytes.
        Assert.Equal(new byte[] { 0, 4 }, group.Content);
        Assert.Equal(new byte[] { 0, 5 }, group.Mask);

        m_hw.Matches[0] = new long[] { 5, 120, 130 };
        long sample = 10;
        // No match in [10, 110): the host goes on from the next block.
        Assert.Equal(SearchStatus.NoMoreData, Module1.SearchWait(m_native, &sample));
        Assert.Equal(110, sample);
        // From 110 the window [110, 210) holds 120 and 130, and the nearer one, 120, is the
        // answer.
        Assert.Equal(SearchStatus.SearchSuccess, Module1.SearchWait(m_native, &sample));
        Assert.Equal(120, sample);
        // 2000 is past AcqEnd of 1000, so the hardware answers null.
        sample = 2000;
        Assert.Equal(SearchStatus.SearchFailAcqEnded, Module1.SearchWait(m_native, &sample));

        // Backward from 100: the nearest earlier match.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Passes, Or, "Addr", "1x0")), 0, 100));
        // Searching backward from 100, the window (0, 100] holds 50 and 5; 50 is the nearer.
        m_hw.Matches[0] = new long[] { 50, 5 };
        sample = 100;
        Module1.SearchWait(m_native, &sample);
        Assert.Equal(50, sample);
    }

    [Fact]
    public void SearchTreeRules()
    {
        // A passes B and not C: A and B share one definition, C gets an inverted one.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Passes, Or, "A", "1"), E(Passes, And, "B", "0"), E(Fails, And, "C", "1")), 1, 100));
        Assert.Equal(2, m_hw.SampleDefs.Count);
        var both = (SampleDef)m_hw.SampleDefs.Single(d => !d.NOT);
        // OrderBy because the order in which the host adds the groups is not part of what is
        // checked.
        Assert.Equal(new[] { "A", "B" }, both.SearchGroups.Cast<HWGroup>().Select(g => g.Name).OrderBy(n => n));
        Assert.Single(m_hw.SampleDefs.Single(d => d.NOT).SearchGroups);
        int iBoth = m_hw.SampleDefs.IndexOf(both);
        m_hw.Matches[iBoth] = new long[] { 3, 8, 12 };
        m_hw.Matches[1 - iBoth] = new long[] { 5, 12 };
        long sample = 0;
        // The host takes the first sample both definitions report: 3 and 8 appear only in the
        // first list, 5 only in the second, and 12 in both.
        Module1.SearchWait(m_native, &sample);
        Assert.Equal(12, sample);

        // Not A or not B share one inverted definition.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Fails, Or, "A", "1"), E(Fails, Or, "B", "1")), 1, 100));
        // By De Morgan, not A or not B equals not (A and B), so one inverted definition holds both
        // groups.
        Assert.True(((SampleDef)Assert.Single(m_hw.SampleDefs)).NOT);
        Assert.Equal(2, m_hw.SampleDefs[0].SearchGroups.Count);

        // A and not B on a hardware that reports one match per definition: the search goes on
        // past what was reported until both meet.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Passes, Or, "A", "1"), E(Fails, And, "B", "1")), 1, 100));
        int iA = m_hw.SampleDefs.FindIndex(d => !d.NOT);
        m_hw.Matches.Clear();
        m_hw.Matches[iA] = new long[] { 20, 30, 50 };
        m_hw.Matches[1 - iA] = new long[] { 50 };
        m_hw.Kept = 1;
        m_hw.Starts.Clear();
        sample = 10;
        Module1.SearchWait(m_native, &sample);
        Assert.Equal(50, sample);
        // With Kept 1, the search from 10 reports only 20 and 50. The host restarts one past the
        // earlier report, at 21, and gets 30 and 50. From 31 both definitions report 50, which is
        // the match.
        Assert.Equal(new long[] { 10, 21, 31 }, m_hw.Starts);
        m_hw.Kept = 100;

        // An event with no group values matches every sample; with "fails" none, and a
        // search with nothing left to look for is refused.
        Assert.Equal(1, Module1.Search(m_native, StateSearch(E(Passes, Or, null, null), E(Passes, And, "A", "1")), 1, 100));
        // The always-true event drops out, leaving one definition for A.
        Assert.Single(m_hw.SampleDefs);
        // A failing event with no group values can never match, so the whole And can never hold
        // and Search returns 0.
        Assert.Equal(0, Module1.Search(m_native, StateSearch(E(Fails, Or, null, null), E(Passes, And, "A", "1")), 1, 100));
        // Groups the hardware lacks, local clauses only, or two state clauses: no search.
        Assert.Equal(0, Module1.Search(m_native, StateSearch(E(Passes, Or, "Missing", "1")), 1, 100));
        Assert.Equal(0, Module1.Search(m_native, Module1.NewCcmModuleSearch(new[] {
            Module1.NewCcmSearchClause2(0, 1, new[] { Event(Passes, Or, "A", "1") }) }), 1, 100));
        Assert.Equal(0, Module1.Search(m_native, Module1.NewCcmModuleSearch(new[] {
            Module1.NewCcmSearchClause2(0, 0, new[] { Event(Passes, Or, "A", "1") }),
            Module1.NewCcmSearchClause2(0, 0, new[] { Event(Passes, Or, "B", "1") }) }), 1, 100));
        // A setup let go no longer searches.
        Module1.DeleteAllSerialObjects();
        long s = 0;
        // After DeleteAllSerialObjects the same m_native refuses to start a search, and SearchWait
        // then reports SearchFail.
        Assert.Equal(0, Module1.Search(m_native, StateSearch(E(Passes, Or, "A", "1")), 1, 100));
        Assert.Equal(SearchStatus.SearchFail, Module1.SearchWait(m_native, &s));
    }
}
