// Stands in for the native host application: the native half of a data-measurement plug-in.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size = 292)]
public unsafe struct CnetmLADataMeasurementPlugIn
{
    internal const int Kind = 0x4C44;   // the runtime class the constructor stamps into the cell header

    [FieldOffset(0)] internal CnetmPlugIn m_plugIn;
}

internal unsafe partial class Module1
{
    /// <summary>Constructor: makes the memory at p a data-measurement plug-in cell and returns it.</summary>
    internal static CnetmLADataMeasurementPlugIn* InitLADataMeasurementPlugIn(CnetmLADataMeasurementPlugIn* p)
    {
        p->m_plugIn.m_proxyCell.m_header.m_kind = CnetmLADataMeasurementPlugIn.Kind;
        return p;
    }
}
