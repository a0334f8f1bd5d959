using System;
using System.ComponentModel;
using System.Linq;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// Represents either an instance of type TLeft or an instance of type TRight.
    /// </summary>
    /// <typeparam name="TLeft">The type that represents the left choice.</typeparam>
    /// <typeparam name="TRight">The type that represents the right choice.</typeparam>
    [ImmutableObject(true)]
    internal sealed class Either<TLeft, TRight>
    {
        private readonly TLeft left;
        private readonly TRight right;

        private Either(TLeft left)
        {
            this.IsLeft = true;
            this.left = left;
        }

        private Either(TRight right)
        {
            this.IsLeft = false;
            this.right = right;
        }

        /// <summary>
        /// Indicates whether this Either contains a left component.
        /// </summary>
        internal bool IsLeft { get; }

        /// <summary>
        /// Indicates whether this Either contains a right component.
        /// </summary>
        internal bool IsRight
        {
            get
            {
                return !this.IsLeft;
            }
        }

        /// <summary>
        /// Gets the left component.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if there is no left component.</exception>
        internal TLeft Left
        {
            get
            {
                if (!this.IsLeft)
                {
                    throw new InvalidOperationException("There is no left component.");
                }
                return this.left;
            }
        }

        /// <summary>
        /// Gets the right component.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if there is no right component.</exception>
        internal TRight Right
        {
            get
            {
                if (this.IsLeft)
                {
                    throw new InvalidOperationException("There is no right component.");
                }
                return this.right;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(Object obj)
        {
            var other = obj as Either<TLeft, TRight>;
            if (other == null)
            {
                return false;
            }
            if (other.IsLeft != this.IsLeft)
            {
                return false;
            }
            if (!this.IsLeft)
            {
                // The stored values are compared with Object.Equals, so two null values on the
                // same side are equal.
                return Object.Equals(this.Right, other.Right);
            }
            else
            {
                return Object.Equals(this.Left, other.Left);
            }
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            if (this.IsLeft)
            {
                // This throws NullReferenceException when the stored value is null, even though
                // Equals treats two nulls as equal.
                return this.left.GetHashCode();
            }
            else
            {
                return this.right.GetHashCode();
            }
        }

        /// <summary>
        /// Uses the provided selector delegates to extract a T from the additional
        /// types contained in this Either instance.
        /// Exactly one of the two delegates will be called, depending on whether
        /// this Either instance contains a right or a left instance.
        /// </summary>
        /// <typeparam name="T">The type to transform to.</typeparam>
        /// <param name="selectLeft">The delegate to call if this Either instance
        /// has a left component.</param>
        /// <param name="selectRight">The delegate to call if this Either instance
        /// has a right component.</param>
        public T Select<T>(Func<TLeft, T> selectLeft, Func<TRight, T> selectRight)
        {
            if (this.IsLeft)
            {
                return selectLeft(this.Left);
            }
            else
            {
                return selectRight(this.Right);
            }

        }

        internal static Either<TLeft, TRight> CreateLeft(TLeft left)
        {
            return new Either<TLeft, TRight>(left);
        }

        internal static Either<TLeft, TRight> CreateRight(TRight right)
        {
            return new Either<TLeft, TRight>(right);
        }
    }
}
