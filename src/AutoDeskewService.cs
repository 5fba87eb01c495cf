/*
 * Holds the auto-deskew analysis state for one module and turns native bridge-cell notifications
 * into DVWStopped and SHVStopped events. StartDVWA, StopDVWA and StopSHVA do not act directly;
 * they dispatch their handlers through NetRoot. Update sorts each notification by the bridge that
 * fired it, and the manager's DVW/SHV flag picks which event is raised. CleanUp and ClearAfcLinks
 * undo all links and mark the object invalid; Dispose runs them before the base class.
 */
using System;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer.Common;
using static Module1;

[Synchronization()]
internal partial class AutoDeskewService : TpiProxyCell, IBusDeskewService
{
    #region Constructor / Destructor
    /// <summary>
    /// Registers with the analysis-manager state priority. If Initialize throws, valid stays false
    /// and the finally block disposes the base, so a half-built proxy is not left behind.
    /// </summary>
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
            if (!valid)
                base.Dispose(true);
        }
    }
    #endregion // Constructor / Destructor

    #region Delegates

    /// <summary>
    /// These delegate types wrap the On* handlers that NetRoot.Dispatch calls. The Start delegate's
    /// bool comes from the parameter array built in StartDVWA.
    /// </summary>
    protected delegate float GetDVWAProgressDelegate();

    protected delegate void StartDVWADelegate(bool isInfiniteRun);

    protected delegate void StopDVWADelegate();

    protected delegate void StopSHVADelegate();

    #endregion // Delegates

    #region Event Handlers

    /// <summary>
    /// Both events carry the same handler type. The manager's flag at the time of the notification
    /// decides which one fires.
    /// </summary>
    public virtual event AnalysisStoppedHandler DVWStopped;

    public virtual event AnalysisStoppedHandler SHVStopped;

    /// <summary>
    /// The handler is copied to a local first, so the null check and the call use the same delegate
    /// even if a listener unsubscribes in between.
    /// </summary>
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

    /// <summary>
    /// CleanUp sits in a try block so base.Dispose(true) still runs if unlinking throws. The
    /// finalizer path only passes false to the base.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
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

    /// <summary>
    /// Boxes the flag into the parameter array that Dispatch hands to OnStartDVWA.
    /// </summary>
    public virtual void StartDVWA(bool isInfiniteRun)
    {
        object[] parms = { isInfiniteRun };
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

    /// <summary>
    /// Fires when the instrument reference reports removal. Passing a null bridge sends Update down
    /// its invalidation path.
    /// </summary>
    public virtual unsafe void InstRefHandler(object sender, EventArgs args)
    {
        this.Update((CnetmAfcBridgeCell*)null);
    }

	#endregion // Public Members

    #region Protected Members

    public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
    {
        // Each of the three analysis bridges maps to one stop reason per flag. For example, a
        // notification on the Stopped bridge with SHV_FLAG set raises SHVStopped with
        // SHVUserStopped.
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
                // Any flag value other than DVW or SHV throws an Internal BusServiceException
                // instead of raising an event.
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
            this.SetIsValid(false);
        }
    }

    public virtual void CleanUp()
    {
        // Links are cleared before the object is marked invalid. After that, the strategy is
        // disposed, but only if it implements IDisposable.
        this.ClearAfcLinks();
        this.SetIsValid(false);
        if (this.m_strategy != null) {
    IDisposable dispObj = this.m_strategy as IDisposable;
    if (dispObj != null)
      dispObj.Dispose();

    this.m_strategy = null;
        }

        // The orphan disposer is disposed and then set to null, so a second CleanUp call skips it.
        if (this.m_orphanDisposer != null) {
            this.m_orphanDisposer.Dispose();
            this.m_orphanDisposer = null;
        }
    }

    public virtual event EventHandler Defaulted;

    public virtual unsafe bool IsDebugMode
    {
        get
        {
      // Reads the flag from the manager on every get, so m_debugMode only caches the last value
      // read or written.
      try
      {
        this.m_debugMode = CnetmAfcAnalysisManagerCell_get_IsTestModeThresholdEnabled(GetAutoDeskewMgr()) != 0;
      }
      catch (Exception ex)
      {
        // LogException rethrows as a BusServiceException, so a failed native read surfaces to the
        // caller instead of returning the cached value.
        this.LogException(ex);
      }

      return this.m_debugMode;
        }
        set
        {
      // The cache is updated before the native write. If the write fails, the field keeps the new
      // value even though the exception is rethrown.
      this.m_debugMode = value;

      try
      {
        int iIsDebugMode;

        // Converts the bool to the 1 or 0 integer the native setter takes.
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

    /// <summary>
    /// Translates the native deskew status into an exception reason and always throws; it never
    /// returns.
    /// </summary>
    protected void ThrowAutoDeskewException(JmAutoDeskewStatus status, string gcStr)
    {
        BusServiceExceptionReason reason;
        reason = this.AutoDeskewStatusToBusServiceExceptionReason(status);
        throw new BusServiceException(gcStr, reason);
    }

    /// <summary>
    /// Resets every link and handle to empty, creates a fresh orphan disposer, marks the object
    /// invalid, and registers the unit test. The object stays invalid until something else
    /// validates it.
    /// </summary>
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
        this.RegisterTests();
    }

    protected unsafe void ClearAfcLinks()
    {
        CnetmAfcBridgeCell* link;

        // The Removed handler is detached before the reference is disposed, so no removal
        // notification reaches a half-cleared object.
        if (this.m_instRef != null) {
            EventHandler handler = this.m_instRefHandler;
            if (handler != null) {
                this.m_instRef.Removed -= handler;
                this.m_instRefHandler = null;
            }

            if (this.m_instRef != null)
                this.m_instRef.Dispose();

            this.m_instRef = null;
        }

        // Each bridge is removed only if it is set and is nulled afterwards. This lets
        // ClearAfcLinks run more than once safely.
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

    /// <summary>
    /// Despite its name, this method wraps the exception's message in a BusServiceException with
    /// reason Unknown and throws it.
    /// </summary>
    protected void LogException(object exception)
    {
        throw new BusServiceException(((System.Exception)exception).Message, BusServiceExceptionReason.Unknown);
    }

    /// <summary>
    /// Registers UnitTest0 with the base class's test registry. UnitTest0 does nothing.
    /// </summary>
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
