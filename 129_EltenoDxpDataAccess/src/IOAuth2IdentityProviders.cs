using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Registry of known OAuth2 identity providers, looked up by issuer.
	/// </summary>
	[DataAccessApi]
	public interface IOAuth2IdentityProviders {

		IEnumerable<OAuth2IdentityProvider> Providers { get; }

		/// <summary>
		/// Returns false when no provider is known for the issuer; provider is then not usable.
		/// </summary>
		bool TryGet(Uri issuer, out OAuth2IdentityProvider provider);

		/// <summary>
		/// Creates an <see cref="TokenSettingsProvider"/> with the given arguments.
		/// </summary>
		/// <example>
		/// <code>
		/// <![CDATA[
		///    var oauthSettingsProvider = TokenSettingsProviders.CreateBrowserFlowSettingsProvider(
		///        /* Any number of ITokenSettingValue<Uri> for the issuer */,
		///        /* Any number of ITokenSettingValue<OAuth2Scopes> for the scopes */,
		///        /* Any number of ITokenSettingValue<string> for the data source */);
		/// ]]>
		/// </code>
		/// </example>
		TokenSettingsProvider CreateSettingsProvider(
			ITokenSetting<Uri> issuer,
			ITokenSetting<OAuth2Scope> scope,
			ITokenSetting<string> dataSource
		);
	}
}
