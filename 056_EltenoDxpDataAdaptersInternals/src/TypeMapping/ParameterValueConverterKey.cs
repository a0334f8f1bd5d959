namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;
    using System.ComponentModel;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// Key for a parameter value converter.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ParameterValueConverterKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValueConverterKey"/> class.
        /// </summary>
        /// <param name="schemaType">Schema type of the target type.</param>
        /// <param name="externalTypeName">External type name</param>
        public ParameterValueConverterKey(DataValueType schemaType, string externalTypeName)
        {
            SchemaType = schemaType;
            ExternalTypeName = externalTypeName;
        }

        /// <summary>
        /// Gets the schema type of the target type.
        /// </summary>
        public DataValueType SchemaType { get; }

        /// <summary>
        /// Gets the external type name (if any).
        /// </summary>
        public string ExternalTypeName { get; }

        /// <summary>
        /// Computes hash code for the converter key.
        /// </summary>
        /// <returns>Hash code of type.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 1465426491;
                hashCode = hashCode * -1521134295 + SchemaType.GetHashCode();
                // A null name is skipped in the hash; Equals still tells a null name from an empty
                // one.
                if (ExternalTypeName != null)
                {
                    // The hash must ignore case because Equals does; a case-sensitive hash would
                    // split equal keys across buckets.
                    hashCode = hashCode * -1521134295 + ExternalTypeName.GetHashCodeIgnoreCase();
                }

                return hashCode;
            }
        }

        /// <summary>
        /// Compares one parameter value converter key to another.
        /// </summary>
        /// <param name="obj">Other parameter value converter key.</param>
        /// <returns>True if these parameters are equal, false otherwise.</returns>
        public override bool Equals(object? obj)
        {
            var other = obj as ParameterValueConverterKey;

            return other != null && SchemaType == other.SchemaType &&
                string.Equals(ExternalTypeName, other.ExternalTypeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
