/*
 * Holds the software statement, client id and client secret from one OAuth2 client registration,
 * and converts them to and from a flat JSON bundle. That JSON is the string the credentials
 * manager encrypts and stores per issuer. Create requires a software statement, but FromJson
 * accepts a missing one, so such records can still be read and then rejected by the caller.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Contains information about an OAuth2 registered client.
	/// </summary>
	internal sealed class OAuth2ClientRegistrationInfo
	{
		private const string SoftwareStatementPropertyName = "SoftwareStatement";
		private const string ClientIdPropertyName = "ClientId";
		private const string ClientSecretPropertyName = "ClientSecret";

		private OAuth2ClientRegistrationInfo(string softwareStatement, string clientId, string clientSecret)
		{
			// Only the client id is checked here, so a JSON record without ClientId fails in this
			// constructor while a null secret is accepted.
			Robustness.ValidateArgumentNotNull(nameof(clientId), clientId);
			SoftwareStatement = softwareStatement;
			Credentials = new OAuth2ClientCredentials(clientId, clientSecret);
		}

		public static OAuth2ClientRegistrationInfo Create(string softwareStatement, string clientId, string clientSecret)
		{
			Robustness.ValidateArgumentNotNull(nameof(softwareStatement), softwareStatement);
			Robustness.ValidateArgumentNotNull(nameof(clientId), clientId);
			return new OAuth2ClientRegistrationInfo(softwareStatement, clientId, clientSecret);
		}

		/// <summary>
		/// Gets the software statement provided by the client during registration
		/// or <code>null</code> if no software statement was provided.
		/// </summary>
		public string SoftwareStatement { get; }

		public OAuth2ClientCredentials Credentials { get; }

		public string ToJson()
		{
			// The property names match the ones FromJson reads, so ToJson output parses back to
			// the same three values.
			return new JsonBundle()
			{
				[SoftwareStatementPropertyName] = SoftwareStatement,
				[ClientIdPropertyName] = Credentials.ClientId,
				[ClientSecretPropertyName] = Credentials.ClientSecret
			}.ToJson();
		}

		public static OAuth2ClientRegistrationInfo FromJson(string json)
		{
			var bundle = JsonBundle.Deserialize(json);
			// Each field defaults to null when absent; a null software statement then makes
			// TryGetCredentials treat the record as unusable.
			return new OAuth2ClientRegistrationInfo(bundle.GetString(SoftwareStatementPropertyName, null), bundle.GetString(ClientIdPropertyName, null), bundle.GetString(ClientSecretPropertyName, null));
		}
	}
}
