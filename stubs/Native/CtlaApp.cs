// Stands in for the native host application: its application object, which holds the current system.
using System.Runtime.InteropServices;

/// <summary>+456 the system (the current system model, a 32-bit pointer) the bridge reads.</summary>
[StructLayout(LayoutKind.Explicit, Size = 460)]
public unsafe struct CtlaApp
{
    [FieldOffset(456)] internal int m_pSystem;
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The application object behind the module state's application pointer; made on first use,
    /// holding the module state's current system model.
    /// </summary>
    internal static CtlaApp* fdu(int pApp)
    {
        if (pApp == 0)
        {
            AFX_MODULE_STATE* state = AfxGetModuleState();
            if (state->m_pCurrentWinApp == 0)
                state->m_pCurrentWinApp = (int)NativeNew<CtlaApp>();
            pApp = state->m_pCurrentWinApp;
        }
        CtlaApp* app = (CtlaApp*)pApp;
        if (app->m_pSystem == 0)
            app->m_pSystem = (int)AfxGetModuleState()->m_pCurrentSystemModel;
        return app;
    }
}
