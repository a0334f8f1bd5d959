using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Immutable settings for one axis expression; StripOverHierarchies returns a new instance
	/// rather than changing this one.
	/// </summary>
	internal class PlotDataExpressionColumnConfiguration
	{
		private readonly AxisExpressionParsed expression;
		private readonly bool isInner;
		private readonly string id;
		private readonly QualifiedName columnName;
		private readonly DataType dataType;
		private readonly bool generateNumericColumn;
		private readonly ColumnOrigin origin;

		/// <summary>
		/// Creates the instance.
		/// </summary>
		/// <param name="expression">The axis expressions</param>
		/// <param name="isInner">When true the axis expressions is inner, otherwise outer</param>
		/// <param name="id">The identifier used for generating column names.</param>
		/// <param name="columnName">The naming and hierarchies to use.</param>
		/// <param name="dataType">The datatype of the final column.</param>
		/// <param name="generateNumericColumn">True when a numeric representation of it is needed.</param>
		/// <param name="origin">Column origin</param>
		public PlotDataExpressionColumnConfiguration(AxisExpressionParsed expression, bool isInner, string id,
			QualifiedName columnName, DataType dataType, bool generateNumericColumn, ColumnOrigin origin)
		{
			this.expression = expression;
			this.isInner = isInner;
			this.id = id;
			this.columnName = columnName;
			this.dataType = dataType;
			this.generateNumericColumn = generateNumericColumn;
			this.origin = origin;
		}

		/// <summary>
		/// Gets column name
		/// </summary>
		public QualifiedName ColumnName
		{
			get { return this.columnName; }
		}

		/// <summary>
		/// Gets a flag indicating that a numeric column should also be added.
		/// </summary>
		public bool GenerateNumericColumn
		{
			get { return this.generateNumericColumn; }
		}

		/// <summary>
		/// Gets the indentifier to use as part of column names.
		/// </summary>
		public string Id
		{
			get { return this.id; }
		}

		/// <summary>
		/// Gets a value indicating wheter the configuration should define an inner axis or not.
		/// </summary>
		public bool IsInner
		{
			get { return this.isInner; }
		}

		/// <summary>
		/// Gets the axis expression
		/// </summary>
		public AxisExpressionParsed Expression
		{
			get { return this.expression; }
		}

		/// <summary>
		/// Gets a value indicating wheter the configuration is empty or not.
		/// An empty configuration represents a logical data model no columns, which typically is the case when
		/// no row data expressions are used on an axis with it's category = empty. 
		/// </summary>
		public bool IsEmpty
		{
			get { return (this.expression == null); }
		}

		/// <summary>
		/// Gets the data type of the final column.
		/// </summary>
		public DataType DataType
		{
			get { return this.dataType; }
		}

		/// <summary>
		/// Gets a value indicating whether the set of columns defined by this configuration
		/// needs a column smearing operation to work properly or not.
		/// </summary>
		public bool NeedsColumnSmearingForRules
		{
			get
			{
				// With no post-aggregate expression there is nothing that could read the final
				// value, so smearing is always needed.
				if (!Expression.HasPostAggregateExpression)
					return true;

				// Every column of every post-aggregate expression is scanned; one name ending in
				// the final-value suffix is enough to make smearing unnecessary.
				bool containsFinalValue = false;
				foreach (ColumnExpressionParsed parsedPostExpression in Expression.PostAggregateExpressions)
				{
					foreach (QualifiedName columnName in parsedPostExpression.ColumnNamesQualified)
					{
						// Ordinal comparison, so the suffix must match exactly in case and
						// characters; for example "X.FinalValue" matches, "X.finalvalue" does not.
						if (columnName.Name.EndsWith(PlotDataModelNames.AxisFinalValueSuffix, System.StringComparison.Ordinal))
						{
							containsFinalValue = true;
						}
					}
				}
				return !containsFinalValue;
			}
		}

		public ColumnOrigin Origin
		{
			get
			{
				return this.origin;
			}
		}

		/// <summary>
		/// Creates a new expression configuration, by stripping the provided hierarchies.
		/// </summary>
		/// <param name="hierarchies">The hierarchies to strip.</param>
		/// <param name="columnToReplaceWithInPostAggregation">
		/// The column to reference in post-aggregate expressions instead of hierarchies.
		/// </param>
		public PlotDataExpressionColumnConfiguration StripOverHierarchies(IEnumerable<string> hierarchies, string columnToReplaceWithInPostAggregation, HashSet<string> groupingColumns)
		{
			// A set, so a hierarchy listed twice is stripped only once.
			HashSet<QualifiedName> hierarchiesToStrip = new HashSet<QualifiedName>();

			foreach (string table in hierarchies)
			{
				//backwards compatibility - hierarchies are stored without postfix
				hierarchiesToStrip.Add(new QualifiedName(table, string.Empty));
			}

			AxisExpressionParsed newExpression = this.Expression;

			// With no hierarchies the expression is kept as is, but the annotations below are
			// still added.
			if (hierarchiesToStrip.Count > 0)
				newExpression = newExpression.StripHierarchyFromOverExpressions(hierarchiesToStrip, columnToReplaceWithInPostAggregation);

			// Add all attached annotations
			newExpression = newExpression.AddDisableOverExpressionOptimizationsAnnotations(groupingColumns);

			// Only the expression changes; id, name, type, numeric flag and origin are carried
			// over unchanged.
			return new PlotDataExpressionColumnConfiguration(
				newExpression,
				this.isInner,
				this.id,
				this.columnName,
				this.dataType,
				this.generateNumericColumn,
				this.origin);
		}
	}
}
