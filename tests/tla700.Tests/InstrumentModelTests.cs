/*
 * Checks the LA module that the plug-in system builds for an instrument the host adds: its
 * channels and groups, memory depth, trigger, record access and filters, plus the system's run
 * control. Each test owns an InProcessHost, whose system model receives instruments through
 * NewModule. NewModule returns the newest data source as the module. Changes made through the
 * plug-in are checked on the native instrument, and native changes on the plug-in side, with each
 * event awaited for up to ten seconds. A read-only instrument makes the plug-in objects refuse
 * changes, and one the system lets go of turns them garbage.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J14: a plug-in reaches the channels, memory depth, trigger, records and filters of the LA module
// the system makes for the host's instrument, and the system's run control.
[Collection("NetRoot")]
public unsafe class InstrumentModelTests : IDisposable
{
    readonly InProcessHost m_host = new InProcessHost();
    /// <summary>
    /// A property, so it always reads the host's current system rather than one captured at
    /// construction.
    /// </summary>
    CsmSystemModel* m_system => m_host.System;

    public void Dispose() => m_host.Dispose();

    static CjmInstrument* NewInstrument(bool readOnly) => ModuleJoinTests.NewLAInstrument("LA 1", readOnly);

    /// <summary>The module the system makes for the LA instrument the host adds.</summary>
    LAModule NewModule(CjmInstrument* inst)
    {
        ModuleJoinTests.AddInstrument(m_system, (CcmInstrument*)inst, SmInstrument.smiLA, "LA-136");
        // Last relies on the new module being appended after any data source already there.
        return (LAModule)NetRoot.TlaPlugInSupportObject.System.DataSources.Last();
    }

    [Fact]
    public void PlugInRenamesAGroupAndInvertsOneOfItsBits()
    {
        CjmInstrument* inst = NewInstrument(false);
        IChannelGrouping grouping = ((IStandardDataSource)NewModule(inst)).GetChannelGroupingObject();
        Assert.Equal(2, grouping.Bits.Count);
        var group = (ChannelGroup)grouping.Groups[0];
        Assert.Equal("Addr", ((IChannelGroup)group).Name);
        // Addr spans both channels, so valid BitOfGroup indices are 0 and 1, and 2 throws further
        // down.
        Assert.Equal(2, group.NumberOfBits);

        var named = new ManualResetEventSlim();
        var inverted = new ManualResetEventSlim();
        group.NameChanged += (s, e) => named.Set();
        group.PolarityChanged += (s, e) => inverted.Set();

        ((IChannelGroup)group).Name = "Data";
        Assert.True(named.Wait(10000));
        Assert.Equal("Data", Module1.CjmChannelGroup_GetName(Module1.LAInstrument_GetGroup(inst, 0)));
        Assert.Equal("Data", ((IChannelGroup)group).Name);

        var bit = (LAChannelBit)group.BitOfGroup(1);
        Assert.Equal("A1", bit.HardwareName);
        bit.Polarity = PolarityValue.Inverted;
        Assert.True(inverted.Wait(10000));
        CjmChannel* channel = Module1.LAInstrument_GetChannel(inst, 1);
        // An inverted bit shows as 1 in the native channel's polarity flag.
        Assert.Equal(1, Module1.ReadFlag(channel->m_pPolarityFlag));
        Assert.Equal(PolarityValue.Inverted, bit.Polarity);
        Assert.Throws<ArgumentOutOfRangeException>(() => group.BitOfGroup(2));
    }

    [Fact]
    public void ReadOnlySetupRefusesChannelChanges()
    {
        CjmInstrument* inst = NewInstrument(true);
        IChannelGrouping grouping = ((IStandardDataSource)NewModule(inst)).GetChannelGroupingObject();
        var group = (IChannelGroup)grouping.Groups[0];
        var bit = (LAChannelBit)grouping.Bits[0];

        // Each setter throws on a read-only instrument, and the native name and polarity stay as
        // they were.
        Assert.Throws<InvalidOperationException>(() => group.Name = "Data");
        Assert.Throws<InvalidOperationException>(() => group.BitsAssigned = "A0");
        Assert.Throws<InvalidOperationException>(() => bit.Polarity = PolarityValue.Inverted);
        Assert.Equal("Addr", Module1.CjmChannelGroup_GetName(Module1.LAInstrument_GetGroup(inst, 0)));
        Assert.Equal(0, Module1.ReadFlag(Module1.LAInstrument_GetChannel(inst, 0)->m_pPolarityFlag));
    }

    [Fact]
    public void MemoryDepthStaysWithinWhatTheStorageOffers()
    {
        CjmInstrument* inst = NewInstrument(false);
        Module1.CjmStorage_SetSamplesPerChannelList(Module1.fyd(inst), new long[] { 1024, 4096 });
        IMemoryDepth depth = ((ILAModule)NewModule(inst)).GetMemoryDepthObject();
        // The maximum is the largest entry of the storage's list, 4096.
        Assert.Equal(4096, depth.MaximumMemoryDepth);

        // 2048 is accepted though it is not one of the listed values; 8192, above the maximum, and
        // 0 are refused, leaving the depth at 2048.
        depth.MemoryDepth = 2048;
        Assert.Equal(2048, Module1.LAInstrument_GetMemoryDepth(inst));
        Assert.Throws<ArgumentOutOfRangeException>(() => depth.MemoryDepth = 8192);
        Assert.Throws<ArgumentOutOfRangeException>(() => depth.MemoryDepth = 0);
        Assert.Equal(2048, depth.MemoryDepth);
    }

    [Fact]
    public void NewInstrumentGivesTheModuleANewTrigger()
    {
        CjmInstrument* first = NewInstrument(false);
        CjmTrigger* trigger = Module1.NewCjmTrigger();
        Module1.CjmTrigger_AddState(trigger, Module1.NewCjmTriggerState(trigger, "S1"));
        Module1.LAInstrument_SetTrigger(first, trigger);
        LAModule module = NewModule(first);
        var old = (LATrigger)((ILAModule)module).GetTriggerObject();
        Assert.Equal(1, old.NumberOfStates);

        CjmInstrument* second = NewInstrument(false);
        CjmTrigger* other = Module1.NewCjmTrigger();
        Module1.CjmTrigger_AddState(other, Module1.NewCjmTriggerState(other, "T1"));
        Module1.CjmTrigger_AddState(other, Module1.NewCjmTriggerState(other, "T2"));
        Module1.LAInstrument_SetTrigger(second, other);
        // Putting a second instrument into the module's system instrument makes the old trigger
        // object garbage and gives the module a new one built from T1 and T2.
        Module1.CsmInstrument_SetInstrument(module.GetSystemInstrument(), (CcmInstrument*)second);

        Assert.True(old.IsGarbage);
        var current = (LATrigger)((ILAModule)module).GetTriggerObject();
        Assert.Equal(2, current.NumberOfStates);
        Assert.Equal("T2", ((LATriggerState)current.GetState(1)).GetLabel());
    }

    [Fact]
    public void RunControlReportsRunsAndRepetitiveStopsButNotDefaulting()
    {
        var module = (IModuleRunStatus)NewModule(NewInstrument(false));
        var run = (ZalrotorLogicAnalyzer.TlaRunControl)NetRoot.TlaPlugInSupportObject.System.RunControl;
        var started = new SemaphoreSlim(0);
        var completed = new SemaphoreSlim(0);
        var iteration = new SemaphoreSlim(0);
        int stoppedAfter = -1;
        var stopped = new ManualResetEventSlim();
        run.RunStarted += (s, e) => started.Release();
        run.RunCompleted += (s, e) => completed.Release();
        run.RepetitiveIterationStopped += (s, e) => iteration.Release();
        run.RepetitiveRunStopped += (s, e) => { stoppedAfter = e.Iterations; stopped.Set(); };

        run.Run();
        Assert.True(started.Wait(10000));
        Assert.True(run.IsRunning);
        // A single run ends with RunCompleted only, and RepetitiveRunStopped is never raised.
        run.Stop();
        Assert.True(completed.Wait(10000));
        Assert.False(run.IsRunning);
        Assert.False(stopped.IsSet);

        run.IsRepetitive = true;
        run.Run();
        Assert.True(started.Wait(10000));
        // Ending one iteration natively raises RepetitiveIterationStopped; Stop then raises
        // RepetitiveRunStopped with one iteration, and RunCompleted.
        Module1.CsmRunControl_EndIteration(m_system->RunControl());
        Assert.True(iteration.Wait(10000));
        run.Stop();
        Assert.True(stopped.Wait(10000));
        Assert.True(completed.Wait(10000));
        Assert.Equal(1, stoppedAfter);

        // While the host defaults the system, its run-state changes are not the plug-in's news.
        Module1.flp((CafcCompositeCell*)m_system->RunControl(), Module1.SM_SYSTEM_START_DEFAULT, 1);
        Module1.CsmRunControl_Run(m_system->RunControl());
        Module1.CsmRunControl_Stop(m_system->RunControl());
        Module1.flp((CafcCompositeCell*)m_system->RunControl(), Module1.SM_SYSTEM_DEFAULT, 1);
        run.Run();
        Assert.True(started.Wait(10000));
        Assert.Equal(0, started.CurrentCount);
        Assert.Equal(0, completed.CurrentCount);

        // A system Default stops the run, and the instruments' run with it.
        var moduleStopped = new ManualResetEventSlim();
        module.RunStateChanged += (s, e) => { if (e.NewState == RunStateValue.Stopped) moduleStopped.Set(); };
        ((IDefault)NetRoot.TlaPlugInSupportObject.System).Default();
        Assert.False(run.IsRunning);
        Assert.True(moduleStopped.Wait(10000));
    }

    [Fact]
    public void RecordAccessReadsItsInstrumentOnlyWhileTheSystemHoldsIt()
    {
        CjmInstrument* inst = NewInstrument(false);
        for (int i = 0; i < 2; i++)
            Module1.CcmInstrument_SetChannelSamples((CcmInstrument*)inst, (int)DataSetValue.Acquired, Module1.LAInstrument_GetChannel(inst, i), new byte[3]);
        LAModule module = NewModule(inst);
        IRecordAccess records = ((IStandardDataSource)module).GetAcquisitionDataObject().CreateRecordAccessObject();
        // A second instrument joins the system before reading, so the reader must stay on its own
        // instrument to report 3.
        Module1.CsmSystemModel_AddInstrument(m_system, Module1.NewCsmInstrument((CcmInstrument*)NewInstrument(false)));
        records.FormatLogical(new[] { "Addr" });
        Assert.Equal(3, records.NumberOfRecords(DataSetValue.Acquired));

        // Once the instrument is gone the reader is garbage: it reads nothing and takes no format.
        Module1.CsmSystemModel_RemoveInstrument(m_system, module.GetSystemInstrument());
        // The garbage state may not be set at once, so WaitFor polls for it.
        Assert.True(InProcessHost.WaitFor(() => ((RecordAccess)records).IsGarbage));
        Assert.Equal(0, records.NumberOfRecords(DataSetValue.Acquired));
        // FormatLogical on a garbage reader must return without throwing.
        records.FormatLogical(new[] { "Data" });
    }

    [Fact]
    public void FiltersFollowTheInstrumentsListAndRenameThroughTheHost()
    {
        CjmInstrument* inst = NewInstrument(false);
        CcmFilters* afcFilters = Module1.LAInstrument_GetFilters(inst);
        CcmFilter* first = Module1.NewCcmFilter("Reads", "read cycles", new[] { FilterClauseType.FCC_SHOW });
        Module1.CcmFilters_AddFilter(afcFilters, first);
        LAFilters filters = NewModule(inst).GetLAFiltersObject();
        Assert.Single(filters.List);
        var listed = new SemaphoreSlim(0);
        filters.ListChanged += (s, e) => listed.Release();

        // Each add or removal on the native list raises ListChanged once, counted by the
        // semaphore.
        Module1.CcmFilters_AddFilter(afcFilters, Module1.NewCcmFilter("Writes", "", new[] { FilterClauseType.FCC_HIDE }));
        Assert.True(listed.Wait(10000));
        Assert.Equal(2, filters.List.Count);
        var added = (LAFilter)filters.List[1];
        Assert.True(added.ContainsShowOrHide());
        // RemoveLast drops Writes, and the LAFilter that stood for it turns garbage.
        Module1.CcmFilters_RemoveLast(afcFilters);
        Assert.True(listed.Wait(10000));
        Assert.Single(filters.List);
        Assert.True(added.IsGarbage);

        var filter = (LAFilter)filters.List[0];
        var renamed = new ManualResetEventSlim();
        filter.NameChanged += (s, e) => renamed.Set();
        filter.Name = "Fetches";
        Assert.True(renamed.Wait(10000));
        Assert.Equal("Fetches", Module1.CcmFilter_GetName(first));
        // Once the instrument is read-only, setting the description throws and the native
        // description keeps "read cycles".
        Module1.LAInstrument_SetReadOnly(inst, true);
        Assert.Throws<InvalidOperationException>(() => filter.Description = "none");
        Assert.Equal("read cycles", Module1.CcmFilter_GetDescription(first));
    }
}
