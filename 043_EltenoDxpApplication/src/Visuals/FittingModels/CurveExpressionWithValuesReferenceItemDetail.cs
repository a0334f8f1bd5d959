/*
 * Builds a tooltip showing a reference curve's expression with values substituted in through
 * ReferenceCurveEvaluator.ReplaceVariablesWithConstants, printed as "y=…" or "Log10(y)=…".
 * Expressions using an OVER method give an empty string. The steps run in order: replace values,
 * apply the Log10 rewrite for x when that axis is logarithmic, rewrite for pretty printing, fix
 * identifier case, then print. PrettyPrintContextWithFormatter sends all numeric output through
 * the item's NumberFormatter and lowercases identifiers. The other expression detail item reuses
 * it.
 */
using System;
using System.Text;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.FittingModels {
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(3, 0)]
	internal sealed class CurveExpressionWithValuesReferenceItemDetail : ReferenceDetailItem {

		public override string DisplayName {
			get { return Elteno.Dxp.Application.Properties.Resources.ReferenceItemDetailExpressionWithValues; }
		}

		[DoNotUseOutsideAssembly]
		internal override string GetTooltipText(int category, ResultValueCollection resultValues) {
			Robustness.ValidateArgumentNotNull("resultValues", resultValues);

			var cmp = Context.GetAncestor<ReferenceCurve>();
			ColumnExpressionParsed exp = cmp.ParsedExpression;

			if (exp.HasOverMethod) {
				// An OVER method makes the tooltip empty instead of substituting values.
				return String.Empty;
			}
			// "X" is passed as the only name in the list handed to the substitution, using the
			// current result values.
			ColumnExpressionParsed expWithValues = ReferenceCurveEvaluator.ReplaceVariablesWithConstants(exp, resultValues, new string[] { "X" });

			if (cmp.FittingModel.XAxis.TransformType == AxisTransformType.Log10) {
				expWithValues = expWithValues.Log10Transform("x");
			}
			expWithValues = expWithValues.RewriteForPrettyPrint();
			var colNames = new Set<string>();
			colNames.Add("X");
			// Case fixing is given only "X", and the printing context below lowercases identifiers
			// anyway.
			expWithValues = expWithValues.FixCaseSensitivity(colNames);

			var xLabel = (cmp.FittingModel.YAxis.TransformType == AxisTransformType.Log10) ? "Log10(y)" : "y";
			var nf = GetCurrentFormatter() as NumberFormatter;
			return "{0}={1}".FormatInvariant(xLabel, expWithValues.PrettyPrint(new PrettyPrintContextWithFormatter(nf)));
		}

		internal override bool GetSupportsFormatterCore() {
			return true;
		}

		/// <summary>
		/// Rejects any formatter that is not a NumberFormatter with an ArgumentException.
		/// </summary>
		internal override void ValidateFormatterCore(Elteno.Dxp.Data.Formatters.IDataFormatter formatter) {
			if (!(formatter is NumberFormatter)) {
				throw new ArgumentException("Only number formatters are supported.", "formatter");
			}
		}

		internal override Elteno.Dxp.Data.Formatters.IDataFormatter GetCurrentFormatterCore() {
			return base.GetCurrentFormatterCore() ?? DataType.Real.CreateLocalizedFormatter();
		}

		[DoNotUseOutsideAssembly]
		internal CurveExpressionWithValuesReferenceItemDetail()
			: base("ExpressionWithValues") {
		}

		private CurveExpressionWithValuesReferenceItemDetail(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Pretty-print context that formats every numeric constant with one NumberFormatter and
		/// takes its culture from it.
		/// </summary>
		internal class PrettyPrintContextWithFormatter : PrettyPrintContext {
			private readonly NumberFormatter formatter;

			public PrettyPrintContextWithFormatter(NumberFormatter formatter)
				: base(formatter.CultureInfo, false, null, false) {
				this.formatter = formatter;
			}

			/// <summary>
			/// The float, double, decimal, int and long overloads all delegate to the same
			/// formatter.
			/// </summary>
			internal override string FormatFloat(float value) {
				return formatter.Format(value);
			}

			internal override string FormatDouble(double value) {
				return formatter.Format(value);
			}

			internal override string FormatDecimal(decimal value) {
				return formatter.Format(value);
			}

			internal override string FormatInt(int value) {
				return formatter.Format(value);
			}

			internal override string FormatLong(long value) {
				return formatter.Format(value);
			}

			internal override void AppendIdentifier(StringBuilder resultStringBuilder, string identifier, ASTLayoutInformation layout) {
				// Identifiers are lowercased with the formatter's culture, so "X" prints as "x".
				resultStringBuilder.Append(identifier.ToLower(formatter.CultureInfo));
			}

			internal override void AppendValue(StringBuilder resultStringBuilder, object value, DataType dataType, ASTLayoutInformation layout) {
				// Layout information is dropped by passing null to the base implementation.
				base.AppendValue(resultStringBuilder, value, dataType, null);
			}
		}
	}
}
