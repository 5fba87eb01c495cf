// Stands in for the native host application: the colour maps of its colour schemes.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    const int CLR_INVALID = -1;

    // The colours of each application's schemes, by scheme and colour name (case-insensitive, as the host's names are).
    static readonly Dictionary<(int, string), int> s_colorMaps = new Dictionary<(int, string), int>();

    static string ColorKey(string scheme, string name)
    {
        return (scheme + "\n" + name).ToUpperInvariant();
    }

    /// <summary>The scheme's colour of that name, or CLR_INVALID when the scheme has none.</summary>
    internal static int CddColorMap_Lookup(int app, ATL.CAtlString* scheme, sbyte* colorName)
    {
        string key = ColorKey(CString_Value((sbyte*)*(int*)scheme), CString_Value(colorName));
        lock (s_colorMaps)
            return s_colorMaps.TryGetValue((app, key), out int color) ? color : CLR_INVALID;
    }
}
