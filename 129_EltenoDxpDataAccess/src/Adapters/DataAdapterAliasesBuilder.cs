using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A builder-pattern class to create instances of <see cref="DataAdapterAliases"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterAliasesBuilder
    {
        /// <summary>
        /// Keeps the aliases in insertion order. Duplicate names are not rejected here.
        /// </summary>
        readonly List<AliasBuilder> builders = new List<AliasBuilder>();

        /// <summary>
        /// Adds an alias to the collection to be built.
        /// </summary>
        /// <param name="name">A unique name to identify the alias.</param>
        /// <param name="displayName">A display name that will be used for the alias in the user interface.</param>
        /// <returns>A builder instance for chaining further calls.</returns>
        public AliasBuilder Add(string name, string displayName)
        {
            // Null is rejected inside the DataAdapterAliasName constructor before the overload's
            // own checks run.
            return Add(new DataAdapterAliasName(name), displayName);
        }

        internal AliasBuilder Add(DataAdapterAliasName name, string displayName)
        {
            Robustness.ValidateArgumentNotNull("name", name);
            Robustness.ValidateArgumentNotNull("displayName", displayName);

            // The alias builder keeps a reference to this owner, so chained Add and Build calls go
            // to the same list.
            var aliasBuilder = new AliasBuilder(this, name, displayName);
            builders.Add(aliasBuilder);
            return aliasBuilder;
        }

        /// <summary>
        /// Creates an immutable collection of aliases.
        /// </summary>
        /// <returns>An instance of <see cref=" DataAdapterAliases"/> containing all aliases that were added when building.</returns>
        public DataAdapterAliases Build() =>  new DataAdapterAliases(builders.Select(c => c.ToAlias()));
        /// <summary>
        /// A builder-pattern class to create instances of <see cref="DataAdapterAlias"/>.
        /// </summary>
        public sealed class AliasBuilder
        {
            readonly DataAdapterAliasesBuilder owner;
            readonly DataAdapterAliasName name;
            readonly string displayName;
            string description;
            string svgIcon;
            /// <summary>
            /// Description and svgIcon start as null and stay null unless set, so both are optional
            /// in the built alias.
            /// </summary>
            internal AliasBuilder(DataAdapterAliasesBuilder owner, DataAdapterAliasName name, string displayName)
            {
                this.owner = owner;
                this.name = name;
                this.displayName = displayName;
            }

            /// <summary>
            /// An optional description for the alias.
            /// </summary>
            /// <param name="description">A free text description of the instance of <see cref="DataAdapterAlias"/> being created.</param>
            /// <returns>A builder instance for chaining.</returns>
            public AliasBuilder Description(string description)
            {
                // Calling this again overwrites the earlier value, and null clears it.
                this.description = description;
                return this;
            }

            /// <summary>
            /// The SVG icon that represents the alias.
            /// </summary>
            /// <param name="svgIcon">A string defining the SVG icon. The width and height of the icon must be 16px or the icon may be scaled.</param>
            /// <returns>A builder instance to chain further calls.</returns>
            public AliasBuilder SvgIcon(string svgIcon)
            {
                // The icon string is stored as given, with no checks on its content or size.
                this.svgIcon = svgIcon;
                return this;
            }

            /// <summary>
            /// Adds a new alias and returns a chainable builder to specify it's <see cref="DataAdapterAlias.Description"/> and <see cref="DataAdapterAlias.SvgIcon"/>.
            /// </summary>
            /// <param name="name">A unique name to identify the alias.</param>
            /// <param name="displayName">A display name that will be used for the alias in the user interface.</param>
            /// <returns>A builder instance for chaining further calls.</returns>
            public AliasBuilder Add(string name, string displayName)
            {
                return Add(new DataAdapterAliasName(name), displayName);
            }
            
            internal AliasBuilder Add(DataAdapterAliasName name, string displayName)
            {
                 // Adds a sibling alias to the owning collection rather than a child of this
                 // alias, which allows a flat chain of Add calls.
                 return owner.Add(name, displayName);
            }

            /// <summary>
            /// Creates an immutable collection of aliases.
            /// </summary>
            /// <returns>An instance of <see cref=" DataAdapterAliases"/> containing all aliases that were added when building.</returns>
            public DataAdapterAliases Build() => owner.Build();

            /// <summary>
            /// Reads the fields at Build time, so setters called after Add but before Build are
            /// included.
            /// </summary>
            internal DataAdapterAlias ToAlias()
            {
                return new DataAdapterAlias(name, displayName, description, svgIcon);
            }
        }
    }
}
