namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	using Elteno.Dxp.Framework.Services;

	/// <summary>
	/// Helper class to store and retrieve TokenAuthenticationSettings for external clients.
	/// </summary>
	internal sealed class ProxyAdapterTokenSettingProvider : TokenSettingsProvider
	{
		/// <summary>
		/// Settings and cache key are fixed at construction; this provider never computes settings
		/// on its own.
		/// </summary>
		private readonly TokenAuthenticationSettings tokenSettings;
		private readonly TokenAuthenticationSettingsCacheKey cacheKey;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyAdapterTokenSettingProvider" /> class.
		/// </summary>
		/// <param name="tokenSettings">The token settings.</param>
		/// <param name="cacheKey">The cache key.</param>
		internal ProxyAdapterTokenSettingProvider(TokenAuthenticationSettings tokenSettings, TokenAuthenticationSettingsCacheKey cacheKey)
		{
			this.tokenSettings = tokenSettings;
			this.cacheKey = cacheKey;
		}

		/// <inheritdoc />
		public override TokenAuthenticationSettingsCacheKey CacheKey => this.cacheKey;

		/// <inheritdoc />
		internal override TokenAuthenticationSettings ComputeSettings(IDataAdapterExecutionContext executionContext, System.Threading.CancellationToken cancellationToken)
		{
			// The execution context and cancellation token are ignored, and the same settings
			// instance is returned on every call.
			return this.tokenSettings;
		}
	}
}
