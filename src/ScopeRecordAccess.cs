/*
 * Scope reader that builds its format from channel names, given directly or as the Name of an
 * IChannelGroup. Each name is looked up on the instrument; its channel is appended to m_providers,
 * a new sample buffer is appended to m_sampleBufs, and two bytes are added to the record size.
 * Both validators clear the previous member data first. If any entry fails, they clear it again
 * and report false, so a format is all-or-nothing. Dispose releases nothing of its own before
 * RecordAccess's dispose runs.
 */
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.Common;

internal partial class ScopeRecordAccess : RecordAccess
{
    public ScopeRecordAccess()
    {
    }

    private void ReleaseResources()
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatLogical(string[] groupings)
    {
        // Without an instrument no channel can be found, so the format fails before the current
        // one is cleared.
        if (GetInstrument() == null)
        {
            return false;
        }
        // Starts from an empty format; a null or empty list then fails with nothing selected.
        ClearMemberData();
        if (groupings != null && 0 < groupings.Length)
        {
            int index = 0;
            while (true)
            {
                string name = groupings[index];
                CcmScopeChannel* channelByName = GetChannelByName(name);
                if (channelByName == null)
                {
                    break;
                }
                CObArray* providers = m_providers;
                // The channel goes at the end: the index passed is the current count read from the
                // list.
                Module1.feh(providers, *(int*)((nint)providers + 8), (CObject*)channelByName);
                CcmSampleBuffer* memory = (CcmSampleBuffer*)Module1.@new(64u);
                CcmSampleBuffer* sampleBuffer;
                // constructed stays false only if the call on the new memory throws; the finally
                // then frees the memory before the exception leaves. A failed allocation instead
                // stores a null buffer.
                bool constructed = false;
                try
                {
                    if (memory != null)
                    {
                        sampleBuffer = Module1.feg(memory);
                        constructed = true;
                    }
                    else
                    {
                        sampleBuffer = null;
                        constructed = true;
                    }
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.delete(memory);
                    }
                }
                en* sampleBufs = m_sampleBufs;
                Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), sampleBuffer);
                // Each channel adds two bytes to a record, so three names add six bytes.
                m_clientBytesPerRecord += 2;
                index++;
                if (index < groupings.Length)
                {
                    continue;
                }
                return true;
            }
            // An unknown name drops every channel added before it, so no partial format is left
            // behind.
            ClearMemberData();
            return false;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected override unsafe bool ValidateFormatObjects(object[] objects)
    {
        if (GetInstrument() == null)
        {
            return false;
        }
        ClearMemberData();
        if (objects != null)
        {
            int count = objects.Length;
            if (count > 0)
            {
                int index = 0;
                while (true)
                {
                    object obj = objects[index];
                    // An entry that is not an IChannelGroup ends the loop like an unknown name and
                    // clears the format.
                    if (!(obj is IChannelGroup channelGroup))
                    {
                        break;
                    }
                    string name = channelGroup.Name;
                    CcmScopeChannel* channelByName = GetChannelByName(name);
                    if (channelByName == null)
                    {
                        break;
                    }
                    CObArray* providers = m_providers;
                    Module1.feh(providers, *(int*)((nint)providers + 8), (CObject*)channelByName);
                    CcmSampleBuffer* memory = (CcmSampleBuffer*)Module1.@new(64u);
                    CcmSampleBuffer* sampleBuffer;
                    bool constructed = false;
                    try
                    {
                        if (memory != null)
                        {
                            sampleBuffer = Module1.feg(memory);
                            constructed = true;
                        }
                        else
                        {
                            sampleBuffer = null;
                            constructed = true;
                        }
                    }
                    finally
                    {
                        if (!constructed)
                        {
                            Module1.delete(memory);
                        }
                    }
                    en* sampleBufs = m_sampleBufs;
                    Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), sampleBuffer);
                    m_clientBytesPerRecord += 2;
                    index++;
                    if (index < objects.Length)
                    {
                        continue;
                    }
                    return true;
                }
                ClearMemberData();
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// This class's ReleaseResources holds nothing. base.Dispose(true) runs RecordAccess's cleanup
    /// and sits in the finally, so it runs even if the first step throws.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
