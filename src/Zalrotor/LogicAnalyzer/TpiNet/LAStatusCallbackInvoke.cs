using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	partial class LAStatusCallback
	{
		#region Callbacks

		/// <summary>
		/// Bound to a status-message button: tells the unmanaged callback the button was pressed.
		/// </summary>
		public unsafe void InvokeButton()
		{
			Module1.CnetmStatusCallback_OnButton(m_pCallback);
		}

		/// <summary>
		/// Bound to a status-message progress bar: asks the unmanaged callback for the progress.
		/// </summary>
		public unsafe int InvokeProgress()
		{
			return Module1.CnetmStatusCallback_GetProgress(m_pCallback);
		}

		#endregion
	}
}
