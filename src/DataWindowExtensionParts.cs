using System;
using System.Collections;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;

#pragma warning disable 1591

/// <summary>
/// The host's listing and waveform windows are the system's data windows too (ITlaSystem.DataWindows).
/// </summary>
internal partial class DataWindowExtension : IDataWindow
{
    /// <summary>The view's user name (the public UserName only sets it).</summary>
    unsafe string IDataWindow.UserName
    {
        get { return Module1.CsmDataView_GetUserName(m_sysDataView); }
    }

    /// <summary>
    /// Adds the window's data sources to the measurable window: the view's data-source set is
    /// watched, and the current sources become the baseline of the change events.
    /// </summary>
    unsafe public DataWindowExtension(TlaSystem system, CsmDataView* sysDataView)
        : base(system, sysDataView)
    {
        m_dataSourceSetBridge = AddBridgeCell(Module1.CsmDataView_GetDataSourceSetCell(sysDataView));
        SyncToDataSourceSet();
    }

    /// <summary>
    /// The system's data sources that the window shows, in the view's order; a native source with
    /// no managed counterpart in the system is left out.
    /// </summary>
    unsafe public virtual IDataSource[] GetDataSources()
    {
        ArrayList sources = new ArrayList();
        IDataSource[] systemSources = (m_system != null) ? m_system.DataSources : null;
        int count = Module1.CsmDataView_GetDataSourceCount(m_sysDataView);
        for (int i = 0; i < count; i++)
        {
            CcmDataSource* pSource = Module1.CsmDataView_GetDataSource(m_sysDataView, i);
            if (pSource == null || systemSources == null)
            {
                continue;
            }
            foreach (IDataSource source in systemSources)
            {
                Zalrotor.LogicAnalyzer.Module module = source as Zalrotor.LogicAnalyzer.Module;
                if (module != null && module.GetCommonInstrument() == pSource->instrument())
                {
                    if (!sources.Contains(source))
                    {
                        sources.Add(source);
                    }
                    break;
                }
            }
        }
        return (IDataSource[])sources.ToArray(typeof(IDataSource));
    }
}

#pragma warning restore 1591
