/*
 * A managed proxy routes a WinForms compare check-box click to a native CnetvLACompareSetup object
 * whose pointer it holds. The pointer is set at construction and cleared by detach, after which
 * the handler throws instead of calling into native code; otherwise the target, sender and event
 * arguments pass unchanged to Module1.ema.
 */
using System;
using System.Windows.Forms;
using Zalrotor.LogicAnalyzer.NetComponents;
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// CnetvLACompareSetup class
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=880), MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
internal struct CnetvLACompareSetup
{
    // Nested Types
    public class delegate_proxy_type
    {
        // Fields
        private unsafe CnetvLACompareSetup* m_p_native_target;

        // Methods
        public unsafe delegate_proxy_type(CnetvLACompareSetup* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        public unsafe void detach()
        {
            // Only the pointer is cleared; the native object itself is left untouched here.
            m_p_native_target = null;
        }

        public unsafe void OnCompareCheckBoxClick(object sender, EventArgs e)
        {
            CnetvLACompareSetup* target = m_p_native_target;
            if (target == null)
            {
                throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
            }

            Module1.ema(target, sender, e);
        }
    }
}
