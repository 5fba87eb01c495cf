// Stands in for the native host application: the link cell that ties a tracked native collection to its managed mirror (opaque here).

public unsafe struct CnetmLinkCell
{
}

/// <summary>
/// The managed side of a link cell: it watches the linked native collection through a bridge cell
/// and brings the managed mirror up to date on each change.
/// </summary>
internal sealed unsafe class CnetmLinkCellProxy : TpiProxyCell
{
    private readonly System.Action m_updateManaged;
    private readonly CnetmAfcBridgeCell* m_pBridge;

    internal CnetmLinkCellProxy(CafcCell* pLinked, System.Action updateManaged)
    {
        m_updateManaged = updateManaged;
        m_pBridge = AddBridgeCell(pLinked);
    }

    internal void* m_pLink;

    public override void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (bridgeCell == m_pBridge)
            m_updateManaged();
    }

    /// <summary>Disposing the managed side ends the link cell.</summary>
    protected override void Dispose(bool disposing)
    {
        Module1.ForgetLinkCell(m_pLink);
        base.Dispose(disposing);
    }
}

internal unsafe partial class Module1
{
    // The managed side of each live link cell, by the link cell's address.
    static readonly System.Collections.Generic.Dictionary<System.IntPtr, CnetmLinkCellProxy> s_linkCells =
        new System.Collections.Generic.Dictionary<System.IntPtr, CnetmLinkCellProxy>();

    /// <summary>
    /// A link cell that calls updateManaged after each change to the linked cell (a collection),
    /// typed as the link cell kind the caller keeps.
    /// </summary>
    internal static T* NewLinkCell<T>(CafcCell* pLinked, System.Action updateManaged) where T : unmanaged
    {
        CnetmLinkCell* pLink = NativeNew<CnetmLinkCell>();
        CnetmLinkCellProxy proxy = new CnetmLinkCellProxy(pLinked, updateManaged);
        proxy.m_pLink = pLink;
        lock (s_linkCells)
            s_linkCells[(System.IntPtr)pLink] = proxy;
        return (T*)pLink;
    }

    /// <summary>The managed side of the link cell; the collection that owns the link disposes it.</summary>
    internal static TpiProxyCell GetLinkCellProxy(void* pLink)
    {
        lock (s_linkCells)
            return s_linkCells[(System.IntPtr)pLink];
    }

    internal static void ForgetLinkCell(void* pLink)
    {
        lock (s_linkCells)
            s_linkCells.Remove((System.IntPtr)pLink);
    }
}
