// Stands in for the native host application: the C runtime functions the bridge calls.
using System;

internal unsafe partial class Module1
{
    const int EINVAL = 22;
    const int ERANGE = 34;

    /// <summary>memcpy_s: 0 on success; EINVAL for a null buffer, ERANGE (and a cleared target) when count exceeds the target size.</summary>
    internal static int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count == 0)
            return 0;
        if (dest == null)
            return EINVAL;
        if (src == null)
        {
            for (uint i = 0; i < destSize; i++)
                ((byte*)dest)[i] = 0;
            return EINVAL;
        }
        if (destSize < count)
        {
            for (uint i = 0; i < destSize; i++)
                ((byte*)dest)[i] = 0;
            return ERANGE;
        }
        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }
}
