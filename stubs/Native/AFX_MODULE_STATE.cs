// Stands in for the native host application: MFC's module state, through which the bridge reaches the application and its current system model.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// +4 the application object (GblApp reads it there); the stand-in keeps +8 the current system
/// model (a pointer of the running process, 8 bytes wide) and +16 the main window.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct AFX_MODULE_STATE
{
    [FieldOffset(4)] internal int m_pCurrentWinApp;
    [FieldOffset(8)] internal CsmSystemModel* m_pCurrentSystemModel;
    [FieldOffset(16)] internal int m_pMainWnd;
}

internal unsafe partial class Module1
{
    static AFX_MODULE_STATE* s_moduleState;

    /// <summary>The host's one module state, made on first use; the host fills in its pointers.</summary>
    internal static AFX_MODULE_STATE* AfxGetModuleState()
    {
        if (s_moduleState == null)
            s_moduleState = NativeNew<AFX_MODULE_STATE>();
        return s_moduleState;
    }

    /// <summary>The application's main window (the main frame), as the host set it.</summary>
    internal static CWnd* AfxGetMainWnd()
    {
        return (CWnd*)AfxGetModuleState()->m_pMainWnd;
    }
}
