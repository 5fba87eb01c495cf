// Stands in for the native host application: an offline module configuration (a serial module set up without its hardware).
using System.Runtime.InteropServices;

/// <summary>+0 the cell (its string is the module name), +24 the channel counts of its physical modules.</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe struct CcymConfig
{
    [FieldOffset(0)] internal CafcCell m_cell;
    [FieldOffset(24)] internal gw* m_chanPerModule;
}

internal unsafe partial class Module1
{
    internal static CcymConfig* NewCcymConfig(string name, int[] channelsPerModule)
    {
        CcymConfig* config = NativeNew<CcymConfig>();
        CafcCell_SetString(&config->m_cell, name);
        config->m_chanPerModule = NewChannelsPerModule(channelsPerModule);
        return config;
    }

    internal static gw* CcymConfig_GetChannelsPerModule(CcymConfig* self)
    {
        return self->m_chanPerModule;
    }

    internal static string CcymConfig_GetName(CcymConfig* self)
    {
        return CafcCell_GetString(&self->m_cell);
    }
}
