/*
 * Builds a token settings provider for a cloud tenant. It starts from a constant scope and chains
 * three segments: issuer lookup for the tenant URI, authorization server metadata for the identity
 * provider type, and dynamic client registration. The registration step is backed by the shared
 * client credentials manager, which keeps registrations in a settings file between runs.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;
using System;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Contains logic for calculating TIBCO Cloud Token Settings inside the desktop application.
	/// </summary>
	internal sealed class DesktopTibcoCloudTokenSettings : ITibcoCloudTokenSettings
	{
		private readonly OAuth2ClientCredentialsManager clientCredentialsManager;

		public DesktopTibcoCloudTokenSettings(OAuth2ClientCredentialsManager clientCredentialsManager)
		{
			this.clientCredentialsManager = clientCredentialsManager;
		}

		public TokenSettingsProvider CreateProvider(Uri tenantResourceUri, OAuth2Scope scope)
		{
			// The segments are passed in this array order, and the manager instance is shared with
			// every provider created here.
			return OAuth2SettingsPipe.CreateProvider(
				tenantResourceUri,
				TokenSetting.Scope(scope, TokenSettingOrigin.Constant),
				null,
				new IOAuth2SettingsSegment[]
				{
					new LoadCloudIssuer(tenantResourceUri),
					new LoadAuthorizationServerMetadata(OAuth2IdentityProviderType.Tibco),
					new DynamicDesktopClientRegistration(clientCredentialsManager)
				});
		}
	}
}
