// Stands in for the native host application: an acquired scope channel (its name and 16-bit samples) and an instrument's list of them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>+0 the cell (its string is the channel name), +24 the sample block (16-bit), +28 the sample count.</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CcmScopeChannel
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pSamples;
    [FieldOffset(28)] internal int m_nSamples;
}

internal unsafe partial class Module1
{
    // The scope channels of each instrument, in channel order.
    static readonly Dictionary<IntPtr, List<IntPtr>> s_instrumentScopeChannels = new Dictionary<IntPtr, List<IntPtr>>();

    /// <summary>Adds an acquired channel to the instrument, with a copy of its samples.</summary>
    internal static CcmScopeChannel* CcmInstrument_AddScopeChannel(CcmInstrument* instrument, string name, short[] samples)
    {
        CcmScopeChannel* channel = NativeNew<CcmScopeChannel>();
        CafcCell_SetString(&channel->m_cell, name);
        short* block = (short*)@new((uint)(samples.Length * 2));
        for (int i = 0; i < samples.Length; i++)
            block[i] = samples[i];
        channel->m_pSamples = (int)block;
        channel->m_nSamples = samples.Length;
        lock (s_instrumentScopeChannels)
        {
            if (!s_instrumentScopeChannels.TryGetValue((IntPtr)instrument, out List<IntPtr> list))
                s_instrumentScopeChannels[(IntPtr)instrument] = list = new List<IntPtr>();
            list.Add((IntPtr)channel);
        }
        return channel;
    }

    internal static int CcmInstrument_GetScopeChannelCount(CcmInstrument* instrument)
    {
        lock (s_instrumentScopeChannels)
            return s_instrumentScopeChannels.TryGetValue((IntPtr)instrument, out List<IntPtr> list) ? list.Count : 0;
    }

    internal static CcmScopeChannel* CcmInstrument_GetScopeChannelAt(CcmInstrument* instrument, int index)
    {
        lock (s_instrumentScopeChannels)
        {
            if (!s_instrumentScopeChannels.TryGetValue((IntPtr)instrument, out List<IntPtr> list) || index < 0 || index >= list.Count)
                return null;
            return (CcmScopeChannel*)list[index];
        }
    }

    internal static string CcmScopeChannel_GetName(CcmScopeChannel* self)
    {
        return CafcCell_GetString(&self->m_cell);
    }

    internal static long CcmScopeChannel_GetNumSamples(CcmScopeChannel* self)
    {
        return self->m_nSamples;
    }

    /// <summary>
    /// Fills the buffer with the samples from start on; it holds fewer than asked when the
    /// acquisition ends first. Returns the number of samples in the buffer.
    /// </summary>
    internal static int CcmScopeChannel_FillSampleBuffer(CcmScopeChannel* self, CcmSampleBuffer* buffer, long start, int count)
    {
        CcmSampleBuffer_Reserve(buffer, count);
        int n = 0;
        short* samples = (short*)self->m_pSamples;
        short* data = (short*)buffer->m_pData;
        for (; n < count && start + n < self->m_nSamples; n++)
            data[n] = samples[start + n];
        buffer->m_llStart = start;
        buffer->m_nCount = n;
        return n;
    }
}
