/*
 * Represents one error-bar entry: the ErrorBars of an axis together with the index of one
 * sub-expression in that axis's plot expression. Everything per level is looked up by the display
 * name of the sub-expression at that index. This covers the category key, the upper and lower
 * expressions and the data type check.
 */
using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Application.Visuals
{
	internal class ErrorBarsWrapper
	{
		private readonly ErrorBars errorBars;
		private readonly int subExpressionIndex;

		public ErrorBarsWrapper(ErrorBars errorBars, int subExpressionIndex)
		{
			this.errorBars = errorBars;
			this.subExpressionIndex = subExpressionIndex;
		}

		public override string ToString()
		{
			bool isTransposed = errorBars.Axis.IsTransposed;
			// XOR flips the title when the axis is transposed. For example, Y transposed gives
			// false ^ true = true, so the horizontal title is used.
			string axisTitle = errorBars.Axis.Name == "X" ^ isTransposed ? Resources.HorizontalAxisTitle : Resources.VerticalAxisTitle;
			var displayname = errorBars.Axis.PlotExpression.AxisExpressions[SubExpressionIndex].GetDisplayName(null);
			return Localization.Format(Resources.ErrorBarsPresentation, axisTitle, displayname);
		}

		public ErrorBars ErrorBars
		{
			get { return errorBars; }
		}

		/// <summary>
		/// Available only when the axis is continuous, its plot expression type-checks, and the
		/// data type of this sub-expression is supported by ErrorBars.
		/// </summary>
		public bool IsAvailable()
		{
			if (errorBars.Axis.AxisMode != AxisMode.Continuous)
			{
				return false;
			}

		    DataType dataType;
		    if ((!TryGetAxisDataType(out dataType)))
				return false;

            if (!ErrorBars.IsSupportedAxisDataType(dataType))
                return false;
			return true;
		}

		public CategoryKey Category
		{
			// Built from the display name alone, matching the one-element keys ErrorAxis uses for
			// IndexedEnabled and the expression lookups.
			get { return new CategoryKey(new object[] { AxisExpressionDisplayName }); }
		}

		public int SubExpressionIndex
		{
			get { return subExpressionIndex; }
		}

		public AxisExpressionParsed UpperExpression
		{
			// Yields null when error bars are disabled for this level, because
			// AnnotationExpressions stores null for such names.
			get
			{
				return errorBars.UpperErrorAxis.AnnotationExpressions[AxisExpressionDisplayName];
			}
		}

		public AxisExpressionParsed LowerExpression
		{
			get
			{
				return errorBars.LowerErrorAxis.AnnotationExpressions[AxisExpressionDisplayName];
			}
		}

		public bool TryGetAxisDataType(out DataType dataType)
		{
			PlotExpressionTypeChecked typechecked;
			if (!errorBars.Axis.PlotExpressionTypeChecked.TryGetExpression(out typechecked))
			{
				dataType = DataType.Undefined;
				return false;
			}
			dataType = typechecked.AxisExpressions[SubExpressionIndex].DataType;
          
		    return true;
		}

		/// <summary>
		/// Two wrappers are equal when they share the same ErrorBars (by its Equals) and the same
		/// index; GetHashCode combines the same two values.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ErrorBarsWrapper))
				return false;

			var other = (ErrorBarsWrapper)obj;

			return this.errorBars.Equals(other.errorBars) && this.subExpressionIndex.Equals(other.subExpressionIndex);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = 23;
				result = (result * 37) + errorBars.GetHashCode();
				return (result * 37) + subExpressionIndex.GetHashCode();
			}
		}

		private string AxisExpressionDisplayName
		{
			get { return errorBars.Axis.PlotExpression.AxisExpressions[SubExpressionIndex].GetDisplayName(null); }
		}
	}
}
