/*
 * Checks how display elements of the host's data views reach a plug-in through the plug-in system.
 * Each test runs against its own system model. The constructor installs it as the module state's
 * current model and Dispose swaps it back. The model holds one LA instrument with a filter and a
 * live data source. AddView builds a view of three elements and registers it in the system's data
 * window array. The tests read the windows through PlugInSystem, drive changes through the native
 * calls and wait on the events the plug-in objects raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J13: the display elements of the host's data windows, as a plug-in reaches them through the
// system: the channels and groups they show, and the host's changes to them.
[Collection("NetRoot")]
public unsafe class DisplayElementTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put back whatever system model was current before this test.
    /// </summary>
    readonly CsmSystemModel* m_previousSystem;
    readonly CsmSystemModel* m_hostSystem = Module1.NewSystemModel();
    readonly CjmInstrument* m_la = ModuleJoinTests.NewLAInstrument("LA 1", false);
    readonly CcmDataSource* m_source;
    readonly CsmDataView* m_view;

    public DisplayElementTests()
    {
        // The save must come before the swap on the next line, or Dispose would restore the test's
        // own system.
        m_previousSystem = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_hostSystem;
        // Filter F1 is the one the second test later sets on the data source through GetFilter(0).
        Module1.CcmFilters_AddFilter(Module1.LAInstrument_GetFilters(m_la), Module1.NewCcmFilter("F1", "", new FilterClauseType[0]));
        ModuleJoinTests.AddInstrument(m_hostSystem, (CcmInstrument*)m_la, SmInstrument.smiLA, "LA-136");
        m_source = Module1.CcmInstrument_GetDataSource((CcmInstrument*)m_la, DataSetValue.Live);
        // The "At start" view is added before dvo, while the first test adds its "Later" view
        // after it, so the two windows come in on either side of that call.
        m_view = AddView("At start");
        Module1.dvo();
    }

    public void Dispose()
    {
        // dvp runs while the test system is still current; only then is the previous model put
        // back.
        Module1.dvp();
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_previousSystem;
    }

    static ITlaSystem PlugInSystem => NetRoot.TlaPlugInSupportObject.System;

    /// <summary>A view showing channel A0, the group Addr and a channel that no module has.</summary>
    CsmDataView* AddView(string name)
    {
        CsmDataView* view = Module1.NewDataView(name);
        CcmElementSet* set = Module1.CsmDataView_GetElementSet(view);
        Module1.CcmElementSet_Add(set, Module1.NewChannelElement(m_source, Module1.LAInstrument_GetChannel(m_la, 0), "A0"));
        Module1.CcmElementSet_Add(set, Module1.NewGroupElement(m_source, Module1.LAInstrument_GetGroup(m_la, 0), "Addr"));
        // X is a channel made on its own, not taken from m_la, so the module has no bit for it and
        // its element's Channel comes out null.
        Module1.CcmElementSet_Add(set, Module1.NewChannelElement(m_source, Module1.NewCjmChannel("X", "X"), "X"));
        Module1.CafcArrayCell_Add(Module1.CsmSystemModel_DataWindowArray(m_hostSystem), view);
        return view;
    }

    [Fact]
    public void ElementsOfAWindowPresentAtStartFindTheirChannelAndGroupAsThoseOfALaterOne()
    {
        AddView("Later");
        // Single throws unless the system lists exactly the one LA data source added in the
        // constructor.
        var module = (IStandardDataSource)PlugInSystem.DataSources.Single();
        IChannelGrouping grouping = module.GetChannelGroupingObject();
        Assert.Equal(2, PlugInSystem.DataWindows.Count);
        foreach (IMeasurableWindow window in PlugInSystem.DataWindows)
        {
            IDisplayElement[] elements = window.GetDisplayElements();
            Assert.Equal(new[] { "A0", "Addr", "X" }, elements.Select(e => e.Name));
            // Same rather than Equal: both windows' elements must hand out the module's own bit
            // and group objects, not copies.
            Assert.Same(grouping.Bits[0], ((IChannelElement)elements[0]).Channel);
            Assert.Same(grouping.Groups[0], ((IChannelGroupElement)elements[1]).ChannelGroup);
            Assert.Same(module, ((ILAElement)elements[1]).ReferencedModule);
            // A channel the module does not have: the element shows none.
            Assert.Null(((IChannelElement)elements[2]).Channel);
        }
    }

    [Fact]
    public void TheHostsElementSetNameAndFilterChangesReachThePlugIn()
    {
        var window = (IMeasurableWindow)PlugInSystem.DataWindows[0];
        var changes = new List<CommonCollectionChangedEventArgs>();
        var changed = new SemaphoreSlim(0);
        // Each change releases the semaphore once, so each later Wait consumes exactly one event;
        // the list is filled under a lock because the handler and the test touch it separately.
        window.DisplayElementsChanged += (s, e) => { lock (changes) changes.Add(e); changed.Release(); };
        CcmElementSet* set = Module1.CsmDataView_GetElementSet(m_view);
        CcmElement* a1 = Module1.NewChannelElement(m_source, Module1.LAInstrument_GetChannel(m_la, 1), "A1");
        Module1.CcmElementSet_Add(set, a1);
        Assert.True(changed.Wait(10000));
        var element = (IDisplayElement)changes[0].Item;
        Assert.True(changes[0].Added);
        // Index 3 because the added element follows A0, Addr and X.
        Assert.Same(element, window.GetDisplayElements()[3]);

        var renamed = new ManualResetEventSlim();
        element.NameChanged += (s, e) => renamed.Set();
        Module1.CcmElement_SetName(a1, "Bit 1");
        Assert.True(renamed.Wait(10000));
        Assert.Equal("Bit 1", element.Name);

        var filtered = new ManualResetEventSlim();
        ((ILAElement)element).FilterChanged += (s, e) => filtered.Set();
        // F1, added in the constructor, is filter 0 of the instrument; setting it on the source
        // raises FilterChanged on the element.
        Module1.CcmDataSource_SetFilter(m_source, Module1.LAInstrument_GetFilters(m_la)->GetFilter(0));
        Assert.True(filtered.Wait(10000));
        LAModule module = (LAModule)((ILAElement)element).ReferencedModule;
        Assert.Same(module.GetLAFiltersObject().List[0], ((ILAElement)element).Filter);

        // Removing takes the window back to its three original elements and reports the same
        // element object with Added false.
        Module1.CcmElementSet_Remove(set, a1);
        Assert.True(changed.Wait(10000));
        Assert.False(changes[1].Added);
        Assert.Same(element, changes[1].Item);
        Assert.Equal(3, window.GetDisplayElements().Length);
    }
}
