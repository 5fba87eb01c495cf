// Stands in for the native host application: the Win32 file, sleep and critical-section calls it makes for the bridge.
using System;
using System.IO;

internal unsafe partial class Module1
{
    /// <summary>Copies the file; with bFailIfExists an existing target fails the call (0).</summary>
    internal static int CopyFileA(sbyte* lpExistingFileName, sbyte* lpNewFileName, int bFailIfExists)
    {
        try
        {
            File.Copy(new string(lpExistingFileName), new string(lpNewFileName), bFailIfExists == 0);
            return 1;
        }
        catch (IOException)
        {
            return 0;
        }
        catch (UnauthorizedAccessException)
        {
            return 0;
        }
    }
    internal static void Sleep(uint dwMilliseconds)
    {
        System.Threading.Thread.Sleep((int)dwMilliseconds);
    }

    // The lock each critical section stands for, by its address.
    static readonly System.Collections.Generic.Dictionary<int, object> s_criticalSections = new System.Collections.Generic.Dictionary<int, object>();

    static object CriticalSectionLock(_RTL_CRITICAL_SECTION* cs)
    {
        lock (s_criticalSections)
        {
            if (!s_criticalSections.TryGetValue((int)cs, out object o))
                s_criticalSections[(int)cs] = o = new object();
            return o;
        }
    }

    internal static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* cs)
    {
        lock (s_criticalSections)
            s_criticalSections[(int)cs] = new object();
    }

    /// <summary>Enters the section; the thread that holds it may enter again.</summary>
    internal static void EnterCriticalSection(_RTL_CRITICAL_SECTION* cs)
    {
        System.Threading.Monitor.Enter(CriticalSectionLock(cs));
    }

    internal static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* cs)
    {
        object o = CriticalSectionLock(cs);
        if (System.Threading.Monitor.IsEntered(o))
            System.Threading.Monitor.Exit(o);
    }
}
