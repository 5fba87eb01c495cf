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

internal partial class TriggerPlugIn
{
    /// <summary>The native trigger plug-in; null when the instance is not a trigger plug-in.</summary>
    public unsafe CnetmTriggerPlugIn* GetAfcTriggerPlugIn()
    {
        if (GetITriggerPlugin() == null)
        {
            return null;
        }
        return (CnetmTriggerPlugIn*)GetAfcPlugIn();
    }
}
