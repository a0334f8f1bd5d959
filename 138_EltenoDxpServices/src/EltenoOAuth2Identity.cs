using System;
using System.Runtime.Serialization;
using ApplicationType = Elteno.Dxp.Internal.Utilities.Cryptography.ApplicationType;
using Cryptography = Elteno.Dxp.Internal.Utilities.Cryptography;
using Strings = Elteno.Dxp.Internal.Utilities.Strings;

namespace Elteno.Dxp.Services {
    /// <summary>
    /// Only the encrypted refresh token is serialized. The authorization token is NonSerialized and
    /// comes back null after deserialization.
    /// </summary>
    [Serializable]
    [Elteno.Dxp.Internal.FriendVisibleAttribute(true)]
    internal class EltenoOAuth2Identity : EltenoIdentity {
        /// <summary>
        /// Initializes a new instance of the EltenoOAuth2Identity class.
        /// </summary>
        /// <param name="name"> Name. </param>
        /// <param name="displayName"> Display name. </param>
        /// <param name="authorizationToken"> The Authorization token - used as a Bearer token. </param>
        /// <param name="refreshToken"> The Refresh token.</param>
        public EltenoOAuth2Identity(string name, string displayName, string authorizationToken, string refreshToken) : base(name, displayName, AuthenticationScheme.EltenoOAuth2) {
            AuthorizationToken = authorizationToken;
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// The authorization token. It is not serialized.
        /// </summary>
        [field: NonSerialized]
        public string AuthorizationToken { get; internal set; }

        /// <summary>
        /// OptionalField lets older serialized data without this field still deserialize; the field
        /// is then null.
        /// </summary>
        [OptionalField]
        private string encryptedRefreshToken;
        /// <summary>
        /// The refresh token. This token is store encrypted in memory as well.
        /// </summary>
        public string RefreshToken {
            get {
                var refreshToken = string.Empty;

                string nonEncryptedCredentials;
                // If decryption fails, including when no token was ever stored, the getter returns
                // an empty string instead of throwing.
                if (Cryptography.TryDecrypt(encryptedRefreshToken, ApplicationType.CurrentUser, out nonEncryptedCredentials, true)) {
                    refreshToken = nonEncryptedCredentials;
                }

                return refreshToken;
            }

            internal set {
                string nonEncryptedCredentials = value;
                // Encryption uses the CurrentUser scope, so the stored value can only be decrypted
                // by the same user.
                encryptedRefreshToken = Cryptography.Encrypt(nonEncryptedCredentials, ApplicationType.CurrentUser);
            }
        } 

        /// <inheritdoc cref="EltenoIdentity.ToString()"/>
        public override string ToString() {
            string retVal = base.ToString() + " - EltenoOAuth2Identity: Auth: " + GetLogStringForToken(AuthorizationToken) + ", Refresh: " + GetLogStringForToken(RefreshToken);
            return retVal;
        }

        public static string GetLogStringForToken(string token) {
            if (string.IsNullOrEmpty(token)) {
                // Null and empty tokens are returned unchanged, so a log line can tell a missing
                // token apart from a masked one.
                return token;
            }

            // Values shorter than 20 characters represent potentially hardcoded values where
            // we don't want to log anything more than an obfuscated state. General
            // types of encodings such as Hex and Base64 are the expected values.
            if (token.Length < 20) {
                // Short values are fully masked because showing even a few characters would reveal
                // a large share of the secret.
                return "*****";
            }

            int ctxPartSplit = token.IndexOf(':');
            // Keeps only the prefix before the first colon. For example, "ctx:abcdef..." logs as
            // "ctx...". A colon at index 0 skips this branch.
            if (ctxPartSplit > 0) {
                return token.Substring(0, ctxPartSplit) + "...";
            }
            // Otherwise only the last 5 characters are shown. For example, a 40-character token
            // ending in "XYZ12" logs as "...XYZ12".
            return "..." + Strings.Right(token, 5);
        }
    }
}
