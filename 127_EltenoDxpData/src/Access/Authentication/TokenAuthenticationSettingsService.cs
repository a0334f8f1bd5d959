/*
 * Computes token authentication settings through one handle per provider cache key, created on
 * first request and reused afterwards, so providers with equal keys share a handle. Both
 * ComputeSettings overloads go through GetHandle; the adapter overload first asks the adapter for
 * a provider for the execution context. The cache is guarded by a lock, while Compute itself runs
 * outside it.
 */
#nullable enable

using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Implements a token authentication settings service which caches a settings handle per provider cache key.
	/// </summary>
	internal sealed class TokenAuthenticationSettingsService : ITokenAuthenticationSettingsService
	{
		public TokenAuthenticationSettings ComputeSettings(
			DataAdapter adapter, IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
		{
			TokenSettingsProvider tokenSettingsProvider = adapter.GetTokenSettingsProvider(executionContext);
			return GetHandle(tokenSettingsProvider).Compute(executionContext, cancellationToken);
		}

		public TokenAuthenticationSettings ComputeSettings(
			TokenSettingsProvider provider,
			IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
		{
			return GetHandle(provider).Compute(executionContext, cancellationToken);
		}

		/// <summary>
		/// A handle keeps the provider that first created it; later providers with the same key do
		/// not replace it.
		/// </summary>
		public TokenAuthenticationSettingsHandle GetHandle(TokenSettingsProvider provider)
		{
			TokenAuthenticationSettingsCacheKey cacheKey;
			cacheKey = provider.CacheKey;

			// Lookup and insert happen under one lock, so concurrent callers with the same key
			// receive the same handle.
			lock (syncRoot)
			{
				if (!tokenSettingsCache.TryGetValue(cacheKey, out var handle))
				{
					handle = new TokenAuthenticationSettingsHandle(provider);
					tokenSettingsCache[cacheKey] = handle;
				}
				return handle;
			}
		}

		/// <summary>
		/// No member removes entries, so the cache grows with each distinct key.
		/// </summary>
		private readonly Dictionary<TokenAuthenticationSettingsCacheKey, TokenAuthenticationSettingsHandle> tokenSettingsCache = new Dictionary<TokenAuthenticationSettingsCacheKey, TokenAuthenticationSettingsHandle>();
		private readonly object syncRoot = new object();
	}
}
