/*
 * Base class for detailed instrument status whose six timebase queries all throw
 * NotImplementedException until a derived class overrides them. It holds a NativeInstRef together
 * with m_instRefHandler, the delegate that CleanUp detaches from that reference's Removed event.
 * InstRefHandler calls Update, which runs CleanUp once the instrument behind the reference is
 * gone. CleanUp detaches the handler, disposes the reference and clears the field; it runs from
 * Dispose(true) and does nothing when the object is already garbage.
 */
using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    using IDetailedStatusPS = Zalrotor.LogicAnalyzer.Common.IDetailedStatus;

    internal class DetailedStatus : TpiProxyCell, IDetailedStatusPS
	{
        /// <summary>
        /// Disposed and set to null by CleanUp, so a later CleanUp skips it.
        /// </summary>
        protected NativeInstRef m_instRef = null;
        protected EventHandler m_instRefHandler = null;

        public DetailedStatus()
        {
        }

        /// <summary>
        /// bridgeCell is not read; InstRefHandler passes null. A live proxy whose reference no
        /// longer returns an instrument releases that reference.
        /// </summary>
        public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
        {
            if (!IsGarbage)
            {
                if (m_instRef.GetInstrument() == null)
                {
                    CleanUp();
                }
            }
        }		
		#region private NativeLAX120 members
		public void CleanUp()
		{
			if (!IsGarbage)
			{
				if (m_instRef != null)
				{
					// The handler is detached before the reference is disposed and then cleared,
					// so it is not removed twice.
					EventHandler temp = m_instRefHandler;
					if (temp != null)
					{
						m_instRef.Removed -= temp;
						m_instRefHandler = null;
					}

					// Released through IDisposable, then the field is nulled.
					IDisposable localNativeInstRef = this.m_instRef;
					if (localNativeInstRef != null)
						localNativeInstRef.Dispose();
					m_instRef = null;
				}
			}
		}

		/// <summary>
		/// Acts only while not garbage and leaves the instrument check to Update.
		/// </summary>
		public unsafe void InstRefHandler(Object sender, EventArgs e)
		{	
			if (!IsGarbage)
			{
				Update(null);	
			}
		}
		#endregion private NativeLAX120 members

		#region Public NativeLAX120 properties and methods
        /// <summary>
        /// Every timebase query in this region throws here; a derived status class must override
        /// each one it exposes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool TimebaseStatusSupported(Common.DataSetValue dset)
		{	
			throw new NotImplementedException("Method must be implemented in derived class.");
		}

		public virtual Zalrotor.LogicAnalyzer.Common.RunStateValue TimebaseRunState(Common.DataSetValue dset)
		{
			throw new NotImplementedException("Method must be implemented in derived class.");
		}

		public virtual long TimebaseSampleDepth(Common.DataSetValue dset)
		{
			throw new NotImplementedException("Method must be implemented in derived class.");
		}

		public virtual int TimebaseTriggerPercent(Common.DataSetValue dset)
		{
			throw new NotImplementedException("Method must be implemented in derived class.");
		}

		public virtual long TimebaseTriggerPrefill(Common.DataSetValue dset)
		{
			throw new NotImplementedException("Method must be implemented in derived class.");
		}	
	
		public virtual long TimebaseTriggerPostfill(Common.DataSetValue dset)
		{
			throw new NotImplementedException("Method must be implemented in derived class.");
		}	
	    #endregion Public NativeLAX120 properties and methods



		#region IDisposable pattern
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
		#endregion IDisposable
	}
}
