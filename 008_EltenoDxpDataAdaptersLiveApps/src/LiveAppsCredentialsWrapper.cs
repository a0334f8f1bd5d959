using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Application credentials object. Serialized string can be uploaded to Information-link as credentials.
    /// </summary>
    internal class LiveAppsCredentialsWrapper
    {
        /// <summary>
        /// The constructor parameter names must match the JSON property names (Password, AccountId;
        /// Json.NET matches them ignoring case), because the properties have no setters.
        /// </summary>
        [JsonConstructor]
        public LiveAppsCredentialsWrapper(string password, string accountId)
        {
            Password = password;
            AccountId = accountId;
        }

        /// <summary>
        /// Gets the password
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Gets the account ID
        /// </summary>
        public string AccountId { get; }

        /// <summary>
        /// Deserializes this instance from a JSON formatted string
        /// </summary>
        /// <param name="json">The JSON formatted string</param>
        /// <returns>An <see cref="LiveAppsCredentialsWrapper"/></returns>
        public static LiveAppsCredentialsWrapper Deserialize(string json) =>
            JsonConvert.DeserializeObject<LiveAppsCredentialsWrapper>(json);

        /// <summary>
        /// Serializes an <see cref="LiveAppsCredentialsWrapper"/> to a JSON formatted string
        /// </summary>
        /// <returns>A JSON formatted string</returns>
        public string ToJson()
        {
            // Only the public properties are serialized, so the resulting JSON holds the password
            // in readable form.
            return JsonConvert.SerializeObject(this);
        }
    }
}
