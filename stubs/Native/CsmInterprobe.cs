// Stands in for the native host application: the interprobe that joins modules, by the cards its sections hold.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    // The section (1-based) each card sits in, by interprobe.
    static readonly Dictionary<(IntPtr, int), int> s_interprobeSections = new Dictionary<(IntPtr, int), int>();

    internal static void CsmInterprobe_SetCardSection(CsmInterprobe* interprobe, int card, int section)
    {
        lock (s_interprobeSections)
            s_interprobeSections[((IntPtr)interprobe, card)] = section;
    }

    /// <summary>The section holding the card, 0 when no section holds it.</summary>
    internal static int CsmInterprobeGetSectionFromCard(CsmInterprobe* interprobe, int card)
    {
        lock (s_interprobeSections)
            return s_interprobeSections.TryGetValue(((IntPtr)interprobe, card), out int section) ? section : 0;
    }

    // The analog outputs each card's section offers, and the probe channel fed to each output.
    static readonly Dictionary<(IntPtr, int), int> s_interprobeAnalogOutputs = new Dictionary<(IntPtr, int), int>();
    static readonly Dictionary<(IntPtr, int, int), string> s_interprobeAnalogFeeds = new Dictionary<(IntPtr, int, int), string>();

    internal static void CsmInterprobe_SetAnalogOutputCount(CsmInterprobe* interprobe, int card, int count)
    {
        lock (s_interprobeAnalogOutputs)
            s_interprobeAnalogOutputs[((IntPtr)interprobe, card)] = count;
    }

    /// <summary>How many analog (D/A) outputs the card offers through the interprobe; 0 when none.</summary>
    internal static int CsmInterprobe_GetAnalogOutputCount(CsmInterprobe* interprobe, int card)
    {
        lock (s_interprobeAnalogOutputs)
            return s_interprobeAnalogOutputs.TryGetValue(((IntPtr)interprobe, card), out int count) ? count : 0;
    }

    /// <summary>Routes the named probe channel of the card to one of its analog outputs.</summary>
    internal static void CsmInterprobe_SetAnalogFeed(CsmInterprobe* interprobe, int card, int output, string channelName)
    {
        lock (s_interprobeAnalogFeeds)
            s_interprobeAnalogFeeds[((IntPtr)interprobe, card, output)] = channelName;
    }
}
