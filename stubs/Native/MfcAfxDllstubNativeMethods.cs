// Stands in for the native host application: the MFC DLL-stub wrappers (MfcAfxDllstubNativeMethods) the bridge calls.
using System;

internal static unsafe partial class MfcAfxDllstubNativeMethods
{
    /// <summary>CString's operator LPCTSTR: the characters the CString holds.</summary>
    internal static sbyte* CString_op_LPCTSTR_Safe_H(ATL.i* str)
    {
        return Module1.CddCString_Operator_ACString((ATL.CSimpleString*)str);
    }
}
