using System;
using System.Linq;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J11: a plug-in searches the host's LA acquisition for a group value and for a channel level.
[Collection("NetRoot")]
public unsafe class PatternSearchTests : IDisposable
{
    readonly InProcessHost m_host = new InProcessHost();
    CsmSystemModel* m_hostSystem => m_host.System;

    public void Dispose() => m_host.Dispose();

    /// <summary>Runs a search of one clause, as defined, over the module's live data.</summary>
    static bool Find(IModule module, Action<ISearchClause> define, bool forward, decimal from, ref decimal found)
    {
        ISearchEngine engine = NetRoot.TlaPlugInSupportObject.System.CreateSearchEngine("Pattern");
        using ((IDisposable)engine)
        {
            define(engine.CreateModuleSearch(module, SearchDataSet.Live).CreateSearchClause());
            return engine.Search(forward, from, ref found);
        }
    }

    [Fact]
    public void GroupValueAndChannelLevelEventsFindTheirSamplesBothWays()
    {
        // Addr (bit 0 A0, bit 1 A1) reads 0, 1, 3, 1, 0; it never reads 2.
        CjmInstrument* la = ModuleJoinTests.NewLAInstrument("LA 1", false);
        var instrument = (CcmInstrument*)la;
        Module1.CcmInstrument_SetSampleTimestamps(instrument, (int)DataSetValue.Live, new[] { 0m, 1m, 2m, 3m, 4m });
        Module1.CcmInstrument_SetChannelSamples(instrument, (int)DataSetValue.Live, Module1.LAInstrument_GetChannel(la, 0), new byte[] { 0, 1, 1, 1, 0 });
        Module1.CcmInstrument_SetChannelSamples(instrument, (int)DataSetValue.Live, Module1.LAInstrument_GetChannel(la, 1), new byte[] { 0, 0, 1, 0, 0 });
        ModuleJoinTests.AddInstrument(m_hostSystem, instrument, SmInstrument.smiLA, "LA-136");
        var module = (IModule)NetRoot.TlaPlugInSupportObject.System.DataSources.Single();
        IChannelGrouping grouping = ((IStandardDataSource)module).GetChannelGroupingObject();
        var addr = (IChannelGroup)grouping.Groups[0];
        Action<ISearchClause> addrIs1 = c => c.CreateGroupEvent(addr, (GroupEventOperator)0, "1", GroupRadix.Hex);

        decimal found = -1m;
        Assert.True(Find(module, addrIs1, true, 0.5m, ref found));
        Assert.Equal(1m, found);
        Assert.True(Find(module, addrIs1, true, 1.5m, ref found));
        Assert.Equal(3m, found);
        Assert.True(Find(module, addrIs1, false, 2.5m, ref found));
        Assert.Equal(1m, found);
        Assert.False(Find(module, addrIs1, false, 0.5m, ref found));

        // A1 high, then A0 low, from the start.
        Assert.True(Find(module, c => c.CreateChannelEvent((IChannelBit)grouping.Bits[1], (ChannelEventOperator)1), true, -1m, ref found));
        Assert.Equal(2m, found);
        Assert.True(Find(module, c => c.CreateChannelEvent((IChannelBit)grouping.Bits[0], (ChannelEventOperator)0), true, 0.5m, ref found));
        Assert.Equal(4m, found);

        // A value the group never reads is found nowhere; the found time is left alone.
        Assert.False(Find(module, c => c.CreateGroupEvent(addr, (GroupEventOperator)0, "2", GroupRadix.Hex), true, -1m, ref found));
        Assert.Equal(4m, found);

        // A radix a search does not take is refused before it reaches the clause.
        Assert.True(Find(module, c =>
        {
            Assert.Throws<ArgumentException>(() => c.CreateGroupEvent(addr, (GroupEventOperator)0, "1", GroupRadix.SRecord));
            addrIs1(c);
        }, true, 0.5m, ref found));
        Assert.Equal(1m, found);
    }
}
