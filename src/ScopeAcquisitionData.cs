/*
 * Scope acquisition data that adds nothing beyond AcquisitionData and IScopeAcquisitionData; its
 * Dispose passes the disposing flag unchanged to the base.
 */
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer.Common;

internal partial class ScopeAcquisitionData : AcquisitionData, IScopeAcquisitionData
{
    public ScopeAcquisitionData()
    {
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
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
