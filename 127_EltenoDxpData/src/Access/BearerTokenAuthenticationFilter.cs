/*
 * Adds a bearer Authorization header to outgoing web requests. One constructor asks the token
 * service for the current token on each request and turns a token error into a short message; the
 * other always sends a fixed access token. When the token lookup fails, TryModifyCore returns
 * false with that message and leaves the request untouched.
 */
using System;
using System.Net;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;

namespace Elteno.Dxp.Data.Access {

    internal sealed class BearerTokenAuthenticationFilter : WebRequestFilter {

        private readonly Func<(string AccessToken, string ErrorMessage)> tokenGetter;

        public BearerTokenAuthenticationFilter(TokenAuthenticationService tokenService, TokenAuthenticationSettings tokenSettings) {
            tokenGetter = delegate {
                DataAdapterError error = null;
                AdapterToken token = tokenService.GetCurrentToken(tokenSettings).Unwrap(
                    result => {
                        error = null;
                        return result;
                    },
                    tokenError => {
                        error = tokenError;
                        return null;
                    });
                // A null error means the success branch ran, so token holds the service's result.
                // On error, only the message is returned and the access token is null.
                return (error is null ? token.AccessToken : null, error?.GetShortDisplayMessage());
            };
        }

        public BearerTokenAuthenticationFilter(string accessToken)
        {
            tokenGetter = () => (accessToken, null);
        }

        protected override bool TryModifyCore(WebRequest request, out string errorMessage) {
            var (accessToken, byError) = tokenGetter();
            if (byError != null) {
                errorMessage = byError;
                return false;
            }
            errorMessage = null;
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            return true;
        }
    }
}
