// Stands in for the native host application: the kinds of change a bridged cell reports.
using System;
using System.Runtime.InteropServices;

public unsafe struct CafcBridgedCell
{
    [Flags]
    public enum AfcFlags : uint
    {
        AFC_BRIDGE_TRIGTEXT = 1,
        AFC_BRIDGE_TRIGDESC = 2,
        AFC_BRIDGE_POLARITY = 4,
    }
}
