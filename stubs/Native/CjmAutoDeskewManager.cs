// Stands in for the native host application: the LA auto-deskew manager and its data-valid-window setup.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>A span of time in picoseconds: +0 the start, +8 the end.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct JmTimeRange
{
    public long m_start;
    public long m_end;
}

/// <summary>+132 the data-valid-window setup, +160 the deskew engine (both native objects kept as 32-bit pointers; 0 when none).</summary>
[StructLayout(LayoutKind.Explicit, Size = 164)]
public unsafe struct CjmAutoDeskewManager
{
    [FieldOffset(132)] internal int m_pDPSetup;
    [FieldOffset(160)] internal int m_pManager;
}

/// <summary>What a deskew engine or a data-valid-window setup holds.</summary>
internal sealed class StandInDeskewState
{
    internal JmTimeRange Range;
    internal readonly List<string> Channels = new List<string>();
    internal readonly Dictionary<string, JmTimeRange> ViolationWindows = new Dictionary<string, JmTimeRange>();
    internal long PicosecondsPerStep = 1;
    internal long StepsPerUnit = 1;
}

internal unsafe partial class Module1
{
    static readonly Dictionary<uint, StandInDeskewState> s_deskewStates = new Dictionary<uint, StandInDeskewState>();

    /// <summary>A deskew manager as the host makes one, with a deskew engine (stepping in picosecondsPerStep / stepsPerUnit) and a data-valid-window setup.</summary>
    internal static CjmAutoDeskewManager* NewCjmAutoDeskewManager(long picosecondsPerStep, long stepsPerUnit)
    {
        CjmAutoDeskewManager* self = NativeNew<CjmAutoDeskewManager>();
        void* engine = @new(4);
        void* setup = @new(4);
        lock (s_deskewStates)
        {
            s_deskewStates[(uint)(int)engine] = new StandInDeskewState { PicosecondsPerStep = picosecondsPerStep, StepsPerUnit = stepsPerUnit };
            s_deskewStates[(uint)(int)setup] = new StandInDeskewState();
        }
        self->m_pManager = (int)engine;
        self->m_pDPSetup = (int)setup;
        return self;
    }

    static StandInDeskewState DeskewStateOf(uint handle)
    {
        lock (s_deskewStates)
            return s_deskewStates[handle];
    }

    /// <summary>Sets the span of acquired data the deskew analyses.</summary>
    internal static JmAutoDeskewStatus fux(uint manager, JmTimeRange* range)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
            state.Range = *range;
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>Adds the channel to those the deskew adjusts.</summary>
    internal static JmAutoDeskewStatus fuw(uint manager, sbyte* chanName)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        string name = new string(chanName);
        lock (state)
        {
            if (!state.Channels.Contains(name))
                state.Channels.Add(name);
        }
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>Takes the channel out of those the deskew adjusts.</summary>
    internal static JmAutoDeskewStatus fuv(uint manager, sbyte* chanName)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
            state.Channels.Remove(new string(chanName));
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>Resets the engine: with bAll set, its channel list is emptied too.</summary>
    internal static void fuu(uint manager, int bAll)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
        {
            state.Range = default(JmTimeRange);
            if (bAll != 0)
                state.Channels.Clear();
        }
    }

    /// <summary>Stores the channel's violation window in the data-valid-window setup.</summary>
    internal static JmAutoDeskewStatus fut(uint dpSetup, sbyte* chanName, JmTimeRange violationWindow)
    {
        StandInDeskewState state = DeskewStateOf(dpSetup);
        lock (state)
            state.ViolationWindows[new string(chanName)] = violationWindow;
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>Reads the channel's violation window; a channel never set has an empty window.</summary>
    internal static JmAutoDeskewStatus fus(uint dpSetup, sbyte* chanName, JmTimeRange* violationWindow)
    {
        StandInDeskewState state = DeskewStateOf(dpSetup);
        lock (state)
        {
            state.ViolationWindows.TryGetValue(new string(chanName), out JmTimeRange window);
            *violationWindow = window;
        }
        return JmAutoDeskewStatus.AutoDeskewOK;
    }

    /// <summary>The channel's position among those the deskew adjusts, or -1.</summary>
    internal static int fuq(uint manager, sbyte* chanName)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
            return state.Channels.IndexOf(new string(chanName));
    }

    /// <summary>The time moved by the skew: picoseconds plus the skew's steps in picoseconds.</summary>
    internal static long fup(uint manager, long picoseconds, long skew)
    {
        return picoseconds + fum(manager, skew);
    }

    /// <summary>The engine's step: numerator picoseconds per denominator steps.</summary>
    internal static void fuo(uint manager, long* numerator, long* denominator)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
        {
            *numerator = state.PicosecondsPerStep;
            *denominator = state.StepsPerUnit;
        }
    }

    /// <summary>Skew steps to picoseconds.</summary>
    internal static long fum(uint manager, long skew)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
            return skew * state.PicosecondsPerStep / state.StepsPerUnit;
    }

    /// <summary>Picoseconds to skew steps (rounded toward zero).</summary>
    internal static long ful(uint manager, long picoseconds)
    {
        StandInDeskewState state = DeskewStateOf(manager);
        lock (state)
            return picoseconds * state.StepsPerUnit / state.PicosecondsPerStep;
    }
}
