namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;
    using System.ComponentModel;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// Key for a row value converter: the value read from the back end (its runtime type) and the
    /// schema type it is written as.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ValueConverterKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConverterKey"/> class.
        /// </summary>
        /// <param name="schemaType">Schema type of the target type.</param>
        /// <param name="runtimeType">Runtime type of the value read.</param>
        /// <param name="externalTypeName">External type name, or null for any.</param>
        public ValueConverterKey(DataValueType schemaType, Type runtimeType, string externalTypeName = null)
        {
            SchemaType = schemaType;
            RuntimeType = runtimeType;
            ExternalTypeName = externalTypeName;
        }

        /// <summary>
        /// Gets the schema type of the target type.
        /// </summary>
        public DataValueType SchemaType { get; }

        /// <summary>
        /// Gets the runtime type of the value read.
        /// </summary>
        public Type RuntimeType { get; }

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
                hashCode = hashCode * -1521134295 + (RuntimeType?.GetHashCode() ?? 0);
                if (ExternalTypeName != null)
                {
                    hashCode = hashCode * -1521134295 + ExternalTypeName.GetHashCodeIgnoreCase();
                }

                return hashCode;
            }
        }

        /// <summary>
        /// Compares one value converter key to another.
        /// </summary>
        /// <param name="obj">Other value converter key.</param>
        /// <returns>True if the keys are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as ValueConverterKey;

            return other != null && SchemaType == other.SchemaType && RuntimeType == other.RuntimeType &&
                string.Equals(ExternalTypeName, other.ExternalTypeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
