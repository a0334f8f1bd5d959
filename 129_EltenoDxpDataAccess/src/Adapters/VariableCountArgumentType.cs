using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a variable-count set of argument types.
    /// </summary>
    internal sealed class VariableCountArgumentType : ArgumentType
    {
        public VariableCountArgumentType(IEnumerable<SingleArgumentType> nestedArguments)
        {
            Robustness.ValidateArgumentNotNull(nameof(nestedArguments), nestedArguments);
            // Copied into a list so that equality and hashing work on a fixed order. Creating one
            // with no argument types fails validation.
            this.NestedArguments = nestedArguments.ToList();
            Robustness.Validate(this.NestedArguments.Any(), "Must be at least one argument type.");
        }

        public IReadOnlyList<SingleArgumentType> NestedArguments { get; }

        internal override void Accept(IArgumentTypeVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether this instance equals a specified object.
        /// </summary>
        /// <param name="obj">The object to compare with this instance or <see langword="null"/>.</param>
        /// <returns><see langword="true"/> if the argument equals this instance; otherwise, <see langword="false"/>.</returns>
        /// <threadsafety static="true" instance="false"/>
        public override bool  Equals(object obj)
        {
            var other = obj as VariableCountArgumentType;
            if (other == null)
            {
                return false;
            }

            // The comparison is order-sensitive: the same types in a different order are not
            // equal.
            if (this.NestedArguments.Count != other.NestedArguments.Count)
            {
                return false;
            }

            for (int i = 0; i < this.NestedArguments.Count; i++)
            {
                if (!this.NestedArguments[i].Equals(other.NestedArguments[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        /// <threadsafety static="true" instance="false"/>
        public override int GetHashCode()
        {
            // The hash is order-dependent, matching Equals. For hashes h1 and h2 it is (37 * 29 +
            // h1) * 29 + h2. Overflow wraps silently unless the build checks arithmetic.
            int h = 37;
            foreach (var x in this.NestedArguments)
            {
                h = h * 29 + x.GetHashCode();
            }

            return h;
        }

        /// <summary>
        /// Returns a string that represents the current instance.
        /// </summary>
        /// <returns>A string that represents the current instance.</returns>
        /// <threadsafety static="true" instance="false"/>
        public override string ToString()
        {
            // Produce the result string as a one-liner
            var str = new StringBuilder();

            // Parentheses are added only for more than one type, so one type shows as "X*" and two
            // show as "(X, Y)*".
            if (this.NestedArguments.Count > 1)
            {
                str.Append('(');
            }

            str.Append(string.Join(", ", this.NestedArguments));

            if (this.NestedArguments.Count > 1)
            {
                str.Append(')');
            }

            str.Append('*');
            return str.ToString();
        }
    }
}
