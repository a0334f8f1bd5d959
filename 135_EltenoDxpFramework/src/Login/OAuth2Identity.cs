using Elteno.Dxp.Shared;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Identity for OAuth2 authentication.
    /// </summary>
#pragma warning disable SYSLIB0011 // Type or member is obsolete
    [Serializable]
    internal sealed class OAuth2Identity : EltenoIdentity
    {
        /// <summary>
        /// Key names are part of the stored format; renaming them breaks reading identities saved
        /// by earlier sessions.
        /// </summary>
        private static class SerializationKeys
        {
            public const string EncryptedRefreshToken = "encryptedRefreshToken";
            /// <summary>
            /// Matches the compiler's auto-property backing field name, so data written by default
            /// field serialization still reads back.
            /// </summary>
            public const string Scope = "<Scope>k__BackingField";
        }

        /// <summary>
        /// Only the encrypted form is kept in a field, so the clear refresh token never reaches the
        /// serialized stream.
        /// </summary>
        [OptionalField]
        private string _encryptedRefreshToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="OAuth2Identity"/> class.
        /// </summary>
        /// <param name="name">The user name as a clear text string.</param>
        /// <param name="authorizationToken">Contains the authentication information, should be provided as a Base64 encoded string.</param>
        /// <param name="refreshToken">Contains the refresh information, should be provided as a Base64 encoded string.</param>
        /// <param name="revokeRefreshTokenAtLogout">Should refresh token be revoked on logout.</param>
        /// <param name="scope">The scope that the tokens are valid for.</param>
        /// <param name="scheme">The scheme to use when authenticating against Elteno Server.</param>
        /// <exception cref="ArgumentNullException"> Thrown if <paramref name="name"/> is <c>null</c>. </exception>
        public OAuth2Identity(string name, string authorizationToken, string refreshToken, bool revokeRefreshTokenAtLogout, string scope, AuthenticationScheme scheme)
            : base(name, null, scheme)
        {
            // Only the OAuth2 family of schemes is accepted; any other scheme fails validation
            // before tokens are stored.
            Robustness.Validate(
                scheme == AuthenticationScheme.EltenoOAuth2 || scheme == AuthenticationScheme.EltenoOAuth2Password || scheme == AuthenticationScheme.EltenoTscOAuth2,
                $"Invalid {nameof(AuthenticationScheme)} for type {nameof(OAuth2Identity)}.");
            AuthorizationToken = authorizationToken;
            RefreshToken = refreshToken;
            // Revocation is pointless without a refresh token, so an empty or null token forces
            // this to false.
            RevokeRefreshTokenAtLogout = revokeRefreshTokenAtLogout && !string.IsNullOrEmpty(refreshToken);
            Scope = scope;
        }

        /// <summary>
        /// Constructor required for serialization.
        /// Initializes a new instance of the <see cref="OAuth2Identity"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public OAuth2Identity(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Read as optional so streams lacking the key deserialize with a null token instead of
            // failing.
            _encryptedRefreshToken = GetValue<string>(info, SerializationKeys.EncryptedRefreshToken, null, true);

            Scope = GetValue<string>(info, SerializationKeys.Scope, null, true);
        }

        /// <summary>
        /// Populates the serialization info with the data needed to serialize this object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(SerializationKeys.EncryptedRefreshToken, _encryptedRefreshToken);
            info.AddValue(SerializationKeys.Scope, Scope);
        }

        /// <summary>
        /// Gets the authorization token.
        /// </summary>
        [field: NonSerialized]
        public string AuthorizationToken { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the refresh token is to be revoked at logout.
        /// </summary>
        [field: NonSerialized]
        public bool RevokeRefreshTokenAtLogout { get; }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        public string RefreshToken
        {
            get
            {
                // A missing or undecryptable value yields an empty string rather than null or an
                // exception.
                return Cryptography.TryDecrypt(_encryptedRefreshToken, Cryptography.ApplicationType.Default, out string clear) ? clear : string.Empty;
            }

            private set
            {
                // Every assignment re-encrypts, including empty strings set by EmptyTokens.
                _encryptedRefreshToken = Cryptography.Encrypt(value, Cryptography.ApplicationType.Default);
            }
        }

        /// <summary>
        /// Gets the Scope that the tokens are valid for.
        /// </summary>
        [field: OptionalField]
        public string Scope { get; private set; }

        /// <summary>
        /// Only the authorization token is required; refresh token and scope may be null.
        /// </summary>
        public void SetTokens(string authToken, string refreshToken, string scope)
        {
            Robustness.ValidateArgumentNotNull(nameof(authToken), authToken);
            AuthorizationToken = authToken;
            RefreshToken = refreshToken;
            Scope = scope;
        }

        /// <summary>
        /// Clears tokens while keeping the identity object, so holders of the instance see the
        /// cleared state.
        /// </summary>
        public void EmptyTokens()
        {
            AuthorizationToken = string.Empty;
            RefreshToken = string.Empty;
            Scope = string.Empty;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return
                $"{nameof(OAuth2Identity)}: Auth '{GetLogStringForToken(AuthorizationToken)}', Refresh '{GetLogStringForToken(RefreshToken)}' ({RevokeRefreshTokenAtLogout}), Scope '{Scope}', {base.ToString()}";
        }

        /// <summary>
        /// Masks a token for logging. Null or empty is returned as is; under 20 characters gives
        /// "*****"; a prefix before ':' is kept, as "Basic:abc...xyz" becoming "Basic...";
        /// otherwise only the last 5 characters show, as "...vwxyz".
        /// </summary>
        public static string GetLogStringForToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return token;
            }

            if (token.Length < 20)
            {
                return "*****";
            }

            int index = token.IndexOfOrdinal(':');
            // Index 0 is excluded so a leading ':' does not produce an empty prefix.
            if (index > 0)
            {
                return token.Substring(0, index) + "...";
            }

            return "..." + Strings.Right(token, 5);
        }
    }
#pragma warning restore SYSLIB0011 // Type or member is obsolete
}
