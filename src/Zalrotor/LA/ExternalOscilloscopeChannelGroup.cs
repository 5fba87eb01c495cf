/*
 * Presents an external oscilloscope's channel group through IChannelGroup, with a bit layout that
 * can't be read or changed: BitsAssigned throws on both get and set, and BitOfGroup returns null.
 * Writes to Name and TimeOffset are not applied directly. Each one packs the new value into a
 * one-element argument array and hands it to NetRoot.Dispatch with a delegate bound to OnSetName
 * or OnSetTimeOffset. Those handlers refuse the change on a read-only setup and otherwise pass it
 * to SetAfcName or SetAfcTimeOffset. Dispose(true) runs UnhookEvents, whose CleanUp releases the
 * bridge cell, before the base disposal.
 */
using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;
using System.Runtime.Remoting;



namespace Zalrotor.LA
{
	unsafe internal partial class ExternalOscilloscopeChannelGroup : TpiProxyCell, IChannelGroup
	{
	    #region delegate defines
		public delegate void SetNameDelegate(string name);
		public delegate void SetTimeOffsetDelegate(decimal timeOffset);
		#endregion

		#region public constructor/destructor
		/// <summary>
		/// readOnlySetup is fixed for the object's lifetime and decides whether the OnSet handlers
		/// throw. If any field setup throws, initializedOK stays false and the finally block
		/// disposes the partly built object before the exception leaves the constructor.
		/// </summary>
		public ExternalOscilloscopeChannelGroup(bool readOnlySetup):
		base(CxTPIconstants.AFC_STATE_PRIORITY)
		{
			bool initializedOK = false;
			try
			{
				m_pGroup = null;
				m_numberOfBits = 0;
				m_timeOffset = 0;
				m_channelGroupName = "";
				m_readOnlySetup = readOnlySetup;
				initializedOK = true;
			}
			finally
			{
				if (!initializedOK)
				{
					Dispose(true);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cleanup sits in try so base.Dispose(true) still runs if releasing the bridge
				// cell throws; the finalizer path (disposing false) skips cleanup and only calls
				// the base.
				try
				{
					UnhookEvents();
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
		#endregion

		#region public proprties
		public string Name
		{
		    set
			{
				// The array holds exactly one element because both dispatched delegate types take
				// a single parameter.
				object[] parms = new object[1];

				parms[0] = value;					
				NetRoot.Dispatch(new SetNameDelegate(OnSetName), parms);
			}
		}
		public short NumberOfBits
		{
		    get
			{
 				return m_numberOfBits;
			}
		}
		public string BitsAssigned
		{
		    get
			{
 				// Getting or setting the grouping always fails, whatever the readOnlySetup flag
 				// is.
 				throw new InvalidOperationException("Instrument channel grouping is read-only");
			}
		    set
			{
 				throw new InvalidOperationException("Instrument channel grouping is read-only");
			}
		}
		public decimal TimeOffset
		{
		    get
			{
				return m_timeOffset;
			}
		    set
			{
				object[] parms = new object[1];

				parms[0] = value;
				NetRoot.Dispatch(new SetTimeOffsetDelegate(OnSetTimeOffset), parms);
			}
		}
		#endregion
		#region event handler definitions
		#region Name        
		/// <summary>
		/// Event and delegate for notification of property changes
		/// </summary>
		private ObjectEventHandler _NameChanged = null;
		public event ObjectEventHandler NameChanged
		{
			// Delegate.Combine appends the handler and Delegate.Remove drops its last occurrence;
			// removing the final handler leaves the field null, so code that raises these events
			// has to check for null.
			add { _NameChanged = (ObjectEventHandler)System.Delegate.Combine(_NameChanged, value); }
			remove { _NameChanged = (ObjectEventHandler)System.Delegate.Remove(_NameChanged, value); }
		}
		#endregion Name

		#region TimeOffset
		/// <summary>
		/// Event and delegate for notification of property changes
		/// </summary>
		private ObjectEventHandler _TimeOffsetChanged = null;
		public event ObjectEventHandler TimeOffsetChanged
		{
			add { _TimeOffsetChanged = (ObjectEventHandler)System.Delegate.Combine(_TimeOffsetChanged, value); }
			remove { _TimeOffsetChanged = (ObjectEventHandler)System.Delegate.Remove(_TimeOffsetChanged, value); }
		}
		#endregion TimeOffset

		#region BitsAssigned
		/// <summary>
		/// Event and delegate for notification of property changes
		/// </summary>
		private ObjectEventHandler _BitsAssignedChanged = null;
		public event ObjectEventHandler BitsAssignedChanged
		{
			add { _BitsAssignedChanged = (ObjectEventHandler)System.Delegate.Combine(_BitsAssignedChanged, value); }
			remove { _BitsAssignedChanged = (ObjectEventHandler)System.Delegate.Remove(_BitsAssignedChanged, value); }
		}
		#endregion BitsAssigned

		#region Polarity
		/// <summary>
		/// Event and delegate for notification of property changes
		/// </summary>
		private ObjectEventHandler _PolarityChanged = null;
		public event ObjectEventHandler PolarityChanged
		{
			add { _PolarityChanged = (ObjectEventHandler)System.Delegate.Combine(_PolarityChanged, value); }
			remove { _PolarityChanged = (ObjectEventHandler)System.Delegate.Remove(_PolarityChanged, value); }
		}
		#endregion Polarity

		#region CompareEnable
		/// <summary>
		/// Event and delegate for notification of property changes
		/// </summary>
		private ObjectEventHandler _CompareEnableChanged = null;
		public event ObjectEventHandler CompareEnableChanged
		{
			add { _CompareEnableChanged = (ObjectEventHandler)System.Delegate.Combine(_CompareEnableChanged, value); }
			remove { _CompareEnableChanged = (ObjectEventHandler)System.Delegate.Remove(_CompareEnableChanged, value); }
		}
		#endregion CompareEnable

		#endregion event handler definitions
		
		#region public methods
		public IChannelBit BitOfGroup(short bitNumber)
		{
			return null;	
		} 
		#endregion
		#region private methods
		private void UnhookEvents()
		{
			CleanUp();
		}

		public void OnSetName(string name)
		{
			// The read-only check is made here, when the dispatched call runs, not in the Name
			// setter, so the setter itself accepts the value and only OnSetName refuses it.
			if(m_readOnlySetup == true)
			{
				throw new System.InvalidOperationException("Instrument Setup is Read-only");      
			}
			SetAfcName(name);
		}

		public void OnSetTimeOffset(decimal timeOffset)
		{
			if(m_readOnlySetup == true)	throw new System.InvalidOperationException("Instrument Setup is Read-only");      
			SetAfcTimeOffset(timeOffset);
		}

		public void CleanUp()
		{
			// The null check together with the reset to null makes repeated calls harmless:
			// Dispose followed by another CleanUp removes the bridge cell once, and the second
			// call does nothing.
			if (m_pGroupBridge != null)
			{
				RemoveBridgeCell(m_pGroupBridge);
                m_pGroupBridge = null;
			}
		}
		#endregion
		#region private fields
		private string m_bitsAssigned;
		private decimal m_timeOffset;
		private short m_numberOfBits;	
		/// <summary>
		/// Raw pointer to the bridge cell held for this group; null means none is held, and CleanUp
		/// is the only method shown that releases it.
		/// </summary>
		CnetmAfcBridgeCell* m_pGroupBridge;
		private ArrayList m_ChannelBitObjects;
		private bool m_readOnlySetup;
		#endregion
		#region public fields
		public string m_channelGroupName;
		public CxmChannel* m_pGroup;
		#endregion
	}
}
