/*
 * Runs cloud token sign-in for an issuer URL and turns the token into a JSON result for the
 * caller. Authenticate passes the parsed issuer and a per-issuer settings factory to
 * TokenAuthenticationHelper, and runs the interactive step under the add-data controller's
 * progress prompt. With a token, it resolves the mesh server through the cloud tenant registry,
 * registers it with the web server if one is present, and reports accessToken, issuerUrl and
 * meshServer. A failure or a missing token is reported as null.
 */
using System;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
    internal static class TibcoMeshAuthTokenController
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TibcoMeshAuthTokenController));

		private const string DefaultCloudRegistryPath = "tsc-ws/v1/tibco-cloud-tenants";

		public static void Authenticate(IServiceProvider provider, string issuerUrl, bool allowChangeIssuer,
			AddDataController addDataController, Action<JsonBundle> result)
		{
			TokenAuthenticationHelper.Authenticate(provider, ParseIssuer(issuerUrl), allowChangeIssuer,
				Resources.CloudActionAuthenticationErrorTitle,
				CreateSettingsFactory(provider),
				promptingInvocation => addDataController.InvokePromptingOperation(Resources.CloudActionAuthenticationProgressTitle,
					Resources.CloudActionAuthenticationProgressDescription,
					promptingInvocation,
					ex =>
					{
						// Only a failure reports here; on success, the token callback below
						// delivers the result.
						if (ex != null)
						{
							addDataController.HandleAddDataException(ex, Resources.CloudActionAuthenticationErrorTitle, Resources.CloudActionAuthenticationErrorMessage, true);
							result(null);
						}
					}),
				(token) =>
				{
					// A null token ends the flow with a null result and no mesh lookup.
					if (token == null)
					{
						result(null);
						return;
					}

					string meshServerUrl = GetMeshServerUrl(token.Issuer, provider);
					// The page names this server when it calls the web server's mesh proxy.
					provider.GetService<WebServer>()?.AddMeshServer(meshServerUrl);

					var bundle = new JsonBundle
					{
						["accessToken"] = token.AccessToken,
						["issuerUrl"] = token.Issuer,
						["meshServer"] = meshServerUrl
					};

					result(bundle);
				});
		}

		/// <summary>
		/// Shares issuer parsing and the settings factory with Authenticate.
		/// </summary>
		public static bool TryGetCurrentToken(IServiceProvider provider, string issuerUrl, out AdapterToken token)
		{
			return TokenAuthenticationHelper.TryGetCurrentToken(provider,
				CreateSettingsFactory(provider),
				ParseIssuer(issuerUrl), out token);
		}

		private static TokenAuthenticationHelper.CreateTokenAuthenticationSettings
			CreateSettingsFactory(IServiceProvider serviceProvider)
		{
			// Settings are computed per issuer with a fresh execution context and the TCI scope;
			// CancellationToken.None means this computation cannot be cancelled from here.
			return (issuer) =>
			{
				var context = new DataAdapterExecutionContext(serviceProvider);

				var tibcoCloudTokenSettings = serviceProvider.RequireService<ITibcoCloudTokenSettings>();
				return serviceProvider.RequireService<TokenAuthenticationSettingsService>()
					.ComputeSettings(tibcoCloudTokenSettings.CreateProvider(issuer, OAuth2Scope.Create("TCI")),
						context, CancellationToken.None);
			};
		}

		private static Uri ParseIssuer(string issuerUrl)
		{
			// A relative or malformed URL is logged and becomes a null issuer instead of an
			// exception.
			if (!Uri.TryCreate(issuerUrl, UriKind.Absolute, out var issuer))
			{
				Logger.WarnFormat("Invalid issuer URL: '{0}'.", issuerUrl);
				return null;
			}

			return issuer;
		}

		internal static string GetMeshServerUrl(Uri issuerUrl, IServiceProvider serviceProvider)
		{
			var tenantRegistry = GetCloudTenantRegistry(issuerUrl, serviceProvider);
			// A missing or disconnected registry yields a null URL, which Authenticate then puts
			// into the bundle as meshServer.
			if (tenantRegistry != null && tenantRegistry.IsConnected)
			{
				var knownTenants = KnownCloudTenants.CloudIntegration(tenantRegistry);
				return knownTenants.Invoke()?.OriginalString;
			}

			return null;
		}

		private static CloudTenantRegistry GetCloudTenantRegistry(Uri issuerUrl, IServiceProvider serviceProvider)
		{
			var tenantRegistry = serviceProvider.RequireService<CloudTenantRegistry>();
			// A connected shared registry is preferred; otherwise a new one is created from the
			// issuer.
			if (tenantRegistry.IsConnected)
				return tenantRegistry;

			if (!TryGetCloudTenantRegistryEndpoint(issuerUrl, out Uri tenantRegistryEndpoint))
				return null;

			return CloudTenantRegistry.Create(tenantRegistryEndpoint);
		}

		private static bool TryGetCloudTenantRegistryEndpoint(Uri cloudIssuer,
			out Uri cloudTenantRegistryEndpoint)
		{
			cloudTenantRegistryEndpoint = null;

			if (cloudIssuer is null)
				return false;

			try
			{
				// Resolution follows relative URI rules: the path is appended when the issuer path
				// ends in a slash, and otherwise it replaces the issuer's last path segment.
				cloudTenantRegistryEndpoint = new Uri(cloudIssuer, DefaultCloudRegistryPath);
				return true;
			}
			catch (Exception e) when (e is ArgumentNullException or UriFormatException)
			{
				// Only null-argument and format errors are caught and logged; the method then
				// returns false.
				Logger.Error($"Failed to create tenant registry endpoint from issuer '{cloudIssuer}'.", e);
			}

			return false;
		}
	}
}
