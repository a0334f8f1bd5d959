using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The OAuth2 resources (RFC 8707) that a token is requested for or was granted,
    /// written as one space-separated string.
    /// </summary>
    [DataAccessApi]
    public sealed class OAuth2Resource : IEquatable<OAuth2Resource>
    {
        private readonly SortedSet<string> values;

        private OAuth2Resource(IEnumerable<string> values)
        {
            this.values = new SortedSet<string>(values, StringComparer.Ordinal);
        }

        /// <summary>
        /// Gets the resource that holds no values.
        /// </summary>
        public static OAuth2Resource Empty { get; } = new OAuth2Resource(Enumerable.Empty<string>());

        /// <summary>
        /// Creates a resource from its space-separated string form. A null or blank string gives
        /// the empty resource.
        /// </summary>
        public static OAuth2Resource Create(string resource)
        {
            if (string.IsNullOrWhiteSpace(resource))
            {
                return Empty;
            }

            return new OAuth2Resource(resource.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Creates a resource holding the values of <paramref name="resources"/>, each in its
        /// space-separated string form. No values give the empty resource.
        /// </summary>
        public static OAuth2Resource Create(params string[] resources)
        {
            if (resources == null)
            {
                return Empty;
            }

            var values = resources
                .Where(resource => !string.IsNullOrWhiteSpace(resource))
                .SelectMany(resource => resource.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToList();
            return values.Count == 0 ? Empty : new OAuth2Resource(values);
        }

        /// <summary>
        /// Gets whether every value of <paramref name="other"/> is also in this resource.
        /// </summary>
        public bool Includes(OAuth2Resource other)
        {
            return other == null || this.values.IsSupersetOf(other.values);
        }

        /// <summary>
        /// Returns the resource with the values of both resources.
        /// </summary>
        public OAuth2Resource Add(OAuth2Resource other)
        {
            return other == null ? this : new OAuth2Resource(this.values.Concat(other.values));
        }

        /// <summary>
        /// Gets whether this holds no resource.
        /// </summary>
        public bool IsEmpty()
        {
            return this.values.Count == 0;
        }

        /// <summary>
        /// Gets the space-separated string form of this resource.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", this.values);
        }

        /// <inheritdoc />
        public bool Equals(OAuth2Resource other)
        {
            return other != null && this.values.SetEquals(other.values);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as OAuth2Resource);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(ToString());
        }
    }
}
