// Stands in for the native host application's start-up: it makes the host objects the bridge reads, starts the bridge, loads the plug-ins and shuts the bridge down.
using System;
using System.IO;
using Zalrotor.LogicAnalyzer.PlugIn;

internal static unsafe class Program
{
    /// <summary>
    /// TlaHost [plug-in folder]: the folder defaults to the one the plug-in manager looks in.
    /// Prints one line per plug-in created; exits 0 once the bridge is shut down, 1 on a failure.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        try
        {
            // The host's own objects, made before the bridge starts: the current system model,
            // the main frame with its window, and the application object that holds the system.
            AFX_MODULE_STATE* state = Module1.AfxGetModuleState();
            state->m_pCurrentSystemModel = Module1.NewSystemModel();
            CFrameWnd* mainFrame = Module1.NativeNew<CFrameWnd>();
            mainFrame->m_wnd.m_hWnd = (int)Module1.CreateStandInWindow(0, 0);
            state->m_pMainWnd = (int)mainFrame;
            Module1.fdu(0);

            Module1.dvo();
            Console.WriteLine("bridge started");

            PlugInManager manager = NetRoot.PlugInManagerObject;
            if (args.Length > 0)
                manager.PlugInDirectory = Path.GetFullPath(args[0]);
            Console.WriteLine("plug-ins from " + manager.PlugInDirectory);
            CnetmPlugInManager* nativeManager = Module1.dvt();
            Module1.dwg(nativeManager);
            Module1.dwh(nativeManager);
            foreach (IPlugIn plugIn in manager.GetAllPlugIns())
                Console.WriteLine("plug-in created: " + plugIn.GetType().AssemblyQualifiedName);

            Module1.dvp();
            Console.WriteLine("bridge shut down");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("TlaHost failed: " + ex);
            return 1;
        }
    }
}
