namespace Elteno.Dxp.Data.Formats.Stdf
{
    using System;
    using System.Collections.Generic;
    using Private;

    /// <summary>
    /// Represents table metadata, which allows you to store column metadata objects as well as general metadata.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class StdfTableMetadata : StdfMetadataCollection
    {
        private readonly IList<StdfColumnMetadata> columns;

        internal StdfTableMetadata(IList<StdfColumnMetadata> columns, StdfMetadataCollection metadata)
        {
            // Mutable columns are validated and frozen as copies, so later edits to the builder's
            // columns do not reach this table. Columns that are already immutable are shared.
            var immutableColumns = new List<StdfColumnMetadata>();
            foreach (StdfColumnMetadata column in columns)
            {
                immutableColumns.Add(column.ImmutableCopy());
            }

            // The list is wrapped read-only, so callers cannot add or remove columns.
            this.columns = immutableColumns.AsReadOnly();
            // Table-level properties must be copied before SetImmutable, because AddProperty
            // throws once the instance is read-only.
            AddMetadataCollection(metadata);
            SetImmutable();
        }

        /// <summary>
        /// Gets the column metadata associated with this table metadata.
        /// </summary>
        public IList<StdfColumnMetadata> Columns
        {
            [ApiVersion("3.1.0")]
            get
            {
                return columns;
            }
        }

        /// <summary>
        /// Reads table metadata in the binary form that <see cref="Write"/> writes.
        /// </summary>
        public static StdfTableMetadata Read(System.IO.BinaryReader reader)
        {
            return Elteno.Dxp.Data.Formats.Sbdf.SbdfValueCodec.ReadTableMetadata(reader);
        }

        /// <summary>
        /// Writes this table metadata in binary form, as the binary table streams hold it after their header.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            Elteno.Dxp.Data.Formats.Sbdf.SbdfValueCodec.WriteTableMetadata(writer, this);
        }

        internal bool IsVersionOneCompatible
        {
            get
            {
                foreach (StdfColumnMetadata column in Columns)
                {
                    // One column whose type is not supported in version one makes the whole table
                    // incompatible. A table with no columns is compatible.
                    if (!column.DataType.IsSupportedInStdfVersionOne)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns a column metadata union, which contains all <see cref="StdfValueType"/> assignments from every
        /// column metadata.
        /// </summary>
        /// <returns>A column metadata union, which contains all <see cref="StdfValueType"/> assignments from every
        /// column metadata</returns>
        [ApiVersion("3.1.0")]
        public StdfColumnMetadata GetAllColumnProperties()
        {
            var result = new StdfColumnMetadata();
            foreach (StdfColumnMetadata columns in Columns)
            {
                foreach (StdfMetadataProperty property in columns.AssignedProperties)
                {
                    // The first column that has a property decides its type. Later columns with
                    // the same name are ignored, and all values are dropped.
                    if (!result.TryGetProperty(property.Name, out _))
                    {
                        // Just add the name, type
                        StdfMetadataProperty putativeReplacement = new StdfMetadataProperty(property.Name, property.ValueType, null);
                        result.AddProperty(putativeReplacement);
                    }
                }
            }

            // Name and DataType are added last. AssignedProperties never returns them, so these
            // adds cannot clash.
            result.AddProperty(new StdfMetadataProperty("Name", StdfValueType.String, null));
            result.AddProperty(new StdfMetadataProperty("DataType", StdfValueType.String, null));
            return result;
        }
    }
}
