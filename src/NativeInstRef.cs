/*
 * Holds a native instrument pointer and keeps checking that the current system model still
 * contains it, either as a listed instrument or inside one instrument's timebase array. The
 * constructor bridges to the model's main array so Update runs when that array changes, and
 * SetInstrument then stores the pointer and checks it at once. When a check fails, CleanUp drops
 * the pointer, removes the bridge and marks the object garbage, and Update raises Removed for that
 * change.
 */
using System;

class NativeInstRef : TpiProxyCell
{
    private unsafe CcmInstrument* m_ccmInst;
    private unsafe CnetmAfcBridgeCell* m_instrumentArrayBridge;
    
    public event EventHandler Removed;

    public unsafe NativeInstRef()
        : base(AFC_STATE_PRIORITY)
    {
        // Early returns set constructed to true too; returning early leaves an object with no array
        // bridge, which CheckValidity later treats as invalid and cleans up.
        bool constructed = false;
        try
        {
            if (IsGarbage)
            {
                constructed = true;
                return;
            }

            // Find array instrument
            CsmSystemModel* pSysModel = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
            if (null == pSysModel)
            {
                constructed = true;
                return;
            }

            CafcCell* pMainArray = pSysModel->m_pMainArray;
            if (null == pMainArray)
            {
                constructed = true;
                return;
            }

            // Hookup to inform us when it is going away
            m_instrumentArrayBridge = AddBridgeCell(pMainArray, AFC_STATE_PRIORITY);
            constructed = true;
        }
        finally
        {
            if (!constructed)
                base.Dispose(true);
        }
    }

    private void OnDispose()
    {
        CleanUp();
    }

    /// <summary>
    /// Once garbage, the reference ignores new instruments; a null pointer or one not found in the
    /// model makes it garbage immediately.
    /// </summary>
    public unsafe void SetInstrument(CcmInstrument* pInst)
    {
        if (IsGarbage)
            return;

        m_ccmInst = pInst;
        CheckValidity();
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        if (IsGarbage)
            return;

        // The first test returns for a reference that was already garbage, so Removed is raised
        // only on the update that made it garbage.
        CheckValidity();
        if (IsGarbage)
            NetRoot.RaiseEvent(Removed, this, new EventArgs());
    }

    public unsafe CcmInstrument* GetInstrument()
    {
        return m_ccmInst;
    }

    protected unsafe void CheckValidity()
    {
        if (IsGarbage)
            return;

        if (null == m_ccmInst || null == m_instrumentArrayBridge)
        {
            CleanUp();
            return;
        }

        CsmSystemModel* pSysModel = Module1.AfxGetModuleState()->m_pCurrentSystemModel;
        if (null == pSysModel)
        {
            CleanUp();
            return;
        }

        // Example: if the tracked instrument is the second member of a listed instrument's
        // timebase array, the inner loop returns at i = 1 and the reference stays valid.
        CsmInstrument* pSysInst = pSysModel->GetFirstInstrument();
        while (null != pSysInst)
        {
            // If it's the instrument we are tracking
            CcmInstrument* pInst = pSysInst->GetInstrument();
            if (pInst == m_ccmInst)
                return;

            // if it's in the array we are tracking
            CcmTimebaseInstrumentArray* arrayInst =
                pInst->m_timebaseInstrumentArray.GetPointerTo();
            if (null != arrayInst)
            {
                for (int i = 0; i < arrayInst->m_instruments.GetSize(); ++i)
                {
                    if (m_ccmInst == arrayInst->m_instruments[i])
                        return;
                }
            }

            pSysInst = pSysModel->GetNextInstrument(pSysInst);
        }

        // Reached only when no listed instrument or array member matched the pointer.
        CleanUp();
    }

    protected unsafe void CleanUp()
    {
        // The guard makes cleanup run once; later calls find the object already garbage.
        if (IsGarbage)
            return;

        // Reset inst array bridge
        m_ccmInst = null;

        CnetmAfcBridgeCell* pBridgeCell = m_instrumentArrayBridge;
        if (null != pBridgeCell)
        {
            RemoveBridgeCell(pBridgeCell);
            m_instrumentArrayBridge = (CnetmAfcBridgeCell*)0;
        }
        SetIsGarbage(true);
    }

    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                OnDispose();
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
