using System;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// The "error" code of an OAuth2 token endpoint error response (RFC 6749, section 5.2), e.g.
    /// "invalid_grant". Two codes are equal when their texts are equal.
    /// </summary>
    internal sealed class OAuth2TokenErrorCode : IEquatable<OAuth2TokenErrorCode>
    {
        /// <summary>
        /// The error of a response that could not be read.
        /// </summary>
        public static readonly OAuth2TokenErrorCode Unknown = new OAuth2TokenErrorCode("unknown");

        /// <summary>
        /// The request is missing a parameter or is otherwise malformed.
        /// </summary>
        public static readonly OAuth2TokenErrorCode InvalidRequest = new OAuth2TokenErrorCode("invalid_request");

        /// <summary>
        /// The grant (password, authorization code or refresh token) is invalid, expired or revoked.
        /// </summary>
        public static readonly OAuth2TokenErrorCode InvalidGrant = new OAuth2TokenErrorCode("invalid_grant");

        private OAuth2TokenErrorCode(string code)
        {
            this.Code = code;
        }

        /// <summary>
        /// Gets the error code text.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Creates the error code for the given text; an empty text gives <see cref="Unknown"/>.
        /// </summary>
        public static OAuth2TokenErrorCode Create(string code)
        {
            return string.IsNullOrEmpty(code) ? Unknown : new OAuth2TokenErrorCode(code);
        }

        public static bool operator ==(OAuth2TokenErrorCode left, OAuth2TokenErrorCode right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OAuth2TokenErrorCode left, OAuth2TokenErrorCode right)
        {
            return !Equals(left, right);
        }

        public bool Equals(OAuth2TokenErrorCode other)
        {
            return !ReferenceEquals(other, null) && string.Equals(this.Code, other.Code, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as OAuth2TokenErrorCode);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(this.Code);
        }

        public override string ToString()
        {
            return this.Code;
        }
    }
}
