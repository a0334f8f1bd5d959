using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Builder for creating immutable instances of <see cref="DataAdapterFactoryResources" /> objects.
    /// </summary>
    /// <remarks>
    /// This class is not thread-safe.
    /// </remarks>
    [DataAccessApi]
    public sealed class DataAdapterFactoryResourcesBuilder
    {
        /// <summary>
        /// Every field starts null and Build passes nulls through, so unset values mean "not
        /// supplied".
        /// </summary>
        private string description;
        private string detailedDescription;
        /// <summary>
        /// A null icon here later lets the factory fall back to its embedded icon resource.
        /// </summary>
        private string svgIcon16x16;
        private string svgIcon32x32;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterFactoryResourcesBuilder"/>> class.
        /// </summary>
        public DataAdapterFactoryResourcesBuilder()
        {
        }

        /// <summary>
        /// Sets the description in the builder.
        /// </summary>
        /// <param name="description">Textual description of the adapter to display as a tooltip.</param>
        /// <returns>Builder with set description.</returns>
        public DataAdapterFactoryResourcesBuilder Description(string description)
        {
            // Each setter replaces the previous value and returns this, so calls can be chained
            // and the last call wins.
            this.description = description;
            return this;
        }

        /// <summary>
        /// Set the detailed description in the builder.
        /// </summary>
        /// <param name="detailedDescription">A detailed description of the data adapter type with html content of the adapter
        /// to display in the specify data source dialog.</param>
        /// <returns>Builder with set detailed description.</returns>
        public DataAdapterFactoryResourcesBuilder DetailedDescription(string detailedDescription)
        {
            this.detailedDescription = detailedDescription;
            return this;
        }

        /// <summary>
        /// Set the SVG 16x16 icon in the builder.
        /// </summary>
        /// <param name="svgIcon16x16">Adapter 16x16 SVG icon.</param>
        /// <returns>Builder with set SVG 16x16 icon.</returns>
        public DataAdapterFactoryResourcesBuilder SvgIcon16x16(string svgIcon16x16)
        {
            this.svgIcon16x16 = svgIcon16x16;
            return this;
        }

        /// <summary>
        /// Set the SVG 32x32 icon in the builder.
        /// </summary>
        /// <param name="svgIcon32x32">Adapter 32x32 SVG icon.</param>
        /// <returns>Builder with set SVG 32x32 icon.</returns>
        public DataAdapterFactoryResourcesBuilder SvgIcon32x32(string svgIcon32x32)
        {
            this.svgIcon32x32 = svgIcon32x32;
            return this;
        }

        /// <summary>
        /// Builds an <see cref="DataAdapterFactoryResources" /> based on properties injected into this <see cref="DataAdapterFactoryResourcesBuilder" />.
        /// </summary>
        /// <returns>An instance of <see cref="DataAdapterFactoryResources" />.</returns>
        public DataAdapterFactoryResources Build()
        {
            // Always passes a new icons object, so built resources never have null SvgIcons.
            return new DataAdapterFactoryResources(this.description, this.detailedDescription, new DataAdapterSvgIcons(this.svgIcon16x16, this.svgIcon32x32));
        }
    }
}
