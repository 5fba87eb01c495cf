// Stands in for the native host application: the custom clock a support package defines, its options, and the clock manager.
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// The clock manager of an instrument: its clock module names the support package in use.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct ClockManager
{
    public ClockModule m_clockModule;
}

[StructLayout(LayoutKind.Sequential)]
public unsafe struct ClockModule
{
    /// <summary>The support package name cell (its string slot holds the name).</summary>
    public CafcStringCell* m_supportPkgName;
}

/// <summary>
/// A custom clock: the CafcCell header (its string is the clock's name), cells kept as 32-bit
/// pointers at +24 data-expansion offset, +28 asynchronous sample period, +32 state speed, +36 the
/// features the package offers (bit 0 data expansion, bit 1 asynchronous, bit 2 state speed);
/// +0x78 the custom options and +0x88 the maximum clock rate cell, both native pointers.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 0x90)]
public unsafe struct CjmCustomClock
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_pDataExpansionOffset;
    [FieldOffset(28)] internal int m_pAsyncSamplePeriod;
    [FieldOffset(32)] internal int m_pStateSpeed;
    [FieldOffset(36)] internal int m_nFeatures;
    [FieldOffset(0x78)] public CjmCustomOptions* m_pCustomOptions;
    [FieldOffset(0x88)] internal CafcCell* m_pMaxClockRate;

    internal const int FeatureDataExpansion = 1;
    internal const int FeatureAsync = 2;
    internal const int FeatureStateSpeed = 4;

    public ATL.CString* GetName()
    {
        fixed (CafcCell* cell = &m_cell)
            return Module1.CafcCell_GetCString(cell);
    }

    public CafcCell* GetDataExpansionOffsetCell() => (CafcCell*)m_pDataExpansionOffset;
    public CafcCell* GetAsyncSamplePeriodCell() => (CafcCell*)m_pAsyncSamplePeriod;
    public CafcCell* GetStateSpeedCell() => (CafcCell*)m_pStateSpeed;
    public int IsDataExpansionSupported() => (m_nFeatures & FeatureDataExpansion) != 0 ? 1 : 0;
    public int IsAsyncSupported() => (m_nFeatures & FeatureAsync) != 0 ? 1 : 0;
    public int IsStateSpeedSupported() => (m_nFeatures & FeatureStateSpeed) != 0 ? 1 : 0;
    public long GetDataExpansionOffset() => ((CafcCell*)m_pDataExpansionOffset)->m_value;
    public long GetAsyncSamplePeriod() => ((CafcCell*)m_pAsyncSamplePeriod)->m_value;
    public long GetStateSpeed() => ((CafcCell*)m_pStateSpeed)->m_value;
}

/// <summary>
/// The custom options of a support package: the CafcCell header (told when a selection changes)
/// and +24 the key of the option list kept by the stand-in.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public unsafe struct CjmCustomOptions
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal int m_key;

    /// <summary>One option: its actual and display names, its selections, and the one selected.</summary>
    internal sealed class Option
    {
        internal string Actual;
        internal string Name;
        internal readonly List<string> SelectionNames = new List<string>();
        internal readonly List<int> SelectionSlots = new List<int>();
        internal int Selected;
    }

    internal static readonly Dictionary<int, List<Option>> s_options = new Dictionary<int, List<Option>>();

    List<Option> Options
    {
        get
        {
            lock (s_options)
                return s_options.TryGetValue(m_key, out var list) ? list : new List<Option>();
        }
    }

    public int GetCount() => Options.Count;
    public int GetNoOfCustomOptions() => GetCount();

    public sbyte* GetName(int index, OptionOrSelectionType type)
    {
        Option o = Options[index];
        return Module1.NativeString(type == OptionOrSelectionType.Actual ? o.Actual : o.Name);
    }

    public sbyte* GetCustomOption(int index, OptionOrSelectionType type) => GetName(index, type);

    public int GetSelectionCount(int index) => Options[index].SelectionNames.Count;
    public int GetNoOfSelections(int index) => GetSelectionCount(index);

    /// <summary>The selection as a CString slot (the native keeps one per selection and type).</summary>
    public ATL.CString* GetSelectionName(int index, int selection, OptionOrSelectionType type)
    {
        Option o = Options[index];
        int slot = o.SelectionSlots[2 * selection + (type == OptionOrSelectionType.Actual ? 0 : 1)];
        return (ATL.CString*)slot;
    }

    public ATL.CString* GetSelectionByIndex(int index, int selection, OptionOrSelectionType type) => GetSelectionName(index, selection, type);

    public int CurrentSelection(int index) => Options[index].Selected;
    public int GetSelectedIndex(int index) => CurrentSelection(index);

    /// <summary>Selects the entry of the option and tells the watchers of the options.</summary>
    public void CurrentSelection(int index, int select)
    {
        Option o = Options[index];
        if (select < 0 || select >= o.SelectionNames.Count || o.Selected == select)
            return;
        o.Selected = select;
        fixed (CafcCell* cell = &m_cell)
            Module1.CafcCell_SetValue(cell, cell->m_value + 1);
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The custom clock a support package defines: its name, the features it offers (the Feature
    /// bits), its cells, and its options, each with the names of its selections (the first selected).
    /// </summary>
    internal static CjmCustomClock* NewCjmCustomClock(string name, int features, (string name, string[] selections)[] options)
    {
        CjmCustomClock* clock = NativeNew<CjmCustomClock>();
        CafcCell_SetString(&clock->m_cell, name);
        clock->m_pDataExpansionOffset = (int)NewCell(0);
        clock->m_pAsyncSamplePeriod = (int)NewCell(0);
        clock->m_pStateSpeed = (int)NewCell(JM_DEFAULT_MAX_SYNC_SPEED);
        clock->m_nFeatures = features;
        clock->m_pMaxClockRate = NewCell(0);

        CjmCustomOptions* customOptions = NativeNew<CjmCustomOptions>();
        customOptions->m_key = (int)customOptions;
        var list = new List<CjmCustomOptions.Option>();
        foreach ((string optionName, string[] selections) in options)
        {
            var option = new CjmCustomOptions.Option { Actual = optionName, Name = optionName };
            foreach (string selection in selections)
            {
                int slot = (int)NewCString(selection);
                option.SelectionNames.Add(selection);
                option.SelectionSlots.Add(slot);
                option.SelectionSlots.Add(slot);
            }
            list.Add(option);
        }
        lock (CjmCustomOptions.s_options)
            CjmCustomOptions.s_options[customOptions->m_key] = list;
        clock->m_pCustomOptions = customOptions;
        return clock;
    }

    /// <summary>A CString slot in the arena holding a copy of the string.</summary>
    internal static ATL.CString* NewCString(string value)
    {
        ATL.CString* s = NativeNew<ATL.CString>();
        s->m_psz = (int)NativeString(value ?? "");
        return s;
    }

    /// <summary>The cell's string as a CString slot.</summary>
    internal static ATL.CString* CafcCell_GetCString(CafcCell* cell)
    {
        return NewCString(CafcCell_GetString(cell));
    }

    /// <summary>The state speed a custom clock reports while it runs at the package's maximum.</summary>
    internal const long JM_DEFAULT_MAX_SYNC_SPEED = 0;
}
