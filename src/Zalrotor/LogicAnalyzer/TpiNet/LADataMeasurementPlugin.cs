/*
 * Adapts a user plug-in object that implements ILDM to the measurement plug-in interface and ties
 * it to a native measurement cell. When the instance implements ILDM, the constructor unmaps the
 * existing native proxy cell, allocates and initializes a data-measurement cell, and maps it. It
 * then marks the proxy garbage if GetAfcLADataMeasurementPlugin returns null, or valid otherwise.
 * AddMeasurement, GetSupportedMeasurements and RemoveMeasurement each clear the caught-exception
 * state, forward to the instance and log a PlugInException instead of throwing it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer;


namespace Zalrotor.LogicAnalyzer.TpiNet
{
    using Zalrotor.LogicAnalyzer.PlugIn;
    using IMeasurementPlugInTPI = Zalrotor.LogicAnalyzer.TpiNet.ILDM;

    [Synchronization]
    unsafe internal partial class LADataMeasurementPlugin : global::PlugIn, ILDM
	{
		public LADataMeasurementPlugin(Object pPlugInInstance): base(pPlugInInstance)
		{
			bool initialized = false;
			try
			{
				// The native cell swap happens only when the user instance implements ILDM.
				if (GetILDMPlugin() != null)
				{
					// Create a PlugIn Proxy Cell which is initially 'garbage'
					CnetmPlugIn* pAfcPlugIn = GetAfcPlugIn(); //Will not return a pointer to garbage.
					if (pAfcPlugIn != null)
						UnmapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcPlugIn);

					CnetmLADataMeasurementPlugIn* pAfcLADataMeasurementPlugin = (CnetmLADataMeasurementPlugIn*)Module1.@new(292u);
					CnetmLADataMeasurementPlugIn* pAfcMeasPlugin = null;
					// Initialization runs only on a non-null allocation; otherwise pAfcMeasPlugin
					// stays null when it is mapped.
					if (pAfcLADataMeasurementPlugin != null)
						pAfcMeasPlugin = Module1.InitLADataMeasurementPlugIn(pAfcLADataMeasurementPlugin);

					// now make it not garbage
					MapPlugInProxyCell((CnetmPlugInProxyCell*)pAfcMeasPlugin);
				}

				//There is no checking to see if the delegate has been added.
				if (GetAfcLADataMeasurementPlugin() == null)
				{
					SetIsGarbage(true);
				} 
				else
				{
					// Unlike DataWindowPlugIn, this constructor also flags the proxy valid when
					// the native cell is found.
					this.SetIsValid(true);
				}

				initialized = true;
			}
			finally
			{
				if (initialized == false)
				{ 
					base.Dispose(true);
				}
			}
		}

        #region IDisposeable
		/// <summary>
		/// Nothing of its own is released; disposing only passes through to base.Dispose(true) or
		/// base.Dispose(false).
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	    {
            if (disposing)
            {
                try
                {
                    ;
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
		
		#region IMeasurementPlugIn methods

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool AddMeasurement(ILAMeasurement pMeasurement)
		{
            // false is returned both when there is no ILDM instance and when the call throws
            // PlugInException; other exception types propagate.
            bool result = false;

			CaughtException(false);

			ILDM pILDM = GetILDMPlugin();
			if (pILDM != null)
			{
				try
				{
					result = pILDM.AddMeasurement(pMeasurement);
				}
				catch (Zalrotor.LogicAnalyzer.PlugIn.PlugInException e)
				{
					LogException(e);
				}
			}
            return result;
		}

		public virtual Type[] GetSupportedMeasurements()
		{
			// null is returned both when there is no ILDM instance and when the call throws
			// PlugInException.
			Type[] result = null;
			CaughtException(false);

			ILDM pILDM = GetILDMPlugin();
			if (pILDM != null)
			{
				try
				{
					result = pILDM.GetSupportedMeasurements();
				}
				catch (Zalrotor.LogicAnalyzer.PlugIn.PlugInException e)
				{
					LogException(e);
				}
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool RemoveMeasurement(ILAMeasurement pMeasurement)
		{
            // Same result rules as AddMeasurement: false without an instance or after a logged
            // PlugInException.
            bool result = false;

			CaughtException(false);
			ILDM pILDM = GetILDMPlugin();
			if (pILDM != null)
			{
				try
				{
					result = pILDM.RemoveMeasurement(pMeasurement);
				}
				catch (Zalrotor.LogicAnalyzer.PlugIn.PlugInException e)
				{
					LogException(e);
				}
			}
			return result;
		}

		#endregion

		#region IPlugIn methods
        /// <summary>
        /// Has no handlers or native cells of its own to release.
        /// </summary>
        public void CleanUp()
		{}

		public override string ToString()
		{
			return base.ToString();
		}

		#endregion IPlugIn methods
		
		#region private LADataMeasurementPlugin methods
		/// <summary>
		/// Uses as, so an instance that does not implement ILDM gives null, which every forwarding
		/// method checks before calling.
		/// </summary>
		protected ILDM GetILDMPlugin()
		{
			return GetPlugInInstance() as ILDM;
		}
		#endregion private LADataMeasurementPlugin methods
	}

}
