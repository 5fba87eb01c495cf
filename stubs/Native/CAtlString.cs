// Stands in for the native host application: ATL's CString (CAtlString), a slot holding a pointer to its zero-terminated characters.

namespace ATL
{
    /// <summary>A CString slot: a 32-bit pointer to its zero-terminated characters.</summary>
    public unsafe struct CAtlString
    {
        internal int m_psz;

        /// <summary>The characters; an empty string when the slot holds none.</summary>
        public sbyte* Data()
        {
            return m_psz != 0 ? (sbyte*)m_psz : Module1.CString_Copy(null);
        }

        /// <summary>CString::CompareNoCase: negative, zero or positive.</summary>
        public int CompareNoCase(sbyte* psz)
        {
            fixed (CAtlString* self = &this)
                return Module1.CddCString_CompareNoCase(self, psz);
        }
    }
}
