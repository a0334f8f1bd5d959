/*
 * Presents one entry of a measure axis's expression list as an expression column, with no copy of
 * the expression kept here: each read goes to the axis's current plot expression at a fixed index,
 * and each write replaces that entry on the axis. Setting the text parses it against the axis and
 * passes the single resulting entry on through InternalExpression. The Id joins the axis name and
 * the index through PlotDataModel.GenerateColumnName.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Exposes one expression of the measure axis of a cross table as an expression column,
	/// reading and writing through the axis.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTableExpressionColumn : IExpressionColumn
	{
		/// <summary>
		/// Serves both as the error key and as the base of the generated column id.
		/// </summary>
		private readonly string axisName;
		/// <summary>
		/// Position of the wrapped entry in the axis's expression list; every read indexes the
		/// current list with it, so it must stay below that list's count.
		/// </summary>
		private readonly int expressionIndex;
		private readonly Axis measureAxis;

		internal CrossTableExpressionColumn(string axisName, int expressionIndex, Axis measureAxis)
		{
			this.axisName = axisName;
			this.expressionIndex = expressionIndex;
			this.measureAxis = measureAxis;
		}

		public string Expression
		{
			get { return InternalExpression.PrettyPrint(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Only a valid text with exactly one axis expression is accepted; anything else
				// throws and leaves the axis unchanged.
				PlotExpressionParsed parsed = PlotExpressionParsed.Create(value, measureAxis);
				if (!parsed.IsValid || parsed.AxisExpressions.Count != 1)
				{
					throw ExceptionHelper.Argument("Not a valid expression for a CrossTableExpressionColumn: {0}", value);
				}

				InternalExpression = parsed.AxisExpressions[0];
			}
		}

		internal AxisExpressionParsed InternalExpression
		{
			get { return measureAxis.PlotExpression.AxisExpressions[expressionIndex]; }
			set
			{
				Robustness.ValidateArgumentNotNull("Expression", value);
				// The axis gets a whole new plot expression with only the entry at expressionIndex
				// replaced, so the other entries keep their values.
				measureAxis.PlotExpression = measureAxis.PlotExpression.ReplaceAxisExpression(value, expressionIndex);
			}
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

		public string ErrorKey
		{
			get { return axisName; }
		}

		bool IExpressionColumn.IsInner
		{
			get { return false; }
		}

		public bool IsValid
		{
			// Validity comes from the axis's whole plot expression, so every column built on the
			// same axis reports the same value.
			get { return measureAxis.PlotExpression.IsValid; }
		}

		bool IExpressionColumn.IsEmpty
		{
			get { return measureAxis.PlotExpression.IsEmpty; }
		}

		bool IExpressionColumn.GenerateNumericColumn
		{
			get { return false; }
		}

		public bool ErrorIfInvalid
		{
			get { return true; }
		}

		public Pair<string, string> InvalidWarningMessage
		{
			get { return null; }
		}

		string IExpressionColumn.Id
		{
			get { return PlotDataModel.GenerateColumnName(axisName, expressionIndex); }
		}

		bool IExpressionColumn.TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression)
		{
			// Both the parsed and the type-checked expressions must be valid before the indexed
			// expression is read.
			if (IsValid && measureAxis.PlotExpressionTypeChecked.IsValid)
			{
				expression = ((IExpressionColumn)this).InternalExpressionTypeChecked;
				return true;
			}

			expression = null;
			return false;
		}

		/// <summary>
		/// Nothing is stored here to keep consistent, since all values are read from the axis.
		/// </summary>
		void IExpressionColumn.EnsureInvariants()
		{
		}
	}
}
