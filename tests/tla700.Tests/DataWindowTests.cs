/*
 * Each test gets its own native system model with a listing view and a waveform view. The
 * constructor installs that model as the module's current model, and Dispose swaps the previous
 * one back. Tests add views to the model's data window array, then watch the ITlaSystem that the
 * plug-in support object hands out. Each event is awaited for up to 5 seconds before state is
 * checked.
 */
using System;
using System.Collections;
using System.Threading;
using Xunit;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

// J13: a plug-in reaches the host's data windows through the system it is handed.
[Collection("NetRoot")]
public unsafe class DataWindowTests : IDisposable
{
    /// <summary>
    /// This is the model that was current before the test; Dispose puts it back.
    /// </summary>
    readonly CsmSystemModel* m_previousSystem;
    readonly CsmSystemModel* m_hostSystem = Module1.NewSystemModel();
    readonly CsmDataView* m_listingView = Module1.NewDataView("Listing 1");
    readonly CsmDataView* m_waveformView = Module1.NewDataView("Waveform 1");

    public DataWindowTests()
    {
        // Only the waveform view is marked as a waveform, so the listing view keeps its default
        // kind and comes back as a ListingWindow.
        m_waveformView->m_viewKind = CsmDataView.WaveformView;
        m_previousSystem = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
        // The test model is installed before dvo, and in Dispose dvp runs before the previous
        // model comes back, so both calls see the test model.
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_hostSystem;
        Module1.dvo();
    }

    public void Dispose()
    {
        Module1.dvp();
        Module1.AfxGetModuleState()->m_pCurrentSystemModel = m_previousSystem;
    }

    [Fact]
    public void ThePlugInFindsTheHostsWindowsAndDrivesMarksSearchAndExport()
    {
        ITlaSystem system = NetRoot.TlaPlugInSupportObject.System;
        CafcArrayCell* windowArray = Module1.CsmSystemModel_DataWindowArray(m_hostSystem);
        using (var added = new ManualResetEventSlim())
        {
            // The handler is attached before the views are added, so the change cannot be missed.
            system.DataWindowsChanged += (s, e) => added.Set();
            Module1.CafcArrayCell_Add(windowArray, m_listingView);
            Module1.CafcArrayCell_Add(windowArray, m_waveformView);
            Assert.True(added.Wait(5000), "DataWindowsChanged was not raised");
        }
        ArrayList windows = system.DataWindows;
        Assert.Equal(2, windows.Count);
        // Windows come back in the order their views were added to the array.
        var listing = Assert.IsType<ListingWindow>(windows[0]);
        Assert.IsType<ZalrotorLogicAnalyzer.WaveformWindow>(windows[1]);
        Assert.Equal("Listing 1", ((IDataWindow)listing).UserName);

        // The view must record the exported file name, and an empty name is rejected with
        // ArgumentException.
        listing.Export("/tmp/listing.txt", null);
        Assert.Equal("/tmp/listing.txt", Module1.CsmDataView_GetLastExport(m_listingView));
        Assert.Throws<ArgumentException>(() => listing.Export("", null));

        using (var completed = new ManualResetEventSlim())
        {
            listing.SearchCompleted += (s, e) => completed.Set();
            // The search direction false must reach the view unchanged, along with the search
            // text.
            listing.StartSearch("Find A", false);
            Assert.True(completed.Wait(5000), "SearchCompleted was not raised");
        }
        bool forward;
        Assert.Equal("Find A", Module1.CsmDataView_GetLastSearch(m_listingView, out forward));
        Assert.False(forward);

        using (var marks = new ManualResetEventSlim())
        {
            listing.NumberOfMarksChanged += (s, e) => marks.Set();
            // Adding one mark must raise NumberOfMarksChanged and increase the count by exactly
            // one.
            int before = listing.NumberOfMarks;
            listing.AddMark("M1");
            Assert.True(marks.Wait(5000), "NumberOfMarksChanged was not raised");
            Assert.Equal(before + 1, listing.NumberOfMarks);
        }
        // A position of 0.000005 set on M1 reads back unchanged. Adding M1 again throws, and once
        // M1 is deleted, reading its position throws too.
        listing.MarkPosition("M1", 0.000005m);
        Assert.Equal(0.000005m, ((IDataWindowMarkAccess)listing).MarkPosition("M1"));
        Assert.Throws<ArgumentException>(() => listing.AddMark("M1"));
        listing.DeleteMark("M1");
        Assert.ThrowsAny<Exception>(() => ((IDataWindowMarkAccess)listing).MarkPosition("M1"));
    }

    [Fact]
    public void AWindowWhoseViewIsGoneIsDisposedAndCursorsFollowTheHost()
    {
        ITlaSystem system = NetRoot.TlaPlugInSupportObject.System;
        CafcArrayCell* windowArray = Module1.CsmSystemModel_DataWindowArray(m_hostSystem);
        CcmDataMarkSet* markSet = Module1.CsmDataView_GetMarkSet(m_listingView);
        // Two cursors, C1 at 0 and C2 at 0.000001, are on the mark set before the view joins the
        // array, so the window sees both from the start.
        Module1.CcmDataMarkSet_Add(markSet, "C1", CcmDataMark.KindCursor, 0m, false);
        Module1.CcmDataMarkSet_Add(markSet, "C2", CcmDataMark.KindCursor, 0.000001m, false);
        Module1.CafcArrayCell_Add(windowArray, m_listingView);
        var listing = (ListingWindow)system.DataWindows[0];

        Assert.Equal(2, listing.NumberOfCursors);
        using (var moved = new ManualResetEventSlim())
        {
            listing.CursorTimestampChanged += (s, e) => moved.Set();
            // Index 1 is C2, the second cursor added. Moving it to 0.000002 leaves index 0 at 0,
            // and index 2 is out of range.
            listing.SetCursorTimestamp(1, 0.000002m);
            Assert.True(moved.Wait(5000), "CursorTimestampChanged was not raised");
        }
        Assert.Equal(0.000002m, listing.GetCursorTimestamp(1));
        Assert.Equal(0m, listing.GetCursorTimestamp(0));
        Assert.ThrowsAny<Exception>(() => listing.GetCursorTimestamp(2));

        using (var removed = new ManualResetEventSlim())
        {
            system.DataWindowsChanged += (s, e) => removed.Set();
            // Removing the only view from the array must empty DataWindows and mark its window as
            // garbage.
            Module1.CafcArrayCell_RemoveAt(windowArray, 0);
            Assert.True(removed.Wait(5000), "DataWindowsChanged was not raised");
        }
        Assert.Empty(system.DataWindows);
        Assert.True(listing.IsGarbage);
    }
}
