/*
 * Managed proxy for one native logic-analyzer channel, caching its user name, hardware name,
 * polarity, compare-enable flag and grouping attributes. Getters return the cached fields. The
 * Name, Polarity and CompareEnable setters hand the new value to OnSetName, OnSetPolarity or
 * OnCompareEnable through NetRoot.Dispatch. Both offset properties go through GetChannelOffset and
 * SetChannelOffset. ChannelGroup finds a bit by the native pointer from AfcChannelBit and
 * subscribes to its PolarityChanged and CompareEnableChanged events, and Dispose(true) runs
 * CleanUp to remove the channel's bridge cell.
 */
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	using ILChannelBitPS = Zalrotor.LogicAnalyzer.Common.IChannelBit;
    using ILChannelBitTPI = Zalrotor.LogicAnalyzer.TpiNet.ILAChannelBit;

    unsafe internal partial class LAChannelBit: TpiProxyCell,
		ILChannelBitTPI
	{
        protected string m_channelBitUsername = "";
        protected string m_channelBitHardwareName = "";
		/// <summary>
		/// Defaults until changed: Normal polarity, compare enabled, groupable, not from a probe.
		/// </summary>
		protected Common.PolarityValue m_polarityValue = Common.PolarityValue.Normal;
		protected bool m_compareEnable = true;
		/// <summary>
		/// Native channel pointer that identifies this bit; ChannelGroup lookups compare against
		/// it.
		/// </summary>
		protected CjmChannel* m_pChan = null;
		protected CjmInstrument* m_pInstrument = null;
		/// <summary>
		/// CleanUp removes it only when non-null and then nulls it, so repeated cleanup does
		/// nothing.
		/// </summary>
		protected CnetmAfcBridgeCell* m_pChannelBridge = null;
		protected bool m_readOnlySetup = false;
		protected bool m_canGroup = true;
		protected bool m_fromProbe = false;

        #region Properties
        public virtual string Name
		{
			get
			{
				return this.m_channelBitUsername;
			}
			set
			{	// this is a synchronous cross thread call, Do Not return values and do no use ref or out parameters
				NetRoot.Dispatch(new SetNameDelegate(this.OnSetName), new object[] {value});
			}
		}

		/// <summary>
		/// Read-only; no setter is provided.
		/// </summary>
		public virtual string HardwareName
		{
			get
			{
                return this.m_channelBitHardwareName;
			}
		}
		
		public virtual Zalrotor.LogicAnalyzer.Common.PolarityValue Polarity
		{
			get
			{
				return this.m_polarityValue;
			}
			set
			{	// this is a synchronous cross thread call, Do Not return values and do no use ref or out parameters
				NetRoot.Dispatch(new SetPolarityDelegate(this.OnSetPolarity), new object[] { value });
			}
		}

		public virtual bool CompareEnable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_compareEnable;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{	// this is a synchronous cross thread call, Do Not return values and do no use ref or out parameters
				NetRoot.Dispatch(new CompareEnableDelegate(this.OnCompareEnable), new object[] { value });
			}
		}

		public virtual bool CanGroup
		{
			[return : MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_canGroup;
			}
		}

		public virtual bool FromProbe
		{
			[return : MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_fromProbe;
			}
		}
		
		/// <summary>
		/// Both offset properties share GetChannelOffset and SetChannelOffset; the bool is true for
		/// the picosecond form and false for the tick form.
		/// </summary>
		public virtual long PicoSecondsOffset
		{
			get
			{
                return GetChannelOffset(true);
			}
			set
			{
				SetChannelOffset(value, true);
			}
		}
		
		public virtual long TicksOffset
		{
			get
			{
                return GetChannelOffset(false);
			}
			set
			{
				SetChannelOffset(value, false);
			}
		}
		#endregion ILChannelBit

		/// <summary>
		/// ChannelGroup.GetChannelBit compares this pointer to find the managed bit for a native
		/// channel.
		/// </summary>
		public CjmChannel* AfcChannelBit()
		{
			return m_pChan;
		}

		public CjmInstrument* GetLAInstrument()
		{
			return m_pInstrument;
		}

		#region Events

        /// <summary>
        /// Delegate types match the On* targets so NetRoot.Dispatch can invoke them with a
        /// one-element argument array.
        /// </summary>
        public delegate void SetNameDelegate(string name);

		public virtual event Common.ObjectEventHandler NameChanged;

        public delegate void SetPolarityDelegate(Common.PolarityValue polarity);

		public virtual event Common.ObjectEventHandler HardwareNameChanged;

		/// <summary>
		/// ChannelGroup subscribes to this event and to CompareEnableChanged and re-raises both as
		/// group events.
		/// </summary>
		public virtual event Common.ObjectEventHandler PolarityChanged;

        public delegate void CompareEnableDelegate([MarshalAs(UnmanagedType.U1)] bool enable);

		public virtual event Common.ObjectEventHandler CompareEnableChanged;

		#endregion Events

		#region Public Methods
		#endregion Public Methods

		#region Private Methods
        /// <summary>
        /// Private, so it runs only from Dispose(true) within this class.
        /// </summary>
        private void CleanUp()
        {
            if (m_pChannelBridge != null)
            {
                RemoveBridgeCell(m_pChannelBridge);
                m_pChannelBridge = null;
            }
        }
		#endregion Private Methods
	
        #region IDisposeable
	    /// <summary>
	    /// With disposing true, CleanUp runs first and base.Dispose(true) still runs in finally if
	    /// it throws; with false only the base is told.
	    /// </summary>
	    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
		    {
			    base.Dispose(false);
		    }
		}
		#endregion IDisposeable
	}
}
