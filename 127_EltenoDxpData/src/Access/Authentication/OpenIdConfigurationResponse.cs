/*
 * Holds the four endpoint addresses read from a JSON discovery document, bound through constructor
 * parameters mapped to the snake_case field names. The object is immutable after construction.
 */
using System;
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class OpenIdConfigurationResponse
    {
        /// <summary>
        /// Newtonsoft.Json matches these JsonProperty names to the incoming fields and passes the
        /// values in here.
        /// </summary>
        public OpenIdConfigurationResponse(
            [JsonProperty("issuer")]                 Uri issuer,
            [JsonProperty("authorization_endpoint")] Uri authorizationEndpoint,
            [JsonProperty("token_endpoint")]         Uri tokenEndpoint,
            [JsonProperty("registration_endpoint")]  Uri registrationEndpoint)
        {
            Issuer = issuer;
            AuthorizationEndpoint = authorizationEndpoint;
            TokenEndpoint = tokenEndpoint;
            RegistrationEndpoint = registrationEndpoint;
        }

        public Uri Issuer { get; }
        public Uri RegistrationEndpoint { get; }
        public Uri TokenEndpoint { get; }
        public Uri AuthorizationEndpoint { get; }
    }
}
