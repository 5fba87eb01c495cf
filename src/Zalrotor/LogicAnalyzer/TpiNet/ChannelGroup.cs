/*
 * Wraps a native channel group behind IChannelGroup and relays change events from its channel
 * bits. The constructor takes the list of all channel bits and builds two relay handlers.
 * AfcSystemChannelGroup then attaches the native group pointer, registers a bridge cell and
 * subscribes those handlers to each group bit's PolarityChanged and CompareEnableChanged. A change
 * on any of those bits is then re-raised as the group's own event, with the group as sender. Name
 * and BitsAssigned are applied through NetRoot.Dispatch, while TimeOffset is kept in a managed
 * field, and Dispose(true) runs CleanUp to remove the bridge cell and the bit subscriptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	using ILChannelGroupPS = Zalrotor.LogicAnalyzer.Common.IChannelGroup;
    using ILChannelGroupTPI = Zalrotor.LogicAnalyzer.TpiNet.ILAChannelGroup;

	unsafe internal partial class ChannelGroup: TpiProxyCell, ILChannelGroupPS
	{
		public string m_channelGroupName = "";
		/// <summary>
		/// Null until AfcSystemChannelGroup supplies it; NumberOfBits and BitOfGroup test for null
		/// before reading the channel count through it.
		/// </summary>
		public CjmChannelGroup* m_pGroup = null;
		
		public delegate void SetNameDelegate(string name);
		public delegate void SetBitsAssignedDelegate(string bits);
		// This is what is displayed under the Bit column in the Data Configuration Window
		private string m_bitsAssigned = "";
		private decimal m_timeOffset = 0;
		/// <summary>
		/// Bridge cell registered for the native group; CleanUp treats a non-null value as
		/// something to remove and then nulls it, so a second CleanUp does nothing.
		/// </summary>
		private CnetmAfcBridgeCell* m_pGroupBridge = null;
		/// <summary>
		/// Every bit handed to the constructor; GetChannelBit searches it to map a native channel
		/// pointer back to its managed LAChannelBit.
		/// </summary>
		private ArrayList m_AllChannelBits;
		/// <summary>
		/// Bits the group is subscribed to; RemoveChannelBitEvents walks this list, so it must
		/// still hold the old bits when handlers are detached.
		/// </summary>
		private ArrayList m_GroupChannelBits;
		private bool m_readOnlySetup = false;

		/// <summary>
		/// Created once in the constructor and reused for every += and -=, so subscribing and
		/// unsubscribing refer to the same delegate.
		/// </summary>
		private Common.ObjectEventHandler m_polarityRefHandler;
		private Common.ObjectEventHandler m_compareEnableRefHandler;

		public virtual event Common.ObjectEventHandler NameChanged;
		public virtual event Common.ObjectEventHandler TimeOffsetChanged;
		public virtual event Common.ObjectEventHandler BitsAssignedChanged;
		public virtual event Common.ObjectEventHandler PolarityChanged;
		public virtual event Common.ObjectEventHandler CompareEnableChanged;

		#region private ChannelGroup functions
        /// <summary>
        /// Linear search by pointer identity; returns null when no bit wraps pChan, and BitOfGroup
        /// passes that null straight to its caller.
        /// </summary>
        private LAChannelBit GetChannelBit(CjmChannel* pChan)
        {
            for (int i = 0; i < m_AllChannelBits.Count; i++)
            {
                LAChannelBit channelBit = m_AllChannelBits[i] as LAChannelBit;
                if (channelBit.AfcChannelBit() == pChan)
                {
                    return channelBit; 
                }

            }
            return null; 

        }
		#endregion		
		
		/// <summary>
		/// Re-raises with the group, not the bit, as sender and with null event args, so listeners
		/// learn only that some bit in the group changed.
		/// </summary>
		public void PolarityRefHandler(object sender, Common.ObjectEventArgs e)
		{
			NetRoot.RaiseEvent(PolarityChanged, this, null);
		}

        public void CleanUp()
        {
            // Get Rid Of BridgeCell
            if (m_pGroupBridge != null)
            {
                RemoveBridgeCell(m_pGroupBridge);
                m_pGroupBridge = null;

                // remove event handlers
                RemoveChannelBitEvents();
            }
        }

		/// <summary>
		/// Detaching before the list is rebuilt keeps handlers from being left on old bits or added
		/// twice to bits that stay in the group.
		/// </summary>
		public void SetChannelBitEvents()
		{
			RemoveChannelBitEvents();
			BuildChannelBitArrayList();
			for (int i = 0; i < m_GroupChannelBits.Count; i++)
			{
				LAChannelBit bit = m_GroupChannelBits[i] as LAChannelBit;
				bit.PolarityChanged += m_polarityRefHandler;
				bit.CompareEnableChanged += m_compareEnableRefHandler;
			}
		}

		public void RemoveChannelBitEvents()
		{
			for (int i = 0; i < m_GroupChannelBits.Count; i++)
			{
				LAChannelBit bit = m_GroupChannelBits[i] as LAChannelBit;
				bit.PolarityChanged -= m_polarityRefHandler;
				bit.CompareEnableChanged -= m_compareEnableRefHandler;
			}
		}

		public void CompareEnableRefHandler(object sender, Common.ObjectEventArgs e)
		{
			NetRoot.RaiseEvent(CompareEnableChanged, this, null);
		}

		/// <summary>
		/// Runs as the dispatched target of the Name setter, so the read-only check happens here,
		/// before SetAfcName, not on the caller's thread.
		/// </summary>
		public void OnSetName(string name)
		{
			if (this.m_readOnlySetup == true)
			{
				throw new InvalidOperationException("Instrument Setup is Read-only");
			}
			SetAfcName(name);
		}

		#region IChannelGroup properties
		public virtual string Name { set {
			NetRoot.Dispatch(new SetNameDelegate(OnSetName), new object[] {value});
			} }
		/// <summary>
		/// Returns 0 while no native group is attached; otherwise returns the native channel count
		/// narrowed to short.
		/// </summary>
		public virtual short NumberOfBits { get {
			if (m_pGroup == null)
				return (short)0;
			return (short)m_pGroup->xSignalInfo.uiNumChans;
			} }

		public virtual decimal TimeOffset { 
			get { 
				return m_timeOffset; 
			}
			set {
				// Unlike Name and BitsAssigned, this value is stored on the caller's thread and is
				// not dispatched; its watchers (a correlator) are told.
				if (this.m_readOnlySetup == true)
				{
					throw new InvalidOperationException("Instrument Setup is Read-only");
				}
				m_timeOffset = value;
				NetRoot.RaiseEvent(TimeOffsetChanged, this, new Common.ObjectEventArgs(this));
			} }

		public virtual string BitsAssigned { set {
			NetRoot.Dispatch(new SetBitsAssignedDelegate(OnSetBitsAssigned), new object[] {value});
			} }
		#endregion ILChannelGroup

		public ChannelGroup(
            ArrayList chanBitArray, 
            [MarshalAs(UnmanagedType.U1)] bool readOnlySetup) : base(Module1.AFC_STATE_PRIORITY)
		{
			// initialized stays false if any assignment throws, so the finally block disposes the
			// base cell rather than leave a half-built proxy.
			bool initialized = false;
			try
			{
				m_AllChannelBits = chanBitArray;
				m_pGroup = null;
				this.m_channelGroupName = "";
				this.m_bitsAssigned = "";
				this.m_readOnlySetup = readOnlySetup;
				m_GroupChannelBits = new ArrayList();
				m_polarityRefHandler = new Common.ObjectEventHandler(this.PolarityRefHandler);
				m_compareEnableRefHandler = new Common.ObjectEventHandler(this.CompareEnableRefHandler);
				initialized = true; // ok for dispose to actually die, we don't need to be "garbage"
			}
			finally
			{
				if (initialized == false)
				{ 
					base.Dispose(true);
				}
			}
		}

		#region IChannelGroup Methods
		/// <summary>
		/// Valid numbers run from 0 to the channel count minus one: with 8 channels, 0 through 7
		/// look up the native bit and map it to its managed bit, while 8, -1 or an unattached group
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		public virtual Common.IChannelBit BitOfGroup(short bitNumber)
		{
			if (m_pGroup != null)
			{
				//Verify valid bit id
				int numBits = (int)m_pGroup->xSignalInfo.uiNumChans;
				if(bitNumber >= 0 && bitNumber < (short)numBits)
				{
					CjmChannel* pBit = (CjmChannel*)Module1.GetChannelGroupBit((CcmChannelGroup*)m_pGroup, bitNumber);
					return GetChannelBit(pBit);
				}
			}
			throw new ArgumentOutOfRangeException("Unrecognized Bit Number specified");
		}
		#endregion ILChannelGroup

		/// <summary>
		/// Order matters: the pointer is stored and the bridge cell added before
		/// SetChannelBitEvents subscribes the group to its bits.
		/// </summary>
		public void AfcSystemChannelGroup(CjmChannelGroup* pGroup)
		{
			m_pGroup = pGroup;				 
			this.m_pGroupBridge = base.AddBridgeCell((CafcCell*)pGroup, Module1.AFC_STATE_PRIORITY);
			SetChannelBitEvents();
		}

		public CjmChannelGroup* AfcChannelGroup() { return m_pGroup; }

        #region IDisposeable
	    /// <summary>
	    /// With disposing true, CleanUp runs first and base.Dispose(true) still runs in finally if
	    /// CleanUp throws; with false only base.Dispose(false) runs and the bit handlers are left
	    /// alone.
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
