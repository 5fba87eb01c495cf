// Stands in for the native host application: the managed-callable wrappers (MgdNativeMethods) of its native calls.
using System;

/// <summary>The managed-callable wrappers of the search engine's native calls.</summary>
internal static unsafe partial class MgdNativeMethods
{
    /// <summary>Deletes the engine: its module searches are dropped and it searches no more.</summary>
    internal static void ModSearchDeleteEx_Safe_A(CcmSearchEngineEx* engine)
    {
        if (engine == null)
            return;
        CcmSearchEx* definition = Module1.CcmSearchEngineEx_GetDefinition(engine);
        if (definition != null)
            definition->m_nModuleSearches = 0;
        engine->m_deleted = 1;
    }

    /// <summary>Asks a running search to stop.</summary>
    internal static void ModSearchAbort_Safe_A(CcmSearchEngineEx* engine)
    {
        if (engine == null)
            return;
        engine->m_aborted = 1;
        CcmSearchEx* definition = Module1.CcmSearchEngineEx_GetDefinition(engine);
        for (int m = 0; definition != null && m < definition->m_nModuleSearches; m++)
            Module1.CcmModuleSearchEx_GetEngine((CcmModuleSearchEx*)((int*)definition->m_pModuleSearches)[m])->m_aborted = 1;
    }

    /// <summary>Destroys the native user-name manager: its name list is emptied.</summary>
    internal static void UserNameDestroyManager_Safe_A(IntPtr manager)
    {
        CnetmUserNameManager* mgr = (CnetmUserNameManager*)manager;
        if (mgr != null && mgr->m_pNameList != null)
        {
            Module1.fbe(mgr->m_pNameList, 0, -1);
            mgr->m_pNameList = null;
        }
    }
}
