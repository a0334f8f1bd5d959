/*
 * Holds a token response. The JsonProperty attributes map snake_case JSON names such as
 * access_token and instance_url onto these properties when the response is deserialized with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2 {
	internal class SalesforceToken {
		[JsonProperty(PropertyName = "access_token")]
		public string AccessToken { get; set; }

		[JsonProperty(PropertyName = "refresh_token")]
		public string RefreshToken { get; set; }

		[JsonProperty(PropertyName = "signature")]
		public string Signature { get; set; }

		[JsonProperty(PropertyName = "scope")]
		public string Scope { get; set; }

		[JsonProperty(PropertyName = "instance_url")]
		public string InstanceUrl { get; set; }

		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "token_type")]
		public string TokenType { get; set; }

		/// <summary>
		/// Kept as the raw string from the response, with no parsing.
		/// </summary>
		[JsonProperty(PropertyName = "issued_at")]
		public string IssuedAt { get; set; }

		[JsonProperty(PropertyName = "user_locale")]
		public string UserLocale { get; set; }

		[JsonProperty(PropertyName = "preferred_username")]
		public string PreferredUsername { get; set; }

		[JsonProperty(PropertyName = "fullname")]
		public string FullName { get; set; }
    }
}
