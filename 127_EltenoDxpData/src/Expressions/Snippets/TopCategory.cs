using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet for applying a top category function to any aggregation of a column.
	/// </summary>
	sealed class TopCategory : ExpressionSnippet
	{
		/// <summary>
		/// Gets the key used for identifying the category column in the snippet pattern.
		/// </summary>
		public static string CategoryColumnKey
		{
			get { return "CategoryColumn"; }
		}

		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.TopCategory_DisplayName; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public override string Pattern
		{
			get
			{
				// For each cell, the category whose aggregated value equals the maximum over all
				// categories is kept; ties keep several, and UniqueConcatenate joins them.
				return
					"UniqueConcatenate(If(" +
					"Max(_::AggMethodName(_.ColumnName) OVER (Intersect(_." + CategoryColumnKey + "))) OVER (Intersect())" +
					"=" +
					"_::AggMethodName(_.ColumnName) OVER (Intersect(_." + CategoryColumnKey + "))" +
					",_." + CategoryColumnKey + ",null))";
			}
		}

		public override bool CanBeUsedOn(DataTable dataTable, Visuals.PlotDataConfiguration plotDataConfiguration, AxisExpressionParsed expression, QualifiedName qualifiedName, System.Predicate<DataType> isSupportedDataType, string aggregationMethodName)
		{
			// No supported on external tables.
			if (dataTable.IsExternal)
				return false;

			// Not supported with cross-table expressions.
			if (dataTable != plotDataConfiguration.DataTable)
				return false;

			// Verify we have a (potential) category column.
			if (!isSupportedDataType(DataType.String))
				return false;

			// Do the rest of the work in the base class.
			return base.CanBeUsedOn(dataTable, plotDataConfiguration, expression, qualifiedName, isSupportedDataType, aggregationMethodName);
		}

		/// <summary>
		/// Gets the display name of this snippet for the given expression.
		/// Used as a way to display a more contextual display name for the snippet, rather than the standard display name.
		/// </summary>
		/// <param name="match">The expression pattern match to check.</param>
		/// <param name="displayName">The returned display name, if any was returned.</param>
		/// <returns>Whether a display name was returned.</returns>
		public override bool TryGetDisplayNameOverride(ExpressionPatternMatch match, out string displayName)
		{
			QualifiedName columnName, categoryColumnName;
			string aggMethodName;
			// Any missing piece falls back to the registry's generic naming.
			if (!match.TryGetColumnName("ColumnName", out columnName) ||
				!match.TryGetColumnName(CategoryColumnKey, out categoryColumnName) ||
				!match.TryGetFunctionName("AggMethodName", out aggMethodName))
			{
				//// Unable to get all arguments. Use the default display name.
				displayName = null;
				return false;
			}

			// This is a connected expression, so create a simplified display name
			// instead, with an override function.
			displayName = Internal.Utilities.Localization.Format(Properties.Resources.TopCategory_DisplayNameOverride,
				categoryColumnName.Name, aggMethodName, columnName.Name);
			return true;
		}

		/// <summary>
		/// Assigns the variables for this snippet. Can be overridden if the snippet pattern uses operators that are context sensitive.
		/// </summary>
		/// <param name="view">The current Data View.</param>
		/// <param name="plotDataConfiguration">The current PlotDataConfiguration.</param>
		/// <param name="template">The current template.</param>
		/// <param name="axisName">The current axisName.</param>
		protected override void AssignVariables(DataView2WithHierarchies view,
			Visuals.PlotDataConfiguration plotDataConfiguration,
			ExpressionPatternMatch template, string axisName)
		{
			// Wildcard replacement cannot be applied on references, so we need to manually set a column here.
			template.AssignColumnName(CategoryColumnKey, new QualifiedName(GetPreferredCategoryColumn(plotDataConfiguration), string.Empty));
		}

		private static string GetPreferredCategoryColumn(Visuals.PlotDataConfiguration plotDataConfiguration)
		{
			var dataTable = plotDataConfiguration.DataTable;
			// Without a table no category can be chosen, giving an empty name.
			if (dataTable == null)
				return string.Empty;

			// A set, so a column used on several axes counts once.
			var columnsFromPlot = new HashSet<DataColumn>();
			foreach (var axis in plotDataConfiguration.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
			{
				foreach (var columnNames in axis.HierarchyExpression.ColumnNamesQualified)
				{
					DataColumn dc;
					// Lookup is by name only; table qualification from the hierarchy is ignored.
					if (dataTable.Columns.TryGetValue(columnNames.Name, out dc))
						columnsFromPlot.Add(dc);
				}
			}

			var dataColumn = plotDataConfiguration.DataTable.Columns.FindCategoricalColumn(columnsFromPlot);
			if (dataColumn == null)
				dataColumn = plotDataConfiguration.DataTable.Columns.FindCategoricalColumn(new HashSet<DataColumn>());
			if (dataColumn == null)
				return string.Empty;

			return dataColumn.Name;
		}
	}
}
