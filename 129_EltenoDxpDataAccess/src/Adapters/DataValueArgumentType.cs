/*
 * Describes an argument that holds a single value type, which is checked for null on construction;
 * equality, hashing and text all come from that value type alone, and visitors dispatch on it.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents an argument of one value type.
    /// </summary>
    internal sealed class DataValueArgumentType : SingleArgumentType
    {
        public DataValueArgumentType(DataValueType valueType)
        {
            Robustness.ValidateArgumentNotNull("valueType", valueType);
            this.ValueType = valueType;
        }

        /// <summary>
        /// Gets the value type of the argument.
        /// </summary>
        public DataValueType ValueType { get; }

        internal override void Accept(IArgumentTypeVisitor visitor)
        {
            // Passes this instance to the visitor's Visit overload for this argument type.
            visitor.Visit(this);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Two instances are equal when their value types are equal, which keeps this
            // consistent with GetHashCode below.
            return obj is DataValueArgumentType other && Equals(this.ValueType, other.ValueType);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.ValueType.GetHashCode();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.ValueType.ToString();
        }
    }
}
