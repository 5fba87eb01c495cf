// Stands in for the native host application: the Win32 GUID and its conversion to a managed Guid.
using System;
using System.Runtime.InteropServices;

/// <summary>Data1, Data2, Data3 and the eight bytes of Data4, in the byte order of System.Guid.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
public unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public fixed byte Data4[8];
}

internal static unsafe partial class AFCAPICLR
{
    internal static Guid ToNETGuid(_GUID* pGuid)
    {
        return *(Guid*)pGuid;
    }
}
