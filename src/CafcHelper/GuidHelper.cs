namespace CafcHelper
{
	using System;

	/// <summary>
	/// Helpers for reading AFC cell values into managed types.
	/// </summary>
	internal static class GuidHelper
	{
		/// <summary>
		/// Copies a native GUID into a managed Guid.
		/// </summary>
		public static unsafe Guid ToGuid(this _GUID id)
		{
			return AFCAPICLR.ToNETGuid(&id);
		}
	}
}
