/*
 * Answers whether logic-analyzer modules can be armed and whether internal signals can be used or
 * reserved, by handing a system value, this object's name and the modules' common instruments to
 * native Module1 routines and turning each nonzero result into true. The constructor copies the
 * caller's per-module channel block into 20 bytes of native memory and then runs Initialize.
 * Native notifications arrive through Update and are re-raised as SignalReservationsChanged only
 * when they come from m_sigReservationNotifier. Disposal runs CleanUp before the base class is
 * disposed.
 */
using Zalrotor.LogicAnalyzer;

internal partial class HWAccess : TpiProxyCell, Zalrotor.LogicAnalyzer.Serial.IHWAccess, Zalrotor.LogicAnalyzer.Common.IValidity, System.IDisposable
{
    protected unsafe ei* m_modules;
    /// <summary>
    /// Owned native copy of the per-module channel block made in the constructor, which
    /// NumPhysicalModules reads from.
    /// </summary>
    protected unsafe gw* m_chanPerMod;
    /// <summary>
    /// CanArmModule, CanUseSignalIn and CanUseSignalOut return false while this is null, before any
    /// native call.
    /// </summary>
    protected unsafe ATL.i* m_name;
    protected bool m_isRealHW;
    /// <summary>
    /// Update compares incoming bridge cells with this pointer to tell reservation-change
    /// notifications apart from others.
    /// </summary>
    protected unsafe CnetmAfcBridgeCell* m_sigReservationNotifier;
    private System.EventHandler m_signalReservationsChanged;
    /// <summary>
    /// Allocates the 20-byte native block and copies chanPerMod into it. Any failure during
    /// allocation, copying or Initialize disposes the base and rethrows.
    /// </summary>
    public unsafe HWAccess(gw* chanPerMod)
    {
        m_modules = null;
        m_name = null;
        try
        {
            gw* copy;
            // A null allocation leaves copy null and skips dpe.
            gw* memory = (gw*)Module1.@new(20u);
            try
            {
                if (memory != null)
                {
                    copy = Module1.dpe(memory);
                }
                else
                {
                    copy = null;
                }
            }
            catch
            {
                // If dpe throws, the raw block is released with dbf before rethrowing, so it is
                // not leaked.
                Module1.dbf(memory);
                throw;
            }
            // The pointer is stored first, and dpg then fills the block from the caller's
            // chanPerMod.
            m_chanPerMod = copy;
            Module1.dpg(copy, chanPerMod);
            Initialize();
        }
        catch
        {
            // Failure at any step disposes the base with true before rethrowing, so no half-built
            // object is returned.
            base.Dispose(true);
            throw;
        }
    }
    
    private void DisposeManaged() {
        CleanUp();
    }
    
    public virtual unsafe int NumPhysicalModules
    {
        get
        {
            // Reads the int at byte offset 8 of the copied block, so it relies on the
            // constructor's allocation.
            return *(int*)((nint)m_chanPerMod + 8);
        }
    }
    
    public virtual bool IsRealHW
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        get
        {
            return m_isRealHW;
        }
    }
    
    public virtual Zalrotor.LogicAnalyzer.TpiNet.ITlaPlugInSupport PlugInSupport
    {
        get
        {
            return NetRoot.TlaPlugInSupportObject;
        }
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual unsafe bool CanArmModule(Zalrotor.LogicAnalyzer.TpiNet.IModule target) {
        if (m_name == null) {
            return false;
        }
        CcmInstrument* instrument;
        Module module = target as Module;
        if (module == null) {
            return false;
        }
        instrument = module.GetCommonInstrument();
        if (instrument == null) {
            return false;
        }
        int result;
        // The system value is read through the AFX module state in the same way in every query
        // below.
        if (Module1.fjf(*(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456), Module1.fax((ATL.bb*)m_name), Module1.fax((ATL.bb*)Module1.fdn((CafcCell*)instrument))) == 0) {
            result = 0;
        }
        else {
            result = 1;
        }
        return result != 0;
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual unsafe bool CanUseSignalIn(Zalrotor.LogicAnalyzer.Serial.InternalSignals signal) {
        // NucleusBusData is rejected before any native call, as is a null name.
        if (Zalrotor.LogicAnalyzer.Serial.InternalSignals.NucleusBusData != signal && m_name != null) {
            int system = *(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456);
            // The .NET signal is converted to its VXI form, unlike the reservation methods, which
            // use AfxInternalSignalsToTA.
            VXISignal vxiSignal = VxiSignalFromNet(signal);
            int result;
            if (Module1.fje(system, vxiSignal, Module1.fax((ATL.bb*)m_name)) == 0) {
                result = 0;
            }
            else {
                result = 1;
            }
            return result != 0;
        }
        return false;
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual unsafe bool CanUseSignalOut(Zalrotor.LogicAnalyzer.Serial.InternalSignals signal) {
        if (Zalrotor.LogicAnalyzer.Serial.InternalSignals.NucleusBusData != signal && m_name != null) {
            int system = *(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456);
            VXISignal vxiSignal = VxiSignalFromNet(signal);
            int result;
            // Mirrors CanUseSignalIn, but asks fjd instead of fje.
            if (Module1.fjd(system, vxiSignal, Module1.fax((ATL.bb*)m_name)) == 0) {
                result = 0;
            }
            else {
                result = 1;
            }
            return result != 0;
        }
        return false;
    }
    
    public virtual void PollEvent()
    {
        // On real hardware, IsValid is read only for its side effect and the value is discarded.
        // Otherwise nothing happens.
        if (IsRealHW)
        {
            _ = IsValid;
        }
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual unsafe bool CanReserveSignal(Zalrotor.LogicAnalyzer.Serial.InternalSignals sig, Zalrotor.LogicAnalyzer.TpiNet.IModule source, Zalrotor.LogicAnalyzer.TpiNet.IModule dest) {
        // Unlike the CanUse methods, m_name is not checked here. A non-Module source or dest still
        // passes, and a null instrument is handed to fix.
        if (source != null && dest != null && Zalrotor.LogicAnalyzer.Serial.InternalSignals.NucleusBusData != sig) {
            int system = *(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456);
            CcmInstrument* destInstrument, sourceInstrument;
            Module destModule;
            Module sourceModule = source as Module;
            destModule = dest as Module;
            if (sourceModule != null) {
                sourceInstrument = sourceModule.GetCommonInstrument();
            }
            else {
                sourceInstrument = null;
            }
            if (destModule != null) {
                destInstrument = destModule.GetCommonInstrument();
            }
            else {
                destInstrument = null;
            }
            SystemSignal systemSignal = Module1.AfxInternalSignalsToTA(sig);
            int result;
            if (Module1.fix(system, systemSignal, sourceInstrument, destInstrument) == 0) {
                result = 0;
            }
            else {
                result = 1;
            }
            return result != 0;
        }
        return false;
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual unsafe bool ReserveSignal(Zalrotor.LogicAnalyzer.Serial.InternalSignals sig, Zalrotor.LogicAnalyzer.TpiNet.IModule source, Zalrotor.LogicAnalyzer.TpiNet.IModule dest) {
        if (source != null && dest != null && Zalrotor.LogicAnalyzer.Serial.InternalSignals.NucleusBusData != sig) {
            int system = *(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456);
            CcmInstrument* destInstrument, sourceInstrument;
            Module destModule;
            Module sourceModule = source as Module;
            destModule = dest as Module;
            if (sourceModule != null) {
                sourceInstrument = sourceModule.GetCommonInstrument();
            }
            else {
                sourceInstrument = null;
            }
            if (destModule != null) {
                destInstrument = destModule.GetCommonInstrument();
            }
            else {
                destInstrument = null;
            }
            bool reserved;
            SystemSignal systemSignal = Module1.AfxInternalSignalsToTA(sig);
            // The native reservation runs between GblBeginTransaction and GblEndTransaction. The
            // result is captured first so that the transaction is closed before returning.
            Module1.GblBeginTransaction(0, 0);
            int result;
            if (Module1.fiw(system, systemSignal, sourceInstrument, destInstrument) == 0) {
                result = 0;
            }
            else {
                result = 1;
            }
            reserved = result != 0;
            Module1.GblEndTransaction();
            return reserved;
        }
        return false;
    }

    public virtual event System.EventHandler SignalReservationsChanged
    {
        // Synchronized add and remove lock on the instance, so concurrent subscriptions do not
        // overwrite each other's combined delegate.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            m_signalReservationsChanged = (System.EventHandler)System.Delegate.Combine(m_signalReservationsChanged, value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            m_signalReservationsChanged = (System.EventHandler)System.Delegate.Remove(m_signalReservationsChanged, value);
        }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected virtual void raise_SignalReservationsChanged(object sender, System.EventArgs args)
    {
        // Copying to a local means a handler removed after the null check cannot leave a null
        // delegate to invoke.
        System.EventHandler handler = m_signalReservationsChanged;
        if (handler != null)
        {
            handler.Invoke(sender, args);
        }
    }

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Notifications from any other bridge cell are ignored.
        if (bridgeCell == m_sigReservationNotifier)
        {
            raise_SignalReservationsChanged(this, System.EventArgs.Empty);
        }
    }
    
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        // On the disposing path, CleanUp runs first and base.Dispose(true) runs in finally even if
        // it throws. The finalizer path only calls base.Dispose(false).
        if (disposing)
        {
            try
            {
                DisposeManaged();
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
