using System;

using Google.Apis.Analytics.v3;
using Google.Apis.Auth.OAuth2;

using System.Security.Cryptography;
using System.Text;

using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    internal static class AnalyticsServiceRequestExtensions
    {
        /// <summary>
        /// Sets the QuotaUser to avoid hitting the Google Analytics API quota limits.
        /// In case of authorization with OAuth the QuotaUser will be set to SHA256 hash of the OAuth refresh token.
        /// In other cases this method is NOP.
        /// </summary>
        /// <typeparam name="TResponse"></typeparam>
        /// <param name="request"></param>
        /// <returns>The same service request.</returns>
        public static AnalyticsBaseServiceRequest<TResponse> SetQuotaUser<TResponse>(
            this AnalyticsBaseServiceRequest<TResponse> request)
        {
            // Only requests whose service was initialized with a UserCredential get a QuotaUser;
            // with any other initializer the request is returned unchanged.
            if (request.Service.HttpClientInitializer is UserCredential credential) //OAuth
            {
                // The getter for Credential.Token always gets the refresh token even if the access token is still valid.
                // Therefore there is no potential issue with new quota user tokens being assigned when an access token expires and is refreshed.
                var refreshTokenBytes = Encoding.UTF8.GetBytes(credential.Token.RefreshToken);

                byte[] hash;
                // The hash gives a fixed-length value derived from the refresh token, so the same
                // token always maps to the same QuotaUser.
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(refreshTokenBytes);
                }

                // Use first 40 characters as a QuotaUser identifier to avoid reaching the Google Analytics API quota limits
                request.QuotaUser = Convert.ToBase64String(hash).Left(40);
            }
            // The same request instance is returned so the call can be chained before Execute.
            return request;
        }
    }
}
