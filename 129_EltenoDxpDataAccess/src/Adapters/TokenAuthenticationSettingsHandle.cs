/*
 * Keeps one cached settings object and asks the provider for new settings only when nothing is
 * cached or the cached settings have expired. All of the work happens under one lock, so
 * concurrent callers wait for a single computation and then reuse its result.
 */
using System.Threading;
using log4net;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal sealed class TokenAuthenticationSettingsHandle
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TokenAuthenticationSettingsHandle));

		private TokenAuthenticationSettings cachedSettings;
		private readonly TokenSettingsProvider settingsProvider;
		private readonly object syncRoot = new object();

		public TokenAuthenticationSettingsHandle(TokenSettingsProvider settingsProvider)
		{
			this.settingsProvider = settingsProvider;
		}

		public TokenAuthenticationSettings Compute(IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
		{
			lock (syncRoot)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Computing token authentication settings using '" + settingsProvider.GetType().Name + "'.");
				}

				var currentSettings = cachedSettings;
				if (currentSettings != null && !currentSettings.IsExpired )
				{
					Logger.Debug("Cached token authentication settings will be used.");
					return cachedSettings;
				}

				var settings = settingsProvider.ComputeSettings(executionContext, cancellationToken);
				// A cancellation that arrives during computation throws here before the cache is
				// written, so the previous cached value stays as it was. A null result is cached,
				// and the next call computes again.
				cancellationToken.ThrowIfCancellationRequested();

				Logger.Debug("Updating cached token authentication settings.");
				cachedSettings = settings;
				return settings;
			}
		}
	}
}
