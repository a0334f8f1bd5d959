/*
 * Exposes the single axis expression at expressionIndex of a HeatMapMeasureAxis as an
 * IExpressionColumn, holding no expression of its own. Reads go to the axis's PlotExpression or
 * PlotExpressionTypeChecked at that index. Writes replace only that entry through
 * ReplaceAxisExpression and assign the resulting plot expression back to the axis. IsValid and
 * IsEmpty reflect the axis's whole plot expression rather than this one entry, and Dispose and
 * EnsureInvariants do nothing.
 */
using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[DoNotUseOutsideAssembly]
	internal sealed class HeatMapMeasureExpressionColumn : IExpressionColumn, IDisposable
	{
		private readonly HeatMapMeasureAxis measureAxis;
		private readonly int expressionIndex;

		internal HeatMapMeasureExpressionColumn(HeatMapMeasureAxis measureAxis, int expressionIndex)
		{
			this.measureAxis = measureAxis;
			this.expressionIndex = expressionIndex;
		}

		public string Expression
		{
			get { return measureAxis.PlotExpression.AxisExpressions[expressionIndex].PrettyPrint(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// The text is parsed in the context of the axis and accepted only if it is valid,
				// continuous and yields exactly one axis expression; anything else, such as text
				// that parses into two expressions, throws.
				PlotExpressionParsed parsed = PlotExpressionParsed.Create(value, measureAxis);
				if (parsed.IsValid && parsed.AxisExpressions.Count == 1 && parsed.IsContinuous)
				{
					InternalExpression = parsed.AxisExpressions[0];
				}
				else
				{
					throw ExceptionHelper.Argument("Not a valid expression for a HeatMapMeasureExpressionColumn: {0}",value);
				}
			}
		}

		#region IExpressionColumn Members

		bool IExpressionColumn.GenerateNumericColumn
		{
			get { return false; }
		}

		public string ErrorKey
		{
			get { return measureAxis.Name; }
		}

		bool IExpressionColumn.IsInner
		{
			get { return false; }
		}

		AxisExpressionParsed IExpressionColumn.InternalExpression
		{
			get { return InternalExpression; }
			set { InternalExpression = value; }
		}

		AxisExpressionTypeChecked IExpressionColumn.InternalExpressionTypeChecked
		{
			get { return measureAxis.PlotExpressionTypeChecked.Expression.AxisExpressions[expressionIndex]; }
		}

		bool IExpressionColumn.IsEmpty
		{
			get { return measureAxis.PlotExpression.IsEmpty; }
		}

		public bool IsValid
		{
			get { return measureAxis.PlotExpression.IsValid; }
		}

		public bool ErrorIfInvalid
		{
			get { return true; }
		}

		public Pair<string, string> InvalidWarningMessage
		{
			get { return null; }
		}

		/// <summary>
		/// The id is derived from the axis name and this column's expression index.
		/// </summary>
		string IExpressionColumn.Id
		{
			get { return PlotDataModel.GenerateColumnName(measureAxis.Name, expressionIndex); }
		}

		internal AxisExpressionParsed InternalExpression
		{
			get { return measureAxis.PlotExpression.AxisExpressions[expressionIndex]; }
			set
			{
				Robustness.ValidateArgumentNotNull("Expression", value);
				// The replacement produces a new plot expression that is assigned back to the
				// axis, so the change is visible through the axis and not just through this
				// object.
				measureAxis.PlotExpression = measureAxis.PlotExpression.ReplaceAxisExpression(value, expressionIndex);
			}
		}

		public void Dispose()
		{
		}

		bool IExpressionColumn.TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression)
		{
			// Both the parsed plot expression and the type-checked one must be valid; otherwise
			// the out value is null and the result is false.
			if (IsValid && measureAxis.PlotExpressionTypeChecked.IsValid)
			{
				expression = ((IExpressionColumn) this).InternalExpressionTypeChecked;
				return true;
			}

			expression = null;
			return false;
		}

		void IExpressionColumn.EnsureInvariants()
		{
		}

		#endregion
	}
}
