using System;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;

abstract partial class PlugInProxy
{
    /// <summary>
    /// Drops the association of the native proxy cell with this wrapper, so the host no longer
    /// finds the wrapper through it, and frees the slot for MapPlugInProxyCell.
    /// </summary>
    protected unsafe void UnmapPlugInProxyCell(CnetmPlugInProxyCell* pProxyCell)
    {
        if (null == pProxyCell)
            return;

        CellMapper.RemoveAssociation((CafcCell*)pProxyCell);

        if (m_pAfcCell == pProxyCell)
        {
            m_pAfcCell = null;
        }
    }

    /// <summary>
    /// Tells the listeners of ValidityChanged, with this proxy as the sender.
    /// </summary>
    protected void NotifyClientsValidityChanged()
    {
        EventHandler ev = ValidityChanged;
        if (null != ev)
            ev(this, EventArgs.Empty);
    }
}

partial class PlugIn
{
    /// <summary>
    /// Returns the plug-in instance as IPlugIn; null if it does not implement it.
    /// </summary>
    protected IPlugIn GetIPlugIn()
    {
        return GetPlugInInstance() as IPlugIn;
    }

    /// <summary>
    /// Returns the native plug-in cell mapped to this wrapper; null when none is mapped.
    /// </summary>
    public unsafe CnetmPlugIn* GetAfcPlugIn()
    {
        return (CnetmPlugIn*)GetPlugInProxyCell();
    }
}
