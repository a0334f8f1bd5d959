using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// A container for the outcome of a successful login attempt.
	/// </summary>
    internal sealed class OAuth2AuthenticationResponse
	{
        /// <summary>
        /// Gets the access token for the identity provider, which may be used to request information for the
        /// authenticated user.
        /// </summary>
        public string AccessToken { get; }

        /// <summary>
        /// Gets an optional string containing the refresh token.
        /// </summary>
        public string RefreshToken { get; }

        /// <summary>
        /// Gets the actual scope that is granted.
        /// </summary>
        public string Scope { get; }

        /// <summary>
        /// Gets the individual resource name.
        /// </summary>
        public string Resource { get; }

		/// <summary>
		/// Gets the (maximum) date and time for when the token expires.
		/// </summary>
        public DateTime? Expires { get; }

		/// <summary>
		/// Gets optional information such as the user's ID, full name, first name, last name, e-mail etc.
		/// </summary>
        public IReadOnlyDictionary<string, string> Attributes { get; }

        /// <summary>
        /// Initializes an OAuth 2 authentication response.
        /// </summary>
        /// <param name="accessToken">The access token for the identity provider, which may be used to request information for the authenticated user.</param>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="scope">The actual scope that is granted.</param>
        /// <param name="resource">The individual resource name.</param>
        /// <param name="expiresUtc">The (maximum) date and time for when the token expires.</param>
        /// <param name="attributes">Optional information such as the user's ID, full name, first name, last name, e-mail etc.</param>
        public OAuth2AuthenticationResponse(string accessToken, string refreshToken, string scope, string resource, DateTime? expiresUtc, IEnumerable<KeyValuePair<string, string>> attributes)
		{
			// Values are stored as given with no validation, so a null or empty access token is
			// accepted here and must be rejected by whoever builds the response.
			this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
			this.Scope = scope;
            this.Resource = resource;
            // Expires stays null when the provider reported no lifetime; callers must treat null
            // as unknown rather than as already expired.
            this.Expires = expiresUtc;
            // Attributes must not be null, since the extension call runs on it; pass an empty
            // sequence when there is nothing to report.
            this.Attributes = attributes.ToDictionaryEx(); // Store this internally so that the dictionary cannot be modified
		}
	}
}
