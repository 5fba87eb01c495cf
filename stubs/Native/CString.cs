// Stands in for the native host application: MFC's CString, a slot holding a pointer to its zero-terminated characters.
using System;

internal unsafe partial class Module1
{
    /// <summary>A native copy of the characters (an empty string for null), as a CString's data pointer.</summary>
    internal static sbyte* CString_Copy(sbyte* psz)
    {
        return NativeString(psz != null ? new string(psz) : "");
    }

    /// <summary>CString::Compare: ordinal, case-sensitive; negative, zero or positive.</summary>
    internal static int fby(ATL.i* str, sbyte* psz)
    {
        return Math.Sign(string.CompareOrdinal(CString_Value((sbyte*)*(int*)str), CString_Value(psz)));
    }

    /// <summary>CString::CompareNoCase.</summary>
    internal static int CddCString_CompareNoCase(ATL.CAtlString* str, sbyte* psz)
    {
        return Math.Sign(string.Compare(CString_Value((sbyte*)*(int*)str), CString_Value(psz), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>CSimpleString's operator PCXSTR: the string's characters.</summary>
    internal static sbyte* CddCString_Operator_ACString(ATL.CSimpleString* str)
    {
        sbyte* psz = (sbyte*)*(int*)str;
        if (psz == null)
        {
            psz = CString_Copy(null);
            *(int*)str = (int)psz;
        }
        return psz;
    }

    /// <summary>CString's destructor: the slot lets go of its characters.</summary>
    internal static void CStringDelete(ATL.CAtlString* str)
    {
        *(int*)str = 0;
    }

    /// <summary>CSimpleString::GetString: the characters; an empty string when the slot holds none.</summary>
    internal static sbyte* fax(ATL.bb* str)
    {
        return CddCString_Operator_ACString((ATL.CSimpleString*)str);
    }

    /// <summary>CSimpleString::IsEmpty.</summary>
    internal static bool fgy(ATL.bb* str)
    {
        sbyte* psz = (sbyte*)*(int*)str;
        return psz == null || *psz == 0;
    }

    /// <summary>CString's destructor (on the ATL.i form): the slot lets go of its characters.</summary>
    internal static void faw(ATL.i* str)
    {
        *(int*)str = 0;
    }

    static string CString_Value(sbyte* psz)
    {
        return psz != null ? new string(psz) : "";
    }

    /// <summary>Sets the CString in the slot to a copy of the managed string.</summary>
    internal static void CString_Set(void* str, string value)
    {
        *(int*)str = (int)NativeString(value);
    }
}

namespace ATL
{
    /// <summary>A CString slot: a 32-bit pointer to its zero-terminated characters.</summary>
    public unsafe struct CString
    {
        internal int m_psz;

        /// <summary>CSimpleString::GetString: the characters; an empty string when the slot holds none.</summary>
        public sbyte* GetString()
        {
            return m_psz != 0 ? (sbyte*)m_psz : Module1.CString_Copy(null);
        }
    }
}
