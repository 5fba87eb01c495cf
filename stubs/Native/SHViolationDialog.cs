// Stands in for the native host application: the setup/hold violation dialog that hosts the managed violation control.
using System.Collections.Generic;

internal unsafe partial class Module1
{
    // Per dialog: how many times the hosted control asked it for its user module list, and with which flag last.
    static readonly Dictionary<int, (int requests, int lastFlags)> s_shViolationModuleListRequests = new Dictionary<int, (int, int)>();

    /// <summary>
    /// The hosted control asks the dialog to (re)build the list of user modules it shows; the
    /// dialog takes the request and fills the list on its next update.
    /// </summary>
    internal static void GetSHViolationUserModuleList(int pDialog, int nFlags)
    {
        lock (s_shViolationModuleListRequests)
        {
            s_shViolationModuleListRequests.TryGetValue(pDialog, out (int requests, int lastFlags) entry);
            s_shViolationModuleListRequests[pDialog] = (entry.requests + 1, nFlags);
        }
    }

    internal static int SHViolationDialog_GetModuleListRequests(CDialog* dialog)
    {
        lock (s_shViolationModuleListRequests)
            return s_shViolationModuleListRequests.TryGetValue((int)dialog, out (int requests, int lastFlags) entry) ? entry.requests : 0;
    }
}
