// Stands in for the native host application: the module driver of a configurable module.
using System.Runtime.InteropServices;

public unsafe struct CcymModuleDriver
{
    /// <summary>One register block of the driver, 8 bytes as the archive code moves it.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct RegisterBlock
    {
    }
}
