namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// A type that stands for a function (i.e. <code>(a, b) -&gt; c</code>).
    /// </summary>
    [DataAccessApi]
    public sealed class FunctionType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionType"/> class.
        /// </summary>
        /// <param name="parameterTypes">The types of the function parameters.</param>
        /// <param name="returnType">The return type of the function.</param>
        public FunctionType(IList<ExternalTypeInfo> parameterTypes, ExternalTypeInfo returnType)
        {
            this.ParameterTypes = parameterTypes;
            this.ReturnType = returnType;
        }

        /// <summary>
        /// Gets the types of the function parameters.
        /// </summary>
        public IList<ExternalTypeInfo> ParameterTypes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the return type.
        /// </summary>
        public ExternalTypeInfo ReturnType
        {
            get;
            private set;
        }

        /// <summary>
        /// Compares this function type with another function type. Two types are the same iff the return types are the same and they have the same number of arguments, each of which have the same type.
        /// </summary>
        /// <param name="right">The right side of the comparison.</param>
        /// <returns>Returns true if the types are the same, otherwise false.</returns>
        public bool IsSameTypeAs(FunctionType right)
        {
            // Also covers right being null only when this is null; a null right otherwise throws
            // on member access.
            if (object.ReferenceEquals(this, right))
            {
                return true;
            }

            // Null return types are equal only to each other, so an unsolved return type never
            // matches a solved one.
            if (this.ReturnType == null)
            {
                if (right.ReturnType != null)
                {
                    return false;
                }
            }
            else
            {
                if (right.ReturnType == null)
                {
                    return false;
                }
                else if (this.ReturnType.StructuralCompareTo(right.ReturnType) != 0)
                {
                    return false;
                }
            }

            // The count check precedes the element loop, which would otherwise stop silently at
            // the shorter list and report equal.
            if (this.ParameterTypes.Count != right.ParameterTypes.Count)
            {
                return false;
            }

            using (IEnumerator<ExternalTypeInfo> left = this.ParameterTypes.GetEnumerator())
            using (IEnumerator<ExternalTypeInfo> rightEnumerator = right.ParameterTypes.GetEnumerator())
            {
                while (left.MoveNext() && rightEnumerator.MoveNext())
                {
                    if (left.Current.StructuralCompareTo(rightEnumerator.Current) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares whether another function has the same argument types.
        /// </summary>
        /// <param name="right">The right side of the comparison.</param>
        /// <returns>A value indicating whether the types are the same.</returns>
        public bool HasSameArgumentTypesAs(FunctionType right)
        {
            // Unlike IsSameTypeAs, return types are ignored here; equal counts are required before
            // the pairwise comparison.
            if (this.ParameterTypes.Count != right.ParameterTypes.Count)
            {
                return false;
            }

            using (IEnumerator<ExternalTypeInfo> left = this.ParameterTypes.GetEnumerator())
            using (IEnumerator<ExternalTypeInfo> rightEnumerator = right.ParameterTypes.GetEnumerator())
            {
                while (left.MoveNext() && rightEnumerator.MoveNext())
                {
                    // A null argument type (an unsolved argument) matches no parameter type.
                    if (rightEnumerator.Current == null || left.Current.StructuralCompareTo(rightEnumerator.Current) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
