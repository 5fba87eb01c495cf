// Stands in for the native host application: the callback object a native caller hands with a status-message button or progress bar.
using System;
using System.Runtime.InteropServices;

/// <summary>+0 the number of times the button was pressed; +4 the progress, in percent, the caller reports.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CnetmStatusCallback
{
    [FieldOffset(0)] internal int m_nButtonPresses;
    [FieldOffset(4)] internal int m_nProgress;
}

internal unsafe partial class Module1
{
    /// <summary>The button was pressed: the callback records it.</summary>
    internal static void CnetmStatusCallback_OnButton(CnetmStatusCallback* pCallback)
    {
        pCallback->m_nButtonPresses++;
    }

    internal static int CnetmStatusCallback_GetButtonPresses(CnetmStatusCallback* pCallback)
    {
        return pCallback->m_nButtonPresses;
    }

    /// <summary>The progress the native caller has reached.</summary>
    internal static int CnetmStatusCallback_GetProgress(CnetmStatusCallback* pCallback)
    {
        return pCallback->m_nProgress;
    }

    internal static void CnetmStatusCallback_SetProgress(CnetmStatusCallback* pCallback, int percent)
    {
        pCallback->m_nProgress = percent;
    }
}
