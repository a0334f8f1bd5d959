/*
 * Marks a single argument that accepts any value type, for use by argument-type visitors and in
 * equality checks.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents an argument of any type.
    /// </summary>
    internal sealed class AnyArgumentType : SingleArgumentType
    {
        internal override void Accept(IArgumentTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // All instances are equal by type, so the constant hash of 0 stays consistent with
            // Equals.
            return obj is AnyArgumentType;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return 0;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "Any";
        }
    }
}
