/*
 * Holds process-wide managers for plug-ins, locked windows, user names, serial data and
 * acquisition data in static fields, exposes them through read-only properties, and tears them
 * down in a fixed order. Dispatch runs a delegate on the thread recorded in m_mainThreadID,
 * calling it directly when already on that thread and otherwise marshalling it through the
 * m_dispatcher control.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.NetComponents;
using Zalrotor.LogicAnalyzer.TlaPlugInInfra;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class NetRoot
{
	private static PlugInManager m_plugInManager;

	private static TlaPlugInSupport m_plugInSupport;

	private static LockWindowsManager m_lockWindowsManager;

	private static UserNameManager m_userNameManager;

	private static SerialManager m_serialManager;

	private static Control m_dispatcher;

	private static IAsyncResult m_dispatchResult;

	private static AcquisitionDataServer m_dataServer;

	private static int m_mainThreadID;

	private static EventDispatcher m_eventDispatcher;

	private static WaitCallback m_waitCallback;

	/// <summary>
	/// Plug-ins are deleted through m_plugInManager before the serial, plug-in support and
	/// lock-windows managers are disposed, and the plug-in manager itself is disposed after them.
	/// Each field is nulled after disposal, so a second call does nothing and the properties return
	/// null.
	/// </summary>
	public static void DestroyNetObjects()
	{
		if (m_userNameManager != null)
		{
			m_userNameManager.Dispose();
			m_userNameManager = null;
		}
		if (m_plugInManager != null)
		{
			m_plugInManager.DeleteAllPlugIns();
		}
		if (m_serialManager != null)
		{
			m_serialManager.Dispose();
			m_serialManager = null;
		}
		if (m_plugInSupport != null)
		{
			m_plugInSupport.Dispose();
			m_plugInSupport = null;
		}
		if (m_lockWindowsManager != null)
		{
			m_lockWindowsManager.Dispose();
			m_lockWindowsManager = null;
		}
		if (m_plugInManager != null)
		{
			m_plugInManager.Dispose();
			m_plugInManager = null;
		}
		if (m_dispatcher != null)
		{
			m_dispatcher.Dispose();
			m_dispatcher = null;
		}
		if (m_dataServer != null)
		{
			m_dataServer.Dispose();
			m_dataServer = null;
		}
	}

	public static void CleanUpCellMapper()
	{
		CellMapper.RemoveAllAssociations();
	}

	public static void ResetNetObjects()
	{
		if (m_plugInSupport != null)
		{
			m_plugInSupport.ResetPlugInSupportObjects();
		}
	}

	public static void GarbageCollect()
	{
		GC.Collect();
	}

	public static PlugInManager PlugInManagerObject => m_plugInManager;

	public static TlaPlugInSupport TlaPlugInSupportObject => m_plugInSupport;

	public static LockWindowsManager LockWindowsManagerObject => m_lockWindowsManager;

	public static SerialManager SerialManagerObject => m_serialManager;

	public static UserNameManager UserNameManagerObject => m_userNameManager;

	public static object Dispatch(Delegate del, params object[] args)
	{
		if (m_mainThreadID == Thread.CurrentThread.ManagedThreadId)
		{
			try
			{
				return del.DynamicInvoke(args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}
		if (m_dispatcher != null)
		{
			return m_dispatcher.Invoke(del, args);
		}
		return null;
	}

	public static void DuplicateModuleConfiguration(string moduleName, [MarshalAs(UnmanagedType.U1)] bool bTriggerContext)
	{
		DuplicateModuleConfigurationWindow.CloneConfiguration(m_plugInSupport, moduleName, bTriggerContext);
	}
}
