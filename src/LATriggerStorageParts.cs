#pragma warning disable 108

using System;

using Zalrotor.LogicAnalyzer.Common;

using Zalrotor.LogicAnalyzer.TpiNet;

/// <summary>
/// The handlers behind the dispatched LATriggerStorage calls, the read side of the storage, and its
/// set-up. The events of the storage are handled by the clause.
/// </summary>
internal partial class LATriggerStorage
{
    //
    // Construction.

    /// <summary>Wraps the acquisition storage of the trigger: its storage events and modes.</summary>
    public unsafe LATriggerStorage(LATrigger trigger, CjmStorage* afcStorage)
        : base()
    {
        m_LATrigger = trigger;
        m_AfcStorage = afcStorage;
        m_CheckingGlobalStorageValidity = false;

        if (afcStorage != null)
            m_AfcEventArray = Module1.CjmStorage_GetEventArray(afcStorage);
        InitializeClause();

        if (afcStorage != null)
        {
            m_GlobalStorageBridgeCell = AddBridgeCell(
                Module1.CjmStorage_GetStorageModeCell(afcStorage), AFC_STATE_PRIORITY);
            m_InitialStartStopBridgeCell = AddBridgeCell(
                Module1.CjmStorage_GetStartStopCell(afcStorage), AFC_STATE_PRIORITY);
        }
    }

    //
    // Read side.

    public unsafe GlobalStorageType GetGlobalStorage()
    {
        return Module1.dke(Module1.eks(m_AfcStorage));
    }

    /// <summary>True when the module's storage accepts the storage type.</summary>
    public virtual bool IsGlobalStorageTypeValid(GlobalStorageType storeType)
    {
        object result = NetRoot.Dispatch(
            new IsGlobalStorageTypeValidDelegate(OnIsGlobalStorageTypeValid), storeType);
        return result is bool && (bool)result;
    }

    //
    // Handlers (called on the proper thread).

    protected unsafe void OnGlobalStorage(GlobalStorageType storeType, string assemblyName)
    {
        if (m_AfcStorage == null)
            throw new InvalidOperationException("The trigger storage no longer exists.");

        bool accepted;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            accepted = Module1.CjmStorage_SetStorageMode(m_AfcStorage, Module1.dkf(storeType));
        }
        finally
        {
            Module1.GblEndTransaction();
        }
        if (!accepted)
            throw new ArgumentException("The storage type is not supported by the module.", "storeType");
    }

    protected unsafe void OnInitialStartStop(StartStopStoreType storeType, string assemblyName)
    {
        if (m_AfcStorage == null)
            throw new InvalidOperationException("The trigger storage no longer exists.");

        JmStartStopStore afcType = Module1.dkh(storeType);
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.CjmStorage_SetStartStop(m_AfcStorage, afcType);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
    }

    /// <summary>
    /// Tries the storage type on the native storage and puts the old one back; the notices of the
    /// try are not passed on as GlobalStorageChanged.
    /// </summary>
    protected unsafe object OnIsGlobalStorageTypeValid(GlobalStorageType storeType)
    {
        if (m_AfcStorage == null)
            return false;

        JmStorageMode newMode = Module1.dkf(storeType);
        JmStorageMode oldMode = Module1.eks(m_AfcStorage);
        bool accepted;
        m_CheckingGlobalStorageValidity = true;
        try
        {
            accepted = Module1.CjmStorage_SetStorageMode(m_AfcStorage, newMode);
            if (accepted)
                Module1.CjmStorage_SetStorageMode(m_AfcStorage, oldMode);
        }
        finally
        {
            m_CheckingGlobalStorageValidity = false;
        }
        return accepted;
    }

    /// <summary>Removes the storage events and sets the storage and start/stop types back.</summary>
    protected override unsafe void OnDefault(string assemblyName)
    {
        if (m_AfcStorage == null)
            return;
        Module1.GblBeginTransaction(0, 0);
        try
        {
            Module1.jj_RemoveAll(Module1.CjmStorage_GetEventArray(m_AfcStorage));
            Module1.CjmStorage_SetStorageMode(m_AfcStorage, (JmStorageMode)0);
            Module1.CjmStorage_SetStartStop(m_AfcStorage, (JmStartStopStore)0);
        }
        finally
        {
            Module1.GblEndTransaction();
        }
        RaiseDefaulted();
    }
}
