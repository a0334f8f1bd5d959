using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// This is the core class for storing low/high value ranges and such. The is
	/// used a lot in API calls where ranges have to be specified.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[TypeConverter(typeof(RangeConverter))]
	public struct Range
	{
		/// <summary>
		/// Low and high are not required to be ordered. Several members expect low &lt;= high, and
		/// MakePositive restores that order.
		/// </summary>
		private readonly double low; // Low of range.
		private readonly double high; // High of range.
		/// <summary>
		/// False only for default(Range), InvalidRange and CreateInvalidRange, which all hold 0 and
		/// 0.
		/// </summary>
		private readonly bool valid;

		/// <summary>
		/// Invalid predefined range. Mostly useful when it's important to handle the case
		/// where we don't know the range.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly Range InvalidRange = new Range();

		/// <summary>
		/// Empty predefined range.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly Range EmptyRange = new Range(0, 0);

		/// <summary>
		/// Unit predefined range. Same as [0.0, 1.0].
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly Range UnitRange = new Range(0, 1);

		/// <summary>
		/// Constructs a new <see cref="Range"/> instance using the specified
		/// low and high values.
		/// </summary>
		/// <param name="low">The low value of the range.</param>
		/// <param name="high">The high value of the range.</param>
		[ApiVersion("2.0")]
		public Range(double low, double high) : this(low, high, true)
		{			
		}

		/// <summary>
		/// Copy constructs <see cref="Range"/>.
		/// </summary>
		/// <param name="range">Instance to clone.</param>
		[ApiVersion("2.0")]
		public Range(Range range) : this(range.low, range.high, range.valid)
		{
		}

		private Range(double low, double high, bool isValid)
		{			
			this.low = low;
			this.high = high;
			this.valid = isValid;
		}

		/// <summary>
		/// Gets the low value of the range if within the <see cref="Range"/> instance.
		/// </summary>
		[ApiVersion("2.0")]
		public double Low
		{
			[ApiVersion("2.0")]
			get { return low; }
		}

		/// <summary>
		/// Gets the high value of the range if within the <see cref="Range"/> instance.
		/// </summary>
		[ApiVersion("2.0")]
		public double High
		{
			[ApiVersion("2.0")]
			get { return high; }
		}

		/// <summary>
		/// Gets the width of the range. Is the same as High-Low.
		/// </summary>
		[ApiVersion("2.0")]
		public double Width
		{
			[ApiVersion("2.0")]
			get { return high - low; }
		}

		/// <summary>
		/// Gets the mid value of the range.
		/// </summary>
		[ApiVersion("2.0")]
		public double Midpoint
		{
			[ApiVersion("2.0")]
			get { return (low + high) / 2.0; }
		}

		/// <summary>
		/// If set to true, the range is valid.
		/// </summary>
		public bool IsValidRange
		{
			[ApiVersion("2.0")]
			get { return valid; }
		}

		/// <summary>
		/// Returns <c>true</c> if low and high are equal, otherwise <c>false</c>.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsEmptyRange
		{
			// Also true for an invalid range, since both of its bounds are 0.
			[ApiVersion("2.0")]
			get { return FloatingPoint.AlmostEqual(high, low); }
		}

		/// <summary>
		/// Returns <c>true</c> if the range is equal to <see cref="UnitRange"/>, otherwise <c>false</c>.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsUnitRange
		{
			[ApiVersion("2.0")]
			get { return this == UnitRange; }
		}

		internal double Span
		{
			get { return Width; }
		}

		/// <summary>Determines equality between two non-null instances.</summary>
		/// <param name="r1">Range which is the left hand side option.</param>
		/// <param name="r2">Range which is the right hand side option.</param>
		/// <returns>Returns <c>true</c> if the instances are found to be equal, else <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public static bool operator == (Range r1, Range r2) {
			// Both sides must have the same validity, so an invalid range equals only another
			// invalid range. Bounds are compared with FloatingPoint.AlmostEqual.
			return r1.IsValidRange == r2.IsValidRange && FloatingPoint.AlmostEqual(r1.Low, r2.Low) && FloatingPoint.AlmostEqual(r1.High, r2.High); 
		}

		/// <summary>Determines inequality between two non-null instances.</summary>
		/// <param name="r1">Range which is the left hand side option.</param>
		/// <param name="r2">Range which is the right hand side option.</param>
		/// <returns>Returns <c>false</c> if the instances are found to be equal, else <c>true</c>.</returns>
		[ApiVersion("2.0")]
		public static bool operator != (Range r1, Range r2) {
			return !(r1 == r2);
		}

		internal static Range CreateInvalidRange()
		{
			return new Range(0, 0, false);
		}

		/// <summary>
		/// Determines whether the specified value is contained within the range.
		/// </summary>
		/// <param name="value">The value to be tested within the range.</param>
		/// <returns>True if value is contained within the range else false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(double value)
		{
			// Expects low <= high. Unlike RangeF.Contains, this method does not reorder a reversed
			// range.
			return FloatingPoint.GreaterOrEqual(value, low) && FloatingPoint.LessOrEqual(value, high);
		}

		/// <summary>
		/// Clamps a value to fit within the range.
		/// </summary>
		/// <param name="value">Value to be evaluated.</param>
		/// <returns><paramref name="value"/> if found within the range, else low or high.</returns>
		[ApiVersion("2.0")]
		public double Clamp(double value)
		{
			// With low > high this returns low for every value.
			return Math.Max(low, Math.Min(value, high));
		}

		/// <summary>
		/// Disjoint or touching ranges give an empty range at an edge of range1: [0,2] with [5,9]
		/// gives [2,2], and [5,9] with [0,2] gives [5,5]. Validity flags are ignored.
		/// </summary>
		internal static Range Intersection(Range range1, Range range2)
		{
			if (range1.High <= range2.Low)
				return new Range(range1.High, range1.High);
			if (range2.High <= range1.Low)
				return new Range(range1.Low, range1.Low);

			return new Range(
				Math.Max(range1.Low, range2.Low),
				Math.Min(range1.High, range2.High));
		}

		internal static Range Union(Range range1, Range range2)
		{
			// The result covers any gap between the inputs: [0,1] with [5,6] gives [0,6]. Validity
			// flags are ignored.
			return new Range(
				Math.Min(range1.Low, range2.Low),
				Math.Max(range1.High, range2.High));
		}

		internal static Range SafeUnion(Range range1, Range range2)
		{
			if (range1.IsValidRange && range2.IsValidRange)
				return Union(range1, range2);
			if (range1.IsValidRange)
				return range1;
			if (range2.IsValidRange)
				return range2;
			return InvalidRange;
		}

		/// <summary>
		/// Computes the unified range of all the input ranges. Valid ranges are being taken into
		/// account. If at least one valid range is found, that range is used as the basis for the
		/// returned union range. If no valid ranges are found, an invalid range is returned.
		/// </summary>
		/// <param name="ranges">The ranges to unify.</param>
		/// <returns>The union of ranges in the list.</returns>
		internal static Range Union(IEnumerable<Range> ranges)
		{
			Robustness.ValidateArgumentNotNull("ranges", ranges);
			// The first valid range seeds the union and invalid ones are skipped. An empty or
			// all-invalid sequence yields InvalidRange.
			Range union = InvalidRange;
			foreach (Range range in ranges)
			{
				if (!union.IsValidRange && range.IsValidRange)
				{
					union = range;
				} else 	if (range.IsValidRange)
				{
					union = Union(union, range);
				}
			}
			return union;
		}

		internal static Range Normalize(Range partialRange, Range fullRange)
		{
			double fullSpan = fullRange.Width;
			// Ends beyond the full range snap to 0 or 1. For example, partial [12,25] in full
			// [10,20] gives [0.2,1].
			double normLow = FloatingPoint.LessOrEqual(partialRange.Low, fullRange.Low) ? 0.0 : (partialRange.Low - fullRange.Low) / fullSpan;
			double normHigh = FloatingPoint.GreaterOrEqual(partialRange.High, fullRange.High) ? 1.0 : (partialRange.High - fullRange.Low) / fullSpan;
			return new Range(normLow, normHigh);
		}

		internal static Range Denormalize(Range normalizedRange, Range fullRange)
		{
			double fullSpan = fullRange.Width;
			// This is the inverse of Normalize, without clamping: [0.2,1] in [10,20] gives
			// [12,20].
			double lowValue = normalizedRange.Low * fullSpan + fullRange.Low;
			double highValue = normalizedRange.High * fullSpan + fullRange.Low;
			return new Range(lowValue, highValue);
		}

		internal static Range CreatePositive(double low, double high)
		{
			// For example, (5,1) becomes [1,5].
			return low > high ? new Range(high, low) : new Range(low, high);
		}

		internal static Range Limit(Range range, Range limitRange)
		{
			// Make sure both ranges are of the form low <= high.
			Range pRange = range.MakePositive();
			Range pLimitRange = limitRange.MakePositive();

			// A range wider than the limit is replaced by the limit. Otherwise it is shifted and
			// keeps its width: [0,4] limited to [2,10] gives [2,6].
			if (pRange.Span > pLimitRange.Span)
				return pLimitRange;

			if (pRange.Low < pLimitRange.Low)
				return pRange.Offset(pLimitRange.Low - pRange.Low);

			if (pRange.High > pLimitRange.High)
				return pRange.Offset(pLimitRange.High - pRange.High);

			return pRange;
		}

		/// <summary>
		/// In case the Range is in the form low <= high it is returned as is.
		/// In case it is in the form low > high, a new instance where low <= high is returned.
		/// </summary>
		/// <returns>The positive range.</returns>
		internal Range MakePositive()
		{
			return high >= low ? this : new Range(high, low);
		}

		internal ExpressionCursorBuilder<bool> Contains(ExpressionCursorBuilder<double> value)
		{
			// Builds plain >= and <= comparisons, not the FloatingPoint helpers used by
			// Contains(double).
			return ExpressionCursorBuilder.And(
				ExpressionCursorBuilder.GreaterThanOrEqual(value, ExpressionCursorBuilder.ValidConstant(low, DataType.Real)),
				ExpressionCursorBuilder.LessThanOrEqual(value, ExpressionCursorBuilder.ValidConstant(high, DataType.Real)));
		}

		/// <summary>
		/// Expands the low and high end of range with constant.
		/// </summary>
		/// <param name="inflation">Double indicate the inflation amount.</param>
		/// <returns>New range instance with Low and High inflated accordingly.</returns>
		internal Range Inflate(double inflation)
		{
			Range pRange = this.MakePositive();
			// The inflation is split between both ends: [0,10] inflated by 2 gives [-1,11]. A
			// negative amount shrinks the range, and ends that cross give InvalidRange, as with
			// [0,1] and -4.
			double newLow = pRange.Low - inflation / 2.0;
			double newHigh = pRange.High + inflation / 2.0;
			return newLow <= newHigh ? new Range(newLow, newHigh) : InvalidRange;
		}

		internal Range Offset(double offset)
		{
			Range pRange = this.MakePositive();
			// Reorders first, so (5,1) offset by 1 gives [2,6].
			return new Range(pRange.Low + offset, pRange.High + offset);
		}

		/// <inheritdoc/>
		[ApiVersion("2.0")]
		public override bool Equals(object obj) {
			// Only a boxed Range can be equal here, so a RangeF never is.
			if (null == obj || obj.GetType() != typeof(Range)) {
				return false;
			}
			return this == (Range)obj;
		}
		
		/// <inheritdoc/>
		[ApiVersion("2.0")]
		public override int GetHashCode() {
			// All invalid ranges share one constant hash.
			return valid ? (low, high).GetHashCode() : 0xDEAD;
		}
		
		/// <inheritdoc/>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return IsValidRange ? Localization.Format("Range[Low={0}, High={1}]", low, high) : "Range[(Invalid)]";
		}
	}
}
