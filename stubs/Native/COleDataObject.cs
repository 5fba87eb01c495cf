// Stands in for the native host application: the OLE data object of a drag and drop, and the measurable views' drag handlers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>+0 the slot of the clipboard formats the data object offers.</summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
public unsafe struct COleDataObject
{
    [FieldOffset(0)] internal int m_formatsSlot;
}

internal unsafe partial class Module1
{
    const uint DROPEFFECT_NONE = 0;
    const uint DROPEFFECT_COPY = 1;

    static readonly List<List<ushort>> s_dataObjectFormats = new List<List<ushort>> { null };
    // The views a drag is over.
    static readonly HashSet<IntPtr> s_viewDrags = new HashSet<IntPtr>();

    /// <summary>The host's waveform view (416 bytes), with the clipboard format of the drags it takes at +408.</summary>
    internal static CwvWaveformView* NewWaveformView(ushort dragFormat)
    {
        byte* view = (byte*)@new(416u);
        *(ushort*)(view + 408) = dragFormat;
        return (CwvWaveformView*)view;
    }

    /// <summary>The host's listing view (416 bytes), with the clipboard format of the drags it takes at +400.</summary>
    internal static ClvListingView* NewListingView(ushort dragFormat)
    {
        byte* view = (byte*)@new(416u);
        *(ushort*)(view + 400) = dragFormat;
        return (ClvListingView*)view;
    }

    /// <summary>Makes the data object offer the clipboard format.</summary>
    internal static void COleDataObject_AddFormat(COleDataObject* self, ushort cfFormat)
    {
        lock (s_dataObjectFormats)
        {
            if (self->m_formatsSlot == 0)
            {
                s_dataObjectFormats.Add(new List<ushort>());
                self->m_formatsSlot = s_dataObjectFormats.Count - 1;
            }
            if (!s_dataObjectFormats[self->m_formatsSlot].Contains(cfFormat))
                s_dataObjectFormats[self->m_formatsSlot].Add(cfFormat);
        }
    }

    /// <summary>COleDataObject::IsDataAvailable.</summary>
    internal static int fyb(COleDataObject* self, ushort cfFormat, int lpFormatEtc)
    {
        lock (s_dataObjectFormats)
            return self->m_formatsSlot != 0 && s_dataObjectFormats[self->m_formatsSlot].Contains(cfFormat) ? 1 : 0;
    }

    /// <summary>CcvMeasurableView::OnDragEnter: the drag starts over the view; the view offers a copy.</summary>
    internal static uint fya(CcvMeasurableView* self, COleDataObject* dataObject, uint keyState, CPoint point)
    {
        lock (s_viewDrags)
            s_viewDrags.Add((IntPtr)self);
        return DROPEFFECT_COPY;
    }

    /// <summary>CcvMeasurableView::OnDragOver: a copy while the drag is over the view; none once it has left the view.</summary>
    internal static uint fxz(CcvMeasurableView* self, COleDataObject* pDataObject, uint dwKeyState, CPoint point)
    {
        lock (s_viewDrags)
            return s_viewDrags.Contains((IntPtr)self) ? DROPEFFECT_COPY : DROPEFFECT_NONE;
    }

    /// <summary>CcvMeasurableView::OnDrop: the drag ends at the point; 1 when it was over the view.</summary>
    internal static int fxy(CcvMeasurableView* self, COleDataObject* pDataObject, uint dropEffect, CPoint point)
    {
        lock (s_viewDrags)
        {
            if (!s_viewDrags.Remove((IntPtr)self))
                return 0;
        }
        return dropEffect != DROPEFFECT_NONE ? 1 : 0;
    }

    /// <summary>CcvMeasurableView::OnDragLeave.</summary>
    internal static void fxx(CcvMeasurableView* self)
    {
        lock (s_viewDrags)
            s_viewDrags.Remove((IntPtr)self);
    }
}
