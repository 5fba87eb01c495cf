using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.Common;

/// <summary>
/// Base of the managed proxies of native AFC cells. A proxy watches native cells through bridge
/// cells; a change to a watched cell reaches it in Update. Disposing the proxy removes its bridge
/// cells and its registered child cells, and makes it garbage.
/// </summary>
public abstract class TpiProxyCell : IValidity, IDisposable
{
    public const int AFC_STATE_PRIORITY = 100;

    private int m_priority;
    private bool m_IsValid;
    private bool m_IsGarbage;
    private List<IntPtr> m_bridgeCells = new List<IntPtr>();
    private List<TpiProxyCell> m_childCells = new List<TpiProxyCell>();

    protected TpiProxyCell()
        : this(AFC_STATE_PRIORITY)
    {
    }

    protected TpiProxyCell(int priority)
    {
        m_priority = priority;
        // A proxy is valid from its construction until it is disposed.
        m_IsValid = true;
        m_IsGarbage = false;
    }

    ~TpiProxyCell()
    {
        Dispose(false);
    }

    #region Bridge cells

    protected unsafe CnetmAfcBridgeCell* AddBridgeCell(CafcCell* pCell)
    {
        return AddBridgeCell(pCell, m_priority);
    }

    /// <summary>
    /// Watches the cell: each change to it calls Update with the returned bridge cell, which stays
    /// registered until RemoveBridgeCell or Dispose.
    /// </summary>
    protected unsafe CnetmAfcBridgeCell* AddBridgeCell(CafcCell* pCell, int priority)
    {
        if (null == pCell)
            throw new ArgumentNullException("pCell");

        CnetmAfcBridgeCell* pBridge = (CnetmAfcBridgeCell*)Module1.@new((uint)sizeof(CnetmAfcBridgeCell));
        Module1.ConstructCnetmAfcBridgeCell(pBridge, pCell, priority, this);
        lock (m_bridgeCells)
        {
            m_bridgeCells.Add((IntPtr)pBridge);
        }
        return pBridge;
    }

    /// <summary>Stops the updates of a bridge cell this proxy added; any other pointer is ignored.</summary>
    protected unsafe void RemoveBridgeCell(CnetmAfcBridgeCell* pBridge)
    {
        lock (m_bridgeCells)
        {
            if (!m_bridgeCells.Remove((IntPtr)pBridge))
                return;
        }
        Module1.DestructCnetmAfcBridgeCell(pBridge);
    }

    /// <summary>
    /// Called for each change to a cell watched through one of this proxy's bridge cells. A proxy
    /// that raises nothing for its cells keeps this default, which leaves the change unanswered.
    /// </summary>
    public virtual unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        return;
    }

    /// <summary>The child cell is disposed together with this proxy.</summary>
    protected void RegisterTpiChildCell(TpiProxyCell child)
    {
        lock (m_childCells)
        {
            if (!m_childCells.Contains(child))
                m_childCells.Add(child);
        }
    }

    #endregion

    #region IValidity

    public virtual bool IsValid
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_IsValid;
        }
    }

    public virtual bool IsGarbage
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_IsGarbage;
        }
    }

    public virtual event EventHandler ValidityChanged;

    public void SetIsValid([MarshalAs(UnmanagedType.U1)] bool isValid)
    {
        // Listeners hear of real changes only.
        if (isValid != m_IsValid)
        {
            m_IsValid = isValid;

            // Can't be garbage if this object is valid
            if (isValid)
            {
                m_IsGarbage = false;
            }

            ValidityChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SetIsGarbage([MarshalAs(UnmanagedType.U1)] bool isGarbage)
    {
        m_IsGarbage = isGarbage;

        // A garbage object is invalid
        if (isGarbage)
        {
            SetIsValid(false);
        }
    }

    #endregion

    #region Dispose

    /// <summary>Removes the bridge cells still registered and disposes the child cells.</summary>
    protected virtual unsafe void CleanUp()
    {
        ReleaseCells();
    }

    private unsafe void ReleaseCells()
    {
        IntPtr[] bridges;
        lock (m_bridgeCells)
        {
            bridges = m_bridgeCells.ToArray();
            m_bridgeCells.Clear();
        }
        foreach (IntPtr pBridge in bridges)
        {
            Module1.DestructCnetmAfcBridgeCell((CnetmAfcBridgeCell*)pBridge);
        }

        TpiProxyCell[] children;
        lock (m_childCells)
        {
            children = m_childCells.ToArray();
            m_childCells.Clear();
        }
        foreach (TpiProxyCell child in children)
        {
            child.Dispose();
        }
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // From the finalizer too: the native bridge cells still point at this proxy and must stop.
        ReleaseCells();
        if (disposing)
        {
            SetIsGarbage(true);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
