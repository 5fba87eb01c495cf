// Stands in for the native host application: MFC's CSingleLock over a critical section.
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    // MFC's CSingleLock: +0 the sync object (a CCriticalSection, whose section is at +8), +8 whether it is held.

    /// <summary>CSingleLock::Unlock: leaves the section when the lock holds it.</summary>
    internal static int ffc(CSingleLock* self)
    {
        if (*(int*)((byte*)self + 8) != 0)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)(*(int*)self + 8));
            *(int*)((byte*)self + 8) = 0;
        }
        return 1;
    }
}
