using System;

namespace Elteno.Dxp.Data.Access.Cloud
{
	/// <summary>
	/// An endpoint for a tenant in a cloud region.
	/// </summary>
	internal sealed class CloudTenantEndpoint
	{
		public string RegionName { get; }

		public Uri Url { get; }

		/// <summary>
		/// RegionName is matched against CloudRegion.Name when the endpoint for the current region
		/// is looked up.
		/// </summary>
		public CloudTenantEndpoint(string regionName, Uri url) =>
			(RegionName, Url) = (regionName, url);
	}
}
