using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.NetSystem;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class PlugInRecord
{
    /// <summary>Disposes the proxy and, when it is disposable, the plug-in instance.</summary>
    public void Dispose()
    {
        if (Proxy != null)
        {
            Proxy.Dispose();
            Proxy = null;
        }
        IDisposable disposable = Instance as IDisposable;
        Instance = null;
        if (disposable != null)
        {
            disposable.Dispose();
        }
    }
}
