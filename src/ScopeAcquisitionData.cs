using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Microsoft.VisualC;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LA.SetupWindow;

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
