/*
 * Turns the samples of an instrument's scope channels into client records. Providers are the scope
 * channels kept in m_providers, and each has a sample buffer at the same index, so channel i
 * always fills buffer i and is read back from it. FillSourceBuffers loads every buffer from its
 * channel. The copy methods then read what that fill left in the buffers, from buffer position 0.
 * They lay channel i of a record out as bytes 2*i and 2*i+1, or as the i-th field of a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// Reads scope records: each record holds one 16-bit sample (2 bytes, high byte first) per
/// channel of the format.
/// </summary>
internal partial class ScopeRecordAccess
{
    protected unsafe CcmInstrument* GetInstrument()
    {
        return GetCommonInstrument();
    }

    protected unsafe CcmScopeChannel* GetProvider(int index)
    {
        // Index i here and in GetSampleBuffer names the same channel, which the fill and copy
        // loops rely on.
        return (CcmScopeChannel*)Module1.CObArray_GetAt(m_providers, index);
    }

    protected unsafe CcmSampleBuffer* GetSampleBuffer(int index)
    {
        return (CcmSampleBuffer*)Module1.CPtrArray_GetAt((CPtrArray*)m_sampleBufs, index);
    }

    /// <summary>Drops the channels and buffers of the format.</summary>
    protected unsafe void ClearMemberData()
    {
        Module1.CObArray_RemoveAll(m_providers);
        Module1.fed((CPtrArray*)m_sampleBufs);
        // The record width goes back to 0 to match the now empty format.
        m_clientBytesPerRecord = 0;
    }

    protected unsafe CcmScopeChannel* GetChannelByName(string name)
    {
        CcmInstrument* instrument = GetInstrument();
        // A null instrument or a null name finds nothing rather than throwing.
        if (instrument == null || name == null)
        {
            return null;
        }
        int count = Module1.CcmInstrument_GetScopeChannelCount(instrument);
        for (int i = 0; i < count; i++)
        {
            CcmScopeChannel* channel = Module1.CcmInstrument_GetScopeChannelAt(instrument, i);
            // Names compare ordinally with case ignored, and the first match in channel order
            // wins, so "CH1" finds a channel named "ch1".
            if (channel != null && string.Equals(Module1.CcmScopeChannel_GetName(channel), name, StringComparison.OrdinalIgnoreCase))
            {
                return channel;
            }
        }
        return null;
    }

    /// <summary>The raw format: every channel of the instrument, in channel order.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatRaw()
    {
        CcmInstrument* instrument = GetInstrument();
        if (instrument == null)
        {
            return false;
        }
        int count = Module1.CcmInstrument_GetScopeChannelCount(instrument);
        string[] names = new string[count];
        for (int i = 0; i < count; i++)
        {
            names[i] = Module1.CcmScopeChannel_GetName(Module1.CcmInstrument_GetScopeChannelAt(instrument, i));
        }
        // The names, one per instrument channel in channel order, go to ValidateFormatLogical, and
        // its answer is returned as is.
        return ValidateFormatLogical(names);
    }

    /// <summary>The samples the channel holds; none for a missing channel.</summary>
    protected override unsafe long NumProviderSamples(int index, DataSetValue which)
    {
        CcmScopeChannel* channel = GetProvider(index);
        return channel != null ? Module1.CcmScopeChannel_GetNumSamples(channel) : 0;
    }

    protected override unsafe void FillSourceBuffers(long startSample, int numSamples)
    {
        // The provider format is validated first, so the channel and buffer lists are set up
        // before they are read.
        ValidateFormatProvider();
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmScopeChannel* channel = GetProvider(i);
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            // A buffer whose channel is missing is not filled, and a missing buffer is skipped.
            if (channel != null && buffer != null)
            {
                Module1.CcmScopeChannel_FillSampleBuffer(channel, buffer, startSample, numSamples);
            }
        }
    }

    protected override unsafe void CopyToClientBytes(long startSample, int startElement, int numElements, byte[,] clientBytes)
    {
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            for (int n = 0; n < numElements; n++)
            {
                // Buffer position n is the n-th sample of the last fill; a missing buffer gives
                // zeros for its channel.
                short sample = buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0;
                // High byte first: sample 0x1234 puts 0x12 in column 2i and 0x34 in column 2i+1,
                // and sample -2 gives 0xFF then 0xFE.
                clientBytes[startElement + n, 2 * i] = (byte)(sample >> 8);
                clientBytes[startElement + n, 2 * i + 1] = (byte)sample;
            }
        }
    }

    protected override unsafe void CopyToClientBytes1D(long startSample, int startElement, int numElements, byte[] clientBytes)
    {
        for (int i = 0, count = NumProviders(); i < count; i++)
        {
            CcmSampleBuffer* buffer = GetSampleBuffer(i);
            for (int n = 0; n < numElements; n++)
            {
                short sample = buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0;
                // Rows are m_clientBytesPerRecord wide: with 4 bytes per record, startElement 3, n
                // 1 and channel 1, the high byte goes to (3+1)*4+2 = 18.
                int at = (startElement + n) * m_clientBytesPerRecord + 2 * i;
                clientBytes[at] = (byte)(sample >> 8);
                clientBytes[at + 1] = (byte)sample;
            }
        }
    }

    /// <summary>Each record as its samples in decimal, joined by the string separator.</summary>
    protected override unsafe void CopyToClientStrings(long startSample, int startElement, int numElements, string[] clientStrings)
    {
        int count = NumProviders();
        for (int n = 0; n < numElements; n++)
        {
            StringBuilder record = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    record.Append(m_stringSeparator);
                }
                CcmSampleBuffer* buffer = GetSampleBuffer(i);
                // The short is written in decimal, so samples 12 and -3 with separator "," give
                // "12,-3"; a missing buffer writes 0.
                record.Append(buffer != null ? Module1.CcmSampleBuffer_GetAt(buffer, n) : (short)0);
            }
            clientStrings[startElement + n] = record.ToString();
        }
    }
}
