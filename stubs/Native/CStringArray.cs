// Stands in for the native host application: MFC's CStringArray, an array of CString slots.
using System.Runtime.InteropServices;

/// <summary>The CArray layout (see CPtrArray): +4 the slots, each a 32-bit pointer to the characters, +8 the size, +12 the allocated size.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct CStringArray
{
    [FieldOffset(4)] internal int m_pData;
    [FieldOffset(8)] internal int m_nSize;
    [FieldOffset(12)] internal int m_nMaxSize;

    /// <summary>One CString of the array.</summary>
    public struct Element
    {
        internal int m_psz;

        /// <summary>The characters; an empty string when the slot holds none.</summary>
        public sbyte* GetString()
        {
            return m_psz != 0 ? (sbyte*)m_psz : Module1.CString_Copy(null);
        }
    }

    public int GetCount()
    {
        return m_nSize;
    }

    /// <summary>The size of the array.</summary>
    public int count
    {
        get { return m_nSize; }
    }

    /// <summary>The CString slot at the index.</summary>
    public ATL.CAtlString* get(int nIndex)
    {
        if (nIndex < 0 || nIndex >= m_nSize)
            throw new System.ArgumentOutOfRangeException(nameof(nIndex));
        return (ATL.CAtlString*)((int*)m_pData + nIndex);
    }

    public Element GetAt(int nIndex)
    {
        if (nIndex < 0 || nIndex >= m_nSize)
            throw new System.ArgumentOutOfRangeException(nameof(nIndex));
        Element e;
        e.m_psz = ((int*)m_pData)[nIndex];
        return e;
    }
}
