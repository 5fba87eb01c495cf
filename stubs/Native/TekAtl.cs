// Stands in for the native host application: the idle procedure that notifies the attached bridge cells each time the application goes idle.
using System;

namespace TekAtl
{
    internal static unsafe class CltBase
    {
        static CafcCell* s_idleProc;

        /// <summary>The host's idle procedure, a cell whose watchers are told on each idle pass.</summary>
        internal static CafcCell* GetIdleProc()
        {
            if (s_idleProc == null)
                s_idleProc = Module1.NewCell(0);
            return s_idleProc;
        }

        /// <summary>Attaches a bridge cell to a notifier: the bridge's proxy hears each notification.</summary>
        internal static void m_AfxNetAttachNotifyMemberFn(CafcCell* notifier, CafcCell* bridgeCell)
        {
            Module1.CafcCell_AddWatcher(notifier, (CnetmAfcBridgeCell*)bridgeCell);
        }

        internal static void m_AfxNetDetachNotifyMemberFn(CafcCell* notifier, CafcCell* bridgeCell)
        {
            Module1.CafcCell_RemoveWatcher(notifier, (CnetmAfcBridgeCell*)bridgeCell);
        }

        /// <summary>One idle pass of the application's message loop.</summary>
        internal static void OnIdle()
        {
            Module1.CafcCell_NotifyWatchers(GetIdleProc(), AfcChangeReason.AFC_AFTER_FIELD_EDIT);
        }
    }
}
