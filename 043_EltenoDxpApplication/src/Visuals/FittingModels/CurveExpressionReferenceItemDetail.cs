/*
 * Builds the tooltip text "y=expression" for a reference curve's expression. When the x axis is
 * Log10 the parsed expression is rewritten for x and printed with the current number formatter.
 * Otherwise the stored expression text is shown as written. The label becomes "Log10(y)" when the
 * y axis uses Log10. Without a set formatter, a localized Real formatter is used.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels {
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(3, 0)]
	internal sealed class CurveExpressionReferenceItemDetail : ReferenceDetailItem {

		public override string DisplayName {
			get { return Elteno.Dxp.Application.Properties.Resources.ReferenceItemDetailExpression; }
		}

		[DoNotUseOutsideAssembly]
		internal override string GetTooltipText(int category, ResultValueCollection resultValues) {
			// resultValues is checked but not read by this method.
			Robustness.ValidateArgumentNotNull("resultValues", resultValues);
			var cmp = Context.GetAncestor<ReferenceCurve>();

			var prettyExpString = cmp.Expression;

			// Transform into log scale manually if needed.
			if(cmp.FittingModel.XAxis.TransformType == AxisTransformType.Log10) {
				// Only this branch goes through the formatter, so constants are reformatted only
				// when the x axis is logarithmic.
				var prettyExp = cmp.ParsedExpression.Log10Transform("x").RewriteForPrettyPrint();
				var nf = GetCurrentFormatter() as NumberFormatter;
				prettyExpString = prettyExp.PrettyPrint(new CurveExpressionWithValuesReferenceItemDetail.PrettyPrintContextWithFormatter(nf));
			}
			var xLabel = (cmp.FittingModel.YAxis.TransformType == AxisTransformType.Log10) ? "Log10(y)" : "y";
			return "{0}={1}".FormatInvariant(xLabel, prettyExpString);
		}

		internal override Elteno.Dxp.Data.Formatters.IDataFormatter GetCurrentFormatterCore() {
			// Falls back to a localized Real formatter when no formatter has been set on the item.
			return base.GetCurrentFormatterCore() ?? DataType.Real.CreateLocalizedFormatter();
		}

		[DoNotUseOutsideAssembly]
		internal CurveExpressionReferenceItemDetail()
			: base("Expression") {
		}

		private CurveExpressionReferenceItemDetail(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

	}
}
