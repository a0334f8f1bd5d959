using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

using System;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// A class representing a Nullable Range.
    /// </summary>
    internal class NullableRange 
    {
        private readonly double? low;
        private readonly double? high;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableRange"/> class.
        /// </summary>
        /// <param name="low">The low value of the range.</param>
        /// <param name="high">The high value of the range.</param>
        public NullableRange(double? low, double? high)
        {
            if (low != null && high != null)
            {
                // A reversed pair is rejected here, so every range that has both ends satisfies
                // low <= high.
                Robustness.Validate(high.Value >= low.Value, "High value must be greater than or equal to low.");
            }            

            this.low = low;
            this.high = high;
        }

        /// <summary>
        /// Gets the nullable low value of the range.
        /// </summary>
        public double? Low
        {
            get
            {
                return this.low;
            }
        }

        /// <summary>
        /// Gets the nullable high value of the range.
        /// </summary>
        public double? High
        {
            get
            {
                return this.high;
            }
        }

        /// <summary>
        /// Create a <see cref="NullableRange"/> from a <see cref="Range"/>.
        /// </summary>
        /// <param name="range"> The range to use when creating the <see cref="NullableRange"/></param>
        /// <returns>A <see cref="NullableRange"/>.</returns>
        public static NullableRange FromRange(Range range)
        {
            NullableRange nullableRange = new NullableRange(range.Low, range.High);

            return nullableRange;
        }

        /// <summary>
        /// Create a <see cref="Range"/> from a <see cref="NullableRange"/>.
        /// </summary>
        /// <returns>A <see cref="Range"/>.</returns>
        public Range ToRange()
        {
            if (this.low != null && this.high != null)
            {
                return new Range((double)this.low, (double)this.high);
            }
            else
            {
                throw new InvalidOperationException("Both high and low needs to have a value.");
            }
        }
    }
}
