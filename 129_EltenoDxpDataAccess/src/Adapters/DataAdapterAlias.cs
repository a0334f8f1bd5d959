using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// An alternative name and or display information for a data adapter.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterAlias
    {
        internal DataAdapterAlias(DataAdapterAliasName name, string displayName, string description, string svgIcon)
        {
            // Name and display name are required. Description and icon may be null.
            Robustness.ValidateArgumentNotNull(nameof(name), name);
            Robustness.ValidateArgumentNotNull(nameof(displayName), displayName);

            Name = name;
            DisplayName = displayName;
            Description = description;
            SvgIcon = svgIcon;
        }

        /// <summary>
        /// Unlike the other constructor, this one does not validate its inputs. Whatever the bundle
        /// holds for each key is taken as it is.
        /// </summary>
        internal DataAdapterAlias(JsonBundle bundle)
        {
            Name = new DataAdapterAliasName(bundle.GetString(nameof(Name)));
            DisplayName = bundle.GetString(nameof(DisplayName));
            Description = bundle.GetString(nameof(Description));
            SvgIcon = bundle.GetString(nameof(SvgIcon));
        }

        /// <summary>
        /// The alias name used when parsing the adapter in a library alert report.
        /// </summary>
        public DataAdapterAliasName Name { get; }

        /// <summary>
        /// An actual display name for the data adapter.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// A description text for the alias.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// A svg icon that can be used to represent the data adapter.
        /// </summary>
        public string SvgIcon { get; }

        /// <summary>
        /// The keys are the property names, matching what the bundle constructor reads, so renaming
        /// a property changes the serialized format in both places.
        /// </summary>
        internal JsonBundle ToJsonBundle()
        {
            return new JsonBundle
            {
                [nameof(Name)] = Name.Name,
                [nameof(DisplayName)] = DisplayName,
                [nameof(Description)] = Description,
                [nameof(SvgIcon)] = SvgIcon
            };
        }
    }
}
