using System;
using System.Collections.Generic;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	internal partial class LAConfig
	{
		//==============================================================
		// Association with the native configuration
		//==============================================================

		/// <summary>
		/// The configurations alive, by the address of their instrument.
		/// </summary>
		private static readonly Dictionary<IntPtr, LAConfig> s_configsByInstrument = new Dictionary<IntPtr, LAConfig>();

		/// <summary>
		/// Creates the managed configuration of a native one and links the two, so the native
		/// side finds it through CellMapper and the instrument's other views through
		/// FromInstrument.
		/// </summary>
		public static unsafe LAConfig Create(CnetmLAConfig* pNative, CjmInstrument* pInst)
		{
			LAConfig config = new LAConfig(pInst);
			CellMapper.AddAssociation((CafcCell*)pNative, config);
			lock (s_configsByInstrument)
			{
				s_configsByInstrument[(IntPtr)pInst] = config;
			}
			return config;
		}

		/// <summary>
		/// Unlinks and disposes the managed configuration of a native one; nothing happens when
		/// none is linked.
		/// </summary>
		public static unsafe void Destroy(CnetmLAConfig* pNative)
		{
			LAConfig config = CellMapper.GetAssociatedObject((CafcCell*)pNative) as LAConfig;
			if (config == null)
			{
				return;
			}
			CellMapper.RemoveAssociation((CafcCell*)pNative);
			lock (s_configsByInstrument)
			{
				s_configsByInstrument.Remove((IntPtr)config.m_pInstrument);
			}
			config.Dispose();
		}

		/// <summary>
		/// The configuration of the instrument, or null when none was created for it.
		/// </summary>
		public static unsafe LAConfig FromInstrument(CjmInstrument* pInst)
		{
			lock (s_configsByInstrument)
			{
				LAConfig config;
				return s_configsByInstrument.TryGetValue((IntPtr)pInst, out config) ? config : null;
			}
		}
	}
}
