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

internal partial class ScopeAcquisitionData
{
    /// <summary>
    /// The acquisition of a scope instrument: it follows the instrument and is valid while the
    /// instrument reports data that can be processed.
    /// </summary>
    public unsafe ScopeAcquisitionData(CcmInstrument* instrument)
        : this()
    {
        TrackInstrument(instrument);
    }

    /// <summary>A reader of the scope records of the module's instrument.</summary>
    public override IRecordAccess CreateRecordAccessObject()
    {
        return AdoptRecordAccess(new ScopeRecordAccess());
    }
}
