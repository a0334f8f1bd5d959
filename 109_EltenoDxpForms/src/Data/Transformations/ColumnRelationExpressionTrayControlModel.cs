/*
 * Configures the expression tray so it holds a single column expression built from row methods
 * that pass ColumnRelationExpression.RowMethodFilter. Columns whose values are cube measures are
 * hidden, and aggregation suggestions are refused. For a given column, the tray offers only
 * methods that can take that column's data type. The custom expression dialog starts from the
 * tray's first expression.
 */
namespace Elteno.Dxp.Forms.Data.Transformations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Computations.Internals;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Forms.Data.Ncfe;
	using Elteno.Dxp.Forms.Visuals;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Expression tray model that allows a single column expression built from row methods.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColumnRelationExpressionTrayControlModel : ExpressionTrayControlModel
	{
		/// <summary>
		/// Passed on to the ColumnRelationExpression built for the custom expression dialog.
		/// </summary>
		private readonly bool disableColumnAndTableProperties;

		/// <summary>
		/// Creates a new <see cref="ColumnRelationExpressionTrayControlModel"/>.
		/// </summary>
		public ColumnRelationExpressionTrayControlModel(IDataTable table, IEnumerable<ColumnExpressionParsed> expressions, IServiceProvider serviceProvider, bool disableColumnAndTableProperties)
			: base(table, expressions, serviceProvider, ModelOptions.DisableMultipleExpressions)
		{
			this.disableColumnAndTableProperties = disableColumnAndTableProperties;
		}

		internal override Predicate<IDataColumn> ColumnIncludePredicate
		{
			get
			{
				return column =>
				{
					// Columns that are not DataColumn are always included; a DataColumn is
					// excluded only when its values are a cube measure.
					DataColumn dataColumn = column as DataColumn;
					return dataColumn == null || !dataColumn.Values.IsCubeMeasure;
				};
			}
		}

		internal override string MethodMenuString
		{
			get { return Properties.Resources.RowMethodExpressionTrayControlModelMenu; }
		}

		internal override bool ShowCustomExpressionDialogOnRightClick
		{
			get { return true; }
		}

		internal override ExpressionBase CreateExpressionBaseForCustomExpressionUI()
		{
			ColumnRelationExpression expressionBase = new ColumnRelationExpression(this.DataTable, Localization.Format(Properties.Resources.DisplayNameLabel), this.disableColumnAndTableProperties);
			// A valid expression is pretty-printed with comments; an invalid one is passed as its
			// raw input string so the user's text is kept.
			if (this.FirstExpression.IsValid)
			{
				expressionBase.Expression = this.FirstExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments);
			}
			else
			{
				expressionBase.Expression = this.FirstExpression.InputString;
			}

			return expressionBase;
		}

		internal override string GetSuggestedAggregationMethod(DataType dt)
		{
			// Always throws, since aggregation methods have no place in this tray.
			throw new NotSupportedException("Aggregation methods are not allowed in this context.");
		}

		internal override ColumnExpressionParsed GetColumnExpressionParsed(string expression, int index)
		{
			// The index is ignored; every expression is built as a column-name expression.
			return ExpressionParser.BuildColumnNameExpression(expression);
		}

		internal override IEnumerable<IPublicMethod> GetMethods(string expression)
		{
			// Looks up the named column's data type; the methods offered below must accept it.
			DataType dataType = this.DataTable[expression].Properties.DataType;
			IEnumerable<IPublicMethod> rowMethods = this.DataTable.MethodRegistry.GetPublicMethods(new[] { DataMethodCategory.ColumnMethod }).Where(ColumnRelationExpression.RowMethodFilter.IsIncluded);

			Func<IPublicMethod, bool> acceptsDataType = method =>
			{
				DataAdapterMethodWrapper wrapper = method as DataAdapterMethodWrapper;
				// A wrapped row method qualifies only with exactly one argument of the column's
				// data type; with an Integer column, a one-argument Integer method is offered and
				// a two-argument method is not.
				if (wrapper != null && wrapper.IsRowMethod)
				{
					return wrapper.ArgumentTypes.Count == 1 && wrapper.ArgumentTypes[0].DataType == dataType;
				}

				INcfeMethod ncfeMethod = method as INcfeMethod;
				if (ncfeMethod != null)
				{
					// A method of this kind qualifies when it defines a return type for the
					// column's calculation type.
					CalculationType calculationType = dataType.CalculationType;
					return ncfeMethod.GetReturnType(new[] { calculationType }) != null;
				}

				// Any other kind of method is never offered.
				return false;
			};

			return rowMethods.Where(acceptsDataType);
		}

		internal override IEnumerable<string> GetStandardMethods()
		{
			// Unlike GetMethods, this lists the names of all filtered row methods without checking
			// data types.
			return this.DataTable.MethodRegistry.GetPublicMethods(new[] { DataMethodCategory.ColumnMethod })
				.Where(ColumnRelationExpression.RowMethodFilter.IsIncluded)
				.Select(publicMethod => publicMethod.Name);
		}
	}
}
