// Stands in for the native host application: its heap, mapped below 2 GiB because the bridge keeps native pointers in int.
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    const int PROT_READ_WRITE = 3;
    const int MAP_PRIVATE_ANONYMOUS_NORESERVE = 0x02 | 0x20 | 0x4000;
    const int MAP_FIXED_NOREPLACE = 0x100000;
    const long ArenaBase = 0x20000000;
    const long ArenaSize = 0x10000000;

    static readonly object s_arenaLock = new object();
    static byte* s_arenaNext;
    static byte* s_arenaEnd;

    [DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
    static extern IntPtr libc_mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    static void MapArena()
    {
        for (long at = ArenaBase; at < 0x70000000; at += ArenaSize)
        {
            IntPtr p = libc_mmap((IntPtr)at, (UIntPtr)(ulong)ArenaSize, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS_NORESERVE | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
            if ((long)p == at)
            {
                s_arenaNext = (byte*)p;
                s_arenaEnd = (byte*)p + ArenaSize;
                return;
            }
        }
        throw new OutOfMemoryException("no room for the native heap below 2 GiB");
    }

    /// <summary>operator new: zeroed, 8-byte aligned memory at an address that fits in an int.</summary>
    internal static void* @new(uint nSize)
    {
        lock (s_arenaLock)
        {
            if (s_arenaNext == null)
                MapArena();
            uint size = (Math.Max(nSize, 1u) + 7u) & ~7u;
            if (s_arenaNext + size > s_arenaEnd)
                throw new OutOfMemoryException();
            byte* p = s_arenaNext;
            s_arenaNext += size;
            return p;
        }
    }

    /// <summary>Allocates one native object of the given stand-in type.</summary>
    internal static T* NativeNew<T>() where T : unmanaged
    {
        return (T*)@new((uint)sizeof(T));
    }

    /// <summary>A native zero-terminated string copy of a managed one.</summary>
    internal static sbyte* NativeString(string s)
    {
        byte[] bytes = System.Text.Encoding.Default.GetBytes(s ?? "");
        sbyte* p = (sbyte*)@new((uint)bytes.Length + 1);
        Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
        return p;
    }
    // The blocks given back with operator delete; the bump arena does not reuse them.
    static readonly System.Collections.Generic.HashSet<long> s_deletedBlocks = new System.Collections.Generic.HashSet<long>();

    /// <summary>operator delete: the block is given back; deleting it twice is an error, as on the host's heap.</summary>
    internal static void delete(void* p)
    {
        if (p == null)
            return;
        lock (s_arenaLock)
        {
            if (!s_deletedBlocks.Add((long)p))
                throw new InvalidOperationException("block deleted twice");
        }
    }
}
