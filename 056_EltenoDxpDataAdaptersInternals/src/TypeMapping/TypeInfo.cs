namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;
    using System.Globalization;
    using Elteno.Dxp.Data.Access;

    /// <summary>
    /// Immutable class encapsulating arbitrary subset of schema type information.
    /// </summary>
    internal sealed class TypeInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeInfo"/> class.
        /// </summary>
        /// <param name="externalName">The external type.</param>
        /// <param name="precision">The external precision.</param>
        /// <param name="scale">The external scale.</param>
        /// <param name="providerType">The underlying provider type.</param>
        /// <param name="context">Context in which the type info was collected.</param>
        public TypeInfo(string externalName, int precision = -1, int scale = -1, int? providerType = null, SchemaContext context = SchemaContext.Unspecified)
        {
            ExternalName = externalName;
            Precision = precision;
            Scale = scale;
            ProviderType = providerType;
            SchemaContext = context;
        }

        /// <summary>
        /// Gets the external type name.
        /// </summary>
        public string ExternalName { get; }

        /// <summary>
        /// Gets the precision of the external type.
        /// </summary>
        public int Precision { get; }

        /// <summary>
        /// Gets the scale of the external type.
        /// </summary>
        public int Scale { get; }

        /// <summary>
        /// Gets the underlying provider type.
        /// </summary>
        public int? ProviderType { get; }

        /// <summary>
        /// Gets additional invariant schema related to type mapping.
        /// </summary>
        public SchemaContext SchemaContext { get; }

        /// <summary>
        /// Adds attributes for type information.
        /// </summary>
        /// <param name="column">Column get type information attributes.</param>
        public void AddAttributes(MutableDataColumnSchema column)
        {
            // A null or empty external name writes no attribute.
            if (!String.IsNullOrEmpty(ExternalName))
            {
                column.Attributes["ExternalDataType"] = ExternalName;
            }

            // Negative precision or scale means not known and writes no attribute; zero is
            // written.
            if (Precision >= 0)
            {
                // Invariant culture keeps the attribute text independent of the machine's locale.
                column.Attributes["ExternalPrecision"] = Precision.ToString(CultureInfo.InvariantCulture);
            }

            if (Scale >= 0)
            {
                column.Attributes["ExternalScale"] = Scale.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns a new typeinfo with the external type name <paramref name="externalName"/>.
        /// </summary>
        /// <param name="externalName">External type name.</param>
        /// <returns>A new typeinfo object.</returns>
        public TypeInfo WithExternalName(string externalName)
        {
            return new TypeInfo(externalName, Precision, Scale, ProviderType, SchemaContext);
        }

        /// <summary>
        /// Returns a new typeinfo with the additional schema context <paramref name="context"/> info.
        /// </summary>
        /// <param name="context">Additional schema context.</param>
        /// <returns>A new typeinfo object.</returns>
        public TypeInfo WithAdditionalContext(SchemaContext context)
        {
            // Combines the flags with bitwise OR rather than replacing them, so earlier context is
            // kept.
            return new TypeInfo(ExternalName, Precision, Scale, ProviderType, SchemaContext | context);
        }
    }
}
