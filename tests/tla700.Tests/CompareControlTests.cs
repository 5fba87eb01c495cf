/*
 * One test wires a DataCompareCtrl to a native owner through a hand-built native object and a
 * delegate map entry. It then calls the proxy's three handlers and checks that each reached the
 * owner once. Pointers are read and written as 32-bit int values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualC.MFC;
using msclr.delegate_map.@internal;
using Xunit;
using Zalrotor.LogicAnalyzer.NetComponents;

public unsafe class CompareControlTests
{
    /// <summary>
    /// Wraps the control in a site built in freshly allocated native memory, and returns the site's
    /// pointer so a native object can hold it.
    /// </summary>
    static CWinFormsControlSite* Host(Control control)
    {
        return Module1.ConstructCWinFormsControlSite(Module1.NativeNew<CWinFormsControlSite>(), control);
    }

    // An entry of the native side's delegate map: +4 the handle of the proxy it hands out, empty at first.
    static int* MapEntry()
    {
        int* entry = (int*)Module1.@new(8u);
        // The handle to null leaves the entry with no proxy, so the first wrapper call must create
        // one and the second must return that same proxy.
        entry[1] = (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return entry;
    }

    [Fact]
    public void DataCompareControlEventsReachTheNativeOwner()
    {
        DataCompareCtrl control = new DataCompareCtrl();
        CnetvDataCompareCtrl* owner = Module1.NativeNew<CnetvDataCompareCtrl>();
        // The wrapper reads this 100-byte object: the control's site pointer at offset 84 and the
        // owner at offset 88, both stored as 32-bit values.
        byte* native = (byte*)Module1.@new(100);
        *(int*)(native + 84) = (int)Host(control);
        *(int*)(native + 88) = (int)owner;
        var entry = (DataCompareDelegateProxyFactory*)MapEntry();
        var proxy = Module1.CnmCompareStatusChangeWrapper(entry, (CWinDataCompareCtrl*)native);
        Assert.Same(proxy, Module1.CnmCompareStatusChangeWrapper(entry, (CWinDataCompareCtrl*)native));
        // The button-style check box is set before the proxy's handlers run.
        control.Controls.OfType<CheckBox>().First(c => c.Appearance == Appearance.Button).Checked = true;

        proxy.OnButtonClick(control, EventArgs.Empty);
        proxy.OnCheckBoxClick(control, EventArgs.Empty);
        proxy.OnRightButtonClick(control, EventArgs.Empty);

        // Each handler must reach the owner exactly once, so button state, unchecked count and
        // menu requests each read 1.
        Assert.Equal(1, owner->m_buttonState);
        Assert.Equal(1, owner->m_checkBoxUnchecked);
        Assert.Equal(1, owner->m_menuRequests);
    }
}
