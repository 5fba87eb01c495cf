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

/// <summary>A drag in progress over a view: where it is and with which keys.</summary>
internal sealed class StandInDrag
{
    internal int X, Y;
    internal uint KeyState;
    internal int Entered, Moves;
}

internal unsafe partial class Module1
{
    const uint DROPEFFECT_NONE = 0;
    const uint DROPEFFECT_COPY = 1;

    static readonly List<List<ushort>> s_dataObjectFormats = new List<List<ushort>> { null };
    static readonly Dictionary<IntPtr, StandInDrag> s_viewDrags = new Dictionary<IntPtr, StandInDrag>();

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

    internal static StandInDrag CcvMeasurableView_GetDrag(CcvMeasurableView* view)
    {
        lock (s_viewDrags)
            return s_viewDrags.TryGetValue((IntPtr)view, out StandInDrag drag) ? drag : null;
    }

    /// <summary>CcvMeasurableView::OnDragEnter: the drag starts over the view; the view offers a copy.</summary>
    internal static uint fya(CcvMeasurableView* self, COleDataObject* dataObject, uint keyState, CPoint point)
    {
        lock (s_viewDrags)
        {
            if (!s_viewDrags.TryGetValue((IntPtr)self, out StandInDrag drag))
                s_viewDrags[(IntPtr)self] = drag = new StandInDrag();
            drag.Entered++;
            drag.X = point.x;
            drag.Y = point.y;
            drag.KeyState = keyState;
        }
        return DROPEFFECT_COPY;
    }

    /// <summary>CcvMeasurableView::OnDragOver: follows the drag; none once it has left the view.</summary>
    internal static uint fxz(CcvMeasurableView* self, COleDataObject* pDataObject, uint dwKeyState, CPoint point)
    {
        lock (s_viewDrags)
        {
            if (!s_viewDrags.TryGetValue((IntPtr)self, out StandInDrag drag))
                return DROPEFFECT_NONE;
            drag.Moves++;
            drag.X = point.x;
            drag.Y = point.y;
            drag.KeyState = dwKeyState;
        }
        return DROPEFFECT_COPY;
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
