using System;
using System.Collections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Application.Visuals.Components {

	/// <summary>
	/// DiscreteValueRowMapper is used for axes with discrete values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DiscreteValueRowMapper : INumericRowMapper, INumericValueFormatter, IIndexable<string> {
		private readonly IList				values;
		private		 Range					numericRange;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="values">The discrete values.</param>
		public DiscreteValueRowMapper(IList values) {
			Robustness.ValidateArgumentNotNull("values", values);
			this.values = values;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="values">The discrete values.</param>
		/// <param name="numericRange">The numeric range.</param>
		public DiscreteValueRowMapper(IList values, Range numericRange) {
			Robustness.ValidateArgumentNotNull("values", values);
			this.numericRange = numericRange;
			this.values = values;
		}

		/// <summary>
		/// The distinct values.
		/// </summary>
		public IList Values {
			get { return values; }
		}

		/// <summary>
		/// True if there are no values.
		/// </summary>
		public bool IsEmpty {
			get { return values.Count == 0; }
		}

		/// <summary>
		/// The overall range for the numeric value mapped from the data.
		/// </summary>
		public Range NumericRange {
			// When no valid range was given, the range defaults to value indices, e.g. 4 values
			// give 0 to 3. With no values it becomes (0, -1).
			get { return numericRange.IsValidRange ? numericRange : new Range(0, values.Count - 1); }
		}

		/// <summary>
		/// A formatted value for the specified numeric.
		/// </summary>
		/// <param name="numericValue">The numeric value to format.</param>
		/// <returns>A formatted value, or <c>null</c> if the value cannot be formatted.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the numeric value is not within the range as provided by the <see cref="NumericRange"/> property.</exception>
		public string GetFormattedValue(double numericValue) {
			// The bounds checked are the value indices, not NumericRange, even when a custom range
			// was passed in.
			if (numericValue < 0 || numericValue > values.Count - 1) {
				throw new ArgumentOutOfRangeException("numericValue");
			}

			// The value is truncated to an index, so 2.9 formats values[2]. A null entry throws
			// here instead of returning null.
			return values[(int)numericValue].ToString();
		}

		/// <summary>
		/// A formatted value for the specified numeric.
		/// </summary>
		/// <param name="numericValue">The numeric value to format.</param>
		/// <param name="axisFormatter">The formatter from the axis.</param>
		/// <param name="defaultFormatting">The default formatting to use if axisFormatter is null</param>
		/// <returns>A formatted value, or <c>null</c> if the value cannot be formatted.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the numeric value is not within the range as provided by the <see cref="NumericRange"/> property.</exception>
		public string GetFormattedValue(double numericValue, IDataFormatter axisFormatter, IFormatting defaultFormatting) {
			// The formatter arguments are ignored, and labels always come from the values' own
			// ToString.
			return GetFormattedValue(numericValue);
		}

		/// <summary>
		/// Tries to create a cursor that returns the numeric row mapper transform function applied to the underlying data.
		/// </summary>
		/// <param name="transformedCursor">The cursor, if this method returns true.</param>
		/// <returns>True if this method was able to create the cursor, false otherwise.</returns>
		public bool TryCreateTransformedNumericCursor(out ExpressionCursorBuilder<double> transformedCursor) {
			// Discrete values give no transformed cursor, so callers must use their fallback path.
			transformedCursor = default(ExpressionCursorBuilder<double>);
			return false;
		}

		/// <summary>
		/// Tries to create a cursor that returns the transform function applied to the underlying data of a range axis in the form of a min
		/// and max cursor.
		/// </summary>
		/// <param name="minCursor">The min cursor, if this method returns true.</param>
		/// <param name="maxCursor">The max cursor, if this method returns true.</param>
		/// <returns>True if this method was able to create the cursors, false otherwise.</returns>
		public bool TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor) {
			minCursor = null;
			maxCursor = null;
			return false;
		}

		#region IIndexable<string> Members

		int IIndexable<string>.Count
		{
			get { return values.Count; }
		}
		string IIndexable<string>.this[int index]
		{
			get { return values[index].ToString(); }
		}

		#endregion
	}
}
