/*
 * Exercises native glue that reaches managed controls and plug-ins. It covers a measurement setup
 * that takes measurements from the clipboard, a compare-setup dialog that enables range controls,
 * and an activity control that forwards to one of two polarity buttons. The native objects are raw
 * memory from @new or NativeNew. Managed controls go into them through Host at fixed byte offsets.
 * The tests then call the native entry points directly and check the managed state.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualC.MFC;
using Xunit;
using Zalrotor.LogicAnalyzer.Controls;
using Zalrotor.LogicAnalyzer.TpiNet;
using CheckBox = System.Windows.Forms.CheckBox;

[Collection("NetRoot")]
public unsafe class HostedControlGlueTests
{
    /// <summary>
    /// Period carries the LAMeasurement attribute and is the only type Measurer lists as supported;
    /// Unmarked implements the same interface without either, and Added records each measurement
    /// the host hands over.
    /// </summary>
    const string Source = @"
[LAMeasurement(MeasuredElementsType = 0, NoOfChannelGroups = 1, NoOfChannels = 2)]
public class Period : ILAMeasurement { }
public class Unmarked : ILAMeasurement { }
public class Measurer : IPlugIn, ILDM
{
    public List<ILAMeasurement> Added = new List<ILAMeasurement>();
    public Form PrimaryForm => null;
    public bool Initialize(ITlaPlugInSupport support, bool userInit) => true;
    public bool AddMeasurement(ILAMeasurement m) { Added.Add(m); return true; }
    public Type[] GetSupportedMeasurements() { return new[] { typeof(Period) }; }
    public bool RemoveMeasurement(ILAMeasurement m) => Added.Remove(m);
}";

    /// <summary>
    /// Wraps a control in a site constructed in place in native memory; callers store the returned
    /// pointer in a slot of a native object.
    /// </summary>
    static CWinFormsControlSite* Host(Control control)
    {
        return Module1.ConstructCWinFormsControlSite(Module1.NativeNew<CWinFormsControlSite>(), control);
    }

    /// <summary>
    /// The source's module is a native object created with the given class name, so each test can
    /// choose the element's module class, here an LA instrument class or a scope module class.
    /// </summary>
    static CcmElement* ElementOfModule(string moduleClass)
    {
        CcmDataSource* source = Module1.NativeNew<CcmDataSource>();
        source->m_pModule = (int)Module1.ConstructCObject((int*)Module1.@new(4u), moduleClass, 4u);
        return Module1.NewChannelElement(source, null, "D0");
    }

    [Fact]
    public void MeasurementDraggedFromTheClipboardIsAddedOnlyOverAnLAElement()
    {
        using (var host = new PlugInHost(Source))
        {
            dynamic measurer = host.Create("Measurer");
            CcmMeasurementSetup* setup = Module1.NativeNew<CcmMeasurementSetup>();
            Module1.CcmMeasurementSetup_SetPlugIn(setup, (CnetmLADataMeasurementPlugIn*)PlugInHost.Cell((object)measurer));
            CcmElement* laElement = ElementOfModule("CjmInstrument"), scopeElement = ElementOfModule("CsmScopeModule");
            // The clipboard is static, so its contents are saved here and restored in finally
            // whatever the test does.
            object[] clipboard = TpiNetClipboard.Data;
            try
            {
                Func<string, object> make = name => Activator.CreateInstance(host.Type("Measurer").Assembly.GetType(name));
                object period = make("Period");
                TpiNetClipboard.Data = new[] { period };
                int groups, channels;
                Module1.env(setup, &groups, &channels);
                // The counts come from Period's attribute: NoOfChannelGroups 1 and NoOfChannels 2.
                Assert.Equal((1, 2), (groups, channels));
                Assert.Equal(1, Module1.enw(setup));
                Assert.Equal(1, Module1.enu(setup));
                // eno refuses the element whose module is the scope class and accepts the
                // CjmInstrument element.
                Assert.Equal(0, Module1.eno(setup, scopeElement));
                Assert.Equal(1, Module1.eno(setup, laElement));
                // enp hands the very Period object from the clipboard to the plug-in, not a copy.
                Assert.Equal(1, Module1.enp(setup, laElement, null, 0, default));
                Assert.Same(period, Assert.Single(measurer.Added));
                // A selection of three elements with one value each (the host's element and byte arrays).
                dy* selection = (dy*)Module1.@new(20u);
                dx* values = (dx*)Module1.@new(20u);
                for (int i = 0; i < 3; i++)
                    Module1.dfp(selection, laElement);
                Module1.CArray_SetSize(values, 3, 1);
                // The selection holds laElement three times with three values; enq adds one more
                // measurement, making two.
                Assert.Equal(1, Module1.enq(setup, selection, values));
                Assert.Equal(2, measurer.Added.Count);

                TpiNetClipboard.Data = new[] { make("Unmarked") };
                // Unmarked still gets 1 from enw but 0 from enu and enp, and nothing is added;
                // plain text gets 0 from enw.
                Assert.Equal(1, Module1.enw(setup));
                Assert.Equal(0, Module1.enu(setup));
                Assert.Equal(0, Module1.enp(setup, laElement, null, 0, default));
                TpiNetClipboard.Data = new object[] { "text" };
                Assert.Equal(0, Module1.enw(setup));
                Assert.Equal(2, measurer.Added.Count);
            }
            finally
            {
                TpiNetClipboard.Data = clipboard;
            }
        }
    }

    [Fact]
    public void CompareSetupEnablesTheRangeControlsOnlyWithCompareOnAndAnAlignment()
    {
        CheckBox compare = new CheckBox { Checked = true };
        // 880 bytes for the dialog. The int at offset 844 takes the checkbox's site, and the one
        // at 500 is read after elx and used as the window that receives the messages below.
        byte* dialog = (byte*)Module1.@new(880u);
        CnetvLACompareSetup* setup = (CnetvLACompareSetup*)dialog;
        CafcCompositeCell* data = Module1.NativeNew<CafcCompositeCell>();
        Module1.CnetvLACompareSetup_Attach(setup, data);
        *(int*)(dialog + 844) = (int)Host(compare);
        Module1.elx(setup, (CDataExchange*)Module1.@new(8u));
        int alignment = *(int*)(dialog + 500);
        Func<int, bool> enabled = id => Module1.IsWindowEnabled(Module1.fhz((CWnd*)setup, id)->m_hWnd) != 0;

        // Message 0x14E is sent with index 0 and then 2. At 0 only control 5130 is enabled; at 2
        // the range controls are enabled too and the data's alignment becomes 2.
        Module1.SendMessageA(alignment, 0x14Eu, 0u, 0);
        Module1.emb(setup);
        Assert.True(enabled(5130));
        Assert.False(enabled(5125) || enabled(5129) || enabled(5127));

        Module1.SendMessageA(alignment, 0x14Eu, 2u, 0);
        Module1.emb(setup);
        Assert.True(enabled(5125) && enabled(5129) && enabled(5127) && enabled(5141));
        Assert.Equal(2, Module1.fdp(data, Module1.CM_CMP_ALIGNMENT));

        // Unchecking compare disables the range controls, and 5130 with them, whatever the
        // alignment.
        compare.Checked = false;
        Module1.emb(setup);
        Assert.False(enabled(5130) || enabled(5129) || enabled(5127));

        // A spin of the start-sample buddy moves the field by the notification's delta.
        int* notify = (int*)Module1.@new(20u);
        // The int at index 4 of the notification (byte offset 16) carries the delta; from a fresh
        // data cell the start sample goes to 7 and the field's text follows.
        notify[4] = 7;
        int result = -1;
        Module1.emn(setup, (tagNMHDR*)notify, &result);
        Assert.Equal(0, result);
        Assert.Equal(7, Module1.fdp(data, Module1.CM_CMP_START_SAMPLE));
        Assert.Equal("7", Module1.GetWindowTextA(Module1.fhz((CWnd*)setup, 5125)->m_hWnd));

        // OK applies the typed count and ends the dialog.
        Module1.SetWindowTextA(Module1.fhz((CWnd*)setup, 5129)->m_hWnd, "4096");
        // emk reads the typed 4096 into the count and ends the dialog with result 1.
        Module1.emk(setup);
        Assert.Equal(4096, Module1.fdp(data, Module1.CM_CMP_COUNT));
        Assert.Equal(1, Module1.CDialog_GetResult((CDialog*)setup));
        // The site pointer is read back from the same slot at 844 to destroy it.
        Module1.DestructCWinFormsControlSite((CWinFormsControlSite*)*(int*)(dialog + 844));
        compare.Dispose();
    }

    [Fact]
    public void ActivityButtonIsFoundInTheSiteTheControlKindSelects()
    {
        PolarityButton big = new PolarityButton(), small = new PolarityButton();
        // 180 bytes holding site pointers at 84 for the big button and 168 for the small one; the
        // int at 176 picks between them.
        byte* native = (byte*)Module1.@new(180u);
        *(int*)(native + 84) = (int)Host(big);
        *(int*)(native + 168) = (int)Host(small);

        // Before 176 is set to 1 the call goes to the small button, and a third argument of 1 sets
        // Inverse.
        Module1.CWinActivityCtrl_SetActivity((CWinActivityCtrl*)native, 2, 1);
        Assert.Equal((PolarityButton.PolarityState)2, small.State);
        Assert.True(small.Inverse);
        *(int*)(native + 176) = 1;
        // With 176 at 1 the call reaches the big button and leaves the small one's Inverse as it
        // was.
        Module1.CWinActivityCtrl_SetActivity((CWinActivityCtrl*)native, 1, 0);
        Assert.Equal((PolarityButton.PolarityState)1, big.State);
        Assert.False(big.Inverse);
        Assert.True(small.Inverse);

        int* size = (int*)Module1.@new(8u);
        // The size getter writes width then height into the two ints.
        Module1.PolarityButtonSize_get((CSize*)size);
        Assert.Equal((PolarityButton.ControlSize.Width, PolarityButton.ControlSize.Height), (size[0], size[1]));
        big.Dispose();
        small.Dispose();
    }
}
