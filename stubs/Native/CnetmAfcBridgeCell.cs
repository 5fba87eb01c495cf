// Stands in for the native host application: the bridge cell that carries a watched cell's changes to its managed proxy.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The layout Module1.cs reads: +40 the list of cells the bridge is listed on (a CObList), +88 the
/// bridged cell, +92 the reason of the change being delivered. The stand-in adds +84 the priority
/// and +96 the GCHandle of the managed proxy, +104 the aux-interface change bits (camValueBits) of
/// the change being delivered.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 112)]
public unsafe struct CnetmAfcBridgeCell
{
    [FieldOffset(40)] internal CObList m_listedCells;
    [FieldOffset(84)] internal int m_priority;
    [FieldOffset(88)] internal int m_pCell;
    [FieldOffset(92)] internal int m_reasons;
    /// <summary>The same word seen as the event mask of a system-model notification.</summary>
    [FieldOffset(92)] internal TlaObjects.EventType m_eventMask;
    [FieldOffset(96)] internal IntPtr m_proxy;
    [FieldOffset(104)] internal int m_auxMask;

    /// <summary>The aux-interface bits (camValueBits) of the change being delivered.</summary>
    public camValueBits auxIFMask()
    {
        return (camValueBits)m_auxMask;
    }

    /// <summary>The hint of a change to a bridged tree node: 1 text, 4 selection, 8 focus, 16 checked.</summary>
    public uint GetTreeNodeUpdate()
    {
        fixed (CnetmAfcBridgeCell* self = &this)
            return Module1.ddu(self);
    }
}

/// <summary>MFC's CObList: +4 head node, +8 tail node, +12 count; a node is next, prev, data.</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public unsafe struct CObList
{
    [FieldOffset(4)] internal int m_pNodeHead;
    [FieldOffset(8)] internal int m_pNodeTail;
    [FieldOffset(12)] internal int m_nCount;
}

internal unsafe partial class Module1
{
    /// <summary>The priority the managed proxies watch their cells with (the bridge's AFC_STATE_PRIORITY).</summary>
    internal const int AFC_STATE_PRIORITY = TpiProxyCell.AFC_STATE_PRIORITY;

    /// <summary>Lists the bridge on the cell; the proxy's Update is called on each change.</summary>
    internal static CnetmAfcBridgeCell* ConstructCnetmAfcBridgeCell(CnetmAfcBridgeCell* _this, CafcCell* cell, int priority, TpiProxyCell proxy)
    {
        _this->m_pCell = (int)cell;
        _this->m_priority = priority;
        _this->m_proxy = GCHandle.ToIntPtr(GCHandle.Alloc(proxy, GCHandleType.Weak));
        CObList_AddTail(&_this->m_listedCells, (int)cell);
        CafcCell_AddWatcher(cell, _this);
        return _this;
    }

    internal static void DestructCnetmAfcBridgeCell(CnetmAfcBridgeCell* _this)
    {
        CafcCell* cell = (CafcCell*)_this->m_pCell;
        CafcCell_RemoveWatcher(cell, _this);
        CObList_RemoveAll(&_this->m_listedCells);
        if (_this->m_proxy != IntPtr.Zero)
        {
            GCHandle.FromIntPtr(_this->m_proxy).Free();
            _this->m_proxy = IntPtr.Zero;
        }
    }

    internal static void CnetmAfcBridgeCell_Notify(CnetmAfcBridgeCell* _this, AfcChangeReason reason, camValueBits aux)
    {
        if (_this->m_proxy == IntPtr.Zero)
            return;
        if (!(GCHandle.FromIntPtr(_this->m_proxy).Target is TpiProxyCell proxy))
            return;
        _this->m_reasons = (int)reason;
        _this->m_auxMask = (int)aux;
        try
        {
            proxy.Update(_this);
        }
        finally
        {
            _this->m_reasons = 0;
            _this->m_auxMask = 0;
        }
    }

    internal static void CObList_AddTail(CObList* list, int data)
    {
        int* node = (int*)@new(12);
        node[1] = list->m_pNodeTail;
        node[2] = data;
        if (list->m_pNodeTail != 0)
            ((int*)list->m_pNodeTail)[0] = (int)node;
        else
            list->m_pNodeHead = (int)node;
        list->m_pNodeTail = (int)node;
        list->m_nCount++;
    }

    internal static void CObList_RemoveAll(CObList* list)
    {
        list->m_pNodeHead = 0;
        list->m_pNodeTail = 0;
        list->m_nCount = 0;
    }

    /// <summary>CObList::Find: the node holding data after startAfter, or 0.</summary>
    internal static int few(CObList* list, int data, int startAfter)
    {
        int node = startAfter == 0 ? list->m_pNodeHead : ((int*)startAfter)[0];
        for (; node != 0; node = ((int*)node)[0])
        {
            if (((int*)node)[2] == data)
                return node;
        }
        return 0;
    }
}

/// <summary>The reason of the change on the bridged cell being delivered.</summary>
internal static unsafe class CAfcUpdating
{
    internal static AfcChangeReason GetReason(CnetmAfcBridgeCell* bridgeCell)
    {
        return (AfcChangeReason)bridgeCell->m_reasons;
    }
}

internal static unsafe partial class AFCAPICLR
{
    /// <summary>The state bits of the change the bridge cell is delivering.</summary>
    internal static uint GetBridgeCellState(CnetmAfcBridgeCell* pBridge)
    {
        return Module1.ddu(pBridge);
    }
}

internal unsafe partial class Module1
{
    // The hint given with the change being delivered, by cell.
    static readonly System.Collections.Generic.Dictionary<int, uint> s_changeHints = new System.Collections.Generic.Dictionary<int, uint>();

    /// <summary>Tells the watchers of a change that carries a hint (what part of the cell changed).</summary>
    internal static void CafcCell_NotifyWatchers(CafcCell* cell, AfcChangeReason reason, uint hint)
    {
        lock (s_changeHints)
            s_changeHints[(int)cell] = hint;
        try
        {
            CafcCell_NotifyWatchers(cell, reason);
        }
        finally
        {
            lock (s_changeHints)
                s_changeHints.Remove((int)cell);
        }
    }

    /// <summary>CAfcUpdating::GetHint: the hint of the change being delivered on the cell (0 for none).</summary>
    internal static uint fev(uint reasons, int pCell)
    {
        lock (s_changeHints)
            return s_changeHints.TryGetValue(pCell, out uint hint) ? hint : 0u;
    }

    /// <summary>CAfcUpdating::GetReason: the reason of the change being delivered.</summary>
    internal static AfcChangeReason feu(uint reasons, int pCell)
    {
        return (AfcChangeReason)reasons;
    }
}
