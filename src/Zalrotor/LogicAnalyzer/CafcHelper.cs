namespace CafcHelper
{
	using System;

	/// <summary>
	/// Helpers for reading AFC cell values into managed types.
	/// </summary>
	internal static class GuidHelper
	{
		/// <summary>
		/// Copies a native GUID into a managed Guid; both have the same 16-byte layout.
		/// </summary>
		public static unsafe Guid ToGuid(this _GUID id)
		{
			return *(Guid*)&id;
		}
	}
}
