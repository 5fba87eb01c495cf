using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class Module1
{
    /* Plug-in manager methods */

    /// <summary>
    /// The native half of the plug-in whose user name is plugInName, or null when no data source
    /// or data window plug-in has that name.
    /// </summary>
    internal static unsafe CnetmPlugIn* dwq(CnetmPlugInManager* manager, sbyte* plugInName)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr == null || plugInName == null)
        {
            return null;
        }
        string name = new string(plugInName);
        foreach (IPlugIn plugIn in mgr.GetAllPlugIns())
        {
            string userName = null;
            if (plugIn is IDataSourcePlugIn)
            {
                userName = ((IDataSourcePlugIn)plugIn).UserName;
            }
            else if (plugIn is IDataWindowPlugIn)
            {
                userName = ((IDataWindowPlugIn)plugIn).UserName;
            }
            if (userName == name)
            {
                return (CnetmPlugIn*)mgr.GetProxyCell(plugIn);
            }
        }
        return null;
    }

    /// <summary>
    /// Deletes the plug-in the native half belongs to; nothing happens when no plug-in instance is
    /// mapped to it.
    /// </summary>
    internal static unsafe void dgk(CnetmPlugIn* plugIn)
    {
        global::PlugInManager mgr = NetRoot.PlugInManagerObject;
        if (mgr != null)
        {
            IPlugIn instance = mgr.GetPlugIn((CnetmPlugInProxyCell*)plugIn);
            if (instance != null)
            {
                mgr.DeleteInstance(instance);
            }
        }
    }

    /* Plug-in frame */

    /// <summary>
    /// Appends the strip's items to the native popup: separators as separators, items with drop-down
    /// items as submenus (filled the same way), and every other item under a free command id from
    /// efi, recorded in table so the command can be routed back to the item. Hidden items are left
    /// out; once the id range is used up the remaining items are left out too.
    /// </summary>
    internal static unsafe void efm(CMenu* pMenu, ToolStripItemCollection items, Hashtable table)
    {
        const uint MF_GRAYED = 0x1u;
        const uint MF_CHECKED = 0x8u;
        const uint MF_POPUP = 0x10u;
        const uint MF_SEPARATOR = 0x800u;
        if (pMenu == null || items == null || table == null)
        {
            return;
        }
        HMENU__* hMenu = (HMENU__*)*(int*)((byte*)pMenu + 4);
        foreach (ToolStripItem item in items)
        {
            if (!item.Available)
            {
                continue;
            }
            if (item is ToolStripSeparator)
            {
                AppendMenuA(hMenu, MF_SEPARATOR, 0u, null);
                continue;
            }
            ToolStripMenuItem menuItem = item as ToolStripMenuItem;
            if (menuItem == null)
            {
                continue;
            }
            uint flags = (menuItem.Enabled ? 0u : MF_GRAYED) | (menuItem.Checked ? MF_CHECKED : 0u);
            sbyte* text = NativeString(menuItem.Text);
            if (menuItem.HasDropDownItems)
            {
                HMENU__* subMenu = CreatePopupMenu();
                efm(fsu(subMenu), menuItem.DropDownItems, table);
                AppendMenuA(hMenu, flags | MF_POPUP, (uint)subMenu, text);
            }
            else
            {
                uint nID = efi(table);
                if (nID == 0u)
                {
                    return;
                }
                table[(object)nID] = menuItem;
                AppendMenuA(hMenu, flags, nID, text);
            }
        }
    }

    /* Drag and drop of measurements and trigger programs */

    /// <summary>
    /// What the measurement on the TPI clipboard measures, read from its LAMeasurementAttribute;
    /// null when the clipboard holds no measurement or its class carries no attribute.
    /// </summary>
    internal static LAMeasurementAttribute dkq()
    {
        ILAMeasurement measurement = AfxGetMeasurementMT();
        if (measurement == null)
        {
            return null;
        }
        return (LAMeasurementAttribute)Attribute.GetCustomAttribute(measurement.GetType(), typeof(LAMeasurementAttribute), true);
    }

    /// <summary>
    /// The data-measurement plug-in mapped to the native half, when the clipboard measurement is one
    /// of the types it supports; otherwise null.
    /// </summary>
    private static unsafe LADataMeasurementPlugin GetMeasurementPlugInFor(CnetmLADataMeasurementPlugIn* _this, ILAMeasurement measurement)
    {
        LADataMeasurementPlugin plugIn = CellMapper.GetAssociatedObject((CafcCell*)_this) as LADataMeasurementPlugin;
        if (plugIn == null || measurement == null)
        {
            return null;
        }
        Type[] supported = plugIn.GetSupportedMeasurements();
        if (supported == null || Array.IndexOf(supported, measurement.GetType()) < 0)
        {
            return null;
        }
        return plugIn;
    }

    /// <summary>
    /// Returns 1 when the clipboard measurement may be dropped on the element: the plug-in supports
    /// it and the element belongs to a measurable data source (dfo).
    /// </summary>
    internal static unsafe int dff(CnetmLADataMeasurementPlugIn* _this, CcmElement* pElement)
    {
        ILAMeasurement measurement = AfxGetMeasurementMT();
        if (GetMeasurementPlugInFor(_this, measurement) == null || dfo(_this, pElement) == 0)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Drops the clipboard measurement on the element: it is added to the plug-in when dff accepts
    /// the element. Returns 1 when the measurement was added.
    /// </summary>
    internal static unsafe int dfg(CnetmLADataMeasurementPlugIn* _this, CcmElement* pElement, CcmTimestamp* timestamp, int bIsTimestampValid, CcvMeasurableView.ChannelValue nChannelValue)
    {
        if (dff(_this, pElement) == 0)
        {
            return 0;
        }
        return GetMeasurementPlugInFor(_this, AfxGetMeasurementMT()).AddMeasurement(AfxGetMeasurementMT()) ? 1 : 0;
    }

    /// <summary>
    /// Drops the clipboard measurement on a selection: every selected element must be measurable
    /// (dfo), and there must be one value per element. Returns 1 when the measurement was added.
    /// </summary>
    internal static unsafe int dfk(CnetmLADataMeasurementPlugIn* _this, dy* aSelectedElements, dx* aElementValues)
    {
        ILAMeasurement measurement = AfxGetMeasurementMT();
        LADataMeasurementPlugin plugIn = GetMeasurementPlugInFor(_this, measurement);
        if (plugIn == null || aSelectedElements == null)
        {
            return 0;
        }
        // Both arrays keep their count 8 bytes in and their buffer 4 bytes in.
        int count = *(int*)((nint)aSelectedElements + 8);
        if (count == 0 || (aElementValues != null && *(int*)((nint)aElementValues + 8) != count))
        {
            return 0;
        }
        for (int i = 0; i < count; i++)
        {
            CcmElement* element = (CcmElement*)((int*)(*(int*)((nint)aSelectedElements + 4)))[i];
            if (dfo(_this, element) == 0)
            {
                return 0;
            }
        }
        return plugIn.AddMeasurement(measurement) ? 1 : 0;
    }

    /// <summary>
    /// Returns 1 when the trigger plug-in mapped to the native half can take the trigger program on
    /// the TPI clipboard at the element.
    /// </summary>
    internal static unsafe int diw(CnetmTriggerPlugIn* _this, CcmElement* pElement, ATL.i* sReason)
    {
        TriggerPlugIn plugIn = CellMapper.GetAssociatedObject((CafcCell*)_this) as TriggerPlugIn;
        if (plugIn == null || pElement == null || AfxGetDragDropTriggerProgramMT() == null)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Drops the clipboard trigger program on the element: the trigger plug-in creates its trigger
    /// program from it. Returns 1 when the program was created.
    /// </summary>
    internal static unsafe int diy(CnetmTriggerPlugIn* _this, CcmElement* pElement, CcvMeasurableView.ChannelValue nChannelValue, CcmTimestamp* timestamp)
    {
        if (diw(_this, pElement, null) == 0)
        {
            return 0;
        }
        TriggerPlugIn plugIn = (TriggerPlugIn)CellMapper.GetAssociatedObject((CafcCell*)_this);
        return plugIn.CreateTriggerProgram(AfxGetDragDropTriggerProgramMT()) ? 1 : 0;
    }

    /// <summary>
    /// The tool tip over the element while a trigger program is dragged: the program's own
    /// description. Returns 1 when a tool tip was set.
    /// </summary>
    internal static unsafe int diz(CnetmTriggerPlugIn* _this, CcmElement* pElement, CcvMeasurableView.ChannelValue nChannelValue, ATL.i* sToolTip, CcmTimestamp* timestamp)
    {
        if (sToolTip == null || diw(_this, pElement, null) == 0)
        {
            return 0;
        }
        CString_Set(sToolTip, AfxGetDragDropTriggerProgramMT().ToString());
        return 1;
    }

    /* Status messages */

    internal static readonly _GUID GUID_NULL = default(_GUID);

    /// <summary>
    /// The status-message service of the instrument's LA configuration, or null when it has none.
    /// </summary>
    internal static unsafe IStatusMessages GetStatusMessages(CjmInstrument* pInst)
    {
        LAConfig config = LAConfig.FromInstrument(pInst);
        if (config == null)
        {
            return null;
        }
        return config.StatusMessages;
    }

    /// <summary>The native message type as the SDK's: information, warning or error.</summary>
    internal static MessageTypeValue GetMessageTypeValue(CnetmStatusMessages.StatusMessageType type)
    {
        return (MessageTypeValue)(int)type;
    }

    internal static unsafe Guid ConvertGuid(_GUID* msgID)
    {
        return *(Guid*)msgID;
    }

    internal static unsafe _GUID ToNativeGuid(ref Guid value)
    {
        Guid copy = value;
        return *(_GUID*)&copy;
    }
}
