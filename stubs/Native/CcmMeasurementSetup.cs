// Stands in for the native host application: the measurement setup of a view, bound to a data-measurement plug-in.
using System.Runtime.InteropServices;

/// <summary>+0 the data-measurement plug-in the setup hands drops to (a 32-bit pointer; 0 when none).</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
public unsafe struct CcmMeasurementSetup
{
    [FieldOffset(0)] internal int m_pMeasurementPlugIn;
}

internal unsafe partial class Module1
{
    internal static void CcmMeasurementSetup_SetPlugIn(CcmMeasurementSetup* self, CnetmLADataMeasurementPlugIn* plugIn)
    {
        self->m_pMeasurementPlugIn = (int)plugIn;
    }

    /// <summary>The data-measurement plug-in the setup is bound to.</summary>
    internal static CnetmLADataMeasurementPlugIn* ens(CcmMeasurementSetup* self)
    {
        return (CnetmLADataMeasurementPlugIn*)self->m_pMeasurementPlugIn;
    }
}
