using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Diagnostics;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Represents a view of data.
	/// </summary>
	/// <threadsafety instance="true"/>
	[Serializable]
	[ApiVersion("2.0")]
	[NotPersisted]
	public sealed class DataView : DataTable {
		#region Knitting
		/// <summary>
		/// The names of runtime properties on <see cref="DataView"/> objects and its 
		/// children.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DataTable.PropertyNames {
			/// <summary>
			/// Don't call, this is a holder class for static properties only.
			/// </summary>
			protected PropertyNames() {}

			/// <summary>
			/// The name of the base map property of a <see cref="DataView"/> instance.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName BaseMap = DocumentNode.PropertyNames.CreatePropertyName("BaseMap");

			/// <summary>
			/// The name of the base table property of a <see cref="DataView"/> instance.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName BaseTable = DocumentNode.PropertyNames.CreatePropertyName("BaseTable");

			/// <summary>
			/// The name of the valid property of a <see cref="DataView"/> instance.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IsValid = DocumentNode.PropertyNames.CreatePropertyName("IsValid");
		}

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataView));

		static readonly StatelessDependencyDeclarer BaseTableTrigger = BaseTableTrigger_;
		static readonly StatelessDependencyDeclarer BaseMapTrigger = BaseMapTrigger_;
		/// <summary>
		/// Raises BaseTable changes when the producer's SourceTable property changes, so listeners
		/// on the view see source table swaps.
		/// </summary>
		static Trigger BaseTableTrigger_(DocumentNode node) {
			return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node,
				PropertyNames.ColumnProducer, DataViewColumnProducer.PropertyNames.SourceTable);
		}
		static Trigger BaseMapTrigger_(DocumentNode node) {
			return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node,
				PropertyNames.ColumnProducer, DataColumnProducer.PropertyNames.Columns);
		}

		/// <summary>
		/// Create a dataview using the given expression on the supplied table.
		/// </summary>
		private DataView(string name, QueryExpressionParsed expression, DataTable sourceTable,
			IList<DataSelection> additionalSelections,
			string rowIndexColumn, IList<string> groupByNames, Dictionary<string, string> groupByViewAliases,
			uint visibleColumnCount, string whereQuery)
			: base(name, (DataColumnProducer)null, false, true, false) {
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("expression", expression);
			Robustness.ValidateArgumentNotNull("sourceTable", sourceTable);
			Robustness.ValidateArgumentNotNull("additionalSelections", additionalSelections);

			// The view's data comes entirely from this producer, and BaseTable and BaseMap read it
			// back by casting Producer.
			AddColumnProducer(new DataViewColumnProducer(name, expression, sourceTable, additionalSelections,
				rowIndexColumn, groupByNames, groupByViewAliases, visibleColumnCount, whereQuery));

			// Event relays are not serialized, so both constructors must recreate them.
			InitRuntimeProperties();
		}

		DataView(SerializationInfo info, StreamingContext context)
			: base(info, context) {

			InitRuntimeProperties();
		}

		#endregion

		#region PropertyAccessors

		/// <summary>
		/// Gets the base table of the view, that is the table the view is created from.
		/// </summary>
		[ApiVersion("2.0")]
		public DataTable/*!*/ BaseTable {
			get { return ((DataViewColumnProducer)this.Producer).SourceTable; }
		}

		/// <summary>
		/// Gets the base map of the <see cref="DataView"/>. A <see cref="DataView"/>'s
		/// <see cref="BaseMap"/> may differ from its <see cref="BaseTable"/>'s
		/// <see cref="DataTable.Columns">Columns</see>, when for instance the 
		/// <see cref="DataView"/>'s <see cref="DataTable"/> indicates <see cref="DataColumn.IsHidden">
		/// hidden</see> columns.
		/// </summary>
		[ApiVersion("2.0")]
		public /*!*/BaseMap BaseMap {
			get { return ((DataViewColumnProducer)this.Producer).BaseMap; }
		}

		/// <summary>
		/// Gets whether the view is valid or not. A backing view may become invalid upon an
		/// update to the source table in which that column is removed or renamed.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsValid {
			get {
				// The view is valid only while it still has a base table and its producer reports
				// validity. A change to the source, such as a removed column, can make it invalid.
				return this.BaseTable != null && this.Producer.IsValid.IsValid;
			}
		}
		#endregion

		#region DataProperties

		/// <summary>
		/// Gets whether a DataView can have its own linked datasource
		/// </summary>
		internal override bool CanUseLinkedData {
			get { return true; }
		}

		#endregion
		#region IDataColumnProducerDown Members
		/// <summary>
		/// Follows BaseTable through nested views down to the first table that is not a DataView.
		/// </summary>
		internal DataTable RootTable {
			get {
				var table = BaseTable;
				if (table is DataView dataView)
					return dataView.RootTable;
				return table;
			}
		}

		#endregion

		/// <summary>
		/// Creates the DataView
		/// </summary>
		internal static DataView CreateView(
			string name,
			IEnumerable<string> columnExpressions,
			IEnumerable<DataColumn> groupByColumns,
			IEnumerable<ImmutablePair<string, SortOrder>> sortBy,
			DataTable baseTable,
			IList<DataSelection> baseSelections,
			DataSelectionCombinationMethod markingCombinationMethod,
			DataManager dataManager) {
			#region PreChecks
			Robustness.ValidateArgumentNotNull("columnExpressions", columnExpressions);
			Robustness.ValidateArgumentNotNull("baseTable", baseTable);
			Robustness.ValidateArgumentNotNull("baseSelections", baseSelections);
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			NameString.ValidateNameArgument("name", name);
			#endregion

			#region BackgroundInfo
			/*
			 *  Mapping from DataViewDefinition
			 *  "SELECT Sepal_Length, Sepal_Width FROM \"Marked\" WHERE Mark_1 GROUP BY Sepal_Length, Sepal_Width ORDER BY Sepal_Length, Sepal_Width";
			 *  
			 *  ColumnExpressions:  "SELECT ..."
			 *  GroupBy:            "GROUP BY ..."
			 *  SortBy:             "ORDER BY ..."
			 *  BaseTable:          "FROM \"Marked\""
			 *  PredicateClause:    "WHERE Mark_1"
			 * 
			 *  The predicate clause is made up from the base selections of the source table. 
			 *  There are baseSelection of at least three categories:
			 *	- Filter
			 *	- Mark
			 *	- Other
			 *  This calls for specialized code to generate the predicate clause.
			 * 
			 * BASICS for QualifiedNames and Identifiers:
			 * 
			 *   Expectation is that user enters:
			 *   :          Goodness KPI Results
			 *   "Goodness KPI Results" (expects a quoted string constant, could also be: 'Goodness KPI Results')
			 *   :           Sepal Width
			 *   "Sepal Width"
			 *   :           Sepal_Length
			 *   "Sepal_Length"
			 *   :           ("Sepal_Length")
			 *   "Sepal_Length"
			 *   :           Sepal_Length AS "Goodness KPI Results"
			 *   "Sepal_Length" As "Goodness KPI Results"
			 *   :           Sepal_Length as Fisk
			 *   "Sepal_Length" as "fisk"
			 *   :           avg(Sepal_Length) as "Avg Sepal Length"
			 *   avg("Sepal_Length") as "Avg Sepal Length"
			 *   :           (avg(Sepal_Length) + avg(Petal_Length)) + avg(Petal_Width) as Weird
			 *   "Sepal_Length" + "Petal_Length" + "Petal_Width" as "Weird"
			 *   : Sepal_Length + Petal_Length + Petal_Width as Weird
			 * 	 "Sepal_Length" + "Petal_Length" + "Petal_Width" as "Weird"
			 * 
			 */
			#endregion

			var sortByAsArray = new List<ImmutablePair<string, SortOrder>>();

			if (sortBy != null) {
				sortByAsArray.AddRange(sortBy);
			}

			// A null groupByColumns is treated as no grouping, and a null sortBy as no sorting.
			groupByColumns = groupByColumns ?? new List<DataColumn>();

			#region Verifying GroupBy columns
			var groupByNames = new List<string>();
			foreach (var groupByColumn in groupByColumns) {
				if (groupByColumn == null) {
					throw new ArgumentException("The group by columns may not be null.");
				}
				// A group-by column must belong directly to baseTable. Columns of another table,
				// or of a table the view derives from, are rejected.
				var parentTable = groupByColumn.Context.GetAncestor<DataTable>();
				if (parentTable == null || baseTable != parentTable) {
					throw new ArgumentException(Localization.FormatInvariant(
						"The group by column '{0}' is not part of the baseTable", groupByColumn.Name));
				}
				// Duplicate group-by columns are collapsed, keeping the order of first appearance.
				// That order drives GROUP BY and the default ORDER BY.
				if (!groupByNames.Contains(groupByColumn.Name)) {
					groupByNames.Add(groupByColumn.Name);
				}
			}
			#endregion

			var columnExpressionsSB = new StringBuilder();

			/* -------- "SELECT "
			 * Padding required, as we then later
			 * on add on each column expression on the form
			 * ", expr AS alias"
			 */
			columnExpressionsSB.Append("SELECT ");
			bool isFirstIteration = true;

			uint visibleColumnCount = 0;

			#region IterateColumnExpressions

			var usedColumnAliases = new HashSet<string>();
			var groupByToAliasMapping = new HashSet<string>(groupByNames);

			var groupByViewAliases = new Dictionary<string, string>();
			var typeCheckContext = new QualifiedTypeCheckContext(baseTable, null);
			bool hasParsedAggregationMethods = false;
			var hasParsedNonAggregations = new HashSet<string>();
			foreach (var columnExpression in columnExpressions) {
				var parsedColumnExpression = ColumnExpressionParsed.Create(columnExpression, dataManager);

				if (!parsedColumnExpression.IsValid) {
					throw new ExpressionParseException(Localization.FormatInvariant(
						"The column expression '{0}' could not be parsed", columnExpression));
				}
				// Expressions are qualified against the base table and type checked, which also
				// detects aggregation use. The unqualified text is what goes into the query.
				var typecheckedColumnExpression = parsedColumnExpression.QualifyNames(baseTable.Name).CreateTypecheckedExpression(typeCheckContext, baseTable.Name);
				
				hasParsedAggregationMethods |= typecheckedColumnExpression.ContainsAggregationMethod();
				hasParsedNonAggregations.AddRange(typecheckedColumnExpression.GetColumnsNotInsideAggregationMethods());

				// skip on first, as we do not need the seperator
				// '", "'
				if (isFirstIteration) {
					isFirstIteration = false;
				}
				else {
					columnExpressionsSB.Append(", ");
				}

				// append the column expression, which looks like
				// '"ColumnName1" + "ColumnName2" AS "Expression_1"'
				columnExpressionsSB.Append(parsedColumnExpression.Expression);

				// user the expression and the names already in the view in
				// order to create a unique, valid, escaped name for it
				string escapedName = DataViewDefinition2.CreateValidName(parsedColumnExpression.SyntaxTree, usedColumnAliases);
				Utilities.AppendAlias(columnExpressionsSB, escapedName);

				// build a mapping from column in group by to view column, as we only have to add
				// the group by columns that are not already existing ("group by" not mapping to
				// any of the named columns above)
				if (parsedColumnExpression.IsSimpleColumn) {
					foreach (var columnName in parsedColumnExpression.ColumnNamesQualified) {
						// Only the first simple column expression that selects a group-by column
						// becomes its alias. Later duplicates keep their own aliases but are not
						// used for grouping or ordering.
						if (groupByToAliasMapping.Contains(columnName.Name) && !groupByViewAliases.ContainsKey(columnName.Name)) {
							groupByViewAliases.Add(columnName.Name, escapedName);
						}
					}
				}

				visibleColumnCount++;
			}
			#endregion

			// Aggregated mode applies when any group-by column was given, or when the expressions
			// use aggregation and no column appears outside one. Example: "avg(x)" alone is
			// aggregated, while "avg(x), y" without group-by is not, and then gets a row index
			// column instead of a grouping check.
			var lastColumnWasAggregation = groupByNames.Count > 0 || (hasParsedAggregationMethods && hasParsedNonAggregations.Count == 0);
			if (lastColumnWasAggregation) {
				// Check that every column used outside an aggregation method
				// is one of the group by columns.
				//
				// Note: When GROUP BY is present, we add padding after the select statement
				// we just parsed. --> '..., SUM("Sepal Length")' --> '..., SUM("Sepal Length"), "Petal Length", "Species"
				foreach (var parsedNonAggregation in hasParsedNonAggregations) {
					// Every column used outside an aggregation method must be a group-by column,
					// otherwise the query cannot be evaluated per group. The check runs against
					// the group-by names, not the view aliases, because the names collected here
					// are base table column names.
					if (!groupByToAliasMapping.Contains(parsedNonAggregation)) {
						throw ExpressionTypeException.ColumnNotInGroupByClause(parsedNonAggregation);
					}
				}
			}

			#region AddGroupByColumnsNotInSelectStatement
			foreach (var groupByName in groupByNames) {
				// Only group-by columns that no plain column expression already selected are
				// appended, so a grouped column shows up once in the view. Example: with "Species"
				// selected and grouped on "Species" and "Color", only "Color" is added here.
				if (!groupByViewAliases.ContainsKey(groupByName)) {
					// after processing the user specified expressions, we'll need to append the
					// group by columns that are not already rendered.

					// '..., "Avg Sepal_Length"' -->
					// '..., "Avg Sepal_Length", Sepal_Length'
					// Note: Not using QualifyName, as the
					// columnName does not contain the tablename
					// expected format of QualifyName is
					// "Iris, "Sepal Length"
					columnExpressionsSB.Append(", ");
					columnExpressionsSB.Append(ExpressionUtilities.EscapeIdentifier(groupByName));

					string escapedName = DataViewDefinition2.CreateValidName(groupByName, usedColumnAliases);
					Utilities.AppendAlias(columnExpressionsSB, escapedName);
					groupByViewAliases.Add(groupByName, escapedName);
				}
			}
			#endregion

			#region Filter/Mark expression
			string _rowIndexColumnName = null;
			// Non-aggregated views carry the internal row index under the fixed alias "__RowId__",
			// which lets view rows be traced back to source rows. Aggregated rows have no single
			// source row, so they get no index.
			if (!lastColumnWasAggregation) {
				// When there were no column expressions, the row index is the first select item
				// and needs no leading separator.
				if (isFirstIteration) {
					isFirstIteration = false;
				}
				else {
					columnExpressionsSB.Append(", ");
				}
				columnExpressionsSB.Append("_InternalRowIndex()");
				_rowIndexColumnName = "__RowId__";
				Utilities.AppendAlias(columnExpressionsSB, _rowIndexColumnName);
			}
			string whereQuery = null;
			columnExpressionsSB.Append(" FROM ");
			// FROM Petal_Length_ASC_View_3_3
			//		^ This is where we are at now
			columnExpressionsSB.Append(baseTable.NameEscapedForExpression);

			// Without base selections the query has no WHERE clause and whereQuery stays null.
			if (baseSelections.Count > 0) {
				columnExpressionsSB.Append(" WHERE ");

				var whereClause = new StringBuilder();
				// First, filters
				// Second, marking
				// Third, others
				bool hasAppendedWhereClause = AppendWhereClausePart(whereClause, true,
					DataSelectionCategory.Filter, DataSelectionCombinationMethod.Intersection, baseSelections, baseTable);

				// Only marking uses the caller's combination method. Filters and other selections
				// are always intersected.
				hasAppendedWhereClause |= AppendWhereClausePart(whereClause, !hasAppendedWhereClause,
					DataSelectionCategory.Mark, markingCombinationMethod, baseSelections, baseTable);

				// The result is not needed, because nothing is appended after this part.
				AppendWhereClausePart(whereClause, !hasAppendedWhereClause,
					DataSelectionCategory.Other, DataSelectionCombinationMethod.Intersection, baseSelections, baseTable);
					
				columnExpressionsSB.Append(whereClause);
				whereQuery = whereClause.ToString();
			}
			#endregion

			#region GroupBy

			if (groupByNames.Count > 0) {
				columnExpressionsSB.Append(" GROUP BY ");
				var seperator = string.Empty;
				foreach (var groupByName in groupByNames) {
					columnExpressionsSB.Append(seperator);
					seperator = ", ";
					columnExpressionsSB.Append(ExpressionUtilities.EscapeIdentifier(groupByName));
				}
			}
			#endregion

			#region Sort By
			if (sortByAsArray.Count > 0) {
				var orderBy = new StringBuilder(" ORDER BY ");
				var seperator = string.Empty;
				foreach (var sortColumn in sortByAsArray) {
					orderBy.Append(seperator);
					seperator = ", ";

					// Sort column names are escaped as identifiers and placed verbatim, so they
					// must name columns the query can resolve.
					orderBy.Append(ExpressionUtilities.EscapeIdentifier(sortColumn.First));

					if (sortColumn.Second == SortOrder.Ascending) {
						orderBy.Append(" ASC");
					}
					else {
						orderBy.Append(" DESC");
					}
				}

				columnExpressionsSB.Append(orderBy);
			}
			else if (groupByNames.Count > 0) {

				/* Problem to be aware of is that databases do not guarantee to return the results in
				 * the order they are grouped by, this therefore adds the group by coloumns such that the DataView is provided in a 
				 * ordered similarly to the Old Select DataView system.
				 */
				var orderBy = new StringBuilder(" ORDER BY ");
				var seperator = string.Empty;
				foreach (var groupByName in groupByNames) {
					orderBy.Append(seperator);
					seperator = ", ";

					System.Diagnostics.Debug.Assert(groupByViewAliases.ContainsKey(groupByName),
						Localization.FormatInvariant("Expected mapping from the group by name '{0}' to the view column aliases not found", groupByName));

					// Sorting refers to the view column alias, since a group-by column may have
					// been selected under a different alias name.
					orderBy.Append(ExpressionUtilities.EscapeIdentifier(groupByViewAliases[groupByName]));
					orderBy.Append(" ASC");
				}

				columnExpressionsSB.Append(orderBy);
			}
			#endregion

			var dataViewDefinition2 = columnExpressionsSB.ToString();
			#region CreateDataView
			using (Timing.BeginBlock("DataView.CreateView")) {
				if (TraceLogger.IsTraceEnabled(Log)) {
					TraceLogger.Trace(Log, Localization.FormatInvariant("New DataView. Expression: {0}", dataViewDefinition2));
				}
				// The assembled text is parsed again as a whole query and qualified against the
				// base table name before the view is built.
				var expression = QueryExpressionParsed.Create(dataViewDefinition2);
				expression = expression.QualifyNames(baseTable.Name);
				return new DataView(name, expression, baseTable, baseSelections,
					_rowIndexColumnName, groupByNames,
					groupByViewAliases, visibleColumnCount,
					whereQuery);
			}
			#endregion
		}

		/// <summary>
		/// <para>
		/// This method appends a where-clause based on the given category. The combination method specifies
		/// how there currently will be combined in the <paramref name="category"/> (Eg. Filter/((Filter1 and Filter2) or Filter3)).
		/// Currently <see cref="DataSelectionCombinationMethod.None"/> is considered like <see cref="DataSelectionCombinationMethod.Intersection"/> (Eg. and).
		/// </para>
		/// </summary>
		/// <returns><c>true</c> iff there where appended part of the where clause.</returns>
		static bool AppendWhereClausePart(StringBuilder query, bool isFirstPart, DataSelectionCategory category,
			DataSelectionCombinationMethod combinationMethod, IList<DataSelection> selections, DataTable baseTable) {
			// Returns false and appends nothing when no selection has the category. When it
			// writes, the part is wrapped in parentheses, for example " AND (Mark1 OR Mark2)".
			bool isFirst = true;
			// Any method other than Intersection joins with OR. Only Intersection gives AND.
			var seperator = combinationMethod == DataSelectionCombinationMethod.Intersection ? " AND " : " OR ";
			foreach (var selection in selections) {
				if (selection.Category != category) {
					continue;
				}
				if (isFirst) {
					if (!isFirstPart) {
						query.Append(" AND ");
					}
					// This is the opening brace. It is needed because marking selections
					// may be combined with an OR, while the parts are combined with an AND.
					// Eg. (Filter1 AND Filter2) AND (Mark1 OR Mark2)
					query.Append('(');
					isFirst = false;
				}
				else {
					query.Append(seperator);
				}
				query.Append(ExpressionUtilities.CreateSelectionExpression(selection.Name, baseTable.Name));
			}

			if (!isFirst) {
				/* Closing the brace as discussed above. */
				query.Append(')');
				return true;
			}
			return false;
		}

		private void InitRuntimeProperties() {
			CreateEventRelay(PropertyNames.BaseTable, BaseTableTrigger,
				EventRelayMode.DoNotPropagateViewEvents);
			CreateEventRelay(PropertyNames.BaseMap, BaseMapTrigger,
				EventRelayMode.DoNotPropagateViewEvents);
		}

		#region Persistence

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {

			base.GetObjectData(info, context);
		}

		#endregion
	}
}
