/*
 * Wraps the native auto-deskew object reached through the instrument pointer. It holds bridge
 * cells for that object's analysis and undo notifiers, exposes analysis and undo events, and wraps
 * the object's group cards as IGroupCard objects. CreateAfcLinks registers one bridge per native
 * notifier with the TpiProxyCell base. It first drops earlier bridges through ClearAfcLinks, so a
 * repeated call replaces the links rather than adding more. StartDVWA starts the analysis and
 * raises AnalysisStarted only on success. SyncGroupCard rebuilds the wrapper for the current BORG
 * state, GroupCardObject picks a wrapper by the same IsBorg test, and Dispose(true) hands release
 * to the base CleanUp.
 */
using System;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.WinMEF
{
    internal partial class LAAutoDeskew : TpiProxyCell, IAutoDeskew
    {
        #region Member data
        /// <summary>
        /// Root pointer for the native access in this class: GetAutoDeskewObj dereferences it on
        /// every call, so it must be set before CreateAfcLinks, StartDVWA or SyncGroupCard run.
        /// </summary>
        unsafe protected CjmInstrument* m_pInstrument; //refer to LA Setup DLL dump

        unsafe protected CStringArray* m_pGlobalContextChannels;
        unsafe protected CStringArray* m_pLocalContextChannels;
        unsafe protected CStringArray* m_pCustomContextChannels; 
         
        /// <summary>
        /// Each of these eight bridge fields is either null or a bridge registered with the base
        /// through AddBridgeCell. ClearAfcLinks relies on that: it removes only non-null bridges
        /// and resets them to null, so it can run any number of times.
        /// </summary>
        unsafe protected CnetmAfcBridgeCell* m_AutoDeskewAnalysisCompletedBridge;
        unsafe protected CnetmAfcBridgeCell* m_AutoDeskewAnalysisStoppedBridge;
        unsafe protected CnetmAfcBridgeCell* m_AutoDeskewAnalysisErrorBridge;
        unsafe protected CnetmAfcBridgeCell* m_undoDVWRangeSetupTicksBridge;
        unsafe protected CnetmAfcBridgeCell* m_undoDVWRangeHoldTicksBridge;
        unsafe protected CnetmAfcBridgeCell* m_undoDVWQualityBridge;
        unsafe protected CnetmAfcBridgeCell* m_undoCustomDeskewConfigNameBridge;
        unsafe protected CnetmAfcBridgeCell* m_undoCustomDeskewSetupNameBridge;

        unsafe protected CafcUndoContext* m_pAFCUndoContext;  // utilize the global undo context here

        /// <summary>
        /// Supplies the channel grid handed to each new LAGroupCard. m_pLAGroupCard serves when
        /// IsBorg is false and m_pLACaptureGroupCard when it is true; SyncGroupCard owns both
        /// wrappers and disposes the old one before replacing it.
        /// </summary>
        protected LASetup m_pLASetup;
        protected IGroupCard m_pLAGroupCard;
        protected IGroupCard m_pLACaptureGroupCard;
        #endregion
        #region Cleanup
        /// <summary>
        /// Called only from Dispose(true); the actual release is done by the base class CleanUp.
        /// </summary>
        private void Destroy()
        {
            CleanUp();
        }
        #endregion
        //============================================================================
        // IAutoDeskew - private member functions
        //============================================================================
        #region Copy from AcqTLA700/CJmAutoDeskewAFC.cpp
        //========================================================================
        //                         Section: MSL->Proxy Notifications
        //========================================================================
        #region Notification Section
        //MSL->Proxy Notifications
        unsafe private void CreateAfcLinks()
        {         
            // Dropping the existing bridges first makes a second call replace the links. Without
            // it, the old bridge cells would stay registered with the base while their fields were
            // overwritten.
            ClearAfcLinks();
            // The first three bridges come from the value Module1.gft returns for the auto-deskew
            // object, and the other five from fields of the object itself. GetAutoDeskewObj is
            // called anew for each, so every bridge reflects whatever object the instrument points
            // to at this moment.
            m_AutoDeskewAnalysisCompletedBridge = AddBridgeCell((CafcCell*)Module1.gft(GetAutoDeskewObj())->pAutoDeskewAnalysisCompleted);
            m_AutoDeskewAnalysisStoppedBridge = AddBridgeCell((CafcCell*)Module1.gft(GetAutoDeskewObj())->pAutoDeskewAnalysisStopped);
            m_AutoDeskewAnalysisErrorBridge = AddBridgeCell((CafcCell*)Module1.gft(GetAutoDeskewObj())->pAutoDeskewAnalysisError);
            m_undoDVWRangeSetupTicksBridge = AddBridgeCell((CafcCell*)GetAutoDeskewObj()->pDVWARangeSetupTicksNotifier);
            m_undoDVWRangeHoldTicksBridge = AddBridgeCell((CafcCell*)GetAutoDeskewObj()->pDVWARangeHoldTicksNotifier);
            m_undoDVWQualityBridge = AddBridgeCell((CafcCell*)GetAutoDeskewObj()->pDVWAQualityNotifier);
            m_undoCustomDeskewConfigNameBridge = AddBridgeCell((CafcCell*)GetAutoDeskewObj()->pCustomDeskewConfigNameNotifier);
            m_undoCustomDeskewSetupNameBridge = AddBridgeCell((CafcCell*)GetAutoDeskewObj()->pCustomDeskewSetupNameNotifier);
        }
        #endregion Notification Section

        /// <summary>
        /// Each bridge is handled on its own and null fields are skipped, so a state where only
        /// some links exist is cleared just as well as a fully linked one.
        /// </summary>
        unsafe private void ClearAfcLinks()
        {
            if (m_AutoDeskewAnalysisCompletedBridge != null)
            {
                RemoveBridgeCell(m_AutoDeskewAnalysisCompletedBridge);
                m_AutoDeskewAnalysisCompletedBridge = null;
            }
            if (m_AutoDeskewAnalysisStoppedBridge != null)
            {
                RemoveBridgeCell(m_AutoDeskewAnalysisStoppedBridge);
                m_AutoDeskewAnalysisStoppedBridge = null;
            }
            if (m_AutoDeskewAnalysisErrorBridge != null)
            {
                RemoveBridgeCell(m_AutoDeskewAnalysisErrorBridge);
                m_AutoDeskewAnalysisErrorBridge = null;
            }
            if (m_undoDVWRangeSetupTicksBridge != null)
            {
                RemoveBridgeCell(m_undoDVWRangeSetupTicksBridge);
                m_undoDVWRangeSetupTicksBridge = null;
            }
            if (m_undoDVWRangeHoldTicksBridge != null)
            {
                RemoveBridgeCell(m_undoDVWRangeHoldTicksBridge);
                m_undoDVWRangeHoldTicksBridge = null;
            }
            if (m_undoDVWQualityBridge != null)
            {
                RemoveBridgeCell(m_undoDVWQualityBridge);
                m_undoDVWQualityBridge = null;
            }
            if (m_undoCustomDeskewConfigNameBridge != null)
            {
                RemoveBridgeCell(m_undoCustomDeskewConfigNameBridge);
                m_undoCustomDeskewConfigNameBridge = null;
            }
            if (m_undoCustomDeskewSetupNameBridge != null)
            {
                RemoveBridgeCell(m_undoCustomDeskewSetupNameBridge);
                m_undoCustomDeskewSetupNameBridge = null;
            }
        }
        private unsafe CjmAutoDeskew* GetAutoDeskewObj()
        {
           // Not cached: the native object is looked up through m_pInstrument->pJmAutoDeskew on
           // every call, so m_pInstrument must be non-null here.
           return Module1.ges(m_pInstrument->pJmAutoDeskew);
        }

        /// <summary>
        /// Is this a valid autodeskew channel?
        /// </summary>
        /// <param name="hwName"></param>
        /// <returns></returns>
        unsafe private JmAutoDeskewStatus IsValidAutoDeskewChannel(sbyte* hwName)
        {
            JmAutoDeskewStatus ret;
            // A non-zero result marks the hardware channel as usable and gives AutoDeskewOK. Otherwise
            // the hardware-problem status is returned.
            if (Module1.gel(hwName) != 0)
            {
                ret = JmAutoDeskewStatus.AutoDeskewOK;
            }
            else {
                ret = JmAutoDeskewStatus.AutoDeskewProblemWithHardware;
            }
            return ret;
        }
        
        /// <summary>
        /// Starts the deskew analysis and raises AnalysisStarted when it was started.
        /// </summary>
        /// <returns></returns>
        unsafe private JmAutoDeskewStatus StartDVWA()
        {
            JmAutoDeskewStatus ret;

            // The status from Module1.gew is passed back unchanged. A start that does not return
            // AutoDeskewOK is reported only through the return value and raises no event.
            ret = Module1.gew(GetAutoDeskewObj());

            if (JmAutoDeskewStatus.AutoDeskewOK == ret)
            {
                raise_AnalysisStarted(this, EventArgs.Empty);
            }

            return ret;
        }
    
        unsafe private void SyncGroupCard()
        {
            // The as cast yields null if the setup's grid is not an LAChannelGrid, and that null
            // is what any new LAGroupCard receives.
            LAChannelGrid grid = m_pLASetup.ChannelGridObject as LAChannelGrid;

            // Only the card for the current BORG state is rebuilt; the other field keeps what it
            // held. After a state change, both wrappers may therefore exist until the next sync in
            // the other state.
            if (IsBorg())
            {
                if (m_pLACaptureGroupCard != null)
                {
                    // The old wrapper is disposed because this object owns it. If the native card
                    // pointer below is null, the field stays null afterwards.
                    if (m_pLACaptureGroupCard is IDisposable)
                    { ((IDisposable)m_pLACaptureGroupCard).Dispose(); }
                    m_pLACaptureGroupCard = null;
                }

                // A new wrapper is made only when the native capture group card exists; otherwise
                // GroupCardObject returns null while IsBorg is true.
                if (GetAutoDeskewObj()->pJmAfcCaptureGroupCard != null)
                {
                    m_pLACaptureGroupCard = new LAGroupCard(GetAutoDeskewObj()->pJmAfcCaptureGroupCard, grid, m_pLASetup);
                }
            }
            else
            {
                if (m_pLAGroupCard != null)
                {
                    if (m_pLAGroupCard is IDisposable)
                    { ((IDisposable)m_pLAGroupCard).Dispose(); }
                    m_pLAGroupCard = null;
                }

                // Same rule for the non-BORG card: with no native group card, m_pLAGroupCard stays
                // null and GroupCardObject returns null while IsBorg is false.
                if (GetAutoDeskewObj()->pJmAfcGroupCard != null)
                {
                    m_pLAGroupCard = new LAGroupCard(GetAutoDeskewObj()->pJmAfcGroupCard, grid, m_pLASetup);
                }
            }
        }

        #endregion Copy from AcqTLA700/CJmAutoDeskewAFC.cpp

        #region IAutoDeskew Members

        /// <summary>
        /// The group card that AutoDeskew results are displayed on.
        /// This depends on the standardization/BORG state, the rule is:
        /// when not borged - we display what should have been deskewed (the LAGroupCard)
        /// when borged - we display what was deskewed (the LACaptureGroupCard)
        /// </summary>
        public virtual IGroupCard GroupCardObject
        {
            get
            {
                IGroupCard card;
                // Uses the same IsBorg test as SyncGroupCard, so the card returned is the one last
                // built for the current state, or null if none was built.
                if (IsBorg())
                {
                    card = m_pLACaptureGroupCard;
                }
                else
                {
                    card = m_pLAGroupCard;
                }
                return card;
            }
        }

        /// <summary>
        /// Explicit add and remove keep the handlers in _AnalysisStarted. Delegate.Combine and
        /// Delegate.Remove build a new delegate each time, so an invocation already running keeps
        /// the list it started with.
        /// </summary>
        public virtual event EventHandler AnalysisStarted
        {
            add
            {
                _AnalysisStarted = (EventHandler)Delegate.Combine(_AnalysisStarted, value);
            }
            remove
            {
                _AnalysisStarted = (EventHandler)Delegate.Remove(_AnalysisStarted, value);
            }
        }
        virtual public void raise_AnalysisStarted(object sender, EventArgs ea)
        {
            // Copying the field to a local first means that removing the last handler between the
            // null check and the call cannot turn the delegate being invoked into null.
            EventHandler AnalysisStarted = _AnalysisStarted;
            if (AnalysisStarted != null)
                AnalysisStarted(sender, ea);
        }
        /// <summary>
        /// AnalysisStopped, AnalysisCompleted and AnalysisError follow the same add, remove and
        /// raise pattern as AnalysisStarted, each over its own private field below.
        /// </summary>
        public virtual event EventHandler AnalysisStopped
        {
            add
            {
                _AnalysisStopped = (EventHandler)Delegate.Combine(_AnalysisStopped, value);
            }
            remove
            {
                _AnalysisStopped = (EventHandler)Delegate.Remove(_AnalysisStopped, value);
            }
        }
        virtual public void raise_AnalysisStopped(object sender, EventArgs ea)
        {
            EventHandler AnalysisStopped = _AnalysisStopped; 
            if (AnalysisStopped != null)
                AnalysisStopped(sender, ea);
        }
        public virtual event EventHandler AnalysisCompleted
        {
            add
            {
                _AnalysisCompleted = (EventHandler)Delegate.Combine(_AnalysisCompleted, value);
            }
            remove
            {
                _AnalysisCompleted = (EventHandler)Delegate.Remove(_AnalysisCompleted, value);
            }
        }
        virtual public void raise_AnalysisCompleted(object sender, EventArgs ea)
        {
            EventHandler AnalysisCompleted = _AnalysisCompleted;
            if (AnalysisCompleted != null)
                AnalysisCompleted(sender, ea);
        }
        public virtual event EventHandler AnalysisError
        {
            add
            {
                _AnalysisError = (EventHandler)Delegate.Combine(_AnalysisError, value);
            }
            remove
            {
                _AnalysisError = (EventHandler)Delegate.Remove(_AnalysisError, value);
            }
        }
        virtual public void raise_AnalysisError(object sender, EventArgs ea)
        {
            EventHandler AnalysisError = _AnalysisError;
            if (AnalysisError != null)
                AnalysisError(sender, ea);
        }
        /// <summary>
        /// Backing delegates for the four analysis events. Each is null when no handler is
        /// attached, which the raise methods check before invoking.
        /// </summary>
        private EventHandler _AnalysisStarted;
        private EventHandler _AnalysisStopped;
        private EventHandler _AnalysisCompleted;
        private EventHandler _AnalysisError;

        #region notifiers for undo
        /// <summary>
        /// Declared as field-like events, so C# supplies the add and remove. The raise methods are
        /// protected, and each copies the delegate to a local before the null check.
        /// </summary>
        public virtual event EventHandler RangeSetupTicksUndoNotify;
        protected virtual void raise_RangeSetupTicksUndoNotify(object sender, System.EventArgs e)
        {
            EventHandler eh = RangeSetupTicksUndoNotify;
            if (eh != null) eh(sender, e);
        }
        /// <summary>
        /// This event will sign to represent that the DVWA Range Hold Ticks Notify occurred.
        /// </summary>
        public virtual event EventHandler RangeHoldTicksUndoNotify;
        protected virtual void raise_RangeHoldTicksUndoNotify(object sender, System.EventArgs e)
        {
            EventHandler eh = RangeHoldTicksUndoNotify;
            if (eh != null) eh(sender, e);
        }
        /// <summary>
        /// This event is signed when the DVWA Quality Undo Notification occurred. 
        /// </summary>
        public virtual event EventHandler DVWAQualityUndoNotify;
        protected virtual void raise_DVWAQualityUndoNotify(object sender, System.EventArgs e)
        {
            EventHandler eh = DVWAQualityUndoNotify;
            if (eh != null) eh(sender, e);
        }
        /// <summary>
        /// This event is signed when the Custom Config Name Undo Notification occurred. 
        /// </summary>
        public virtual event EventHandler CustomConfigNameUndoNotify;
        protected virtual void raise_CustomConfigNameUndoNotify(object sender, System.EventArgs e)
        {
            EventHandler eh = CustomConfigNameUndoNotify;
            if (eh != null) eh(sender, e);
        }
        /// <summary>
        /// This event is signed when the Custom Setup Name Undo Notification occurred. 
        /// </summary>
        public virtual event EventHandler CustomSetupNameUndoNotify;
        protected virtual void raise_CustomSetupNameUndoNotify(object sender, System.EventArgs e)
        {
            EventHandler eh = CustomSetupNameUndoNotify;
            if (eh != null) eh(sender, e);
        }
 
        #endregion notifiers for undo
        #endregion
        #region Protected functions
        /// <summary>
        /// Destroy runs only for explicit disposal; when disposing is false the call goes straight
        /// to the base. base.Dispose sits in finally, so the base still disposes even if CleanUp
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Free Managed resources

                    Destroy();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
