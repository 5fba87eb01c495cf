using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer.PlugIn;
using System.Threading;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using static Module1;

/// <summary>
/// Class used for the TLA run control
/// </summary>
internal partial class PlugInRunControl : IDisposable
{
    #region Constructor/Destructor

    #endregion Constructor/Destructor

    #region Delegates
    // Used for del gate delegates
    private delegate void NoParamsHandler();

    #endregion Delegates

    #region ClassData
    /// <summary>
    /// PlugIns cell
    /// </summary>
    private unsafe CnetmPlugInRunControl* _nogcPlugInRunControl;
    /// <summary>
    /// run control cell
    /// </summary>
    private unsafe CsmRunControl* _nogcRunControl;
    /// <summary>
    /// Run date/time
    /// </summary>
    private System.DateTime _runDate;
    /// <summary>
    /// List of everyone we're talking to
    /// </summary>
    private List<IAcquisitionPlugIn> _runPlugIns;
    /// <summary>
    /// List of everyone we're waiting for Ready (in TRIGGER state)
    /// </summary>
    private List<IAcquisitionPlugIn> _waitingForReady;
    /// <summary>
    /// List of everyone we're waiting for Complete (done with data on PC)
    /// </summary>
    private List<IAcquisitionPlugIn> _waitingForComplete;
    /// <summary>
    /// Keeps track of run state delegate
    /// </summary>
    private RunStateChangedHandler _runStateChangedDelegate;
    /// <summary>
    /// Keeps track of plug-ins changed delegate
    /// </summary>
    private CollectionChangedHandler _plugInsChangedDelegate;
    /// <summary>
    /// Wait delegate
    /// </summary>
    private WaitCallback _waitDelegate;
    /// <summary>
    /// Process run state delegate
    /// </summary>
    private NoParamsHandler _processRunStateDelegate;

    #endregion ClassData

    #region Public Methods

    /// <summary>
    /// Returns a pointer to the PlugInRunControl cell
    /// </summary>
    public unsafe CnetmPlugInRunControl* PlugInRunControlCell
    {
        get { return this._nogcPlugInRunControl; }
    }

    /// <summary>
    /// Returns whether any plug-ins are running
    /// </summary>
	public bool PlugInRunEnabled()
	{
		bool enabled = false;
		PlugInManager plugInManager = NetRoot.PlugInManagerObject;
		if (plugInManager != null)
		{
            IAcquisitionPlugIn[] plugIns = plugInManager.GetAcquisitionPlugIns();
			for (int i = 0; i < plugIns.Length; i++)
			{
                IAcquisitionPlugIn plugIn = plugIns[i];
				if (plugIn != null)
				{
					// The loop stops at the first enabled plug-in; with no manager or no plug-ins
					// the result is false.
					enabled = plugIn.IsEnabled;
					if (enabled)
						break;
				}
			}
		}
		return enabled;
	}

    /// <summary>
    /// Prepares plugins for upcoming run
    /// </summary>
    /// <param name="date">run date/time</param>
    public void PrepareForRun(DateTime date)
    {
        // store run date/time shared by all plug-ins
        _runDate = date;

        // clear lists
        _runPlugIns.Clear();
        _waitingForReady.Clear();
        _waitingForComplete.Clear();

        // get the plug-ins participating in run

        PlugInManager plugInManager = NetRoot.PlugInManagerObject;
        if (plugInManager != null)
        {
            IAcquisitionPlugIn[] plugIns = plugInManager.GetAcquisitionPlugIns();
            for (int i = 0; i < plugIns.Length; i++)
            {
                IAcquisitionPlugIn plugIn = plugIns[i];
                // Unlike PlugInRunEnabled, entries are not null-checked here, so a null element in
                // the manager's array throws.
                if (plugIn.IsEnabled)
                {
                    // Each enabled plug-in goes into all three lists, and the run is ready or
                    // complete only once the state handler has removed it from the matching
                    // waiting list.
                    _runPlugIns.Add(plugIn);
                    _waitingForReady.Add(plugIn);
                    _waitingForComplete.Add(plugIn);
                }
            }
        }

        // watch for run state changes
        SubscribeEvents(true);
    }
    /// <summary>
    /// Readies all plug-ins for start
    /// </summary>
    public void ReadyPlugIns()
    {
        for (int i = 0; i < _runPlugIns.Count; i++)
        {
            IAcquisitionPlugIn plugIn = _runPlugIns[i];
            if (plugIn != null)
                plugIn.SetupForStart();
        }
    }

    /// <summary>
    /// Returns whether all plug-ins are ready to run
    /// </summary>
    public bool ArePlugInsReady()
	{
		// With no enabled plug-ins the list is empty from the start, so the run counts as ready at
		// once.
		return ( _waitingForReady.Count < 1 );
	}

    /// <summary>
    /// Post run cleanup of plugins
    /// </summary>
    public void PostRunCleanUp()
    {
        // stop watching for run state changes
        SubscribeEvents(false);

        // clear lists
        _runPlugIns.Clear();
        _waitingForReady.Clear();
        _waitingForComplete.Clear();
    }

    /// <summary>
    /// Start all plug-ins that need starting before mainframe
    /// </summary>
	public void StartPlugInsBefore()
	{
        for (int i = 0; i < _runPlugIns.Count; i++)
		{
            IAcquisitionPlugIn plugIn = _runPlugIns[i];
            if ( ( plugIn != null ) && ( plugIn.StartBeforeMainframe ) )
                plugIn.Start(this._runDate);
		}
	}

    /// <summary>
    /// Start all plug-ins that need starting after mainframe
    /// </summary>
    public void StartPlugInsAfter()
    {
        for (int i = 0; i < _runPlugIns.Count; i++)
        {
            IAcquisitionPlugIn plugIn = _runPlugIns[i];
            if ((plugIn != null) && (!plugIn.StartBeforeMainframe))
                plugIn.Start(this._runDate);
        }
    }

    /// <summary>
    /// Returns whether all plug-ins are complete
    /// </summary>
    public bool ArePlugInsComplete()
	{
		// Empty also means complete, for example when no plug-in took part in the run.
		return ( _waitingForComplete.Count < 1 );
	}

    /// <summary>
    /// Stop all plug-ins that haven't been stopped yet
    /// </summary>
    public void StopPlugIns()
	{
        for (int i = 0; i < _runPlugIns.Count; i++)
		{
            IAcquisitionPlugIn plugIn = _runPlugIns[i];
            if ( plugIn != null )
                plugIn.Stop();
		}
	}

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Either subscribes or unsubscribes events depending on input argument
    /// </summary>
    /// <param name="isAdd">true to add listeners, false to remove</param>
    private void SubscribeEvents ( bool isAdd )
    {
        // handle registration with system services
        PlugInManager plugInManager = NetRoot.PlugInManagerObject;
        if ( plugInManager != null )
        {
            // remove first just in case we were already registered somehow
            plugInManager.PlugInListChanged -= _plugInsChangedDelegate;
            if ( isAdd )
                plugInManager.PlugInListChanged += _plugInsChangedDelegate;
        }

        // subscribe to each plug-in's run state changes
        for (int i = 0; i < _runPlugIns.Count; i++)
        {
            IAcquisitionPlugIn plugIn = _runPlugIns[i];
            if (plugIn != null)
            {
                if (isAdd)
                {
                    // remove first just in case we were already registered somehow
                    plugIn.RunStateChanged -= _runStateChangedDelegate;
                    plugIn.RunStateChanged += _runStateChangedDelegate;
                }
                else
                {
                    plugIn.RunStateChanged -= _runStateChangedDelegate;
                }
            }
        }
    }
    /// <summary>
    /// Called when sender reports run state change
    /// </summary>
    /// <param name="sender">run control</param>
    /// <param name="args">run state change args</param>
	private void OnRunStateChanged ( object sender, RunStateEventArgs args )
	{
        // Events from senders that are not acquisition plug-ins are ignored. List.Remove returns
        // false for a plug-in already removed, so a repeated state report only queues another
        // native pass.
        IAcquisitionPlugIn plugIn = sender as IAcquisitionPlugIn;
        if ( plugIn != null )
        {
			if ( RunStateValue.PreTriggerState == args.NewState )
			{
				_waitingForReady.Remove( plugIn );
				// The callback runs on a pool thread and AsyncProcessRunState posts to the main
				// window thread, so the native ProcessRunState call never runs on the thread that
				// raised the plug-in event.
				ThreadPool.QueueUserWorkItem( _waitDelegate );
			}
			else
				if ( RunStateValue.PostTriggerState == args.NewState )
				{
					_waitingForReady.Remove( plugIn );
					_waitingForComplete.Remove( plugIn );
					ThreadPool.QueueUserWorkItem( _waitDelegate );
				}
        }
    }
    /// <summary>
    /// Called when sender reports plug-ins list change
    /// </summary>
    /// <param name="sender">plug-in manager</param>
    /// <param name="args">element change args</param>
    private void OnPlugInsChanged ( object sender, SystemCollectionEventArgs args )
    {
		// only if element was removed - could this be used for installing plug-in right
		//  before it's time to start having the new plug-in treated as part of run?
        if ( !args.IsElementAdded )
        {
            IAcquisitionPlugIn plugIn = args.Element as IAcquisitionPlugIn;
            if ( plugIn != null )
            {
                // Dropping the plug-in from all three lists keeps ArePlugInsReady and
                // ArePlugInsComplete from waiting forever on a module that is gone.
                _runPlugIns.Remove( plugIn );
                _waitingForReady.Remove( plugIn );
                _waitingForComplete.Remove( plugIn );
            }
        }

    }
    /// <summary>
    /// Thread function posts to main window thread
    /// </summary>
    /// <param name="state"></param>
    private void AsyncProcessRunState ( Object state )
    {
        NetRoot.Dispatch(_processRunStateDelegate);
    }
    /// <summary>
    /// Hops to unmanaged C++ layer
    /// </summary>
    private unsafe void SyncProcessRunState()
    {
        if (_nogcRunControl != null)
        {
            // The pointer is checked for null so a run control with no native cell does nothing.
            CsmRunControl_ProcessRunState(_nogcRunControl);
        }
    }

    #endregion Private Methods

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
        // Only the managed path releases resources; the finalizer path does nothing here.
        if (disposing)
            ReleaseResources();
    }

    /// <summary/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion IDisposable Members
}
