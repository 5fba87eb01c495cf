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

internal partial class PlugInRecord
{
    public IPlugIn Instance;

    public PlugInProxy Proxy;
}
