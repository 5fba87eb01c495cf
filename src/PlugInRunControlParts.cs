using System;
using System.Collections.Generic;
using System.Threading;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class PlugInRunControl
{
    #region Constructor/Destructor

    /// <summary>
    /// Created by the native plug-in manager for its run-control cell. The object is registered in
    /// the cell map under that cell, which is how the run entry points (dyr…dyz) find it, and
    /// it keeps the system run control whose run state it drives once the plug-ins are ready or
    /// complete.
    /// </summary>
    public unsafe PlugInRunControl(CnetmPlugInRunControl* plugInRunControl, CsmRunControl* runControl)
    {
        _nogcPlugInRunControl = plugInRunControl;
        _nogcRunControl = runControl;
        _runDate = DateTime.Now;

        _runPlugIns = new List<IAcquisitionPlugIn>();
        _waitingForReady = new List<IAcquisitionPlugIn>();
        _waitingForComplete = new List<IAcquisitionPlugIn>();

        _runStateChangedDelegate = new RunStateChangedHandler(OnRunStateChanged);
        _plugInsChangedDelegate = new CollectionChangedHandler(OnPlugInsChanged);
        _waitDelegate = new WaitCallback(AsyncProcessRunState);
        _processRunStateDelegate = new NoParamsHandler(SyncProcessRunState);
        _validityChangedDelegate = new EventHandler(OnPlugInValidityChanged);

        if (_nogcPlugInRunControl != null)
        {
            CellMapper.AddAssociation((CafcCell*)_nogcPlugInRunControl, this);
        }
    }

    #endregion Constructor/Destructor

    #region ClassData
    /// <summary>
    /// Handler attached to the acquisition plug-ins watched through WatchPlugIn
    /// </summary>
    private EventHandler _validityChangedDelegate;
    #endregion ClassData

    #region Events
    /// <summary>
    /// Raised with the plug-in as sender when a watched acquisition plug-in changes validity, so
    /// that the plug-in manager can drop an instance that became invalid.
    /// </summary>
    public event EventHandler ValidityChanged;
    #endregion Events

    #region Public Methods
    /// <summary>
    /// Starts (or stops) relaying the validity changes of an acquisition plug-in.
    /// </summary>
    public void WatchPlugIn(IAcquisitionPlugIn plugIn, bool watch)
    {
        IValidity validity = plugIn as IValidity;
        if (validity == null)
            return;
        validity.ValidityChanged -= _validityChangedDelegate;
        if (watch)
            validity.ValidityChanged += _validityChangedDelegate;
    }
    #endregion Public Methods

    #region Private Methods
    private void OnPlugInValidityChanged(object sender, EventArgs args)
    {
        // A plug-in that becomes invalid no longer takes part in the current run.
        IAcquisitionPlugIn plugIn = sender as IAcquisitionPlugIn;
        IValidity validity = sender as IValidity;
        if (plugIn != null && validity != null && !validity.IsValid)
        {
            _runPlugIns.Remove(plugIn);
            _waitingForReady.Remove(plugIn);
            _waitingForComplete.Remove(plugIn);
        }
        EventHandler handler = ValidityChanged;
        if (handler != null)
            handler(sender, args);
    }

    /// <summary>
    /// Stops watching the run, forgets the plug-ins and removes the cell registration.
    /// </summary>
    private unsafe void ReleaseResources()
    {
        if (_runPlugIns != null)
        {
            SubscribeEvents(false);
            _runPlugIns.Clear();
            _waitingForReady.Clear();
            _waitingForComplete.Clear();
        }
        if (_nogcPlugInRunControl != null)
        {
            CellMapper.RemoveAssociation((CafcCell*)_nogcPlugInRunControl);
            _nogcPlugInRunControl = null;
        }
        _nogcRunControl = null;
    }
    #endregion Private Methods
}
