/*
 * Groups the placement name and ad unit id with the loaded response and a list of adapter
 * responses; the list starts empty and cannot be replaced.
 */
namespace NorreTo.Advertising
{
	using System.Collections.Generic;

	/// <summary>
	/// Represents information about an advertisement.
	/// </summary>
	internal sealed class AdInfo
	{
		public AdInfo()
		{
			AdapterResponseInfos = new List<AdResponseInfo>();
		}

		public string PlacementName { get; set; }

		public string AdUnitId { get; set; }

		public AdResponseInfo LoadedResponseInfo { get; set; }

		public List<AdResponseInfo> AdapterResponseInfos { get; }
	}
}
