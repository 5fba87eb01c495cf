using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.TlaPlugInInfra;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class NetRoot
{
	private static AssemblyResolver m_assemblyResolver;

	/// <summary>
	/// Start-up of the bridge, called by the host on its UI thread (export dvo). The order is the
	/// reverse of DestroyNetObjects: the dispatcher and the event queue first, then the plug-in
	/// manager, the plug-in support (which owns the system object), the lock manager, the serial
	/// manager and the data server, and last the user-name manager, which watches the plug-in lists.
	/// </summary>
	public static unsafe void InitializeNetObjects()
	{
		// Calls on this thread run inline; calls from other threads go through the dispatcher
		// control, whose handle belongs to this thread.
		m_mainThreadID = Thread.CurrentThread.ManagedThreadId;
		m_dispatcher = new Control();
		m_dispatcher.CreateControl();
		IntPtr handle = m_dispatcher.Handle;

		m_eventDispatcher = new EventDispatcher();
		m_waitCallback = new WaitCallback(m_eventDispatcher.AsyncRaiseEvent);

		// Plug-ins reference the interface assembly by the version they were built with; the
		// resolver hands them the one that is loaded.
		if (m_assemblyResolver == null)
		{
			m_assemblyResolver = new AssemblyResolver();
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(m_assemblyResolver.ResolveEventHandler);
		}

		CnetmPlugInManager* nativeManager = Module1.GblPlugInManager();
		m_plugInManager = new PlugInManager((CapFrame*)Module1.AfxGetMainWnd(), nativeManager);

		m_plugInSupport = new TlaPlugInSupport();

		m_lockWindowsManager = new LockWindowsManager();
		m_serialManager = new SerialManager();
		m_dataServer = new AcquisitionDataServer();

		m_userNameManager = new UserNameManager(Module1.AfxGetModuleState()->m_pCurrentSystemModel);
	}

	/// <summary>
	/// Raises an event without waiting for its handlers: the delegate and its arguments are queued
	/// to the thread pool in the shape EventDispatcher.AsyncRaiseEvent takes, and the
	/// synchronized dispatcher runs the handlers one after another. Nothing is queued when nobody
	/// is subscribed.
	/// </summary>
	public static void RaiseEvent(Delegate del, object sender, EventArgs args)
	{
		if (del == null)
		{
			return;
		}
		object[] param = new object[2];
		param[0] = del;
		param[1] = new object[] { sender, args };
		if (m_waitCallback != null)
		{
			ThreadPool.QueueUserWorkItem(m_waitCallback, param);
		}
		else
		{
			// Before start-up (or after shut-down) there is no queue: the handlers run here.
			new EventDispatcher().AsyncRaiseEvent(param);
		}
	}

	/// <summary>
	/// Shows a host message (export dvx) in a message box. nType carries the MessageBox style
	/// bits the host uses (MB_OK…MB_RETRYCANCEL in the low nibble, MB_ICON* in the next); the
	/// return value is the IDOK…IDNO code of the button pressed.
	/// </summary>
	public static unsafe int ShowMessage(sbyte* msg, int nType)
	{
		string text = msg != null ? new string(msg) : string.Empty;
		MessageBoxButtons buttons = (MessageBoxButtons)(nType & 0x0F);
		MessageBoxIcon icon = (MessageBoxIcon)(nType & 0xF0);
		DialogResult result = MessageBox.Show(text, Application.ProductName, buttons, icon);
		return (int)result;
	}
}
