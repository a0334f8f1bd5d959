using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// Represents a transformation that normalizes the transformed values between 0 and 1.
    /// </summary>
    [Serializable]
    class NormTransformer : Transformer
    {
        private readonly double scale;
        private readonly double offset;
        private readonly double inverseScale;
        private readonly double inverseOffset;
        private readonly bool dividedByTwo;
        private readonly bool inverseDividedByTen;

        /// <summary>
        /// Constructor for norm transforms. Use this constructor for taking the minimum and maximum
        /// of the given data and use them as specified settings for the algorithm.. 
        /// 
        /// Example: 
        /// new NormTransformer(1, 5).Transform(1); // 0;
        /// new NormTransformer(1, 5).Transform(3); // 0.5;
        /// new NormTransformer(1, 5).Transform(5); // 1;
        /// new NormTransformer(1, 5).Transform(6); // 1.25;
        /// 
        /// new NormTransformer(1, 5).InverseTransform(0); // 1;
        /// new NormTransformer(1, 5).InverseTransform(0.5); // 3;
        /// new NormTransformer(1, 5).InverseTransform(1); // 5;
        /// </summary>
        /// <param name="min">The smallest value of a collection of numbers.</param>
        /// <param name="max">The greatest value of a collection of numbers.</param>
        public NormTransformer(double min, double max)
        {
            this.scale = max - min;
            // For min = -1e308 and max = 1e308 the difference overflows to infinity, so both ends
            // are halved first and the scale becomes 1e308.
            if (Double.IsInfinity(this.scale))
            {
                double firstHalf = min / 2.0;
                double secondHalf = max / 2.0;
                this.scale = secondHalf - firstHalf;
                // Marks halved storage; both transforms must undo or repeat the halving, or
                // results come out at half scale.
                this.dividedByTwo = true;
                this.offset = firstHalf;
            }
            else
            {
                this.offset = min;
            }
            // When min and max are almost equal there is no range to divide by, so inverseScale
            // stays 0 and every input maps to 0.5.
            if (FloatingPoint.AlmostEqual(this.scale, 0.0))
                this.inverseOffset = 0.5;
            else
            {
                this.inverseScale = 1.0 / this.scale;
                // A scale so small that its reciprocal overflows is taken ten times larger here,
                // and Transform multiplies the ten back in.
                if (Double.IsInfinity(this.inverseScale))
                {
                    double inverse = this.scale * 10.0;
                    this.inverseScale = 1.0 / inverse;
                    this.inverseDividedByTen = true;
                }
            }
        }

        /// <summary>
        /// Transforms a normalized value (between 0 and 1) to an value seen as non-normalized.
        /// </summary>
        public double InverseTransform(double val)
        {
            if (!this.dividedByTwo)
                return val * this.scale + this.offset;
             // Scale and offset were stored halved, so both are doubled to recover the original
             // range.
             return val * this.scale * 2 + this.offset * 2;
        }

        /// <summary>
        /// Transforms an specified value to normalized values (between 0 and 1).
        /// </summary>
        public double Transform(double val)
        {
            double retVal;
            if (!this.dividedByTwo)
            {
                if (!this.inverseDividedByTen)
                    retVal = val * this.inverseScale - this.offset * this.inverseScale + this.inverseOffset;
                else
                    retVal = (val - this.offset) * (this.inverseScale * 10.0) + this.inverseOffset;
            }
            else
            {
                if (!this.inverseDividedByTen)
                    retVal = (val / 2.0 - this.offset) * this.inverseScale + this.inverseOffset;
                else
                    retVal = (val / 2.0 - this.offset) * (this.inverseScale * 10.0) + this.inverseOffset;
            }
            // Values within rounding distance of the ends snap to exactly 0 or 1, so the range
            // limits compare equal after a round trip.
            if (FloatingPoint.AlmostEqual(retVal, 1.0))
                return 1.0;
            if (FloatingPoint.AlmostEqual(retVal, 0.0))
                return 0.0;
            return retVal;
        }
    }
}
