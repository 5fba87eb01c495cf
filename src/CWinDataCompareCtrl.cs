/*
 * Managed event handlers that forward WinForms button, right-button and check-box clicks to a
 * native CWinDataCompareCtrl object, through a proxy holding a raw pointer to it. The pointer is
 * set at construction and cleared by detach, and each handler throws if called with no target. The
 * handlers read 32-bit values at fixed byte offsets in the native object: a control site pointer,
 * used to reach the managed control and read its state, and an owner value passed with that state
 * to a Module1 routine.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC.MFC;
using System.Windows.Forms;
using System.Security.Permissions;
using Zalrotor.LogicAnalyzer.NetComponents;
using System;
using Microsoft.VisualC;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=100), MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
internal struct CWinDataCompareCtrl
{
	// Nested Types
	public class delegate_proxy_type
	{
		// Offsets of the native members read by the handlers
		private const int ControlSiteOffset = 84;
		/// <summary>
		/// Byte offsets into the native object, each read as a 32-bit int: the first holds the
		/// control site pointer, the second the owner value handed to Module1.
		/// </summary>
		private const int OwnerOffset = 88;

		// Fields
		private unsafe CWinDataCompareCtrl* m_p_native_target;

		// Methods
		public unsafe delegate_proxy_type(CWinDataCompareCtrl* pNativeTarget)
		{
			m_p_native_target = pNativeTarget;
		}

		public unsafe void detach()
		{
			// After this, every handler throws instead of reading through the pointer.
			m_p_native_target = null;
		}

		public unsafe void OnButtonClick(object sender, EventArgs e)
		{
			CWinDataCompareCtrl* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}

			CWinFormsControlSite* site = (CWinFormsControlSite*)*(int*)((byte*)target + ControlSiteOffset);
			Control control = null;
			if (site != null)
			{
				control = Module1.dky(site);
			}

			// The button state is collapsed to 0 or 1: a state of 0 stays 0, and any other value,
			// such as 2, becomes 1.
			int buttonState = (((DataCompareCtrl)control).GetButtonState() == 0) ? 0 : 1;
			Module1.dml(*(int*)((byte*)target + OwnerOffset), buttonState);
		}

		public unsafe void OnRightButtonClick(object sender, EventArgs e)
		{
			CWinDataCompareCtrl* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}

			Module1.dmm(*(int*)((byte*)target + OwnerOffset));
		}

		public unsafe void OnCheckBoxClick(object sender, EventArgs e)
		{
			CWinDataCompareCtrl* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}

			// The sent flag is the inverse of the check box: a state of 0 sends 1, and any nonzero
			// state sends 0.
			int unchecked_ = 0;
			CWinFormsControlSite* site = (CWinFormsControlSite*)*(int*)((byte*)target + ControlSiteOffset);
			Control control = null;
			if (site != null)
			{
				control = Module1.dky(site);
			}

			if (((DataCompareCtrl)control).GetCheckBoxState() == 0)
			{
				unchecked_ = 1;
			}
			Module1.dmk(*(int*)((byte*)target + OwnerOffset), unchecked_);
		}
	}
}
