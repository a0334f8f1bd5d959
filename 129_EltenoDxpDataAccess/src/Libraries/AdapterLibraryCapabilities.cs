using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Libraries
{
    /// <summary>
    /// Specifies the capabilities of an external adapter library in regards to optionally implemented features.
    /// </summary>
    [DataAccessApi]
    public sealed class AdapterLibraryCapabilities
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterLibraryCapabilities"/> class.
        /// </summary>
        /// <param name="supportsMultipleTypes">
        /// true if the library returns more than one item type (such as tables and prompts), or false otherwise.
        /// </param>
        /// <param name="supportsModifiedAttribute">
        /// true if the items in the library have a <see cref="AdapterLibraryItem.Modified"/> property whose value is set, or false otherwise.
        /// </param>
        /// <param name="supportsTypeSorting">
        /// true if the library needs sorting on item types, or false otherwise.
        ///
        /// Note that this parameter has no effect unless <paramref name="supportsMultipleTypes"/> is true.
        /// </param>
        internal AdapterLibraryCapabilities(bool supportsMultipleTypes, bool supportsModifiedAttribute, bool supportsTypeSorting)
        {
            SupportsMultipleTypes = supportsMultipleTypes;
            SupportsModifiedAttribute = supportsModifiedAttribute;
            // Type sorting is forced off whenever multiple types are off. For example, multiple
            // types false and sorting true gives SupportsTypeSorting false.
            SupportsTypeSorting = supportsMultipleTypes && supportsTypeSorting;
        }

        /// <summary>
        /// Gets a value indicating whether the library returns more than one item type (such as tables and prompts).
        /// </summary>
        public bool SupportsMultipleTypes { get; }

        /// <summary>
        /// Gets a value indicating whether the items in the library have a <see cref="AdapterLibraryItem.Modified"/> property whose value is set.
        /// </summary>
        public bool SupportsModifiedAttribute { get; }

        /// <summary>
        /// Gets a value indicating whether the items in the library should be sorted on item type, or not.
        /// </summary>
        public bool SupportsTypeSorting { get; }

        /// <summary>
        /// Creates a new builder for instances of the <see cref="AdapterLibraryCapabilities"/> class.
        /// </summary>
        /// <returns>A new builder.</returns>
        public static Builder Create()
        {
            // Every builder starts with all three capabilities set to true.
            return new Builder();
        }

        /// <summary>
        /// Default capabilities of an adapter library.
        /// </summary>
        public static readonly AdapterLibraryCapabilities Default = Create();

        /// <summary>
        /// Builder class for instances of the <see cref="AdapterLibraryCapabilities"/> class.
        /// </summary>
        public sealed class Builder
        {
            /// <summary>
            /// These defaults mean a library that declares nothing claims all capabilities,
            /// including a Modified value on its items.
            /// </summary>
            private bool supportsMultipleTypes = true;
            private bool supportsModifiedAttribute = true;
            private bool supportsTypeSorting = true;

            /// <summary>
            /// Specifies whether the library returns more than one item type (such as tables and prompts). True by default.
            /// Note that type sorting only has an effect when this is true.
            /// </summary>
            /// <param name="value">true for support for multiple item types; otherwise false.</param>
            /// <returns>The builder.</returns>
            public Builder SupportsMultipleTypes(bool value)
            {
                this.supportsMultipleTypes = value;
                return this;
            }

            /// <summary>
            /// Specifies whether the items in the library have a <see cref="AdapterLibraryItem.Modified"/> property whose value is set. True by default.
            /// </summary>
            /// <param name="value">true for support for <see cref="AdapterLibraryItem.Modified"/>; otherwise false.</param>
            /// <returns>The builder.</returns>
            public Builder SupportsModifiedAttribute(bool value)
            {
                this.supportsModifiedAttribute = value;
                return this;
            }

            /// <summary>
            /// Specifies whether the items in the library should be sorted on item type. True by default.
            /// Note that this is only applicable when multiple item types are supported.
            /// </summary>
            /// <param name="value">true for sorting on item type; otherwise false.</param>
            /// <returns>The builder.</returns>
            public Builder SupportsTypeSorting(bool value)
            {
                this.supportsTypeSorting = value;
                return this;
            }

            /// <summary>
            /// Builds an immutable <see cref="AdapterLibraryCapabilities"/> instance.
            /// </summary>
            /// <returns>An <see cref="AdapterLibraryCapabilities"/> instance.</returns>
            public AdapterLibraryCapabilities Build()
            {
                return new AdapterLibraryCapabilities(this.supportsMultipleTypes, this.supportsModifiedAttribute, this.supportsTypeSorting);
            }

            /// <summary>
            /// Builds an immutable <see cref="AdapterLibraryCapabilities"/> instance.
            /// </summary>
            /// <param name="builder">The builder instance.</param>
            /// <returns>An <see cref="AdapterLibraryCapabilities"/> instance.</returns>
            public static implicit operator AdapterLibraryCapabilities(Builder builder)
            {
                // Lets a builder chain be returned directly where capabilities are expected. Each
                // conversion builds a new instance, and later builder changes do not affect
                // instances already built.
                return builder.Build();
            }
        }
    }
}
