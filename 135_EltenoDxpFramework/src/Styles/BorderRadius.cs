using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Styles
{
    /// <summary>
    /// Radius of a rounded corner.
    /// </summary>
    [Serializable]
	[ApiVersion("7.5.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(majorVersion: 15, minorVersion: 0)]
	public struct BorderRadius : IEquatable<BorderRadius>
    {
        /// <summary>
        /// default(BorderRadius) has both parts 0 and equals Zero.
        /// </summary>
        private readonly int x;
        private readonly int y;

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderRadius"></see> class.
        /// </summary>
        /// <param name="radius">The radius, in pixels.</param>
		[ApiVersion("7.5.0")]
		public BorderRadius(int radius)
            : this(radius, radius)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderRadius"></see> class.
        /// </summary>
        /// <param name="x">The horizontal radius, in pixels.</param>
        /// <param name="y">The vertical radius, in pixels.</param>
		[ApiVersion ("7.5.0")]
        public BorderRadius(int x, int y)
        {
            // The values are not validated. Negative radii are stored as given, and IsRounded
            // reports them as false.
            this.x = x;
            this.y = y;
        }

		/// <summary>
		/// Gets the horizontal (x) radius.
		/// </summary>
		/// <value>The horizontal radius, in pixels.</value>
		public int X
        {
            [ApiVersion ("7.5.0")]
            get { return this.x; }
        }

		/// <summary>
		/// Gets the vertical (y) radius.
		/// </summary>
		/// <value>The vertical radius, in pixels.</value>
		public int Y
        {
            [ApiVersion("7.5.0")]
            get { return this.y; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is rounded (i.e. is not a right angle).
        /// </summary>
        /// <value><c>true</c> if this instance is rounded; otherwise, <c>false</c>.</value>
        internal bool IsRounded
        {
            // Both parts must be positive, so a radius such as (5, 0) or any negative part counts
            // as a right angle.
            get { return this.X > 0 && this.Y > 0; }
        }

        /// <summary>
        /// Gets the horizontal (x) diameter, in pixels.
        /// </summary>
        /// <value>The horizontal diameter, in pixels.</value>
        internal int XDiameter
        {
            // For x = 5 this gives 10. Radii above int.MaxValue / 2 do not fit in the result.
            get { return 2 * this.x; }
        }

        /// <summary>
        /// Gets the vertical (y) diameter, in pixels.
        /// </summary>
        /// <value>The vertical diameter, in pixels.</value>
        internal int YDiameter
        {
            get { return 2 * this.y; }
        }

        /// <summary>
        /// Determines whether two <see cref="BorderRadius"/> objects are equivalent.
        /// </summary>
        /// <param name="r1">The first object.</param>
        /// <param name="r2">The second object.</param>
        /// <returns><c>true</c> if the border radii are equal; otherwise <c>false</c>.</returns>
        [ApiVersion("7.5.0")]
        [ActionModsApi("2.0", ActionModsApproval.Rejected, ActionModCapability.ReadOnly, "V8 does not support operator overriding", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
		public static bool operator ==(BorderRadius r1, BorderRadius r2)
        {
            return r1.x == r2.x && r1.y == r2.y;
        }

        /// <summary>
        /// Determines whether two <see cref="BorderRadius"/> objects are not equivalent.
        /// </summary>
        /// <param name="r1">The first object.</param>
        /// <param name="r2">The second object.</param>
        /// <returns><c>true</c> if the border radii are not equal; otherwise <c>false</c>.</returns>
        [ApiVersion("7.5.0")]
        [ActionModsApi("2.0", ActionModsApproval.Rejected, ActionModCapability.ReadOnly, "V8 does not support operator overriding", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
		public static bool operator !=(BorderRadius r1, BorderRadius r2)
        {
            // Defined through == so the two operators cannot disagree.
            return !(r1 == r2);
        }

        /// <summary>
        /// Determines whether the border radius object is equivalent to the specified object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the objects are equal; otherwise <c>false</c>.</returns>
        [ApiVersion("7.5.0")]
		public override bool Equals(object obj)
        {
            // Null and other types give false. The cast is only reached after the type test
            // succeeds.
            return obj is BorderRadius && this == (BorderRadius)obj;
        }

        /// <summary>
        /// Calculates the hash code for the current object.
        /// </summary>
        /// <returns>A hash code that identifies the current object.</returns>
        [ApiVersion("7.5.0")]
		public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked so large radii wrap instead of throwing under checked arithmetic. For
                // (3, 4): (851 + 3) * 37 + 4 = 31602. It uses the same two fields as ==, so equal
                // radii always hash alike.
                return (23 * 37 + x) * 37 + y;
            }
        }

        /// <summary>
        /// Formats the border radius object as a string.
        /// </summary>
        /// <returns>The formatted border radius string.</returns>
        [ApiVersion("7.5.0")]
		public override string ToString()
        {
            // Invariant formatting keeps the output the same on every culture, e.g. "[3, 4]".
            return Localization.FormatInvariant("[{0}, {1}]", new object[] { x, y });
        }

        /// <summary>
        /// This boxes other and goes through Equals(object), so it gives the same result as ==.
        /// </summary>
        bool IEquatable<BorderRadius>.Equals(BorderRadius other)
        {
            return Equals(other);
        }

        /// <summary>
        /// Default radius, not rounded.
        /// </summary>
        [ApiVersion("7.5.0")]
		public static readonly BorderRadius Zero = new BorderRadius(0);
    }
}
