using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.WinMEF;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class CustomClocking:
        TpiProxyCell,
        Zalrotor.LogicAnalyzer.TpiNet.ICustomClocking
    {
        #region Member Variables

        protected unsafe CjmCustomClock* m_pCustomClock = null;

        protected LASetup m_pLASetup = null;

        protected unsafe CafcUndoContext* m_pUndoContext = null;

        protected List<long> m_pDataExpansionOffsets = null;
        protected List<long> m_pAsyncSamplePeriods = null;
        protected List<string> m_pSupportedStateSpeeds = null;
        protected List<string> m_pCustomOptionStrings = null;
        
        #region Bridge Cells
        protected unsafe CnetmAfcBridgeCell* m_pSupportPkgNameBridge = null;
        protected unsafe CnetmAfcBridgeCell* m_pCustomOptionsBridge = null;
        protected unsafe CnetmAfcBridgeCell* m_pDataExpansionOffsetBridge = null;
        protected unsafe CnetmAfcBridgeCell* m_pAsyncSamplePeriodBridge = null;
        protected unsafe CnetmAfcBridgeCell* m_pStateSpeedBridge = null;
        protected unsafe CnetmAfcBridgeCell* m_pMaxClockRateBridge = null;

        #endregion Bridge Cells

        #endregion

        #region Constructor/Destructor

        public unsafe CustomClocking(CjmCustomClock* pCustomClock, LASetup pLASetup)
        {
            m_pCustomClock = pCustomClock;
            m_pLASetup = pLASetup;

            m_pDataExpansionOffsets = null;
            m_pAsyncSamplePeriods = null;
            m_pSupportedStateSpeeds = null;
            m_pCustomOptionStrings = null;

            m_pCustomOptionsBridge = null;
            m_pDataExpansionOffsetBridge = null;
            m_pAsyncSamplePeriodBridge = null;
            m_pStateSpeedBridge = null;
            m_pMaxClockRateBridge = null;

            // The bridge cells are added in a fixed order. If any step throws, the finally block
            // disposes the base, and CleanUp treats the bridges not yet created as null.
            bool gotThrough = false;
            try
            {
                UndoRedo undoRedo = m_pLASetup.UndoRedoObject as UndoRedo;
                // This throws NullReferenceException if UndoRedoObject is not an UndoRedo.
                m_pUndoContext = undoRedo.UndoContext;

                ClockManager* pClockManager = (ClockManager*)m_pLASetup.GetInstrument()->GetClockManager();
                // The address arithmetic adds the field's offset back onto the same base pointer.
                // It is equivalent to reading m_clockModule.m_supportPkgName directly.
                CafcStringCell* pSupportPkgNameCell = *(CafcStringCell**)((byte*)pClockManager + ((byte*)(&pClockManager->m_clockModule.m_supportPkgName) - (byte*)pClockManager));
                m_pSupportPkgNameBridge = AddBridgeCell((CafcCell*)pSupportPkgNameCell);

                // The custom options pointer is read at byte offset 0x78 inside CjmCustomClock.
                // That offset must match the native layout, and the same offset is repeated in the
                // option accessors below.
                CjmCustomOptions* pCustOptions = *(CjmCustomOptions**)((byte*)m_pCustomClock + 0x78);
                m_pCustomOptionsBridge = AddBridgeCell((CafcCell*)pCustOptions);

                m_pDataExpansionOffsetBridge = AddBridgeCell(m_pCustomClock->GetDataExpansionOffsetCell());
                m_pAsyncSamplePeriodBridge = AddBridgeCell(m_pCustomClock->GetAsyncSamplePeriodCell());

                m_pStateSpeedBridge = AddBridgeCell(m_pCustomClock->GetStateSpeedCell());
                // The max clock rate cell is read at byte offset 0x88. It is tied to the native
                // layout in the same way as 0x78.
                CafcCell* pMaxClockRate = *(CafcCell**)((byte*)m_pCustomClock + 0x88);
                m_pMaxClockRateBridge = AddBridgeCell(pMaxClockRate);

                gotThrough = true;
            }
            finally
            {
                if (gotThrough == false)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        ///  Destroys the object by cleaning it up.
        /// </summary>
        private void Destroy()
        {
            CleanUp();
        }

        /// <summary>
        ///  Cleans up the collection in preparation for being destroyed.
        /// </summary>
        public unsafe void CleanUp()
        {
            // The cached lists are cleared so that getters called after cleanup do not return
            // stale data.
            m_pLASetup = null;
            m_pDataExpansionOffsets = null;
            m_pAsyncSamplePeriods = null;
            m_pSupportedStateSpeeds = null;
            m_pCustomOptionStrings = null;

            // Each bridge is removed only if present and then nulled. This keeps CleanUp safe to
            // repeat and safe after a constructor that failed partway.
            CnetmAfcBridgeCell* hold;
            hold = m_pSupportPkgNameBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pSupportPkgNameBridge = null;
            }
            hold = m_pCustomOptionsBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pCustomOptionsBridge = null;
            }
            hold = m_pDataExpansionOffsetBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pDataExpansionOffsetBridge = null;
            }
            hold = m_pAsyncSamplePeriodBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pAsyncSamplePeriodBridge = null;
            }
            hold = m_pStateSpeedBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pStateSpeedBridge = null;
            }
            hold = m_pMaxClockRateBridge;
            if (hold != null)
            {
                RemoveBridgeCell(hold);
                m_pMaxClockRateBridge = null;
            }
        }
        #endregion Constructor/Destructor

        #region ICustomClocking Members

        /// <summary>
        /// Gets the custom clocking name.
        /// </summary>
        public virtual unsafe string Name
        {
            get
            {
                return new string(m_pCustomClock->GetName()->GetString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data expansion feature is supported by the current custom clocking module.
        /// </summary>
        /// <value>Value indicating whether the data expansion feature is supported.</value>
        public virtual unsafe bool IsDataExpansionSupported
        {
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_pCustomClock->IsDataExpansionSupported() != 0;
            }
        }

        /// <summary>
        /// Gets the offset for turning on or off data expansion.
        /// </summary>
        /// <value>Offset for turning on or off data expansion.</value>
        public virtual unsafe long DataExpansionOffset
        {
            get
            {
                return m_pCustomClock->GetDataExpansionOffset();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the async feature is supported by the current custom clocking module.
        /// </summary>
        /// <value>Value indicating whether the async feature is supported.</value>
        public virtual unsafe bool IsAsyncSupported
        {
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_pCustomClock->IsAsyncSupported() != 0;
            }
        }

        /// <summary>
        /// Gets the sample period for async sampling of state channels in the current custom clocking module.  Specified in nanoseconds.
        /// </summary>
        /// <value>Sample period for async sampling of state channels.</value>
        public virtual unsafe long AsyncSamplePeriod
        {
            get
            {
                return m_pCustomClock->GetAsyncSamplePeriod();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the state speed port is supported by the current custom clocking module.
        /// </summary>
        /// <value>Value indicating whether the StateSpeed port is supported.</value>
        public virtual unsafe bool IsStateSpeedSupported
        {
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_pCustomClock->IsStateSpeedSupported() != 0;
            }
        }

        /// <summary>
        /// Gets the state speed for the custom clocking module.
        /// </summary>
        /// <value>State speed of the custom clocking module.</value>
        public virtual unsafe string StateSpeed
        {
            get
            {
                string returnStateSpeed = "";

                Int64 stateSpeed = m_pCustomClock->GetStateSpeed();
                // The default maximum sync speed is shown as "Max" rather than as a frequency.
                if (stateSpeed == JM_DEFAULT_MAX_SYNC_SPEED)
                {
                    returnStateSpeed = "Max";
                }
                else
                {
                    // The speed is divided by 1E6 and truncated toward zero. For example,
                    // 133,333,333 becomes "133 MHz", and 999,999 becomes "0 MHz".
                    returnStateSpeed = string.Format("{0} MHz", (int)(stateSpeed / 1E6));
                }

                return returnStateSpeed;
            }
        }

        /// <summary>
        /// Gets a value indicating all of the custom options strings supported by the current custom clocking module.
        /// </summary>
        /// <value> Value indicating all of custom options supported.</value>
        public virtual unsafe List<string> CustomOptionStrings
        {
            get
            {
                // The option names are read once and cached. ClearCustomOptionStrings resets the
                // cache to null so the next read rebuilds it.
                if (m_pCustomOptionStrings == null)
                {
                    CjmCustomOptions* pCustomOptions = *(CjmCustomOptions**)((byte*)m_pCustomClock + 0x78);
                    int numCustomOptions = pCustomOptions->GetNoOfCustomOptions();

                    m_pCustomOptionStrings = new List<string>();

                    for (int i = 0; i < numCustomOptions; ++i)
                    {
                        string nextCustOpt = new string(pCustomOptions->GetCustomOption(i, OptionOrSelectionType.Actual));
                        m_pCustomOptionStrings.Add(nextCustOpt);
                    }                    
                }

                return m_pCustomOptionStrings;
            }
        }

        /// <summary>
        /// Gets all of the legal values for a given custom option.
        /// </summary>
        public virtual unsafe List<string> GetCustomOptionValues(string p_customOption)
        {
            // This relies on the cache filled by CustomOptionStrings. Until that property has been
            // read, the method returns null instead of querying.
            List<string> returnList = m_pCustomOptionStrings;
            if (returnList == null)
            {
                return null;
            }

            // The option index is the name's position in the cached list, so the cache order must
            // match the native option order.
            int optionIndex = returnList.IndexOf(p_customOption);
            if (optionIndex == -1)
            {
                // An unknown name throws ArgumentException. The option name is passed as the
                // paramName argument.
                throw new ArgumentException("Custom Option not valid.", p_customOption);
            }

            // A fresh list is built, so callers never get the cached name list itself.
            returnList = new List<string>();
            CjmCustomOptions* pCustomOptions = *(CjmCustomOptions**)((byte*)m_pCustomClock + 0x78);
            int numCustomOptions = pCustomOptions->GetNoOfSelections(optionIndex);
            for (int i = 0; i < numCustomOptions; ++i)
            {
                string nextSelection = new string(pCustomOptions->GetSelectionByIndex(optionIndex, i, OptionOrSelectionType.Actual)->GetString());
                returnList.Add(nextSelection);
            }

            return returnList;
        }

        /// <summary>
        /// Gets the string value of any custom option supported.
        /// </summary>
        /// <param name="pCustomOption">Name of the option.</param>
        /// <returns>Option setting.</returns>
        public virtual unsafe string GetCustomOption(string pCustomOption)
        {
            // Like GetCustomOptionValues, this returns null until CustomOptionStrings has
            // populated the cache.
            List<string> checkList = m_pCustomOptionStrings;
            if (checkList == null)
            {
                return null;
            }
            int optionIndex = checkList.IndexOf(pCustomOption);
            if (optionIndex == -1)
            {
                throw new ArgumentException("Custom Option not valid.", pCustomOption);
            }

            CjmCustomOptions* pCustomOptions = *(CjmCustomOptions**)((byte*)m_pCustomClock + 0x78);
            // The currently selected index for the option is looked up, and its text is returned
            // using the Actual selection type.
            int selectorIndex = pCustomOptions->GetSelectedIndex(optionIndex);

            return new string(pCustomOptions->GetSelectionByIndex(optionIndex, selectorIndex, OptionOrSelectionType.Actual)->GetString());
        }

        /// <summary>
        /// event: CustomOptionsChanged (pass-through version)
        /// 
        /// Indicates that a custom option setting has changed (a custom clocking has been recalled or has become out of date).
        /// </summary>
        public virtual event System.EventHandler CustomOptionsChanged;

        /// <summary>
        /// event: CustomOptionsChanged (pass-through version)
        /// </summary>
        public virtual void raise_CustomOptionsChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = CustomOptionsChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: DataExpansionChanged (pass-through version)
        /// 
        /// Indicates that the data expansion setting has changed.
        /// </summary>
        public virtual event System.EventHandler DataExpansionChanged;

        /// <summary>
        /// event: DataExpansionChanged (pass-through version)
        /// </summary>
        public virtual void raise_DataExpansionChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = DataExpansionChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: DataExpansionOffsetChanged (pass-through version)
        /// 
        /// Indicates that the data epansion offset has changed.
        /// </summary>
        public virtual event System.EventHandler DataExpansionOffsetChanged;

        /// <summary>
        /// event: DataExpansionOffsetChanged (pass-through version)
        /// </summary>
        public virtual void raise_DataExpansionOffsetChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = DataExpansionOffsetChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: AsyncChanged (pass-through version)
        /// 
        /// Indicates that the Async setting has changed.
        /// </summary>
        public virtual event System.EventHandler AsyncChanged;

        /// <summary>
        /// event: AsyncChanged (pass-through version)
        /// </summary>
        public virtual void raise_AsyncChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = AsyncChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: AsyncSamplePeriodChanged (pass-through version)
        /// 
        /// Indicates that the async sample period has changed.
        /// </summary>
        public virtual event System.EventHandler AsyncSamplePeriodChanged;

        /// <summary>
        /// event: AsyncSamplePeriodChanged (pass-through version)
        /// </summary>
        public virtual void raise_AsyncSamplePeriodChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = AsyncSamplePeriodChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: StateSpeedChanged (pass-through version)
        /// 
        /// Indicates that the state speed has changed.
        /// </summary>
        public virtual event System.EventHandler StateSpeedChanged;

        /// <summary>
        /// event: StateSpeedChanged (pass-through version)
        /// </summary>
        public virtual void raise_StateSpeedChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = StateSpeedChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }

        /// <summary>
        /// event: MaxClockRateChanged (pass-through version)
        /// 
        /// Indicates that the max clock rate has changed.
        /// </summary>
        public virtual event System.EventHandler MaxClockRateChanged;

        /// <summary>
        /// event: MaxClockRateChanged (pass-through version)
        /// </summary>
        public virtual void raise_MaxClockRateChanged(object sender, System.EventArgs ea)
        {
            System.EventHandler CallbackDelegate = MaxClockRateChanged;

            if (CallbackDelegate != null)
                CallbackDelegate(sender, ea);
        }
        #endregion ICustomClocking Members

        #region Protected Helper Methods

        /// <summary>
        /// Clears the custom option lists then raises CustomOptionsChanged.
        /// </summary>
        protected void ClearCustomOptionStrings()
        {
            // The cache is cleared before the event is raised, so handlers that read
            // CustomOptionStrings get freshly read values.
            m_pCustomOptionStrings = null;
            raise_CustomOptionsChanged(this, null);
        }

        /// <summary>
        /// Clears the data expansion lists then raises DataExpansionChanged.
        /// </summary>
        protected void ClearDataExpansionOffsets()
        {
            // The list is cleared before DataExpansionChanged is raised, so handlers never see the
            // old data.
            m_pDataExpansionOffsets = null;
            raise_DataExpansionChanged(this, null);
        }

        /// <summary>
        /// Clears the async sample period lists then raises AsyncChanged.
        /// </summary>
        protected void ClearAsyncSamplePeriods()
        {
            // The list is cleared before AsyncChanged is raised. This raises AsyncChanged, not
            // AsyncSamplePeriodChanged.
            m_pAsyncSamplePeriods = null;
            raise_AsyncChanged(this, null);
        }
        #endregion Protected Helper Methods

        /// <summary>
        ///  Override which causes unmanaged resources to be freed, inside the Dispose function.
        /// </summary>
        /// <param name="disposing"> Whether or not to dispose Managed resources.</param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Cleanup through Destroy runs only when disposing is true. base.Dispose is always
            // called, even if CleanUp throws.
            if (disposing)
            {
                try
                {
                    Destroy();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
