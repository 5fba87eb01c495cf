using Zalrotor.LogicAnalyzer.Serial;

/// <summary>
/// The set-up and clean-up of HWAccess and the helpers it calls on itself.
/// </summary>
internal partial class HWAccess
{
    /// <summary>
    /// An empty module list and name; the object listens to the system's signal reservations, so
    /// SignalReservationsChanged follows them.
    /// </summary>
    private unsafe void Initialize()
    {
        m_modules = (ei*)Module1.@new((uint)sizeof(CPtrArray));
        m_name = null;
        m_isRealHW = false;
        int system = *(int*)((nint)Module1.fdu(*(int*)((nint)Module1.AfxGetModuleState() + 4)) + 456);
        m_sigReservationNotifier = AddBridgeCell(Module1.CsmSystemModel_GetSignalReservationCell(system));
        SetIsValid(true);
    }

    /// <summary>
    /// Names the serial module whose registers this object reaches (the name the system's signal
    /// routing knows it by) and says whether real hardware is behind it.
    /// </summary>
    public unsafe void SetModule(string name, bool isRealHW)
    {
        m_name = (ATL.i*)Module1.@new(4);
        Module1.CString_Set(m_name, name ?? "");
        m_isRealHW = isRealHW;
    }

    /// <summary>The VXI line a bridge signal travels on; the bus data has none.</summary>
    private static VXISignal VxiSignalFromNet(InternalSignals signal)
    {
        switch (signal)
        {
            case InternalSignals.clockA:
                return VXISignal.vxiClockA;
            case InternalSignals.clockB:
                return VXISignal.vxiClockB;
            case InternalSignals.clockC:
                return VXISignal.vxiClockC;
            case InternalSignals.clockD:
                return VXISignal.vxiClockD;
            default:
                return VXISignal.vxiNone;
        }
    }

    /// <summary>Stops listening to the reservations and lets go of the native arrays and name.</summary>
    protected override unsafe void CleanUp()
    {
        if (m_sigReservationNotifier != null)
        {
            RemoveBridgeCell(m_sigReservationNotifier);
            m_sigReservationNotifier = null;
        }
        m_modules = null;
        m_chanPerMod = null;
        m_name = null;
        m_isRealHW = false;
        base.CleanUp();
    }
}
