/*
 * Proxies a native instrument and its storage object to expose the logic analyzer setup: child
 * objects for clocking, channel grid, group cards, auto-deskew, thresholds and undo/redo, plus
 * storage sample limits, acquire mode and change events. Native notifications arrive through
 * Update. Update matches the incoming bridge cell pointer against the fields it holds and raises
 * the matching .NET event. When a trigger-model notification shows the instrument now returns a
 * different storage object, Update swaps m_pStorage and moves the four storage bridges onto it.
 * HandleAcceleratorKeyMessage turns raw key-down messages into KeyEventArgs for
 * HandleAcceleratorKeyEvent.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms;
using Zalrotor.Win32;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.Gpib.Interop.Tla.Core.ISignalSampler_Interface;
using Zalrotor.WinMEF;

namespace Zalrotor.WinMEF
{
    internal partial class LASetup : TpiProxyCell, ILASetup
    {
        #region Member data
        /// <summary>
        /// Read by CurrentMaxSamples, CurrentMinSamples, AcquireMode and CanEnableAcquireMode, and
        /// replaced inside Update. Those members therefore see the storage most recently pulled
        /// from the instrument.
        /// </summary>
        unsafe protected CjmInstrument* m_pInstrument; //refer to LA Setup DLL dump
        unsafe protected CjmStorage* m_pStorage;    //refer to LA DLL dump
        protected Clocking m_pClocking;
        protected LAChannelGrid m_pChannelGrid;
        protected LAGroupCardManager m_pGroupCardManager;
        protected LAAutoDeskew m_pAutoDeskew;
        protected UndoRedo m_undoRedo;
        protected ChannelThresholds m_pThresholds;
        /// <summary>
        /// Created lazily by the SignalSampler property; null until that property is first read.
        /// </summary>
        protected LASignalSampler m_pSignalSampler;
        #region AFC
        unsafe protected CafcCell* m_pAfcCell;
        /// <summary>
        /// Update tells notifications apart only by comparing the incoming pointer with these
        /// fields, in a fixed order. A pointer equal to none of them is ignored.
        /// </summary>
        unsafe protected CnetmAfcBridgeCell* m_pUserNameBridge;
        unsafe protected CnetmAfcBridgeCell* m_pTriggerModelChangedBridgeCell;
        unsafe protected CnetmAfcBridgeCell* m_pProbeActivityBridge;
        unsafe protected CnetmAfcBridgeCell* m_pSamplesPerChannelBridge;
        unsafe protected CnetmAfcBridgeCell* m_pAcquireModeBridge;
        unsafe protected CnetmAfcBridgeCell* m_pSupportedAcquireModesBridge;
        unsafe protected CnetmAfcBridgeCell* m_pSupportedSamplesPerChannelBridge;
        #endregion


        /// <summary>
        /// Backing delegates for the change events. _ActivityUpdate is invoked by
        /// raise_ActivityUpdate, which Update calls for probe activity.
        /// </summary>
        protected EventHandler _UserNameChanged;
        protected EventHandler _ActivityUpdate;
        protected EventHandler _SamplesPerChannelChanged;
        protected EventHandler _AcquireModeChanged;
        protected EventHandler _SupportedAcquireModesChanged;
        protected EventHandler _SupportedSamplesPerChannelChanged;

        #endregion

        #region Cleanup
        private void Destroy()
        {
            CleanUp();
        }
        #endregion

        #region ILASetup Members
        /// <summary>
        /// These child-object getters return the fields as they stand, so each returns null until
        /// its field has been assigned.
        /// </summary>
        public virtual IClocking ClockingObject
        {
            get
            {
                return m_pClocking;
            }
        }
        public virtual IAutoDeskew AutoDeskewObject
        {
            get
            {
                return m_pAutoDeskew;
            }
        }
        public virtual IChannelGrid ChannelGridObject
        {
            get
            {
                return m_pChannelGrid;
            }
        }

        public virtual IGroupCardManager GroupCardManagerObject
        {
            get
            {
                return m_pGroupCardManager;
            }
        }
        public virtual IChannelThresholds ChannelThresholdsObject
        {
            get
            {
                return m_pThresholds;
            }
        }

        public virtual unsafe long CurrentMaxSamples
        {
            // Both sample limits are read from the current storage on each call rather than
            // cached, so they follow a storage swap made in Update.
            get { return Module1.fzn(m_pStorage); }
        }

        public virtual unsafe long CurrentMinSamples
        {
            get { return Module1.fzm(m_pStorage); }
        }

        public virtual unsafe AcquireModeValue AcquireMode
        {
            get {
                // The native mode value is cast to JmStorageAcqMode and mapped to the public
                // AcquireModeValue by Module1.djr; CanEnableAcquireMode maps in the opposite
                // direction with Module1.djt.
                JmStorageAcqMode stacq = (JmStorageAcqMode)Module1.fbg(m_pStorage->pJmAcqMode);
                return Module1.djr(stacq);
             }
        }

        public virtual IUndoRedo UndoRedoObject
        {
            get { return m_undoRedo; }
        }

        public virtual ISignalSampler SignalSampler
        {
            get
            {
                // The first read constructs an LASignalSampler around this setup; later reads
                // return that same instance.
                if (m_pSignalSampler == null)
                {
                    m_pSignalSampler = new LASignalSampler(this);
                }
                return m_pSignalSampler;
            }
        }

        #endregion

        #region Attribute member functions

        public unsafe CjmInstrument* GetInstrument()
        {
            return m_pInstrument;
        }

        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            // The checks stop at the first field equal to bridgeCell, so each notification raises
            // at most one event.
            if (m_pUserNameBridge == bridgeCell)
            {
                raise_UserNameChanged(this, EventArgs.Empty);
            }
            //Is the trigger model pushed?  If yes we also have to pull the storage object.  Triggermodel has all the storagerecordlen infromation we need.
            else if (m_pTriggerModelChangedBridgeCell == bridgeCell)
            {
                // bit 0: samples per channel are updated
                if ((Module1.ddu(bridgeCell) & 1u) != 0)
                {
                    //datfile born LA, player clobbers proxy, pull the storage down again
                    if (m_pStorage != Module1.fyd( m_pInstrument ) )
                    {
                        // Runs only when bit 0 is set and the instrument returns a different
                        // storage pointer. The cached pointer is then replaced and the four
                        // storage bridges are rebuilt on the new object; otherwise their
                        // notifications would still come from the old storage. Example: a value of
                        // 0x3 has bit 0 set, so the pointer is compared and swapped if new, while
                        // 0x2 leaves bit 0 clear and nothing changes.
                        m_pStorage = Module1.fyd( m_pInstrument );

                        // The old bridges are removed before the new ones are added, so each
                        // storage notifier stays registered once; the fields are overwritten just
                        // below.
                        RemoveBridgeCell(m_pSamplesPerChannelBridge);
                        RemoveBridgeCell(m_pAcquireModeBridge);
                        RemoveBridgeCell(m_pSupportedAcquireModesBridge);
                        RemoveBridgeCell(m_pSupportedSamplesPerChannelBridge);

                        m_pSamplesPerChannelBridge = AddBridgeCell(m_pStorage->pNumSamplesPerChannelAFCCell);

                        m_pAcquireModeBridge = AddBridgeCell((CafcCell*)m_pStorage->pJmAcqMode);
                        m_pSupportedAcquireModesBridge = AddBridgeCell(m_pStorage->pJm_AcquisitionSupportedModesList);
                        m_pSupportedSamplesPerChannelBridge = AddBridgeCell(m_pStorage->pJm_AcquisitionSamplesPerChannelList);
                    }                
                }
            }
            else if (m_pProbeActivityBridge == bridgeCell)
            {
                // ActivityUpdate is raised only when the bridge value equals Module1.dan; other
                // values are dropped. This event and the storage events pass null EventArgs,
                // unlike UserNameChanged's EventArgs.Empty, so handlers must not dereference the
                // argument.
                if (Module1.ddu(bridgeCell) == Module1.dan )
                {
                    raise_ActivityUpdate(this, null);
                }
            }
            else if (m_pSamplesPerChannelBridge == bridgeCell)
            {
                raise_SamplesPerChannelChanged(this, null);
            }
            else if (m_pAcquireModeBridge == bridgeCell)
            {
                raise_AcquireModeChanged(this, null);
            }
            else if (m_pSupportedAcquireModesBridge == bridgeCell)
            {
                raise_SupportedAcquireModesChanged(this, null);
            }
            else if (m_pSupportedSamplesPerChannelBridge == bridgeCell)
            {
                raise_SupportedSamplesPerChannelChanged(this, null);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool CanEnableAcquireMode(AcquireModeValue acqMode)
        {
            // The mode is mapped to the native enum and accepted only when Module1.gia returns
            // exactly 1; any other result, for example 0 or 2, gives false. MarshalAs U1 marshals
            // the result as a one-byte boolean.
            JmStorageAcqMode jmMode = Module1.djt(acqMode);
            return Module1.gia(m_pStorage, jmMode) == 1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool HandleAcceleratorKeyMessage( ref Message m )
        {
            Keys k;
            bool ret = false;
            // Only WM_KEYDOWN and WM_SYSKEYDOWN are handled; any other message returns false
            // without calling HandleAcceleratorKeyEvent.
            if ((m.Msg == NativeMethods.WM_KEYDOWN) || (m.Msg == NativeMethods.WM_SYSKEYDOWN))
            {
                k = (Keys)m.WParam.ToInt32();
                // WParam carries the virtual key, while the modifier state is read from
                // Control.ModifierKeys at processing time rather than from the message. Example: Z
                // pressed with Ctrl held gives Keys.Z | Keys.Control.
                k |= Control.ModifierKeys;
                KeyEventArgs e = new KeyEventArgs(k);
                ret = HandleAcceleratorKeyEvent(e);
            }
            return ret;
        }
        #endregion

        #region Event definitions
        public virtual event EventHandler UserNameChanged
        {
            add
            {
                _UserNameChanged = (EventHandler)Delegate.Combine(_UserNameChanged, value);
            }
            remove
            {
                _UserNameChanged = (EventHandler)Delegate.Remove(_UserNameChanged, value);
            }
        }
		virtual public void raise_UserNameChanged(object sender, System.EventArgs ea)
		{
            // The local copy before the null check, used in every raise method here, means a
            // handler removed at the same moment cannot null the delegate being invoked.
            EventHandler UserNameChanged = _UserNameChanged;
            if (UserNameChanged != null)
                UserNameChanged(sender, ea);
		}
        virtual public void raise_ActivityUpdate(object sender, System.EventArgs ea)
        {
            EventHandler ActivityUpdate = _ActivityUpdate;
            if (ActivityUpdate != null)
                ActivityUpdate(sender, ea);
        }
        public virtual event EventHandler SamplesPerChannelChanged
        {
            add
            {
                _SamplesPerChannelChanged = (EventHandler)Delegate.Combine(_SamplesPerChannelChanged, value);
            }
            remove
            {
                _SamplesPerChannelChanged = (EventHandler)Delegate.Remove(_SamplesPerChannelChanged, value);
            }
        }
        virtual public void raise_SamplesPerChannelChanged(object sender, System.EventArgs ea)
        {
            EventHandler SamplesPerChannelChanged = _SamplesPerChannelChanged;
            if (SamplesPerChannelChanged != null)
                SamplesPerChannelChanged(sender, ea);
        }
        public virtual event EventHandler AcquireModeChanged
        {
            add
            {
                _AcquireModeChanged = (EventHandler)Delegate.Combine(_AcquireModeChanged, value);
            }
            remove
            {
                _AcquireModeChanged = (EventHandler)Delegate.Remove(_AcquireModeChanged, value);
            }
        }
        virtual public void raise_AcquireModeChanged(object sender, System.EventArgs ea)
        {
            EventHandler AcquireModeChanged = _AcquireModeChanged;
            if (AcquireModeChanged != null)
                AcquireModeChanged(sender, ea);
        }
        public virtual event EventHandler SupportedAcquireModesChanged
        {
            add
            {
                _SupportedAcquireModesChanged = (EventHandler)Delegate.Combine(_SupportedAcquireModesChanged, value);
            }
            remove
            {
                _SupportedAcquireModesChanged = (EventHandler)Delegate.Remove(_SupportedAcquireModesChanged, value);
            }
        }
        virtual public void raise_SupportedAcquireModesChanged(object sender, System.EventArgs ea)
        {
            EventHandler SupportedAcquireModesChanged = _SupportedAcquireModesChanged;
            if (SupportedAcquireModesChanged != null)
                SupportedAcquireModesChanged(sender, ea);
        }
        public virtual event EventHandler SupportedSamplesPerChannelChanged
        {
            add
            {
                _SupportedSamplesPerChannelChanged = (EventHandler)Delegate.Combine(_SupportedSamplesPerChannelChanged, value);
            }
            remove
            {
                _SupportedSamplesPerChannelChanged = (EventHandler)Delegate.Remove(_SupportedSamplesPerChannelChanged, value);
            }
        }
        virtual public void raise_SupportedSamplesPerChannelChanged(object sender, System.EventArgs ea)
        {
            EventHandler SupportedSamplesPerChannelChanged = _SupportedSamplesPerChannelChanged;
            if (SupportedSamplesPerChannelChanged != null)
                SupportedSamplesPerChannelChanged(sender, ea);
        }

        #endregion

        #region Protected functions
        /// <summary>
        /// Destroy, and so CleanUp, runs only when disposing is true. base.Dispose sits in finally,
        /// so it runs even if cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing )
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
