// Stands in for the native host application: the array of channel counts, one per physical module of a serial module.
using System.Runtime.InteropServices;

/// <summary>The CArray layout (see CPtrArray) with 4-byte elements: +4 the elements, +8 the count.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct gw
{
    [FieldOffset(0)] internal CPtrArray m_array;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: an empty array.</summary>
    internal static gw* dpe(gw* self)
    {
        *self = default(gw);
        return self;
    }

    /// <summary>Copy: the array takes the other's counts.</summary>
    internal static void dpg(gw* self, gw* src)
    {
        CArray_SetSize(self, src->m_array.m_nSize, 4);
        for (int i = 0; i < src->m_array.m_nSize; i++)
            ((int*)self->m_array.m_pData)[i] = ((int*)src->m_array.m_pData)[i];
    }

    internal static gw* NewChannelsPerModule(int[] channels)
    {
        gw* self = dpe(NativeNew<gw>());
        for (int i = 0; i < channels.Length; i++)
        {
            int value = channels[i];
            CArray_SetAtGrow(self, i, &value, 4);
        }
        return self;
    }
}
