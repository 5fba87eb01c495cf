using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TLAApplication;

// J12: a plug-in correlates the samples of two LA acquisitions through TlaCorrelator.
[Collection("NetRoot")]
public unsafe class CorrelatorTests : IDisposable
{
    readonly List<IDisposable> m_owned = new List<IDisposable>();
    readonly TlaSystem m_system = new TlaSystem(null);
    readonly CsmSystemModel* m_hostSystem = Module1.NewSystemModel();
    readonly CsmSystemModel* m_previousSystem;

    public CorrelatorTests()
    {
        // The host's current system model, which holds the instruments the modules track.
        m_previousSystem = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_hostSystem;
    }

    LAModule NewLAModule(decimal[] timestamps, decimal timeOffset)
    {
        CcmInstrument* instrument = (CcmInstrument*)Module1.NativeNew<CjmInstrument>();
        Module1.CcmInstrument_SetSampleTimestamps(instrument, (int)DataSetValue.TimeBase, timestamps);
        Module1.CcmInstrument_SetTimeOffset(instrument, timeOffset);
        CsmInstrument* systemInstrument = Module1.NewCsmInstrument(instrument);
        Module1.CsmSystemModel_AddInstrument(m_hostSystem, systemInstrument);
        var module = new LAModule(m_system);
        module.AfcSystemModule(systemInstrument);
        m_owned.Add(module);
        return module;
    }

    public void Dispose()
    {
        foreach (IDisposable d in m_owned)
            d.Dispose();
        m_system.Dispose();
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_previousSystem;
    }

    static string Text(CorrelatorPoint p) { return p.Item + ":" + p.SampleNumber + "@" + p.Timestamp; }

    [Fact]
    public void TwoAcquisitionsAreMergedInTimeOrderWithTheirOffsets()
    {
        LAModule a = NewLAModule(new[] { 0m, 10m, 20m, 30m }, 0m);
        LAModule b = NewLAModule(new[] { 5m, 10m, 25m }, 2m);
        var correlator = new TlaCorrelator();
        m_owned.Add(correlator);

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
        LAModule a = NewLAModule(new[] { 0m, 10m }, 0m);
        LAModule b = NewLAModule(new[] { 5m }, 0m);
        var correlator = new TlaCorrelator();
        m_owned.Add(correlator);
        correlator.AddItem(a, DataSetValue.TimeBase, null);
        correlator.AddItem(b, DataSetValue.TimeBase, null);
        Assert.Equal("1:0@5", Text(correlator.AtOrAfterTime(1m)));

        using (var changed = new ManualResetEventSlim())
        {
            correlator.SequencingChanged += (s, e) => changed.Set();
            Module1.CcmInstrument_SetTimeOffset(b.GetCommonInstrument(), 20m);
            Assert.True(changed.Wait(5000), "SequencingChanged was not raised");
        }
        Assert.Equal("0:1@10", Text(correlator.AtOrAfterTime(1m)));
        Assert.Equal("1:0@25", Text(correlator.EndPoint()));

        // A disposed correlator no longer answers, and a later offset change does not reach it.
        correlator.Dispose();
        Assert.Equal(0, correlator.NumberOfPoints());
        Assert.Equal(-1, correlator.BeginPoint().Item);
        Module1.CcmInstrument_SetTimeOffset(b.GetCommonInstrument(), 0m);
    }
}
