/*
 * Chooses the authentication handler a data adapter uses. The choice rests on the credential
 * source's method, on the client type given at construction and, for the web client, on a
 * per-adapter mode read from configuration. GetHandler first gets stored credentials and a web
 * mode by visiting the credential source with CredentialsRetriever. It then maps the method to a
 * handler: integrated authentication branches on client type, and token authentication wires
 * together a token service, a settings handle and an optional stored token. Profile credentials
 * are looked up by name and then matched against the adapter context, and a miss at either step
 * yields null credentials.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	#region Namespaces.

	using System;
	using System.Linq;

	using Elteno.Dxp.Data.Access.Authentication;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal.Utilities;

	using Log = log4net.ILog;
	using LogManager = log4net.LogManager;

	#endregion

	internal sealed class AuthenticationHandlerService
    {
        private static readonly Log Log = LogManager.GetLogger(typeof(AuthenticationHandlerService));

        /// <summary>
        /// Fixed for each service instance; it drives both credential retrieval and the handler
        /// choice.
        /// </summary>
        private readonly ClientType clientType;

        public AuthenticationHandlerService(ClientType clientType)
        {
            this.clientType = clientType;
        }

		public IAuthenticationHandler GetHandler(
			IDataAdapterExecutionContext executionContext,
			AdapterCredentialSource source,
			Func<IDataAdapterExecutionContext, TokenSettingsProvider> tokenSettingsProvider)
		{
			Log.DebugFormat("Retrieving authentication handler (client type: '{0}').", this.clientType);

			// Credentials are retrieved before the handler is chosen because the integrated and
			// token branches read both the stored credentials and the web mode.
			CredentialsService credentialsService = executionContext.RequireService<CredentialsService>();
			(AdapterCredentials storedCredentials, WebConfigMode webConfigMode) = this.RetrieveCredentials(credentialsService, source);

			// Each lambda below builds the handler for one authentication method, in the order
			// given by the inline comments.
			IAuthenticationHandler handler =
				source.Method.Handle<IAuthenticationHandler>(
					// No credentials.
					() => new NoCredentials(),
					// Embedded basic.
					() => new BasicCredentials(storedCredentials),
					// Integrated.
					() =>
					{
						// Server.
						if (this.clientType == ClientType.AnalyticsServer)
						{
							return new CurrentWindowsUser();
						}

						// Statistics client.
						if (this.clientType == ClientType.Statistics)
						{
							// A statistics client impersonates the stored Windows account when a
							// profile supplied one, and otherwise runs as the current user.
							return storedCredentials != null ?
								(IAuthenticationHandler)new ImpersonateWindowsUser(credentialsService, storedCredentials) :
								new CurrentWindowsUser();
						}

						// Web.
						if (this.clientType == ClientType.AnalyticsClient)
						{
							// For the web client the configured mode decides. CredentialsProfile
							// still impersonates even when storedCredentials is null because the
							// profile lookup found nothing.
							switch (webConfigMode)
							{
								case WebConfigMode.CredentialsProfile:
									// Profile was specified in config file, but could not be retrieved from credentials cache.
									return new ImpersonateWindowsUser(credentialsService, storedCredentials);
								case WebConfigMode.PromptWhenNeeded:
									// Adapter setting in config file.
									return new ImpersonateWindowsUser(credentialsService, null);
								case WebConfigMode.Kerberos:
									// Kerberos double-hop.
									return new CurrentWindowsUser();
								case WebConfigMode.ServiceAccount:
									// Service account.
									return new WindowsServiceUser();
							}
						}

						// Reached for any client type other than the three handled above.
						throw new InvalidOperationException($"Unknown application type: '{this.clientType}'.");
					},
					// Token.
					() =>
					{
						TokenAuthenticationService tokenAuthenticationService = executionContext.RequireService<TokenAuthenticationService>();
						// The settings provider delegate is called with the current context to get
						// the token settings whose handle is requested.
						TokenAuthenticationSettingsHandle settingsHandle = executionContext.RequireService<TokenAuthenticationSettingsService>().GetHandle(tokenSettingsProvider(executionContext));

						// Any pre-existing token.
						return new TokenAuthentication(
							executionContext,
							tokenAuthenticationService,
							settingsHandle,
							storedCredentials != null ?
								settings => storedCredentials.Handle<AdapterTokenKey>(null, x =>
								{
									// Registers the profile's stored token under these settings,
									// so the returned key refers to a token the service holds.
									tokenAuthenticationService.RegisterProfileToken(settings, x);
									return x.Key;
								}) :
								(Func<TokenAuthenticationSettings, AdapterTokenKey>)null,
							context => this.AllowExportCredentials(context));
					});

			// The check skips the GetType call and formatting when debug logging is off.
			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("Handler type: '{0}'.", handler.GetType().Name);
			}

			return handler;
		}

		/// <summary>
		/// Refresh-token export is allowed only for the web client, and only when the data import
		/// preferences enable it. The preference is read before the client type is checked, so the
		/// manager is queried for every client type.
		/// </summary>
		private bool AllowExportCredentials(IServiceProvider executionContext)
		{
			Framework.Preferences.InternalPreferenceManager preferences = executionContext.GetService<Framework.Preferences.InternalPreferenceManager>();
			Data.Import.DataImportSettingsPreferences dataImportPreferences = preferences.GetPreference<Data.Import.DataImportSettingsPreferences>();
			return
				this.clientType == ClientType.AnalyticsClient &&
				dataImportPreferences.AllowExportRefreshToken;
		}

        /// <summary>
        /// The source's Accept calls the Visit overload for its concrete type, which returns the
        /// stored credentials and the web mode.
        /// </summary>
        private (AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode) RetrieveCredentials(CredentialsService credentialsService, AdapterCredentialSource source)
        {
            var inner = new CredentialsRetriever(this.clientType, credentialsService);
            return source.Accept(inner);
        }

        /// <summary>
        /// Pairs stored credentials, or null, with a web config mode. Every client type gets a
        /// mode, but only the web client's integrated branch acts on it.
        /// </summary>
        private sealed class CredentialsRetriever : ICredentialSourceVisitor<(AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode)>
        {
            private readonly ClientType clientType;
            private readonly CredentialsService credentialsService;

            public CredentialsRetriever(ClientType clientType, CredentialsService credentialsService)
            {
                this.clientType = clientType;
                this.credentialsService = credentialsService;
            }

            public (AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode) Visit(EmbeddedCredentialsSource source)
            {
                Log.DebugFormat("Using embedded credentials.");
				// Embedded credentials ignore configuration and report PromptWhenNeeded as the
				// mode.
				return (source.Credentials, WebConfigMode.PromptWhenNeeded);
            }

            public (AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode) Visit(ProfileCredentialsSource source)
            {
                // The mode is read for every client type, so an invalid configured mode throws
                // here outside the web client too.
                WebConfigMode webMode = GetWebConfigMode(source.AdapterType.Name);

                // Profiles are supported in web client only.
                if (this.clientType == ClientType.AnalyticsClient && webMode != WebConfigMode.CredentialsProfile)
                {
                    Log.InfoFormat(
                        "The data source is configured to use a credentials profile but the WebAuthenticationMode mode for adapter '{0}' is set to '{1}'. The profile will not be used.",
                        source.AdapterType.Name,
                        webMode);
                    return (null, webMode);
                }

				AdapterCredentialsProfileName profileName = new AdapterCredentialsProfileName(source.ProfileName);
                AdapterCredentialsContext context = new AdapterCredentialsContext(source.Method, source.AdapterType, source.ConnectionInfo.ServerName);
                AdapterCredentials storedCredentials = GetProfileCredentials(credentialsService, profileName, context);
                return (storedCredentials, webMode);
            }

            public (AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode) Visit(NoCredentialsSource source)
            {
                return (null, WebConfigMode.PromptWhenNeeded);
            }

            public (AdapterCredentials StoredCredentials, WebConfigMode WebConfigMode) Visit(UserAuthenticationSource source)
            {
                // User authentication never carries stored credentials; only the configured web
                // mode is returned.
                WebConfigMode webMode = GetWebConfigMode(source.AdapterType.Name);
                return (null, webMode);
            }

            private static WebConfigMode GetWebConfigMode(string adapterName)
            {
                Log.DebugFormat("Checking authentication mode for adapter '{0}'.", adapterName);
                // A missing WebAuthenticationMode section yields null and so the default.
                // SingleOrDefault throws if the same adapter name, ignoring case, is listed twice.
                AuthenticationModeConfigurationElement adapterConfiguration =
                    Settings.Default.WebAuthenticationMode?.Adapters.SingleOrDefault(x =>
                        x.Name.Equals(adapterName, System.StringComparison.OrdinalIgnoreCase));

                if (adapterConfiguration == null)
                {
                    Log.Debug("No adapter authentication mode found in config file. Defaulting to prompting if needed.");
                    return WebConfigMode.PromptWhenNeeded;
                }

                Log.DebugFormat("Configured adapter mode: '{0}'.", adapterConfiguration.Mode);
                // Matching ignores case: "Kerberos" maps to Kerberos, while any value not listed
                // throws.
                switch (adapterConfiguration.Mode.ToUpperInvariant())
                {
                    case "PROMPT":
                        return WebConfigMode.PromptWhenNeeded;
                    case "WEBCONFIG":
                        return WebConfigMode.CredentialsProfile;
                    case "KERBEROS":
                        return WebConfigMode.Kerberos;
                    case "SERVICEACCOUNT":
                        return WebConfigMode.ServiceAccount;
                    default:
                        throw new InvalidOperationException($"Invalid authentication mode setting in config file: '{adapterConfiguration.Mode}'.");
                }
            }

            private static AdapterCredentials GetProfileCredentials(CredentialsService credentialsService, AdapterCredentialsProfileName profileName, AdapterCredentialsContext context)
            {
				AdapterProfileCredentials profileCredentials;
				// A profile the credentials service does not know yields null.
				if (!credentialsService.TryGetCredentials(profileName, out profileCredentials))
				{
					Log.DebugFormat("Could not find any credentials for profile '{0}'.", profileName);
					return null;
				}

				// The profile may exist but hold nothing that matches this method, adapter type
				// and server; that case also yields null.
				if (profileCredentials.TryGetCredentials(context, out AdapterCredentials result))
				{
					Log.Debug("The data source uses a valid credentials profile.");
					return result;
				}

				return null;
            }
        }

		/// <summary>
		/// Per-adapter web authentication mode from configuration. PromptWhenNeeded is the default
		/// when an adapter has no entry.
		/// </summary>
		private enum WebConfigMode
		{
			PromptWhenNeeded,
			CredentialsProfile,
			Kerberos,
			ServiceAccount,
		}
    }
}
