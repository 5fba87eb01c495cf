/*
 * Wraps a native clock object from a logic analyzer setup as a managed IClocking. The asynchronous
 * and synchronous sub-clock wrappers are created lazily on first access and cached. Two bridge
 * cells, one for the clocking style info cell and one for the clocking style cell, are registered
 * in the constructor; Update maps a notification on either of them to
 * SupportedClockingTypesChanged or ClockingTypeChanged. CleanUp removes the bridges, disposes any
 * sub-wrappers already created and sets m_pClock to null, so the properties that dereference
 * m_pClock are only valid before disposal.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

internal partial class Clocking : TpiProxyCell, IClocking
{
    protected unsafe CjmInstrument* m_pInstrument = null;
    protected unsafe CjmClock* m_pClock = null;
    /// <summary>
    /// The three sub-wrapper fields stay null until created. Only the async and sync ones are
    /// created by the getters below; CleanUp disposes whichever are non-null.
    /// </summary>
    protected AsyncClocking m_pAsyncClocking = null;
    protected SyncClocking m_pSyncClocking = null;
    protected CustomClocking m_pCustomClocking = null;
    protected LASetup m_pLASetup = null;
    protected unsafe CafcUndoContext* m_pAFCUndoContext = null;
    /// <summary>
    /// Update tells notifications apart by comparing the incoming pointer with the two bridge
    /// fields, so they must keep the exact values AddBridgeCell returned.
    /// </summary>
    protected unsafe CnetmAfcBridgeCell* m_pClockingStyleInfoBridge = null;
    protected unsafe CnetmAfcBridgeCell* m_pClockingStyleBridge = null;

    // -----------------------------------------------------------------------
    // Constructor
    public unsafe Clocking(CtpiProxyNub* pNub, CjmInstrument* pInstrument, CjmClock* pClock, LASetup a_pLASetup) : base()
    {
        m_pInstrument = pInstrument;
        m_pClock = pClock;
        m_pLASetup = a_pLASetup;
        
        m_pAsyncClocking = null;
        m_pCustomClocking = null;
        m_pSyncClocking = null;
        m_pAFCUndoContext = null;
        m_pClockingStyleInfoBridge = null;
        m_pClockingStyleBridge = null;
        
        // If any step in the try throws, CleanUp removes whichever bridge was already added before
        // the exception is rethrown. If only the first AddBridgeCell succeeded, just that one is
        // removed, because CleanUp checks each bridge for null.
        try
        {
            // The `as` cast gives null when the setup's undo object is not an UndoRedo. The next
            // line then throws, and the catch block handles it.
            UndoRedo pUndoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
            m_pAFCUndoContext = pUndoRedo.UndoContext;
            
            // The clocking style info cell is the one that decides whether custom clocking is
            // offered.
            m_pClockingStyleInfoBridge = AddBridgeCell((CafcCell*)m_pClock->RAfxGet_m_pClockingStyleInfo());
            // Changes to this cell reach Update through this bridge and are raised as
            // ClockingTypeChanged.
            m_pClockingStyleBridge = AddBridgeCell((CafcCell*)m_pClock->RAfxGet_m_pClockingStyle());
        }
        catch (Exception)
        {
            CleanUp();
            throw;
        }
    }

    // -----------------------------------------------------------------------
    public virtual unsafe IAsyncClocking AsyncClockingObject
    {
        get
        {
            // The wrapper is built once and cached, so every later read returns the same instance
            // until CleanUp disposes it and sets the field back to null.
            if (m_pAsyncClocking == null)
            {
                CjmAsyncClock* pSubClock = m_pClock->RAfxGet_m_pAsyncClock();
                m_pAsyncClocking = new AsyncClocking(pSubClock, m_pLASetup);
            }
            return m_pAsyncClocking;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe ISyncClocking SyncClockingObject
    {
        get
        {
            if (m_pSyncClocking == null)
            {
                CjmSyncClock* pSubClock = m_pClock->RAfxGet_m_pSyncClock();
                // SyncClocking takes the setup first and the native pointer second, which is the
                // reverse of the AsyncClocking constructor.
                m_pSyncClocking = new SyncClocking(m_pLASetup, pSubClock);
            }
            return m_pSyncClocking;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe List<ClockingTypeValue> SupportedClockingTypes
    {
        get
        {
            // A new list is built on every read, so the result is a snapshot; callers should read
            // it again after SupportedClockingTypesChanged.
            List<ClockingTypeValue> SupportedClockingTypeList = new List<ClockingTypeValue>();
            
            SupportedClockingTypeList.Add(ClockingTypeValue.ltAsynchronous);
            SupportedClockingTypeList.Add(ClockingTypeValue.ltSynchronous);
            
            // For example, if the cached Boolean is 1, the result is [ltAsynchronous,
            // ltSynchronous, ltCustom]; if it is 0, only the first two are returned.
            if (m_pClock->RAfxGet_m_pClockingStyleInfo()->Boolean.AfxCCached() != 0)
            {
                SupportedClockingTypeList.Add(ClockingTypeValue.ltCustom);
            }
            
            return SupportedClockingTypeList;
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual unsafe bool IsReadOnlyStatusType
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return m_pClock->RAfxGet_m_pClockingStyle()->IsReadOnly();
        }
    }
    
    // -----------------------------------------------------------------------
    // Notification receiver
    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // These are pointer identity checks. A bridge that matches neither field is ignored.
        if (bridgeCell == m_pClockingStyleInfoBridge)
        {
            // EventArgs is passed as null, so handlers must not depend on the ea argument.
            raise_SupportedClockingTypesChanged(this, null);
        }
        else if (bridgeCell == m_pClockingStyleBridge)
        {
            raise_ClockingTypeChanged(this, null);
        }
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler SupportedClockingTypesChanged;
    
    public virtual void raise_SupportedClockingTypesChanged(object sender, EventArgs ea)
    {
        // With no subscribers the null-conditional call does nothing.
        SupportedClockingTypesChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    public virtual event EventHandler ClockingTypeChanged;
    
    public virtual void raise_ClockingTypeChanged(object sender, EventArgs ea)
    {
        ClockingTypeChanged?.Invoke(sender, ea);
    }
    
    // -----------------------------------------------------------------------
    protected unsafe void CleanUp()
    {
        // The null checks let CleanUp run after a partial construction or a second time without
        // removing a bridge twice.
        if (m_pClockingStyleInfoBridge != null)
        {
            RemoveBridgeCell(m_pClockingStyleInfoBridge);
            m_pClockingStyleInfoBridge = null;
        }
        if (m_pClockingStyleBridge != null)
        {
            RemoveBridgeCell(m_pClockingStyleBridge);
            m_pClockingStyleBridge = null;
        }

        if (m_pAsyncClocking != null)
        {
            m_pAsyncClocking.Dispose();
            m_pAsyncClocking = null;
        }
        if (m_pSyncClocking != null)
        {
            m_pSyncClocking.Dispose();
            m_pSyncClocking = null;
        }
        if (m_pCustomClocking != null)
        {
            m_pCustomClocking.Dispose();
            m_pCustomClocking = null;
        }

        m_pInstrument = null;
        m_pClock = null;
        m_pLASetup = null;
    }

    // -----------------------------------------------------------------------
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        // Managed sub-wrappers are only touched on the disposing path. base.Dispose runs in
        // finally so the base class still cleans up even if CleanUp throws.
        if (bDisposing)
        {
            try
            {
                CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
