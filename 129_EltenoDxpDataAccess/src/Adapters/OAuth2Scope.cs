using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// An OAuth2 scope: the set of scope values that a token is requested for or was granted,
    /// written as one space-separated string (RFC 6749, section 3.3).
    /// </summary>
    [DataAccessApi]
    public sealed class OAuth2Scope : IEquatable<OAuth2Scope>
    {
        private readonly SortedSet<string> values;

        private OAuth2Scope(IEnumerable<string> values)
        {
            this.values = new SortedSet<string>(values, StringComparer.Ordinal);
        }

        /// <summary>
        /// Gets the scope that holds no values.
        /// </summary>
        public static OAuth2Scope Empty { get; } = new OAuth2Scope(Enumerable.Empty<string>());

        /// <summary>
        /// Creates a scope from its space-separated string form. A null or blank string gives
        /// the empty scope.
        /// </summary>
        public static OAuth2Scope Create(string scope)
        {
            if (string.IsNullOrWhiteSpace(scope))
            {
                return Empty;
            }

            return new OAuth2Scope(scope.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Gets whether every value of <paramref name="other"/> is also in this scope.
        /// </summary>
        public bool Includes(OAuth2Scope other)
        {
            return other == null || this.values.IsSupersetOf(other.values);
        }

        /// <summary>
        /// Returns the scope with the values of both scopes.
        /// </summary>
        public OAuth2Scope Add(OAuth2Scope other)
        {
            return other == null ? this : new OAuth2Scope(this.values.Concat(other.values));
        }

        /// <summary>
        /// Returns this scope without the values of <paramref name="other"/>.
        /// </summary>
        public OAuth2Scope Remove(OAuth2Scope other)
        {
            return other == null ? this : new OAuth2Scope(this.values.Except(other.values, StringComparer.Ordinal));
        }

        /// <summary>
        /// Returns the scope with the values of both scopes.
        /// </summary>
        public static OAuth2Scope operator +(OAuth2Scope left, OAuth2Scope right)
        {
            return (left ?? Empty).Add(right);
        }

        /// <summary>
        /// Gets the space-separated string form of this scope.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", this.values);
        }

        /// <inheritdoc />
        public bool Equals(OAuth2Scope other)
        {
            return other != null && this.values.SetEquals(other.values);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as OAuth2Scope);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(ToString());
        }
    }
}
