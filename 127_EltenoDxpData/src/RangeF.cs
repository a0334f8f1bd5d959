using System;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// This is the core class for storing <see cref="float"/> based low/high value ranges.
	/// </summary>
	[Serializable]
	internal struct RangeF {
		/// <summary>
		/// Unlike Range, Intersection, Union, Contains and Clamp here reorder reversed bounds
		/// themselves. Normalize and Denormalize do not.
		/// </summary>
		private readonly float low; // Low of range.
		private readonly float high; // High of range.
		/// <summary>
		/// False only for default(RangeF) and InvalidRange, both holding 0 and 0.
		/// </summary>
		private readonly bool valid;

		/// <summary>
		/// Invalid predefined range. Mostly useful when it's important to handle the case
		/// where we don't know the range.
		/// </summary>
		public static readonly RangeF InvalidRange = new RangeF();

		/// <summary>
		/// Empty predefined range.
		/// </summary>
		public static readonly RangeF EmptyRange = new RangeF(0, 0);

		/// <summary>
		/// Unit predefined range. Same as [0.0, 1.0].
		/// </summary>
		public static readonly RangeF UnitRange = new RangeF(0, 1);

		/// <summary>
		/// Constructs a new <see cref="RangeF"/> instance using the specified
		/// low and high values.
		/// </summary>
		/// <param name="low">The low value of the range.</param>
		/// <param name="high">The high value of the range.</param>
		public RangeF(float low, float high) {
			this.low = low;
			this.high = high;
			this.valid = true;
		}

		/// <summary>
		/// Copy constructs <see cref="RangeF"/>.
		/// </summary>
		/// <param name="range">Instance to clone.</param>
		public RangeF(RangeF range) {
			this.low = range.low;
			this.high = range.high;
			this.valid = range.valid;
		}
		
		/// <summary>
		/// Gets the low value of the range if within the <see cref="RangeF"/> instance.
		/// </summary>
		public float Low {
			get { return low; }
		}

		/// <summary>
		/// Gets the high value of the range if within the <see cref="RangeF"/> instance.
		/// </summary>
		public float High {
			get { return high; }
		}

		/// <summary>
		/// Gets the width of the range. Is the same as High-Low.
		/// </summary>
		public float Width {
			// Negative for a reversed range: (5,1) has width -4.
			get { return high - low; }
		}

		/// <summary>
		/// Gets the width of the range. Is the same as Width.
		/// </summary>
		public float Span {
			get { return Width; }
		}
		
		/// <summary>
		/// Gets the mid value of the range.
		/// </summary>
		public float Midpoint {
			// Computed in float, so very large bounds can overflow to infinity before the halving.
			get { return (low + high) / 2.0f; }
		}

		/// <summary>
		/// If set to true, the range is valid.
		/// </summary>
		public bool IsValidRange {
			get { return valid; }
		}

		/// <summary>
		/// Returns <c>true</c> if low and high are equal, otherwise <c>false</c>.
		/// </summary>
		public bool IsEmptyRange {
			// Also true for InvalidRange, since both of its bounds are 0.
			get { return FloatingPoint.AlmostEqual(high, low); }
		}

		/// <summary>
		/// Returns <c>true</c> if the range is equal to <see cref="UnitRange"/>, otherwise <c>false</c>.
		/// </summary>
		public bool IsUnitRange {
			get { return this == UnitRange; }
		}

		/// <summary>
		/// Performs the logical AND operation between the two specified ranges and
		/// returns the results.
		/// </summary>
		/// <param name="range1">Range that we should AND with <paramref name="range2"/>.</param>
		/// <param name="range2">Range that we should AND with <paramref name="range1"/>.</param>
		public static RangeF Intersection(RangeF range1, RangeF range2) {
			// Both inputs are reordered first, so (5,1) with [3,8] gives [3,5]. Disjoint or
			// touching inputs give an empty range at an edge of the reordered range1. Validity
			// flags are ignored.
			RangeF r1 = range1.MakePositive();
			RangeF r2 = range2.MakePositive();
			if (r1.High <= r2.Low)
				return new RangeF(r1.High, r1.High);
			if (r2.High <= r1.Low)
				return new RangeF(r1.Low, r1.Low);

			return new RangeF(
				Math.Max(r1.Low, r2.Low), 
				Math.Min(r1.High, r2.High));
		}

		/// <summary>
		/// Performs the logical OR operation between the two specified ranges and
		/// returns the results.
		/// </summary>
		/// <param name="range1">Range that we should OR with <paramref name="range2"/>.</param>
		/// <param name="range2">Range that we should OR with <paramref name="range1"/>.</param>
		public static RangeF Union(RangeF range1, RangeF range2) {
			// Both inputs are reordered first, so (4,0) with [6,7] gives [0,7], gap included.
			// Validity flags are ignored.
			RangeF r1 = range1.MakePositive();
			RangeF r2 = range2.MakePositive();
			return new RangeF(
				Math.Min(r1.Low, r2.Low), 
				Math.Max(r1.High, r2.High));
		}

		/// <summary>
		/// Normalize the range relative to the other unnormalized range. Values
		/// will be clamped between 0 and 1.
		/// </summary>
		/// <param name="partialRange">Partial range to be normalized. Does not need to be normalized.</param>
		/// <param name="fullRange">Full range used to normalize <paramref name="partialRange"/> against. Does not need to be normalized.</param>
		/// <returns>New instance with normalized range.</returns>
		public static RangeF Normalize(RangeF partialRange, RangeF fullRange) {
			float fullSpan = fullRange.Width;
			// Ends beyond the full range snap to 0 or 1: [12,25] in [10,20] gives [0.2,1]. Bounds
			// are used as stored, not reordered.
			float normLow = FloatingPoint.LessOrEqual(partialRange.Low, fullRange.Low) ? 0.0f : (partialRange.Low - fullRange.Low) / fullSpan;
			float normHigh = FloatingPoint.GreaterOrEqual(partialRange.High, fullRange.High) ? 1.0f : (partialRange.High - fullRange.Low) / fullSpan;
			return new RangeF(normLow, normHigh);
		}

		/// <summary>
		/// Denormalize the range relative to the other <paramref name="fullRange"/>.
		/// </summary>
		/// <param name="normalizedRange">Normalized range.</param>
		/// <param name="fullRange">Full range used for denormalize <paramref name="normalizedRange"/> against.</param>
		/// <returns>New instance with denormalized range.</returns>
		public static RangeF Denormalize(RangeF normalizedRange, RangeF fullRange) {
			float fullSpan = fullRange.Width;
			// No clamping is applied: [0.2,1] in [10,20] gives [12,20].
			float lowValue = normalizedRange.Low * fullSpan + fullRange.Low;
			float highValue = normalizedRange.High * fullSpan + fullRange.Low;
			return new RangeF(lowValue, highValue);
		}

		/// <summary>Determines equality between two non-null instances.</summary>
		/// <param name="r1">Range which is the left hand side option.</param>
		/// <param name="r2">Range which is the right hand side option.</param>
		/// <returns>Returns <c>true</c> if the instances are found to be equal, else <c>false</c>.</returns>
		public static bool operator == (RangeF r1, RangeF r2) {
			// Both sides must have the same validity, so an invalid range equals only another
			// invalid range. Bounds are compared with FloatingPoint.AlmostEqual.
			return r1.IsValidRange == r2.IsValidRange && FloatingPoint.AlmostEqual(r1.Low, r2.Low) && FloatingPoint.AlmostEqual(r1.High, r2.High); 
		}

		/// <summary>Determines inequality between two non-null instances.</summary>
		/// <param name="r1">Range which is the left hand side option.</param>
		/// <param name="r2">Range which is the right hand side option.</param>
		/// <returns>Returns <c>false</c> if the instances are found to be equal, else <c>true</c>.</returns>
		public static bool operator != (RangeF r1, RangeF r2) {
			return !(r1 == r2);
		}

		/// <summary>
		/// Determines whether the specified value is within this range.
		/// </summary>
		/// <param name="value">The value to be tested within this range.</param>
		/// <returns>True if specified value is contained within the range else false.</returns>
		public bool Contains(float value) {
			// Works with either bound order, so (5,1) contains 3.
			return high >= low ? FloatingPoint.GreaterOrEqual(value, low) && FloatingPoint.LessOrEqual(value, high) :
								 FloatingPoint.GreaterOrEqual(value, high) && FloatingPoint.LessOrEqual(value, low);
		}

		/// <summary>
		/// Clamps a value to fit within this instance.
		/// </summary>
		/// <param name="value">Value to be evaluated.</param>
		/// <returns><paramref name="value"/> if found within this range, constraint to low or high if not withing range.</returns>
		public float Clamp(float value) {
			// Clamps into the ordered bounds, so (5,1) clamps 9 to 5.
			return high >= low ? Math.Max(low, Math.Min(value, high)) : Math.Max(high, Math.Min(value, low));
		}

		/// <summary>
		/// Clamps a value to fit within this instance.
		/// </summary>
		/// <param name="value">Value to be evaluated.</param>
		/// <returns><paramref name="value"/> if found within this range, constraint to low or high if not withing range.</returns>
		public ExpressionCursorBuilder<float> Clamp(ExpressionCursorBuilder<float> value) {
			var lowConstant = ExpressionCursorBuilder.ValidConstant(low, DataType.SingleReal);
			var highConstant = ExpressionCursorBuilder.ValidConstant(high, DataType.SingleReal);
			// The bound order is chosen now from this range, so the built expression holds only
			// the two constants and never re-checks order.
			return high >= low ? ExpressionCursorBuilder.Max(lowConstant, ExpressionCursorBuilder.Min(value, highConstant)) : ExpressionCursorBuilder.Max(highConstant, ExpressionCursorBuilder.Min(value, lowConstant));
		}
		
		/// <summary>
		/// In case the RangeF is in the form low <= high it is returned as is.
		/// In case it is in the form low > high, a new instance where low <= high is returned.
		/// </summary>
		/// <returns>The positive range.</returns>
		public RangeF MakePositive()
		{
			// (5,1) becomes [1,5]. A range already in order is returned unchanged.
			return high >= low ? this : new RangeF(high, low);
		}
		
		/// <summary>
		/// Determines the equality between this instance and <paramref name="obj"/>.
		/// </summary>
		/// <param name="obj">Instance tested against this.</param>
		/// <returns>True if equal, else false.</returns>
		public override bool Equals(object obj) {
			// Only a boxed RangeF can be equal here, so a Range never is.
			if (null == obj || obj.GetType() != typeof(RangeF)) {
				return false;
			}
			return this == (RangeF)obj;
		}

		/// <summary>
		/// Gets hash code.
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode() {
			// All invalid ranges share one constant hash.
			return valid ? (low, high).GetHashCode() : 0xDEAD;
		}

		/// <summary>
		/// Converts range to a string description.
		/// </summary>
		/// <returns>An object string description.</returns>
		public override string ToString()
		{
			return IsValidRange ? Localization.Format("RangeF[Low={0}, High={1}]", low, high) : "RangeF[(Invalid)]";
		}
	}
}
