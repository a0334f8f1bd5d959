namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using Newtonsoft.Json;

    /// <summary>
    /// Stores Salesforce's /services/oauth2/userinfo API's response.
    /// </summary>
    internal class SalesforceUserInfo
    {
        /// <summary>Gets or sets the UserLocale.</summary>
        [JsonProperty(PropertyName = "locale")]
        public string UserLocale { get; set; }

        /// <summary>Gets or sets the PreferredUsername.</summary>
        [JsonProperty(PropertyName = "preferred_username")]
        public string PreferredUsername { get; set; }

        /// <summary>Gets or sets the FullName.</summary>
        [JsonProperty(PropertyName = "name")]
        public string FullName { get; set; }
    }
}
