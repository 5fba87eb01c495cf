// Stands in for the native host application: the trigger helpers that read a bridge cell.
using System;
using System.Runtime.InteropServices;

internal static unsafe class TrigUtil
{
    /// <summary>True while the bridged cell is still listed on the bridge cell.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AFCIsBtCellActive(CnetmAfcBridgeCell* pBridge)
    {
        return pBridge != null && Module1.ddr(pBridge);
    }

    /// <summary>The CafcBridgedCell.AfcFlags of the change being delivered.</summary>
    internal static uint AFCGetBridgedAfcFlags(CnetmAfcBridgeCell* pBridge)
    {
        return Module1.ddu(pBridge);
    }
}
