using Newtonsoft.Json;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// OAuth2 Client Information.
	/// </summary>
	/// <remarks>
	/// The client has received this information by successfully authenticating with an identity provider.
	/// (Either through OAuth2 Registered Client or Dynamic Client Registration).
	/// This is what is needed to implement OAuth2 Client Credentials Grant or OAuth2 Password Grants.
	/// </remarks>
	internal sealed class OAuth2ClientInformation
	{
		/// <summary>
		/// Constructor parameters are bound by JSON property names, so deserialising needs
		/// "client_id" and "client_secret".
		/// </summary>
		public OAuth2ClientInformation([JsonProperty("client_id")] string clientId, [JsonProperty("client_secret")] string clientSecret)
		{
			// A client id is required and must not be empty; the secret may be null for public
			// clients.
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(clientId), clientId);
			ClientId = clientId;
			// A null secret is allowed, which fits clients that are not issued a secret.
			ClientSecret = clientSecret;
		}

		/// <summary>
		/// The identifier for this client-server pair.
		/// </summary>
		public string ClientId { get; }

		/// <summary>
		/// A shared secret with this client-server pair that can be used for
		/// authentication using the OAuth2 Client Credentials Grant.
		/// </summary>
		public string ClientSecret { get; }
	}
}
