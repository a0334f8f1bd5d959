using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents the range of an axis in a visualization.
    /// </summary>
    [ApiVersion("2.0")]
    [Serializable, PersistenceVersion(2, 0)]
    public struct AxisRange
    {
        private readonly object low;
        private readonly object high;

        /// <summary>
        /// Represents a range with no low or high limit specified.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly AxisRange DefaultRange = new AxisRange();

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisRange"/> structure from the specified low and high limits.
        /// </summary>
        /// <remarks>
        /// If both the low and the high limit are specified, they must be specified in the correct order. That is,
        /// <c>high >= low</c> must hold when the ranges are compared. If the order is incorrect and this structure is used when
        /// setting a range on an axis, one of the limits will be used and the other ignored.
        /// </remarks>
        /// <param name="low">The low limit of the axis range, or null if not specified.</param>
        /// <param name="high">The high limit of the axis range, or null if not specified.</param>
        [ApiVersion("2.0")]
        public AxisRange(object low, object high)
        {
            this.low = low;
            this.high = high;
        }

        /// <summary>
        /// Gets the low limit of the range.
        /// </summary>
        public object Low
        {
            [ApiVersion("2.0")]
            get { return this.low; }
        }

        /// <summary>
        /// Gets the high limit of the range.
        /// </summary>
        public object High
        {
            [ApiVersion("2.0")]
            get { return this.high; }
        }

        /// <summary>
        /// Converts the limits to a numeric range, filling any missing or non-numeric limit from
        /// defaultRange. For example, Low = null, High = 5 with a default of 0 to 10 gives 0 to 5.
        /// </summary>
        internal Range GetNumericRange(Range defaultRange)
        {
            bool lowNeedsSubstitution = false;
            double lowNumber;
            if (!DataType.TryConvertToNumeric(this.Low, out lowNumber))
            {
                // A limit needs substituting but the default is not valid, so the default is
                // returned unchanged.
                if (!defaultRange.IsValidRange)
                {
                    return defaultRange;
                }

                // Low limit has been set to null or an invalid value. Substitute default value.
                lowNeedsSubstitution = true;
                lowNumber = defaultRange.Low;
            }

            bool highNeedsSubstitution = false;
            double highNumber;
            if (!DataType.TryConvertToNumeric(this.High, out highNumber))
            {
                if (!defaultRange.IsValidRange)
                {
                    return defaultRange;
                }

                // High limit has been set to null or an invalid value. Substitute default value.
                highNeedsSubstitution = true;
                highNumber = defaultRange.High;
            }

            // Reversed limits are repaired only by moving a substituted limit. For example, Low =
            // 20, High = null with a default of 0 to 10 gives 20 to 20.
            if (lowNumber > highNumber)
            {
                // Incorrect numeric ordering. Try to fix it if possible.
                if (lowNeedsSubstitution)
                {
                    lowNumber = highNumber;
                }
                else if (highNeedsSubstitution)
                {
                    highNumber = lowNumber;
                }
                else
                {
                    // Both limits were given explicitly but in the wrong order, so neither can be
                    // preferred and the default is used.
                    return defaultRange;
                }
            }

            return new Range(lowNumber, highNumber);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current AxisRange.
        /// </summary>
        [ApiVersion("2.0")]
        public override bool Equals(object obj)
        {
            // Comparing GetType values means a boxed AxisRange is the only argument that can be
            // equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            AxisRange that = (AxisRange)obj;

            // Two null limits count as equal. Non-null limits are compared with the boxed value's
            // Equals, so 1 and 1.0 are not equal.
            if (this.low == null ? that.Low != null : !this.low.Equals(that.low))
            {
                return false;
            }

            if (this.high == null ? that.High != null : !this.high.Equals(that.high))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified AxisRange objects are equal.
        /// </summary>
        [ApiVersion("2.0")]
        public static bool operator ==(AxisRange left, AxisRange right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified AxisRange objects are not equal.
        /// </summary>
        [ApiVersion("2.0")]
        public static bool operator !=(AxisRange left, AxisRange right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Gets the hash code for the current AxisRange.
        /// </summary>
        [ApiVersion("2.0")]
        public override int GetHashCode()
        {
            // Each null limit leaves the hash unchanged instead of mixing in a value. As a result,
            // equal ranges always hash alike.
            const int hashCode = 23;

            int lowHash = (low == null) ? hashCode : (hashCode * 37) + low.GetHashCode();
            return (this.high == null) ? lowHash : (lowHash * 37) + this.high.GetHashCode();
        }

        /// <summary>
        /// Gets a string representation of the AxisRange.
        /// </summary>
        [ApiVersion("2.0")]
        public override string ToString()
        {
            // Null limits are shown as "(null)".
            return Localization.Format("AxisRange[Low={0}, High={1}]", this.low != null ? this.low : "(null)", this.high != null ? this.high : "(null)");
        }
    }
}
