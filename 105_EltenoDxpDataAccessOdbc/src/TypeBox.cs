using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Odbc
{
    /// <summary>
    /// Wrapper class for simple type used to prevent implicit conversions and allows for overriding equals.
    /// </summary>
    /// <typeparam name="TType">Type to box/wrap.</typeparam>
    internal abstract class TypeBox<TType> : IEquatable<TypeBox<TType>>, IEquatable<TType>
    {
        private readonly TType value;

        protected TypeBox(TType value)
        {
            this.value = value;
        }

        /// <summary>
        /// Converts <paramref name="boxedValue"/> to a value of type <typeparamref name="TType"/>.
        /// </summary>
        /// <param name="boxedValue">Boxed value.</param>
        public static implicit operator TType(TypeBox<TType> boxedValue)
        {
            // A null box converts to default(TType), for example 0 for int, and does not throw.
            if (boxedValue == null)
            {
                return default(TType);
            }

            return boxedValue.value;
        }

        /// <summary>
        /// Checks if <paramref name="left"/> is equal to <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Boxed value.</param>
        /// <param name="right">Boxed value.</param>
        /// <returns>True if <paramref name="left"/> is equal to <paramref name="right"/>.</returns>
        public static bool operator ==(TypeBox<TType> left, TypeBox<TType> right)
        {
            // object.Equals handles the null cases and then calls the virtual Equals, so two null
            // boxes compare equal.
            return Equals(left, right);
        }

        /// <summary>
        /// Checks if <paramref name="left"/> is not equal to <paramref name="right"/>.
        /// </summary>
        /// <param name="left">Boxed value.</param>
        /// <param name="right">Boxed value.</param>
        /// <returns>True if <paramref name="left"/> is not equal to <paramref name="right"/>.</returns>
        public static bool operator !=(TypeBox<TType> left, TypeBox<TType> right)
        {
            return !Equals(left, right);
        }

        public bool Equals(TypeBox<TType> other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // The exact runtime type is checked before reference equality, so mixed subclasses
            // compare unequal.
            if (other.GetType() != GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return EqualityComparer<TType>.Default.Equals(this.value, other.value);
        }

        public bool Equals(TType other)
        {
            // This overload compares only the value and ignores the box's runtime type.
            return EqualityComparer<TType>.Default.Equals(this.value, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return this.Equals(obj as TypeBox<TType>);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TType>.Default.GetHashCode(this.value);
        }
    }
}
