using Enumerable = System.Linq.Enumerable; // Disambiguate Elteno.Dxp.Data.Expressions.Expression.Enumerable

using System;
using System.Diagnostics;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

using System.IO;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.Components {
	/// <summary>
	/// A structural class containing information about dimensions and measures.
	/// </summary>
	class DimensionDescription {

		private readonly string name;
		private readonly string expression;
		private enum DimensionType { None, Dimension, Measure };
		private readonly DimensionType type;
		private readonly object node;
		private readonly Action<Axis> modifyAxisAfterInitialization;

		/// <summary>
		/// Initializes a new description.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="expression">The axis expression.</param>
		/// <param name="isDimension">Indicates whether this is a dimension.</param>
		/// <param name="node">The axis node.</param>
		public DimensionDescription(string name, string expression, bool isDimension, object node) {
			this.name = name;
			this.expression = expression;
			// This constructor has no axis, so a description is never None.
			type = isDimension ? DimensionType.Dimension : DimensionType.Measure;
			this.node = node;
		}

		/// <summary>
		/// Initializes a new description.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="axis">The axis.</param>
		public DimensionDescription(string name, Axis axis) : this(name, axis, null) { }

		/// <summary>
		/// Initializes a new description with a callback for modifying the axis after its initialization.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="axis">The axis.</param>
		/// <param name="modifyAxisAfterInitialization">Method that modifies axis after its initialization.</param>
		public DimensionDescription(string name, Axis axis, Action<Axis> modifyAxisAfterInitialization)  {
			this.modifyAxisAfterInitialization = modifyAxisAfterInitialization;
			this.name = name;
			expression = axis.Expression;
			node = axis;
			// Axes with a time column are always dimensions, and the expression is not parsed for
			// them.
			if (axis.HasColumn && axis.DataType.IsTime) {
				type = DimensionType.Dimension;
				return;
			}
			// Called only for its effect on the axis; the result is dropped.
			PlotExpressionParsed.Create(axis.Expression, axis);
			type = (axis.AxisMode == AxisMode.Categorical) ? DimensionType.Dimension : DimensionType.Measure;
		}

		/// <summary>
		/// The name.
		/// </summary>
		internal string Name {
			get { return name; }
		}

		/// <summary>
		/// The axis expression.
		/// </summary>
		internal string Expression {
			get { return expression; }
		}

		/// <summary>
		/// Whether this is a dimension.
		/// </summary>
		internal bool IsDimension {
			get { return type == DimensionType.Dimension; }
		}

		/// <summary>
		/// Whether this is a measure.
		/// </summary>
		internal bool IsMeasure {
			get { return type == DimensionType.Measure; }
		}

		/// <summary>
		/// Whether this is a RowNumber(Continuous) dimension
		/// </summary>
		internal bool IsRowNumber {
			get {
				// A null or blank expression is not a row number dimension. IsColumnNames and
				// IsThenReferringAxisExpression do not check this, so they need a non-null
				// expression.
				if (string.IsNullOrWhiteSpace(expression)) {
					return false;
				}
				return expression.ContainsOrdinal(PlotExpressionParsed.RowNumberContinuous.PrettyPrint());
			}
		}

		/// <summary>
		/// Whether this is a ColumnNames dimension
		/// </summary>
		internal bool IsColumnNames {
			get {
				return Expression.ContainsOrdinal(PlotExpressionParsed.ColumnNamesCategorical.AxisExpressions[0].PrettyPrint());
			}
		}

		/// <summary>
		/// Whether the axis expression is referring referring
		/// </summary>
		internal bool IsThenReferringAxisExpression
		{
			get
			{
				// Case is ignored, so "then" also matches.
				return Expression.StartsWith("THEN", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// The axis node.
		/// </summary>
		internal object Node {
			get { return node; }
		}

		/// <summary>
		/// Performs modifying of settings that could not be done before because the axis property was not yet assigned.
		/// </summary>
		/// <param name="axis">Axis to modify.</param>
		internal void PerformAfterInitialization(Axis axis) {
			if (modifyAxisAfterInitialization == null) {
				return;
			}
			// The callback is left out by the two-argument axis constructor and always by the
			// expression constructor, so this does nothing in those cases.
			modifyAxisAfterInitialization.Invoke(axis);
		}
	}
}
