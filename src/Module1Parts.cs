using System;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;

internal partial class Module1
{
    /// <summary>
    /// The mark access of the data window whose user name is the given name, or null when no
    /// registered data window has that name or the window keeps no marks.
    /// </summary>
    internal static unsafe IDataWindowMarkAccess dau(sbyte* dataWindowName)
    {
        PlugInManager manager = NetRoot.PlugInManagerObject;
        if (manager == null || dataWindowName == null)
        {
            return null;
        }
        string name = new string(dataWindowName);
        foreach (IDataWindowPlugIn plugIn in manager.GetDataWindowPlugIns())
        {
            IDataWindow window = plugIn as IDataWindow;
            if (window != null && window.UserName == name)
            {
                return plugIn as IDataWindowMarkAccess;
            }
        }
        return null;
    }

    /// <summary>
    /// The plug-in cell's own part of its set-up: its state cell at offset 176 is mapped to the
    /// plug-in instance, as the derived cells (dfy) map their own cells after this.
    /// </summary>
    internal static unsafe void dgi(CnetmPlugIn* _this)
    {
        PlugInProxy plugInProxy = CellMapper.GetAssociatedObject((CafcCell*)_this) as PlugInProxy;
        if (plugInProxy != null)
        {
            object plugInInstance = plugInProxy.GetPlugInInstance();
            if (plugInInstance != null)
            {
                CellMapper.AddAssociation((CafcCell*)((nint)_this + 176), plugInInstance);
            }
        }
    }
}
