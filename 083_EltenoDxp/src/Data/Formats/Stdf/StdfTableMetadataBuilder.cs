namespace Elteno.Dxp.Data.Formats.Stdf
{
    using System;
    using System.Collections.Generic;
    using Private;

    /// <summary>
    /// Provides for the creation of immutable <see cref="StdfTableMetadata"/> instances.
    /// Instances are build once and cannot be modified once <see cref="Build"/> has been called.
    /// To make a new instance, see <see cref="Build"/>.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class StdfTableMetadataBuilder : StdfMetadataCollection
    {
        private readonly List<StdfColumnMetadata> columns = new List<StdfColumnMetadata>();

        /// <summary>
        /// Initializes a new instance of the <see cref="StdfTableMetadataBuilder"/> class.
        /// </summary>
        [ApiVersion("3.1.0")]
        public StdfTableMetadataBuilder()
        {
        }

        /// <summary>
        /// Creates a new mutable builder from the given <see cref="StdfTableMetadata"/> collection.
        /// </summary>
        /// <param name="other">The instance to create a builder from.</param>
        [ApiVersion("3.1.0")]
        public StdfTableMetadataBuilder(StdfTableMetadata other)
        {
            // Columns are added by reference, not copied. Immutable columns from the table stay
            // immutable in the builder's list.
            foreach (StdfColumnMetadata column in other.Columns)
            {
                AddColumn(column);
            }

            // Copies the table-level properties into this new, still-mutable builder.
            AddMetadataCollection(other);
        }

        /// <summary>
        /// Gets the column metadata assigned to this metadata.
        /// </summary>
        public IList<StdfColumnMetadata> Columns
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Returns the live list, so callers can add or remove columns without going
                // through AddColumn and its null check.
                return columns;
            }
        }

        /// <summary>
        /// Adds column meta-data.
        /// </summary>
        /// <param name="columnMetadata">The column to add.</param>
        [ApiVersion("3.1.0")]
        public void AddColumn(StdfColumnMetadata columnMetadata)
        {
            Robustness.ValidateNotNull("columnMetadata", columnMetadata);

            // Columns are not checked here. Validation is deferred to Build.
            columns.Add(columnMetadata);
        }

        /// <summary>
        /// Validates this instance and, if valid, returns an immutable table metadata object.
        /// </summary>
        /// <returns>If valid returns a new immutable column metadata object; otherwise throws an exception.</returns>
        [ApiVersion("3.1.0")]
        public StdfTableMetadata Build()
        {
            foreach (StdfColumnMetadata column in columns)
            {
                // Any column without a name or data type makes Build throw before anything is
                // created.
                column.ValidateComplete();
            }

            // Validate that that there is at most one type per property name.
            // required to disallow "Flag:Bool=true;" "Flag:String=1234;" as a valid combination of column properties.
            var expectedValueType = new Dictionary<string, StdfValueType>();
            foreach (StdfColumnMetadata column in columns)
            {
                foreach (StdfMetadataProperty property in column.AssignedProperties)
                {
                    // Names are trimmed and upper-cased here, so "flag" and "Flag" must share one
                    // type. Collections themselves key names case-sensitively.
                    string normalizedPropertyName = property.Name.Trim().ToUpperInvariant();

                    if (expectedValueType.ContainsKey(normalizedPropertyName) && property.ValueType != expectedValueType[normalizedPropertyName])
                    {
                        throw Robustness.ArgumentException("Inconsistent value types for column property '{0}'", property.Name);
                    }

                    // The last type seen is recorded. Any mismatch has already thrown above.
                    expectedValueType[normalizedPropertyName] = property.ValueType;
                }
            }

            // The builder passes itself as the table metadata. The builder stays mutable and can
            // be built again.
            return new StdfTableMetadata(columns, this);
        }
    }
}
