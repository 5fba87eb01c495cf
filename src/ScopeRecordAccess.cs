using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Microsoft.VisualC;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA.SetupWindow;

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
        if (GetInstrument() == null)
        {
            return false;
        }
        // Clearing first keeps a second format call from stacking on the layout of the one before
        // it.
        ClearMemberData();
        if (groupings != null && 0 < groupings.Length)
        {
            int num = 0;
            while (true)
            {
                string name = groupings[num];
                CcmScopeChannel* channelByName = GetChannelByName(name);
                if (channelByName == null)
                {
                    // The first name that matches no channel stops the loop, and the whole format
                    // is rejected.
                    break;
                }
                CObArray* providers = m_providers;
                // This appends the channel at the current provider count, so providers keep the
                // order of the groupings.
                Module1.feh(providers, *(int*)((nint)providers + 8), (CObject*)channelByName);
                // Room for a 64-byte native sample buffer is allocated here. If construction does
                // not complete, the finally block frees that memory.
                CcmSampleBuffer* addr = (CcmSampleBuffer*)Module1.@new(64u);
                CcmSampleBuffer* result;
                bool flag2 = false;
                try
                {
                    if (addr != null)
                    {
                        result = Module1.feg(addr);
                        flag2 = true;
                    }
                    else
                    {
                        // A failed allocation is stored as a null buffer entry, which keeps the
                        // buffer and provider counts equal.
                        result = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete(addr);
                    }
                }
                en* sampleBufs = m_sampleBufs;
                // This appends one sample buffer per provider at the buffer count, so buffer i
                // always pairs with provider i.
                Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), result);
                m_clientBytesPerRecord += 2;
                num++;
                if (num < groupings.Length)
                {
                    continue;
                }
                return true;
            }
            // This clears the providers and buffers already added for earlier names, so a rejected
            // format never leaves a partial layout behind.
            ClearMemberData();
            return false;
        }
        // A null or empty grouping list is rejected, so at least one channel is always needed.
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
            int num = objects.Length;
            if (num > 0)
            {
                int num2 = 0;
                while (true)
                {
                    object obj = objects[num2];
                    // Each entry must be an IChannelGroup, and its Name is looked up the same way
                    // as a logical grouping name.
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
                    CcmSampleBuffer* addr = (CcmSampleBuffer*)Module1.@new(64u);
                    CcmSampleBuffer* result;
                    bool flag2 = false;
                    try
                    {
                        if (addr != null)
                        {
                            result = Module1.feg(addr);
                            flag2 = true;
                        }
                        else
                        {
                            result = null;
                            flag2 = true;
                        }
                    }
                    finally
                    {
                        if (!flag2)
                        {
                            Module1.delete(addr);
                        }
                    }
                    en* sampleBufs = m_sampleBufs;
                    Module1.fef((CPtrArray*)sampleBufs, *(int*)((nint)sampleBufs + 8), result);
                    // Each accepted channel group adds 2 bytes per record, the same as in
                    // ValidateFormatLogical.
                    m_clientBytesPerRecord += 2;
                    num2++;
                    if (num2 < objects.Length)
                    {
                        continue;
                    }
                    return true;
                }
                // A non-group entry or an unknown name rolls back every channel added before it.
                ClearMemberData();
                return false;
            }
        }
        // A null or empty object list is rejected.
        return false;
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e)
    {
        if (e)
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
