// Stands in for the native host application: an event of a search clause (what a sample must show).
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A cell: +0 the CafcCell header; +24 the event type (FCEventTypes); +28 the operator (the SDK
/// operator's number); +32 the compare state (DataCompare); +36 the lower-limit case use
/// (LimitTypes); +40 the first value (char*), +44 the second value (char*); +48 the first numeric
/// argument and +56 the second (femtoseconds for times, a count for samples); +64 the number of
/// numeric arguments given; +68 the channel group (CjmChannelGroup*) of a group event, +72 the
/// channel (CjmChannel*) of a channel event; +172 the search-condition cell, +216 the offset-type
/// cell and +220 the radix cell (CafcCell* each, as Module1ViewsAndControls.cs reads them).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 224)]
public unsafe struct CcmFSEventProperties
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_type;
    [FieldOffset(28)] internal int m_operator;
    [FieldOffset(32)] internal int m_compareState;
    [FieldOffset(36)] internal int m_lowerLimitUseCase;
    [FieldOffset(40)] internal int m_pszValue1;
    [FieldOffset(44)] internal int m_pszValue2;
    [FieldOffset(48)] internal long m_arg1;
    [FieldOffset(56)] internal long m_arg2;
    [FieldOffset(64)] internal int m_nArgs;
    [FieldOffset(68)] internal int m_pGroup;
    [FieldOffset(72)] internal int m_pChannel;
    [FieldOffset(172)] internal int m_pConditionCell;
    /// <summary>The option cell (0: the event joins the events before it with Or, else with And).</summary>
    [FieldOffset(176)] public int options;
    [FieldOffset(216)] internal int m_pOffsetTypeCell;
    [FieldOffset(220)] internal int m_pRadixCell;

    /// <summary>The search-condition cell (SearchCondition: passes or fails), as HWSearch reads it.</summary>
    public int criteria => m_pConditionCell;
}

internal unsafe partial class Module1
{
    internal static CcmFSEventProperties* NewSearchEvent(FCEventTypes type)
    {
        CcmFSEventProperties* ev = NativeNew<CcmFSEventProperties>();
        ev->m_type = (int)type;
        ev->m_pConditionCell = (int)NewCell(0);
        ev->m_pOffsetTypeCell = (int)NewCell(0);
        ev->m_pRadixCell = (int)NewCell((long)Radix.HEX_RADIX);
        return ev;
    }

    internal static Radix CcmFSEventProperties_GetRadix(CcmFSEventProperties* ev) { return (Radix)fbg(ev->m_pRadixCell); }
    internal static DataCompare CcmFSEventProperties_GetCompareState(CcmFSEventProperties* ev) { return (DataCompare)ev->m_compareState; }
    internal static LimitTypes CcmFSEventProperties_GetLowerLimitUseCase(CcmFSEventProperties* ev) { return (LimitTypes)ev->m_lowerLimitUseCase; }

    internal static void CcmFSEventProperties_SetOperator(CcmFSEventProperties* ev, int op)
    {
        ev->m_operator = op;
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets the values compared with (text in the given radix) and whether case matters.</summary>
    internal static void CcmFSEventProperties_SetValues(CcmFSEventProperties* ev, string value1, string value2, Radix radix, bool matchCase)
    {
        ev->m_pszValue1 = value1 != null ? (int)NativeString(value1) : 0;
        ev->m_pszValue2 = value2 != null ? (int)NativeString(value2) : 0;
        CafcCell_SetValue((CafcCell*)ev->m_pRadixCell, (long)radix);
        ev->m_compareState = (int)(matchCase ? DataCompare.DATACOMPARE_ENABLED : DataCompare.DATACOMPARE_DISABLED);
        ev->m_lowerLimitUseCase = (int)(matchCase ? LimitTypes.LIMIT_CASE_ON : LimitTypes.LIMIT_CASE_OFF);
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets the group a group event compares (null for none).</summary>
    internal static void CcmFSEventProperties_SetGroup(CcmFSEventProperties* ev, CjmChannelGroup* group)
    {
        ev->m_pGroup = (int)group;
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets the channel a channel event looks at (null for none).</summary>
    internal static void CcmFSEventProperties_SetChannel(CcmFSEventProperties* ev, CjmChannel* channel)
    {
        ev->m_pChannel = (int)channel;
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets the numeric arguments (one or two) and the offset type they are taken from.</summary>
    internal static void CcmFSEventProperties_SetArgs(CcmFSEventProperties* ev, int nArgs, long arg1, long arg2, int offsetType)
    {
        ev->m_nArgs = nArgs;
        ev->m_arg1 = arg1;
        ev->m_arg2 = arg2;
        CafcCell_SetValue((CafcCell*)ev->m_pOffsetTypeCell, offsetType);
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets a packet event's content and mask (kept as hex text in the two values).</summary>
    internal static void CcmFSEventProperties_SetPacketContent(CcmFSEventProperties* ev, byte[] content, byte[] mask)
    {
        ev->m_pszValue1 = content != null ? (int)NativeString(BitConverter.ToString(content).Replace("-", "")) : 0;
        ev->m_pszValue2 = mask != null ? (int)NativeString(BitConverter.ToString(mask).Replace("-", "")) : 0;
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>Sets a packet event's symbol layout: the number of symbol groups and the bits per symbol.</summary>
    internal static void CcmFSEventProperties_SetPacketSymbols(CcmFSEventProperties* ev, int groupCount, int bitsPerSymbol)
    {
        ev->m_arg1 = groupCount;
        ev->m_arg2 = bitsPerSymbol;
        CafcCell_NotifyWatchers(&ev->m_cell, AfcChangeReason.AFC_AFTER_FIELD_EDIT);
    }

    /// <summary>
    /// Whether a sample satisfies the event: an anything event every sample; a timestamp event a
    /// sample whose time lies in [arg1, arg2] (at or after arg1 with one argument); a sample event a
    /// sample whose number lies in [arg1, arg2] (at or after arg1 with one argument). A group
    /// event a sample where the value its group's channels read (bit 0 the group's first channel)
    /// equals the first value, or lies between the two values, in the event's radix: operator 0
    /// holds then, any other operator when not. A channel event a sample where its channel reads
    /// the level the operator names (0 or 1). The levels are the data source's acquired ones; a
    /// sample without levels satisfies neither. Packet events satisfy no sample.
    /// </summary>
    internal static bool CcmFSEventProperties_Matches(CcmFSEventProperties* ev, CcmDataSource* source, long sampleNumber, decimal timestamp)
    {
        switch ((FCEventTypes)ev->m_type)
        {
            case FCEventTypes.ANYTHING_EVENT:
                return true;
            case FCEventTypes.TIMESTAMP_EVENT:
            {
                long t = Seconds_ToFemtoseconds(timestamp);
                if (ev->m_nArgs == 0)
                    return true;
                return t >= ev->m_arg1 && (ev->m_nArgs < 2 || t <= ev->m_arg2);
            }
            case FCEventTypes.SAMPLE_EVENT:
                if (ev->m_nArgs == 0)
                    return true;
                return sampleNumber >= ev->m_arg1 && (ev->m_nArgs < 2 || sampleNumber <= ev->m_arg2);
            case FCEventTypes.GROUP_EVENT:
            {
                CjmChannelGroup* group = (CjmChannelGroup*)ev->m_pGroup;
                int fromBase = GroupRadixBase(CcmFSEventProperties_GetRadix(ev));
                if (group == null || ev->m_pszValue1 == 0 || fromBase == 0)
                    return false;
                long value = 0;
                for (int bit = group->m_channels.m_nSize - 1; bit >= 0; bit--)
                {
                    int level = ChannelLevel(source, CPtrArray_GetAt(&group->m_channels, bit), sampleNumber);
                    if (level < 0)
                        return false;
                    value = (value << 1) | (long)level;
                }
                long low = Convert.ToInt64(new string((sbyte*)ev->m_pszValue1), fromBase);
                long high = ev->m_pszValue2 != 0 ? Convert.ToInt64(new string((sbyte*)ev->m_pszValue2), fromBase) : low;
                return (value >= low && value <= high) == (ev->m_operator == 0);
            }
            case FCEventTypes.CHANNEL_EVENT:
                return ev->m_pChannel != 0 && ChannelLevel(source, (void*)ev->m_pChannel, sampleNumber) == ev->m_operator;
            default:
                return false;
        }
    }
}

internal unsafe partial class Module1
{
    /// <summary>The base a group value is written in, by radix; 0 for one that is not a number.</summary>
    static int GroupRadixBase(Radix radix)
    {
        switch (radix)
        {
            case Radix.BINARY_RADIX: return 2;
            case Radix.OCTAL_RADIX: return 8;
            case Radix.DECIMAL_RADIX: return 10;
            case Radix.HEX_RADIX: return 16;
            default: return 0;
        }
    }

    /// <summary>The acquired level (0 or 1) of the channel at the sample of the source's data set; -1 when none was acquired.</summary>
    static int ChannelLevel(CcmDataSource* source, void* channel, long sampleNumber)
    {
        byte[] levels = CcmInstrument_GetChannelSamples(source->instrument(), source->dataSet(), channel);
        return sampleNumber < levels.Length ? levels[sampleNumber] : -1;
    }

    // The group values of a hardware-searched event: the channel group name and its value, one
    // character per channel, most significant first ('0', '1', or 'X' for don't care).
    static readonly System.Collections.Generic.Dictionary<IntPtr, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>> s_eventGroups =
        new System.Collections.Generic.Dictionary<IntPtr, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>>();

    /// <summary>A group event with its condition, how it joins the events before it, and its group values.</summary>
    internal static CcmFSEventProperties* NewCcmFSEventProperties(int criteria, int option, System.Collections.Generic.KeyValuePair<string, string>[] groups)
    {
        CcmFSEventProperties* ev = NewSearchEvent(FCEventTypes.GROUP_EVENT);
        CafcCell_SetValue((CafcCell*)ev->m_pConditionCell, criteria);
        ev->options = (int)NewCell(option);
        lock (s_eventGroups)
            s_eventGroups[(IntPtr)ev] = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(groups);
        return ev;
    }

    internal static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> CcmFSEventProperties_GetGroups(CcmFSEventProperties* ev)
    {
        lock (s_eventGroups)
            return s_eventGroups.TryGetValue((IntPtr)ev, out System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> groups)
                ? groups : new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
    }
}
