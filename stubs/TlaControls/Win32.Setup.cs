// Stands in for the maker's Win32 helper assembly: the Zalrotor.Win32 namespace.
namespace Zalrotor.Win32
{
    /// <summary>Win32 message numbers the managed windows compare against.</summary>
    public static class NativeMethods
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_SYSKEYDOWN = 0x0104;
    }
}
