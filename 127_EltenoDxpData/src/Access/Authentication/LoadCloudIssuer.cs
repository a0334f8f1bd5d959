/*
 * Discovers the issuer for a cloud resource by requesting a well-known endpoint on the resource's
 * host and building the issuer from the host it returns. The request URL keeps only the resource
 * URL's scheme and host. An error response throws a token error; otherwise one issuer setting is
 * yielded, with an origin named after the endpoint path.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;
using log4net;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class LoadCloudIssuer : IOAuth2SettingsSegment
    {
        private const string TibcoOAuth2EndpointPath = ".well-known/tibco-oauth2-endpoint";
        private readonly Uri resourceUrl;

        public LoadCloudIssuer(Uri resourceUrl)
        {
            this.resourceUrl = resourceUrl;
        }

        public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, System.Threading.CancellationToken cancellationToken)
        {
            var endpointUri = new UriBuilder
            {
                Scheme = resourceUrl.Scheme,
                Host = resourceUrl.Host,
                Path = TibcoOAuth2EndpointPath,
            }.Uri;
            var reader = new JsonWebServiceReader(null);
            var eitherResult = reader.ExecuteHttpWebRequest<TibcoOAuth2EndpointResponse>(endpointUri, cancellationToken);
            // Right carries the error message and Left the parsed response.
            if (eitherResult.IsRight)
            {
                throw DataAdapterMethodError.CreateTokenError(eitherResult.Right).Exception();
            }

            var host = eitherResult.Left.OAuth2Host;
            // The issuer reuses the resource's scheme with the returned host, and has no port or
            // path.
            var issuer = new UriBuilder
            {
                Scheme = resourceUrl.Scheme,
                Host = host,
            }.Uri;

            yield return TokenSetting.Issuer(issuer, TokenSettingOrigin.Other(TibcoOAuth2EndpointPath));
        }

        public string GetLogDetails() => "resource URL: '" + this.resourceUrl.OriginalString + "'.";
    }
}
