using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Holds resources associated with <see cref="DataAdapterFactory"/>.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataAdapterFactoryResources
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterFactoryResources"/> class.
        /// </summary>
        /// <param name="description">Textual description of the adapter to display as a tooltip.</param>
        /// <param name="detailedDescription">A detailed description of the adapter with html content of the adapter
        /// to display in the Specify data source dialog with the adapter selected.</param>
        /// <param name="svgIcons">Adapter SVG icons</param>
        /// <remarks>The constructor is used by deserialization code to create an instance with serialized data.</remarks>
        [DoNotUseOutsideAssembly]
        internal DataAdapterFactoryResources(string description, string detailedDescription, DataAdapterSvgIcons svgIcons)
        {
            // Description texts may be null; only the icons object is guaranteed non-null.
            Description = description;
            DetailedDescription = detailedDescription;
            // Null icons become an empty icons object so callers can read SvgIcons.Icon16x16
            // without a null check.
            SvgIcons = svgIcons ?? new DataAdapterSvgIcons();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DataAdapterFactoryResources"/> class.
        /// </summary>
        internal DataAdapterFactoryResources(JsonBundle bundle)
        {
            // Keys must match those written by ToJsonBundle; a renamed key loads as a missing
            // value.
            Description = bundle.GetString("Description");
            DetailedDescription = bundle.GetString("DetailedDescription");
            SvgIcons = new DataAdapterSvgIcons(bundle.GetString("SvgIcon16x16"), bundle.GetString("SvgIcon32x32"));
        }

        /// <summary>
        /// The description of the adapter, to be displayed as tooltip.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// A detailed description of the adapter, to be displayed in the UI and supports html content.
        /// </summary>
        public string DetailedDescription { get; }

        /// <summary>
        /// Gets the adapter SVG icons.
        /// </summary>
        public DataAdapterSvgIcons SvgIcons { get; }

        /// <summary>
        /// Converts this instance to a <see cref="JsonBundle"/>.
        /// </summary>
        /// <returns>A new <see cref="JsonBundle"/> instance.</returns>
        internal JsonBundle ToJsonBundle()
        {
            // Key names are the read keys of the bundle constructor; both sides must change
            // together.
            return new JsonBundle
            {
                ["Description"] = Description,
                ["DetailedDescription"] = DetailedDescription,
                ["SvgIcon16x16"] = SvgIcons.Icon16x16,
                ["SvgIcon32x32"] = SvgIcons.Icon32x32,
            };
        }
    }
}
