namespace Elteno.Dxp.Data.Access.Cloud
{
	/// <summary>
	/// Extension methods for getting information about known cloud tenants.
	/// </summary>
	internal static class KnownCloudTenants
	{
		public const string TscName = "TSC";
		public const string TcdsName = "TCDS";
		public const string TciName = "TCI";

		/// <summary>
		/// Gets information about the SubscriberCloud (current) tenant.
		/// </summary>
		public static TenantUrl SubscriberCloud(this CloudTenantRegistry registry)
		{
			// The endpoint is resolved lazily through the delegate, so it reflects the latest
			// refresh and may block until the first refresh completes.
			return new TenantUrl(() => registry.GetEndpoint(TscName));
		}

		/// <summary>
		/// Gets information about the cloud services tenant.
		/// </summary>
		public static TenantUrl DataStreams(this CloudTenantRegistry registry)
		{
			return new TenantUrl(() => registry.GetEndpoint(TcdsName));
		}

		/// <summary>
		/// Gets information about the cloud integration tenant.
		/// </summary>
		public static TenantUrl CloudIntegration(this CloudTenantRegistry registry)
		{
			return new TenantUrl(() => registry.GetEndpoint(TciName));
		}
	}
}
