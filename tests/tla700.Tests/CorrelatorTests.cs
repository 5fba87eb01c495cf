using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J12: a plug-in takes a correlator from the system it is handed and correlates the samples of
// two LA acquisitions of the host.
[Collection("NetRoot")]
public unsafe class CorrelatorTests : IDisposable
{
    readonly InProcessHost m_host = new InProcessHost();
    CsmSystemModel* m_hostSystem => m_host.System;

    static ITlaSystem PlugInSystem => NetRoot.TlaPlugInSupportObject.System;

    /// <summary>The module of an LA instrument the host adds, with its acquired samples' times.</summary>
    IStandardDataSource AddLAModule(string name, decimal[] timestamps, decimal timeOffset)
    {
        CcmInstrument* instrument = (CcmInstrument*)ModuleJoinTests.NewLAInstrument(name, false);
        Module1.CcmInstrument_SetSampleTimestamps(instrument, (int)DataSetValue.TimeBase, timestamps);
        Module1.CcmInstrument_SetTimeOffset(instrument, timeOffset);
        ModuleJoinTests.AddInstrument(m_hostSystem, instrument, SmInstrument.smiLA, "LA-136");
        return (IStandardDataSource)PlugInSystem.DataSources.Single(s => s.UserName == name);
    }

    public void Dispose() => m_host.Dispose();

    static string Text(CorrelatorPoint p) { return p.Item + ":" + p.SampleNumber + "@" + p.Timestamp; }

    [Fact]
    public void TwoAcquisitionsAreMergedInTimeOrderWithTheirOffsets()
    {
        IStandardDataSource a = AddLAModule("A", new[] { 0m, 10m, 20m, 30m }, 0m);
        IStandardDataSource b = AddLAModule("B", new[] { 5m, 10m, 25m }, 2m);
        ICorrelator correlator = PlugInSystem.CreateCorrelator();

        Assert.Equal(-1, correlator.AddItem(null, DataSetValue.TimeBase, null));
        Assert.Equal(0, correlator.AddItem(a, DataSetValue.Live, null));
        Assert.Equal(1, correlator.AddItem(b, DataSetValue.TimeBase, null));
        // Any data set but Sample is the module's time base: the same entry again.
        Assert.Equal(1, correlator.AddItem(b, DataSetValue.PseudoLive, null));
        Assert.Equal(7, correlator.NumberOfPoints());

        var forward = new List<string>();
        for (CorrelatorPoint p = correlator.BeginPoint(); p.Item >= 0; p = correlator.NextSample(p.Item, p.SampleNumber))
            forward.Add(Text(p));
        Assert.Equal(new[] { "0:0@0", "1:0@7", "0:1@10", "1:1@12", "0:2@20", "1:2@27", "0:3@30" }, forward);

        var backward = new List<string>();
        for (CorrelatorPoint p = correlator.EndPoint(); p.Item >= 0; p = correlator.PriorSample(p.Item, p.SampleNumber))
            backward.Add(Text(p));
        forward.Reverse();
        Assert.Equal(forward, backward);

        Assert.Equal("1:1@12", Text(correlator.AtOrAfterTime(11m)));
        Assert.Equal("0:1@10", Text(correlator.AtOrBeforeTime(11m)));
        Assert.Equal("0:2@20", Text(correlator.AtOrAfterTime(20m)));
        Assert.Equal("1:2@27", Text(correlator.ItemAtOrAfterTime(1, 26m)));
        Assert.Equal("1:0@7", Text(correlator.ItemAtOrBeforeTime(1, 11m)));
        Assert.Equal("1:2@27", Text(correlator.ItemEndPoint(1)));
        Assert.Equal(-1, correlator.AtOrAfterTime(31m).Item);
        Assert.Equal(-1, correlator.ItemSample(2, 0).Item);
        Assert.Equal(-1, correlator.ItemNextSample(1, 2).Item);
    }

    [Fact]
    public void AHostTimeOffsetChangeResequencesAndDisposalUnhooks()
    {
        IStandardDataSource a = AddLAModule("A", new[] { 0m, 10m }, 0m);
        IStandardDataSource b = AddLAModule("B", new[] { 5m }, 0m);
        ICorrelator correlator = PlugInSystem.CreateCorrelator();
        correlator.AddItem(a, DataSetValue.TimeBase, null);
        var group = (IChannelGroup)b.GetChannelGroupingObject().Groups[0];
        correlator.AddItem(b, DataSetValue.TimeBase, group);
        Assert.Equal("1:0@5", Text(correlator.AtOrAfterTime(1m)));
        Assert.Equal("1:0@5", Text(correlator.NextSample(0, 0)));

        var changed = new SemaphoreSlim(0);
        correlator.SequencingChanged += (s, e) => changed.Release();
        Module1.CcmInstrument_SetTimeOffset(((LAModule)b).GetCommonInstrument(), 20m);
        Assert.True(changed.Wait(5000), "SequencingChanged was not raised");
        Assert.Equal("0:1@10", Text(correlator.AtOrAfterTime(1m)));
        Assert.Equal("1:0@25", Text(correlator.EndPoint()));
        // Stepping on from the point returned before the change goes by the new times.
        Assert.Equal(-1, correlator.NextSample(1, 0).Item);

        // The plug-in's own offset for B's group puts B's sample at A's last time: stepping
        // backwards from that time meets both.
        group.TimeOffset = -15m;
        Assert.True(changed.Wait(5000), "SequencingChanged was not raised");
        Assert.Equal("1:0@10", Text(correlator.AtOrBeforeTime(10m)));
        Assert.Equal("0:1@10", Text(correlator.PriorSample(1, 0)));

        // A disposed correlator no longer answers, and a later offset change does not reach it.
        ((IDisposable)correlator).Dispose();
        Assert.Equal(0, correlator.NumberOfPoints());
        Assert.Equal(-1, correlator.BeginPoint().Item);
        Module1.CcmInstrument_SetTimeOffset(((LAModule)b).GetCommonInstrument(), 0m);
    }
}
