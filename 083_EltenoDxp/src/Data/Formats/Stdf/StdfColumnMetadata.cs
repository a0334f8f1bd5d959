namespace Elteno.Dxp.Data.Formats.Stdf
{
    using System.Collections.Generic;
    using Private;

    /// <summary>
    ///        Represents metadata associated with a column in an STDF file.
    ///        Metadata is defined as key-value pairs.
    ///    </summary>
    [ApiVersion("3.1.0")]
    public sealed class StdfColumnMetadata : StdfMetadataCollection
    {
        /// <summary>
        ///        Initializes a new instance of the <see cref="StdfColumnMetadata"/> class, with the values specified.
        ///    </summary>
        /// <param name="columnName">
        ///        The column column name to assign to this instance.
        ///    </param>
        /// <param name="dataType">
        ///        The data type to assign to this instance.
        ///    </param>
        [ApiVersion("3.1.0")]
        public StdfColumnMetadata(string columnName, StdfValueType dataType)
        {
            // Both setters validate, so this constructor throws for a null or blank name or a None
            // data type.
            Name = columnName;
            DataType = dataType;
        }

        /// <summary>
        ///        Initializes a new instance of the <see cref="StdfColumnMetadata"/> class without any values set.
        ///        Note, for this instance to be usable by the writer it must define a name and a data type.
        ///    </summary>
        [ApiVersion("3.1.0")]
        public StdfColumnMetadata()
        {
        }

        /// <summary>
        /// Receives the column name of the column.
        /// </summary>
        public string Name
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Throws ArgumentException when no Name property has been set, as on an instance
                // built with the parameterless constructor.
                return GetProperty<string>("Name");
            }

            private set
            {
                ValidateName(value);
                AddOrReplaceProperty(new StdfMetadataProperty("Name", StdfValueType.String, value));
            }
        }

        /// <summary>
        ///        Receives the value type of the column.
        ///    </summary>
        public StdfValueType DataType
        {
            [ApiVersion("3.1.0")]
            get
            {
                // The type is stored as its type name string and parsed back on each read. Throws
                // when DataType was never set.
                return StdfValueType.GetValueType(GetProperty<string>("DataType"));
            }

            private set
            {
                ValidateDataType(value);
                // Removing first and then adding replaces any earlier value. The remove does
                // nothing when the property is absent.
                RemoveProperty("DataType");
                AddProperty(new StdfMetadataProperty("DataType", StdfValueType.String, value.TypeName));
            }
        }

        /// <summary>
        /// Returns a list of all of the properties which have been assigned to the column, which does not include any
        /// internal properties such as column name or column data type. Usually this member will be useful when
        /// writing code that generalizes over arbitrary column properties; such as in a tool that reads an STDF file and writes
        /// a different format.
        /// </summary>
        public IList<StdfMetadataProperty> AssignedProperties
        {
            [ApiVersion("3.1.0")]
            get
            {
                List<StdfMetadataProperty> properties = new List<StdfMetadataProperty>();
                foreach (StdfMetadataProperty property in this)
                {
                    // Leaves out the two reserved names. The match is case-sensitive, so "name" or
                    // "datatype" are still returned.
                    if (property.Name != "Name" && property.Name != "DataType")
                    {
                        properties.Add(property);
                    }
                }

                return properties;
            }
        }

        /// <summary>
        /// Returns a mutable copy of this instance.
        /// </summary>
        /// <returns>Returns a mutable copy of this instance.</returns>
        [ApiVersion("3.1.0")]
        public StdfColumnMetadata MutableCopy()
        {
            var result = new StdfColumnMetadata();
            // Copies every property, including Name and DataType, in their original order. The
            // copy is always mutable, even when this instance is not.
            result.AddMetadataCollection(this);
            return result;
        }

        /// <summary>
        /// Returns an immutable copy of this instance.
        /// </summary>
        /// <returns>Returns this instance if this instance is already immutable, otherwise returns an immutable copy of this instance.</returns>
        [ApiVersion("3.1.0")]
        public StdfColumnMetadata ImmutableCopy()
        {
            // An immutable instance is returned as is, not copied, so callers may share it.
            if (IsImmutable)
            {
                return this;
            }
            else
            {
                var result = MutableCopy();
                // Validates before freezing, so every immutable column made here has a usable name
                // and data type.
                result.ValidateComplete();
                result.SetImmutable();
                return result;
            }
        }

        /// <summary>
        /// Validates that this instance is valid for use in building a table.
        /// </summary>
        [ApiVersion("3.1.0")]
        public void ValidateComplete()
        {
            // Immutable instances are skipped because they were validated when frozen. Reading
            // Name or DataType throws when either was never set.
            if (!IsImmutable)
            {
                ValidateName(Name);
                ValidateDataType(DataType);
            }
        }

        private static void ValidateName(string name)
        {
            if (name == null)
            {
                throw Robustness.ArgumentException("The column name must be non-null.");
            }

            // A name of only whitespace is rejected as well as an empty one.
            if (string.IsNullOrEmpty(name.Trim()))
            {
                throw Robustness.ArgumentException("The column name must contain at least one printing character.");
            }
        }

        private static void ValidateDataType(StdfValueType valueType)
        {
            // The type must be set to something other then StdfValueTypeId.UnknownType.
            if (valueType.TypeId == StdfValueTypeId.UnknownType)
            {
                throw Robustness.ArgumentException("'{0}' is not a valid data type.", valueType.TypeId.ToString("G"));
            }
        }
    }
}
