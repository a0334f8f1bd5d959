/*
 * Bundles the OAuth client id and secret, the user id, the redirect template, the port list and
 * the requested scope that GoogleAuthorizationBroker is built from; all properties are get-only.
 * The parameterless constructor sets every value to an empty string.
 */
namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal class GoogleOAuthSettings
	{
		public GoogleOAuthSettings() : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
			string.Empty)
		{
		}

		public GoogleOAuthSettings(string userId, string clientId, string clientSecret,
			string localRedirectAddressTemplate, string localRedirectPorts, string serviceScope)
		{
			UserId = userId;
			ClientSecrets = new GoogleClientSecrets(clientId, clientSecret);
			LocalRedirectAddressTemplate = localRedirectAddressTemplate;
			LocalRedirectPorts = localRedirectPorts;
			ServiceScope = serviceScope;
		}

		public string ServiceScope { get; }

		public string UserId { get; }

		public GoogleClientSecrets ClientSecrets { get; }

		public string LocalRedirectPorts { get; }

		public string LocalRedirectAddressTemplate { get; }
	}
}
