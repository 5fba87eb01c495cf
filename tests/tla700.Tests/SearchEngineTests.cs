/*
 * A single LA module is registered whose live and time-base data hold four samples at 0, 1, 2 and
 * 3 µs, and search engines created by the plug-in system search it. One test builds a timestamp
 * clause and a sample clause and searches forward and backward. The other test checks argument
 * validation, the order of module searches, refusal of duplicates and cleanup when the engine is
 * disposed. Each test class instance gets its own host, which Dispose tears down.
 */
using System;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA;

// J11: a plug-in searches an LA module's acquired data through a search engine that the system
// it is handed creates.
[Collection("NetRoot")]
public unsafe class SearchEngineTests : IDisposable
{
    // The bridge runs searches on the thread that started it (this one).
    readonly InProcessHost m_host = new InProcessHost();
    readonly IModule m_module;

    public SearchEngineTests()
    {
        // The instrument is created as a CjmInstrument and used through its CcmInstrument view.
        CcmInstrument* instrument = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        decimal[] samples = { 0m, 0.000001m, 0.000002m, 0.000003m };
        Module1.CcmInstrument_SetSampleTimestamps(instrument, (int)DataSetValue.Live, samples);
        Module1.CcmInstrument_SetSampleTimestamps(instrument, (int)DataSetValue.TimeBase, samples);
        ModuleJoinTests.AddInstrument(m_host.System, instrument, SmInstrument.smiLA, "LA-136");
        // Single fails the constructor unless exactly one data source is registered.
        m_module = (IModule)NetRoot.TlaPlugInSupportObject.System.DataSources.Single();
    }

    static ISearchEngine NewEngine(string name) => NetRoot.TlaPlugInSupportObject.System.CreateSearchEngine(name);

    public void Dispose() => m_host.Dispose();

    [Fact]
    public void ClausesOfAModuleSearchFindTheirSamplesBothWays()
    {
        ISearchEngine engine = NewEngine("Find");
        using ((IDisposable)engine)
        {
            IModuleSearch search = engine.CreateModuleSearch(m_module, SearchDataSet.Live);
            ISearchClause byTime = search.CreateSearchClause();
            // The window runs from 1.5 µs to 2.5 µs, so of the four samples it holds only the one
            // at 2 µs.
            byTime.CreateTimestampEvent((TimestampEventOperator)0, 0.0000015m, 0.0000025m, (OffsetTypes)0);
            ISearchClause bySample = search.CreateSearchClause();
            // Sample 3 is the sample stamped 3 µs.
            bySample.CreateSampleEvent(SampleEventOperator.SAMPLEOP_AUTO, 3m, (OffsetTypes)0);
            Assert.Equal(2, search.SearchClauses.Length);
            Assert.Single(byTime.SearchEvents);

            decimal found = -1m;
            // Forward from 0, the first match is 2 µs, from the time clause. Forward from 2.1 µs,
            // the match is 3 µs, which only the sample clause matches. A sample that meets either
            // clause is therefore found.
            Assert.True(engine.Search(true, 0m, ref found));
            Assert.Equal(0.000002m, found);
            Assert.True(engine.Search(true, 0.0000021m, ref found));
            Assert.Equal(0.000003m, found);
            // The search has run to the last sample, so progress reads 100.
            Assert.Equal(100, ((ModuleSearch)search).GetProgress());
            Assert.True(engine.Search(false, 0.0000029m, ref found));
            Assert.Equal(0.000002m, found);
            // Nothing before 1.5 µs matches; the found time is left alone.
            Assert.False(engine.Search(false, 0.000001m, ref found));
            Assert.Equal(0.000002m, found);
            // At most one sample looked at from 0: sample 0 does not match.
            Assert.False(engine.Search(true, 0m, 1, ref found));
        }
    }

    [Fact]
    public void ModuleSearchesAreCheckedKeptInOrderAndRemovedWithTheEngine()
    {
        ISearchEngine engine = NewEngine("Rules");
        CcmSearchEx* definition = ((SearchEngine)engine).GetAFCSearchDefinition();
        decimal found = 0m;
        // An engine that has no module searches finds nothing.
        Assert.False(engine.Search(true, 0m, ref found));

        Assert.Throws<ArgumentNullException>(() => engine.CreateModuleSearch(null, SearchDataSet.Live));
        Assert.Throws<ArgumentException>(() => engine.CreateModuleSearch(m_module, (SearchDataSet)7));
        IModuleSearch live = engine.CreateModuleSearch(m_module, SearchDataSet.Live);
        // The list below puts pseudo before live, even though live was created first.
        IModuleSearch pseudo = engine.CreateModuleSearch(0, m_module, SearchDataSet.PseudoLive);
        Assert.Equal(new[] { pseudo, live }, engine.ModuleSearches);
        Assert.Equal(2, definition->m_nModuleSearches);
        // The same module, data set and filter once more is refused.
        Assert.Throws<ArgumentException>(() => engine.CreateModuleSearch(m_module, SearchDataSet.Live));
        // A pseudo-live search with filter 1 is refused as well, and the native count stays at 2.
        Assert.Throws<ArgumentException>(() => engine.CreateModuleSearch(1, m_module, SearchDataSet.PseudoLive));
        Assert.Equal(2, definition->m_nModuleSearches);
        // The list handed out is a copy.
        engine.ModuleSearches[0] = null;
        Assert.Same(pseudo, engine.ModuleSearches[0]);

        // An empty clause holds nowhere.
        live.CreateSearchClause();
        Assert.False(engine.Search(true, 0m, ref found));

        ((IDisposable)engine).Dispose();
        Assert.Equal(0, definition->m_nModuleSearches);
        Assert.True(((ModuleSearch)live).IsGarbage);
    }
}
