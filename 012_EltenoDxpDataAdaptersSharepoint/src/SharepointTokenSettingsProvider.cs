using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.MicrosoftCommon;
namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    /// <summary>
    /// Implementation of OAuth2 settings for the Graph API for SharePoint.
    /// </summary>
    internal sealed class SharepointTokenSettingsProvider : MicrosoftTokenSettingsProvider
    {
        /// <summary>
        /// Creates an instance of graph API oauth settings provider.
        /// </summary>
        /// <param name="clientCredentialsFactory">Adapter instance or client credentials parameters</param>
        public SharepointTokenSettingsProvider(MicrosoftOAuth2ClientCredentialsFactory clientCredentialsFactory) : base(clientCredentialsFactory)
        {
        }

        /// <summary>
        /// Gets the oauth2 cache key for the SharePoint adapter.
        /// </summary>
        public override TokenAuthenticationSettingsCacheKey CacheKey => TokenAuthenticationSettingsCacheKey.Create(SharepointAdapterFactory.TypeIdSingleton);

        /// <summary>
        /// Gets the client id key value for the SharePoint adapter.
        /// </summary>
        protected override string ClientIdKeyCore => "SharePointClientId";

        /// <summary>
        /// Gets the client secret key value for the SharePoint adapter.
        /// </summary>
        protected override string ClientSecretKeyCore => "SharePointClientSecret";

        /// <summary>
        /// Gets the scopes required to access Microsoft Graph API i.e. include role claims in the Access token.
        /// </summary>
        protected override OAuth2Scope Scope => OAuth2Scopes.OfflineAccess + OAuth2Scopes.OpenId + OAuth2Scopes.Profile + MicrosoftScopes.SitesReadAll;

        /// <summary>
        /// Gets the scopes required to access Microsoft Graph API from which OAuth2 access token is generated.
        /// </summary>
        protected override OAuth2Scope AccessScope => OAuth2Scopes.OpenId + OAuth2Scopes.Profile + MicrosoftScopes.SitesReadAll;
    }
}
