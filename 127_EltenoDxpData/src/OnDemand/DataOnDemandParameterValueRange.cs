using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Defines a methods which returns a range (lower and upper bounds) of a data on demand parameter value. Since
	/// either a lower or upper bound can be null both bounds cannot be null at the same time.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class DataOnDemandParameterValueRange : DataOnDemandParameterValue {
		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterValueRange"/> class.
		/// Either the lower or upper bound can be null;
		/// </summary>
		/// <param name="lowerBound">A lower limit, can be null.</param>
		/// <param name="upperBound">A upper limit, can be null.</param>
		public DataOnDemandParameterValueRange(DataOnDemandParameterSimpleValue lowerBound, DataOnDemandParameterSimpleValue upperBound) {
			// A range needs at least one bound; one null bound makes the range open on that side.
			Robustness.Validate(lowerBound != null || upperBound != null, "Both bounds cannot be null.");
			LowerBound = lowerBound;
			UpperBound = upperBound;
		}

		#region Deserialization constructor

		private DataOnDemandParameterValueRange(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			LowerBound = (DataOnDemandParameterSimpleValue)info.GetValue("LowerBound", typeof(DataOnDemandParameterSimpleValue));
			UpperBound = (DataOnDemandParameterSimpleValue)info.GetValue("UpperBound", typeof(DataOnDemandParameterSimpleValue));
		}
		#endregion

		/// <summary>
		/// Gets the lower limit, can be null.
		/// </summary>
		public DataOnDemandParameterSimpleValue LowerBound { get; private set; }

		/// <summary>
		/// Gets the upper limit, can be null.
		/// </summary>
		public DataOnDemandParameterSimpleValue UpperBound { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the referring parameter should allow null in addition to the range specified as lower and upper bounds or not.
		/// </summary>
		public bool IncludeNull {
			// Null is allowed when either bound allows it; a missing bound adds nothing.
			get {
				var includeNull = false;
				if (LowerBound != null) {
					includeNull |= LowerBound.IncludeNull;
				}
				if (UpperBound != null) {
					includeNull |= UpperBound.IncludeNull;
				}
				return includeNull;
			}
		}

		/// <summary>
		/// Creates a value range from an expression value.
		/// </summary>
		/// <param name="value">Expression containing min and max values.</param>
		public static DataOnDemandParameterValueRange CreateFromExpressionValue(DataOnDemandParameterExpressionValue value) {
			// The range is built by wrapping the same expression, for example "[Sales]" gives
			// "Min([Sales])" and "Max([Sales])", with all other settings copied to both bounds.
			// TryGetRangeFromExpressionValue undoes exactly this wrapping.
			var lower = new DataOnDemandParameterExpressionValue("Min(" + value.Expression + ")",
																 value.SelectionNames,
																 value.IncludeActiveFiltering,
																 value.RowCountLimit,
                                                                 value.IncludeNull,
                                                                 value.DistinctValues);
			var upper = new DataOnDemandParameterExpressionValue("Max(" + value.Expression + ")",
																 value.SelectionNames,
																 value.IncludeActiveFiltering,
																 value.RowCountLimit,
                                                                 value.IncludeNull,
                                                                 value.DistinctValues);

			return new DataOnDemandParameterValueRange(lower, upper);
		}

		/// <summary>
		/// Tries to get the original expression value from this range. Only returns an expression if this range was created using <see cref="CreateFromExpressionValue"/>.
		/// </summary>
		/// <param name="value">If possible the expression.</param>
		/// <returns>True if an expression is retrieved; false otherwise.</returns>
		public bool TryGetRangeFromExpressionValue(out DataOnDemandParameterExpressionValue value) {
			// Both bounds must be expression values; a property value or a missing bound cannot
			// have come from CreateFromExpressionValue.
			value = null;
			var lowerValue = LowerBound as DataOnDemandParameterExpressionValue;
			var upperValue = UpperBound as DataOnDemandParameterExpressionValue;

			if (lowerValue == null || upperValue == null) {
				return false;
			}

			// Verify that builtin flags are the same.
			if (lowerValue.SelectionNames.Count != upperValue.SelectionNames.Count ||
				   lowerValue.IncludeActiveFiltering != upperValue.IncludeActiveFiltering ||
					lowerValue.RowCountLimit != upperValue.RowCountLimit ||
                    lowerValue.IncludeNull != upperValue.IncludeNull ||
                    lowerValue.DistinctValues != upperValue.DistinctValues) {
				return false;
			}

			// Verify that selection names are the same.
			for (int i = 0; i < lowerValue.SelectionNames.Count; i++) {
				// Names are compared in order and with ordinal string equality, so the same names
				// in a different order do not match.
				if (lowerValue.SelectionNames[i] != upperValue.SelectionNames[i]) {
					return false;
				}
			}

			// Ensure were able to fetch valid expressions.
			var lowerExpr = ColumnExpressionParsed.Create(lowerValue.Expression, PreprocessorContext.Empty);
			var upperExpr = ColumnExpressionParsed.Create(upperValue.Expression, PreprocessorContext.Empty);
			// Preprocessor entities would make the parsed text depend on context, so the inner
			// expressions could not be compared reliably.
			if (!lowerExpr.IsValid || !upperExpr.IsValid || lowerExpr.IsPreprocessorEntitiesUsed || upperExpr.IsPreprocessorEntitiesUsed) {
				return false;
			}

			// Ensure we have Min(<expr>) and Max(<expr>).
			string lowerString, upperString;
			if (!TryGetExpressionFromFunctionCall(lowerExpr, "Min", out lowerString) ||
				   !TryGetExpressionFromFunctionCall(upperExpr, "Max", out upperString)) {
				return false;
			}

			// Verify the expressions are the same (between Min and Max).
			if (!lowerString.EqualsOrdinal(upperString)) {
				return false;
			}

			// Flags are taken from the lower bound; the checks above have already shown that the
			// upper bound holds the same values.
			value = new DataOnDemandParameterExpressionValue(lowerString, lowerValue.SelectionNames, lowerValue.IncludeActiveFiltering, lowerValue.RowCountLimit, lowerValue.IncludeNull, lowerValue.DistinctValues);
			return true;
		}

		/// <see cref="DataOnDemandParameterValue.Accept"/>
		public override void Accept(IDataOnDemandParameterValueVisitor visitor) {
			visitor.Visit(this);
		}

		/// <see cref="DataOnDemandParameterValue.GetObjectData"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("LowerBound", LowerBound);
			info.AddValue("UpperBound", UpperBound);
		}

		private static bool TryGetExpressionFromFunctionCall(ColumnExpressionParsed expr, string functionName, out string expression) {
			expression = null;

			// Comments are not allowed.
			if (expr.Comments.Any()) {
				return false;
			}

			// Verify expression is a function call.
			var parsedFunctionCall = expr.SyntaxTree.As<ParsedFunctionCall>();
			// The name is compared case-sensitively, so "min(...)" is not treated as the wrapper
			// made by CreateFromExpressionValue.
			if (parsedFunctionCall == null || parsedFunctionCall.Arguments.Count != 1 || parsedFunctionCall.FunctionName != functionName) {
				return false;
			}

			// The argument is rebuilt from its parse tree, so its text can differ in form from
			// what was originally wrapped.
			expression = parsedFunctionCall.Arguments[0].ToString();
			return true;
		}
	}
}
