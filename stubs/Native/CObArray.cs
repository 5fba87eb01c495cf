// Stands in for the native host application: the MFC object array (CObArray).
using System.Runtime.InteropServices;

/// <summary>The CPtrArray layout: +4 the slots (32-bit pointers), +8 the size, +12 the allocated size.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CObArray
{
    [FieldOffset(0)] internal CPtrArray m_array;
}

internal unsafe partial class Module1
{
    /// <summary>CObArray::GetAt.</summary>
    internal static CObject* CObArray_GetAt(CObArray* self, int nIndex)
    {
        return (CObject*)CPtrArray_GetAt(&self->m_array, nIndex);
    }
}
