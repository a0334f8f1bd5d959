namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// OAuth consumer settings
    /// </summary>
    internal sealed class SalesforceOAuthSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceOAuthSettings" /> class.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="redirectPorts">The redirect ports.</param>
        public SalesforceOAuthSettings(string clientId, string clientSecret, string redirectPorts)
        {
            // No values are checked here; a null or empty RedirectPorts makes the listener fall
            // back to the default ports.
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.RedirectPorts = redirectPorts;
        }

        /// <summary>
        /// Gets the client id. This is a public value which all users will share.
        /// </summary>
        public string ClientId { get; }

        /// <summary>
        /// Gets the client secret. This needs to remain secret.
        /// </summary>
        public string ClientSecret { get; }

        /// <summary>
        /// Gets the redirect ports.
        /// </summary>
        public string RedirectPorts { get; }
    }
}
