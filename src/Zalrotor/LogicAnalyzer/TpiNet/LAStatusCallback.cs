using System;
using System.Runtime.InteropServices;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	/// <summary>
	/// This class implements the mediator to the unmanaged CnetmStatusCallback object.
	/// This bridge provides event notification about setup changed in the unmanaged object.
	/// </summary>
	[ComVisible(false)]
	partial class LAStatusCallback : IDisposable
	{
		#region Member Data

		/// <summary>
		/// Pointer to unmanaged call back object.
		/// </summary>
		private unsafe CnetmStatusCallback* m_pCallback;
		#endregion

		#region Construction
		
		/// <summary>
		/// The constructor saves the pointer in its memeber variable for
		/// clean up.
		/// </summary>
		public unsafe LAStatusCallback(CnetmStatusCallback* pCallback)
		{
			// The pointer is only stored. Nothing in this class frees it.
			m_pCallback = pCallback;
		}

		#endregion

		/// <summary>
		/// CleanUp
		/// </summary>
		private void CleanUp()
		{
		}
	
		#region Implement Dispose/Finalize Pattern

		/// <summary>
		/// This method is called when disposal is explicitly or implicitly (by garbage
		/// collector) requested.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDestruct)
		{
			// If disposal is explicitly requested, then GC.SuppressFinalize(this) is called to
			// prevent finalization.
			if (bDestruct)
			{
				// CleanUp is empty, so disposing releases nothing and leaves m_pCallback
				// untouched.
				CleanUp();	// atexit. tell my children to do something before I destroy them.
			}
			else
			{
				// This code never runs because this class does not own an unmanaged resource.

				// If clean up is occuring through finalization...we don't need to clean up
				// our C# pointers because the garbage collector will.
			}
		}
    
		/// <summary>
		/// This method is called to explicitly dispose of this object.
		/// </summary>
		/// <remarks>
		/// This method gets called by VC++ and C# clients because they have a common ICLR_IDisposable
		/// interface.  The VC++ client automatically calls it because of the stack semantic.  The
		/// C# client needs to explicitly call it in a using block.
		/// </remarks>
		/// 
		public void Dispose()
		{
			// The class declares no finalizer, so suppressing finalization has no further effect
			// here.
			Dispose(true);

			// no destructor is needed by garbage collector since dispose is called.
			GC.SuppressFinalize(this);
		}
#endregion
	}
}
