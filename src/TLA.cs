using System;
using System.Collections;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.PlugIn;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Contexts;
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
            IAcquisitionPlugIn[] plugIns = plugInManager.GetAcquistionPlugIns();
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
            IAcquisitionPlugIn[] plugIns = plugInManager.GetAcquistionPlugIns();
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

/// <summary>
/// Support for serializing objects
/// </summary>
[Serializable]
internal class PlugInSerializer : ISerializable
{
	#region Constructor/Destructor

	/// <summary>
	/// Prepare for serialization
    /// </summary>
    /// <param name="info">Deserializer info</param>
    /// <param name="context">Serialization context</param>
    /// 
    public PlugInSerializer(SerializationInfo info, StreamingContext context)
    {
        m_info = info;
        m_context = context;
    }
    #endregion Constructor/Destructor

    #region Constructor/Destructor
    /// <summary>
    /// Prepare for serialization
    /// </summary>
    /// <param name="plugIn">interface to a non-tpi plugIn</param>
    /// 
    public PlugInSerializer(ISerializable plugIn)
    {
        m_plugIn = plugIn;
    }
    #endregion Constructor/Destructor

    public SerializationInfo InfoObject
    {
        get
        {
            return m_info;
        }
    }

    public StreamingContext Context
    {
        get
        {
            return m_context;
        }
    }

    #region Protected Data
    protected ISerializable m_plugIn;
    protected SerializationInfo m_info;
    protected StreamingContext m_context;
    #endregion

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
        ISerializable plugIn = m_plugIn;
        if (plugIn != null)
        {
            plugIn.GetObjectData(info, context);
        }
	}
}

/// <summary>
/// Represents a strategy to select the deskew service.
/// </summary>
internal class AutoDeskewDVWSelectStrategy : IBusDeskewDVWSelectStategy, IDisposable
{
    #region Private Members
    private AutoDeskewService m_adservice = null;
    #endregion // Private Members

    #region Protected Members
    #endregion // Protected Members

    #region IDisposable Members

    private void ReleaseResources()
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseResources();
        }
    }

    /// <summary/>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion IDisposable Members
}

[Synchronization()]
internal partial class AutoDeskewService : TpiProxyCell, IBusDeskewService
{
    #region Constructor / Destructor
    public unsafe AutoDeskewService() : base(CnetmAfcAnalysisManagerCell_STATE_PRIORITY)
    {
        bool valid = false;
        try
        {
            Initialize();
            valid = true;
        }
        finally
        {
            // If Initialize throws, the base cell is disposed before the exception leaves the
            // constructor, because the caller never gets a reference it could dispose.
            if (!valid)
                base.Dispose(true);
        }
    }
    #endregion // Constructor / Destructor

    #region Delegates

    protected delegate float GetDVWAProgressDelegate();

    protected delegate void StartDVWADelegate(bool isInfiniteRun);

    protected delegate void StopDVWADelegate();

    protected delegate void StopSHVADelegate();

    #endregion // Delegates

    #region Event Handlers

    public virtual event AnalysisStoppedHandler DVWStopped;

    public virtual event AnalysisStoppedHandler SHVStopped;

    protected virtual void RaiseDVWStopped(object sender, AnalysisStoppedEventArgs args)
    {
        AnalysisStoppedHandler handler = DVWStopped;
        if (handler != null)
            handler(sender, args);
    }

    protected virtual void RaiseSHVStopped(object sender, AnalysisStoppedEventArgs args)
    {
        AnalysisStoppedHandler handler = SHVStopped;
        if (handler != null)
            handler(sender, args);
    }

    #endregion // Event Handlers

    #region Class Data

    private ILAModule m_module;
    private NativeInstRef m_instRef;
    private EventHandler m_instRefHandler;
    private unsafe CnetmAfcBridgeCell* m_AutoDeskewBridge;
    private unsafe CnetmAfcBridgeCell* m_AutoDeskewAnalysisCompleted;
    private unsafe CnetmAfcBridgeCell* m_AutoDeskewAnalysisStopped;
    private unsafe CnetmAfcBridgeCell* m_AutoDeskewAnalysisError;
    private OrphanDisposer m_orphanDisposer;
    private ValueType m_bdsHandle;
    private IBusDeskewDVWSelectStategy m_strategy;
    private bool m_debugMode = false;

    #endregion // Class Data

    #region Class Methods

    #region Public Members

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // CleanUp runs inside try so the base cell is still disposed even if unlinking throws.
            try
            {
                this.CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }

    public virtual ILAModule CurrentModule
    {
        get
        {
            return this.m_module;
        }
    }

    public virtual void StartDVWA(bool isInfiniteRun)
    {
        object[] parms = { isInfiniteRun };
        // Start and stop calls are posted through NetRoot.Dispatch so the native analysis runs on
        // the dispatch thread, whatever thread the caller is on.
        NetRoot.Dispatch(new StartDVWADelegate(this.OnStartDVWA), parms);
    }

    public virtual void StopDVWA()
    {
        NetRoot.Dispatch(new StopDVWADelegate(this.OnStopDVWA));
    }

    public virtual void StopSHVA()
    {
        NetRoot.Dispatch(new StopSHVADelegate(this.OnStopSHVA));
    }

    public virtual unsafe void InstRefHandler(object sender, EventArgs args)
    {
        // A null bridge cell goes to the last branch of Update and marks this service invalid once
        // the instrument reference reports removal.
        this.Update((CnetmAfcBridgeCell*)null);
    }

	#endregion // Public Members

    #region Protected Members

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Each bridge cell is tied to one outcome, and the manager's DVW/SHV flag picks which
        // event is raised. Any other flag value throws instead of being dropped.
        if (bridgeCell == m_AutoDeskewAnalysisCompleted)
        {
            switch (CnetmAfcAnalysisManagerCell_DVW_SHV_FLAG(GetAutoDeskewMgr()))
            {
                case DvwShvFlagEnum.DVW_FLAG:
                    RaiseDVWStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.Completed));
                    break;
                case DvwShvFlagEnum.SHV_FLAG:
                    RaiseSHVStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.SHVCompleted));
                    break;
                default:
                    throw new BusServiceException("Bad analysis type", BusServiceExceptionReason.Internal);
            }
        }
        else if (bridgeCell == m_AutoDeskewAnalysisStopped)
        {
            switch (CnetmAfcAnalysisManagerCell_DVW_SHV_FLAG(GetAutoDeskewMgr()))
            {
                case DvwShvFlagEnum.DVW_FLAG:
                    RaiseDVWStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.UserStopped));
                    break;
                case DvwShvFlagEnum.SHV_FLAG:
                    RaiseSHVStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.SHVUserStopped));
                    break;
                default:
                    throw new BusServiceException("Bad analysis type", BusServiceExceptionReason.Internal);
            }
        }
        else if (bridgeCell == m_AutoDeskewAnalysisError)
        {
            switch (CnetmAfcAnalysisManagerCell_DVW_SHV_FLAG(GetAutoDeskewMgr()))
            {
                case DvwShvFlagEnum.DVW_FLAG:
                    RaiseDVWStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.Error));
                    break;
                case DvwShvFlagEnum.SHV_FLAG:
                    RaiseSHVStopped(this, new AnalysisStoppedEventArgs(AnalysisStopReason.SHVError));
                    break;
                default:
                    throw new BusServiceException("Bad analysis type", BusServiceExceptionReason.Internal);
            }
        }
        else if (bridgeCell == null)
        {
            // A null cell means the instrument went away, so the service marks itself invalid and
            // raises no stop event.
            this.SetIsValid(false);
        }
    }

    public virtual void CleanUp()
    {
        // The bridge links are cleared before validity is reset, and the strategy and orphan
        // disposer are disposed once and then set to null, so a second CleanUp skips them.
        this.ClearAfcLinks();
        this.SetIsValid(false);
        if (this.m_strategy != null) {
    IDisposable dispObj = this.m_strategy as IDisposable;
    if (dispObj != null)
      dispObj.Dispose();

    this.m_strategy = null;
        }

        if (this.m_orphanDisposer != null) {
            ((IDisposable)this.m_orphanDisposer).Dispose();
            this.m_orphanDisposer = null;
        }
    }

    public virtual event EventHandler Defaulted;

    public virtual unsafe bool IsDebugMode
    {
        get
        {
      try
      {
        // The native flag is the source of truth here; the cached value is returned only if the
        // read fails.
        this.m_debugMode = CnetmAfcAnalysisManagerCell_get_IsTestModeThresholdEnabled(GetAutoDeskewMgr()) != 0;
      }
      catch (Exception ex)
      {
        // This LogException rethrows as a BusServiceException, so the line after it is reached
        // only when the read succeeds.
        this.LogException(ex);
      }

      return this.m_debugMode;
        }
        set
        {
      // The cache is updated before the native write, so it keeps the new value even if the write
      // throws.
      this.m_debugMode = value;

      try
      {
        int iIsDebugMode;

        // The native setter takes an int: 1 for true and 0 for false.
        if (this.m_debugMode)
          iIsDebugMode = 1;
        else
          iIsDebugMode = 0;

        CnetmAfcAnalysisManagerCell_put_IsTestModeThresholdEnabled(GetAutoDeskewMgr(), iIsDebugMode);
      }
      catch (Exception ex)
      {
        this.LogException(ex);
      }
        }
    }

    #endregion // Protected Members

    #region Private Members

    protected void ThrowAutoDeskewException(JmAutoDeskewStatus status, string gcStr)
    {
        BusServiceExceptionReason reason;
        reason = this.AutoDeskewStatusToBusServiceExceptionReason(status);
        throw new BusServiceException(gcStr, reason);
    }

    protected unsafe void Initialize()
    {
        this.m_module = null;
        this.m_instRef = null;
        this.m_instRefHandler = null;
        this.m_AutoDeskewBridge = null;
        this.m_AutoDeskewAnalysisCompleted = null;
        this.m_AutoDeskewAnalysisStopped = null;
        this.m_AutoDeskewAnalysisError = null;
        this.m_orphanDisposer = new OrphanDisposer();
        this.m_bdsHandle = null;
        this.m_strategy = null;
        this.m_isValid = false;
        // Every link starts as null so that ClearAfcLinks can be called safely on a service that
        // was only partly set up.
        this.RegisterTests();
    }

    protected unsafe void ClearAfcLinks()
    {
        CnetmAfcBridgeCell* link;

        if (this.m_instRef != null) {
            EventHandler handler = this.m_instRefHandler;
            if (handler != null) {
                // The handler is detached before the reference is disposed, so a Removed event
                // cannot reach a service that is being torn down.
                this.m_instRef.Removed -= handler;
                this.m_instRefHandler = null;
            }

            if (this.m_instRef != null)
                this.m_instRef.Dispose();

            this.m_instRef = null;
        }

        link = this.m_AutoDeskewBridge;
        if (link != null) {
            this.RemoveBridgeCell(link);
            this.m_AutoDeskewBridge = null;
        }

        link = this.m_AutoDeskewAnalysisCompleted;
        if (link != null) {
            this.RemoveBridgeCell(link);
            this.m_AutoDeskewAnalysisCompleted = null;
        }

        link = this.m_AutoDeskewAnalysisStopped;
        if (link != null) {
            this.RemoveBridgeCell(link);
            this.m_AutoDeskewAnalysisStopped = null;
        }

        link = this.m_AutoDeskewAnalysisError;
        if (link != null)
        {
            this.RemoveBridgeCell(link);
            this.m_AutoDeskewAnalysisError = null;
        }
    }

    protected void LogException(object exception)
    {
        // This does not log; it always throws, wrapping the message with reason Unknown.
        throw new BusServiceException(((System.Exception)exception).Message, BusServiceExceptionReason.Unknown);
    }

    protected void RegisterTests()
    {
        UnitTest ptest0 = new UnitTest(this.UnitTest0);
        this.RegisterUnitTest(ptest0);
    }

    protected void UnitTest0(TpiTestObject pTestSpec)
    {
    }

    #endregion // Private Members

    #endregion // Class Methods
}

/// <summary>
/// Creates handles for instances of BusDeskewService
/// </summary>
public partial class BusDeskewServiceHandleFactory
{

}

/// <summary>
/// class for internal tracking of BusDeskewServiceService services
/// </summary>
internal class BusDeskewServiceItem
{
    #region Constructor / Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="handle">handle for service</param>
    /// <param name="service">BusDeskewService instance</param>
    public BusDeskewServiceItem(ValueType handle, IBusDeskewService service)
    {
        m_bdsHandle = null;
        m_bdService = null;

        m_bdsHandle = handle;
        m_bdService = service;
    }

    /// <summary>
    /// default Constructor
    /// </summary>
    public BusDeskewServiceItem()
    {
        m_bdsHandle = null;
        m_bdService = null;
    }

    #endregion // Constructor / Destructor

    #region Class Data

    ValueType m_bdsHandle;        // individual BusDeskewService instance handle
    IBusDeskewService m_bdService;  // BusDeskewService instance itself

    #endregion // Class Data

    #region Class Methods

    #endregion // Class Methods
}

internal partial class AutoDeskewServiceService : TpiProxyCell, IBusDeskewServiceService
{
    #region Constructor / Destructor

    #endregion // Constructor / Destructor

    #region Class Data

    ArrayList m_bdsList;

    OrphanDisposer m_orphanDisposer;

    bool m_addedDefaultService;

    #endregion // Class Data

    #region Class Methods

    #region Public Members

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                // clean up
                this.CleanUp();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }

    /// <summary>
    /// Returns the number of registered IBusDeskewService
    /// </summary>
    public virtual long NumberOfServices
    {
        get
        {
            // value to return
            long retVal = 0;
            try
            {
                // validate container
                this.ValidateList();

                // return number of instances
                retVal = m_bdsList.Count;
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return retVal;
        }
    }

    /// <summary>
    /// Creates another bus deskew service
    /// </summary>
    /// <returns>a new instance of an IBusDeskewService</returns>
    public virtual IBusDeskewService CreateService()
    {
        // value to return
        IBusDeskewService idService = null;

        try
        {
            // make sure default service is in list (only once)
            this.AddDefaultService();

            // create handle for new IBusDeskewService instance
            ValueType bdsHandle = BusDeskewServiceHandleFactory.NextHandle();
            // Both null checks turn a failed step into an exception, which LogException rethrows;
            // a failure leaves this method by exception instead of returning null.
            if (bdsHandle == null)
            {
                throw new Exception("BusDeskewServiceService: could not get new BusDeskewService handle.");
            }

            // create new AutoDeskewService instance
            idService = new AutoDeskewService(bdsHandle);
            if (idService == null)
            {
                throw new Exception("BusDeskewServiceService: could not create a new IBusDeskewService instance.");
            }

            // add to collection
            this.AddService(idService, bdsHandle);
        }
        catch (Exception ex)
        {
            // LogException here rethrows the original exception, so callers see the failure.
            this.LogException(ex);
        }

        return idService;
    }

    // notified by old service
	public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
	{
		// not needed here
	}

	#endregion // Public Members

	#region Protected Members

    public virtual void CleanUp()
    {
        // invalidate
        SetIsValid(false);

        // dispose of orphans
        if (m_orphanDisposer != null)
        {
            ((IDisposable)m_orphanDisposer).Dispose();
            m_orphanDisposer = null;
        }
    }

    public virtual event EventHandler Defaulted;

    protected void AddDefaultService()
    {
        // The flag is set only after a successful add, so a failed attempt is tried again on the
        // next CreateService.
        if (!m_addedDefaultService)
        {
            try
            {
                // validate container
                if (m_bdsList == null)
                {
                    throw new Exception("BusDeskewServiceService: IBusDeskewService list is null!.");
                }

                // get default IBusDeskewService
                IBusDeskewService defService = (IBusDeskewService)GetPlugInManager().GetService(typeof(IBusDeskewService));
                if (defService == null)
                {
                    throw new Exception("BusDeskewServiceService: could not find default IBusDeskewService instance.");
                }

                // A default service whose handle is null is rejected before it is stored.
                ValueType bdsHandle = (ValueType)defService.BDSHandle;
                if (bdsHandle == null)
                {
                    throw new Exception("BusDeskewServiceService: could not find default IBusDeskewService instance handle.");
                }

                // add it to container
                AddService(defService, bdsHandle);

                // mark as added
                m_addedDefaultService = true;
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }
    }

    #endregion // Protected Members

    #region Private Members

    protected void AddService(IBusDeskewService service, ValueType bdsHandle)
    {
        try
        {
            // validate parameters
            if (service == null)
            {
                throw new ArgumentNullException("BusDeskewServiceService: tried to add a null service object");
            }

            // validate container
            this.ValidateList();

            // create instance of BusDeskewServiceItem
            BusDeskewServiceItem bsdi = new BusDeskewServiceItem(bdsHandle, service);
            if (bsdi == null)
            {
                throw new Exception("BusDeskewServiceService: could not create a new instance of AutoDeskewService.");
            }

            // add it to container
            m_bdsList.Add(bsdi);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    protected PlugInManager GetPlugInManager()
    {
        return NetRoot.PlugInManagerObject;
    }

    protected void ValidateList()
    {
        ArrayList list = m_bdsList;
        if (list == null)
        {
            // programmer error - m_bdsList should be instantiated, even when there are no instances of IBusDeskewService
            throw new Exception("BusDeskewServiceService: BusDeskewService list is null!");
        }

        // make sure there is at least one item in list
        // programmer error - as soon as default IBusDeskewService gets added, then m_bdsList shouldn't be empty.
        if (m_addedDefaultService && list.Count < 1)
        {
            throw new Exception("BusDeskewServiceService: BusDeskewService list must have at least one entry!");
        }
    }

    protected void LogException(object exception)
    {
        // Despite the name, this logs nothing; it rethrows the exception it is given.
        throw (Exception)exception;
    }

    #endregion // Private Members

    #endregion // Class Methods
}
