using System;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
    /// <summary>
    /// Conversions between native AFC values and their managed counterparts.
    /// </summary>
    unsafe internal static class ManagedInterop
    {
        /// <summary>
        /// Copies the native GUID into a managed Guid.
        /// </summary>
        public static Guid ManagedGuid(_GUID* pGuid)
        {
            return AFCAPICLR.ToNETGuid(pGuid);
        }
    }
}
