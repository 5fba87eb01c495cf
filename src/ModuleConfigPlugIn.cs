/*
 * Wraps a plug-in instance and forwards the module-configuration members (the setup and trigger
 * windows, the data source, data-source initialization and setup-page activation) to it whenever
 * it implements IModuleConfigPlugIn. When it does not, the properties return null and the methods
 * return false. Replacing the instance through SetPlugInInstance rebuilds the two event helpers,
 * and disposing releases them before the base class is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using System.Windows.Forms;

using Zalrotor.LogicAnalyzer.Common;

[Synchronization]
internal partial class ModuleConfigPlugIn : PlugIn, IModuleConfigPlugIn
{
    protected unsafe CsmInstrument* m_systemInst;

    /// <summary>
    /// Disposed and set to null by DeleteEventHelpers, which SetPlugInInstance, Dispose(true) and
    /// ReleaseResources all call.
    /// </summary>
    protected NetEventHelper m_eventHelperSetup;

    protected NetEventHelper m_eventHelperTrigger;

    /// <summary>
    /// The GetIModuleConfigPlugIn object
    /// </summary>
    /// <returns> Returns the IModuleConfigPlugIn object</returns>
    public IModuleConfigPlugIn GetIModuleConfigPlugIn()
    {
        // The as cast yields null both when no instance is set and when the instance lacks the
        // interface, and every forwarding member below treats that null as "nothing to forward".
        return GetPlugInInstance() as IModuleConfigPlugIn;
    }

    /// <summary>
    /// The SetupWindow object
    /// </summary>
    /// <returns> Returns the SetupWindow object</returns>
    public virtual Form SetupWindow
    {
        get
        {
            Form _result = null;
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.SetupWindow;
            }
            return _result;
        }
    }

    /// <summary>
    /// Gets the TriggerWindow.
    /// </summary>
    public virtual Form TriggerWindow
    {
        get
        {
            Form _result = null;
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.TriggerWindow;
            }
            return _result;
        }
    }

    /// <summary>
    /// Gets the DataSource.
    /// </summary>
    public virtual IDataSource DataSource
    {
        get
        {
            IDataSource _result = null;
            CaughtException(false);
            IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
            if (iModuleConfigIf != null)
            {
                _result = iModuleConfigIf.DataSource;
            }
            return _result;
        }
    }

    /// <returns> Returns bool</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool InitializeDataSource(IDataSource dataSource)
    {
        bool _result = false;
        CaughtException(false);
        IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
        if (iModuleConfigIf != null)
        {
            // Only argument errors are caught; they are logged and the result stays false. Any
            // other exception reaches the caller. The ArgumentNullException clause has to stay
            // before the ArgumentException clause, since it derives from it.
            try
            {
                _result = iModuleConfigIf.InitializeDataSource(dataSource);
            }
            catch (ArgumentNullException e)
            {
                LogException(e);
            }
            catch (ArgumentException e)
            {
                LogException(e);
            }
        }
        return _result;
    }

    /// <returns> Returns bool</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool ActivateSetupPage(string pagename)
    {
        bool _result = false;
        CaughtException(false);
        IModuleConfigPlugIn iModuleConfigIf = GetIModuleConfigPlugIn();
        if (iModuleConfigIf != null)
        {
            // Same handling as InitializeDataSource: argument errors are logged and the result
            // stays false.
            try
            {
                _result = iModuleConfigIf.ActivateSetupPage(pagename);
            }
            catch (ArgumentNullException e)
            {
                LogException(e);
            }
            catch (ArgumentException e)
            {
                LogException(e);
            }
        }
        return _result;
    }

    /// <summary>
    /// Set the plugin instance
    /// </summary>
    public override void SetPlugInInstance(object plugIn)
    {
        // The new instance is stored before the helpers are rebuilt, and the old helpers are
        // disposed before the Synchronize calls run, so no helper tied to the earlier instance is
        // left behind.
        base.SetPlugInInstance(plugIn);
        DeleteEventHelpers();
        SynchronizeSetupEventHelper();
        SynchronizeTriggerEventHelper();
    }

    /// <summary>
    /// Checks if two objects are equal
    /// </summary>
    /// <returns> Return true if they are, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool Equals(object pObject1, object pObject2)
    {
        // Both arguments must pass the base comparison and both must be ModuleConfigPlugIn
        // objects. For example, a ModuleConfigPlugIn compared with a plain PlugIn gives false even
        // when the base comparison succeeds.
        if (!PlugIn.Equals(pObject1, pObject2))
        {
            return false;
        }
        ModuleConfigPlugIn moduleConfigPlugIn = pObject1 as ModuleConfigPlugIn;
        ModuleConfigPlugIn moduleConfigPlugIn2 = pObject2 as ModuleConfigPlugIn;
        return moduleConfigPlugIn != null && moduleConfigPlugIn2 != null && moduleConfigPlugIn.Equals(moduleConfigPlugIn2);
    }

    /// <summary>
    /// Checks if the object pObject is equal to this one
    /// </summary>
    /// <returns> Returns true if they are, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public override bool Equals(object pObject)
    {
        if (!base.Equals(pObject))
        {
            return false;
        }
        ModuleConfigPlugIn moduleConfigPlugIn = pObject as ModuleConfigPlugIn;
        // The == here compares references, and each property queries the wrapped instance again.
        // Two wrappers whose instances lack IModuleConfigPlugIn read null on both sides, so the
        // comparison falls to base.Equals alone.
        return moduleConfigPlugIn != null && SetupWindow == moduleConfigPlugIn.SetupWindow && TriggerWindow == moduleConfigPlugIn.TriggerWindow && DataSource == moduleConfigPlugIn.DataSource;
    }

    private void ReleaseResources()
    {
        DeleteEventHelpers();
    }

    /// <summary>
    /// Delete the event helpers used by the class
    /// </summary>
    private void DeleteEventHelpers()
    {
        // Each field is set to null right after its helper is disposed, so a second call finds
        // nothing to dispose. Repeated calls from SetPlugInInstance and Dispose are therefore
        // harmless.
        NetEventHelper eventHelperSetup = m_eventHelperSetup;
        if (eventHelperSetup != null)
        {
            eventHelperSetup.Dispose();
            m_eventHelperSetup = null;
        }
        NetEventHelper eventHelperTrigger = m_eventHelperTrigger;
        if (eventHelperTrigger != null)
        {
            eventHelperTrigger.Dispose();
            m_eventHelperTrigger = null;
        }
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // With disposing true, the finally clause makes base.Dispose(true) run even if releasing
        // the helpers throws. With disposing false, the helpers are not touched and only the base
        // class is disposed.
        if (disposing)
        {
            try
            {
                ReleaseResources();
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
