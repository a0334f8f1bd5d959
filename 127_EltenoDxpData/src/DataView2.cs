using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Collections;
using SearchableCollection = Elteno.Dxp.Data.Collections.SearchableCollection;
using Elteno.Dxp.Data.Hub;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework;

namespace Elteno.Dxp.Data
{
	/// <summary> 
	/// Base class for the live data model views.
	/// You will never have to interact with this class.
	/// </summary> 
	[Serializable]
	[NotPersisted]
	internal abstract class DataView2 : DocumentNode, IDataTable, IMarkableTable
	{
		#region PropertyNames

        /// <summary>
        /// PropertyNames
        /// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
            /// <summary>
            /// AdditionalSelections
            /// </summary>
			public static readonly PropertyName AdditionalSelections = CreatePropertyName("AdditionalSelections");
            /// <summary>
            /// Values
            /// </summary>
			public static readonly PropertyName Values = CreatePropertyName("Values");
            /// <summary>
            /// BaseResult
            /// </summary>
			public static readonly PropertyName BaseResult = CreatePropertyName("BaseResult");
            /// <summary>
            /// Columns
            /// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");
            /// <summary>
            /// ColumnsWithoutMarking
            /// </summary>
			public static readonly PropertyName ColumnsWithoutMarking = CreatePropertyName("ColumnsWithoutMarking");
            /// <summary>
            /// DataViewType
            /// </summary>
			public static readonly PropertyName DataViewType = CreatePropertyName("DataViewType");
            /// <summary>
            /// Name
            /// </summary>
			public static readonly PropertyName Name = CreatePropertyName("Name");
            /// <summary>
            /// SourceTable
            /// </summary>
			public static readonly PropertyName SourceTable = CreatePropertyName("SourceTable");
		}

		#endregion

		#region Private declarations

		private readonly UndoableCrossReferenceList<DataSelection> additionalSelections;

		private readonly DataViewType dataViewType;
		private readonly UndoableProperty<string> name;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataView2"/> class.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="additionalSelections">Selections</param>
		/// <param name="dataViewType">dataViewType</param>
		protected DataView2(string name, IEnumerable<DataSelection> additionalSelections, DataViewType dataViewType)
		{
			CreateProperty(PropertyNames.Name, out this.name, name);
			CreateProperty(PropertyNames.AdditionalSelections, out this.additionalSelections);
			CreateReadOnlyProperty(PropertyNames.DataViewType, dataViewType, out this.dataViewType);
			// The property must be created before the initial selections are added to it.
			this.additionalSelections.AddRange(additionalSelections);
		}

		/// <summary>
		/// Special constructure used for deserialization
		/// </summary>
		/// <param name="info">SerialataionInfo</param>
		/// <param name="context">Streamingcontext</param>
		protected DataView2(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Name, out name);
            this.DeserializeProperty(info, context, PropertyNames.AdditionalSelections, out additionalSelections);
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.DataViewType, out dataViewType);
		}

		#endregion

        /// <summary>
        /// Gets the view type of this dataview
        /// </summary>
        public DataViewType ViewType
        {
            get { return dataViewType; }
        }

        /// <summary>
        /// Gets the number of data columns.
        /// </summary>
		public int ColumnCount
		{
			get { return GetColumnCount(); }
		}

		/// <summary>
		/// Gets the data table properties.
		/// </summary>
		public DataTableProperties DataTableProperties
		{
			get { return GetTableProperties(); }
		}

		#region IDataTable Members

		IMethodRegistry IDataTable.MethodRegistry
		{
			get { return Context.GetService<LicensedMethodRegistry>(); }
		}
		GlobalMethodRegistry IDataTable.GlobalMethodRegistry
		{
			get { return Context.GetService<GlobalMethodRegistry>(); }
		}

        /// <summary>
        /// Gets the name of this view.
        /// </summary>
		public string Name
		{
			get { return GetName(); }
		}

		/// <summary>
		/// Gets property registry for this dataview
		/// </summary>
		/// <remarks>
		/// The data property registry provides access to methods that register information
		/// about which dataproperties a (import) extension uses and to which DataTable
		/// they are applied.
		/// </remarks>
		public IDataPropertyRegistry PropertyRegistry
		{
			get { return Context.GetService<DataManager>().Properties; }
		}

		/// <summary>
		/// Gets the current low level session. Upon context switches, a new Cxx session may be
		/// created; thus you might need to call this method each time a function depends on the low level
		/// session.
		/// </summary>
		/// <remarks>
		/// This method is not for general purpose use. It is used o speed up heavy data retrieval etc.
		/// </remarks>
		public CxxSession CxxSession
		{
			get { return Context.GetService<CxxSession>(); }
		}

		/// <summary>
		/// Gets a value indicating whether unaggregated queries are supported.
		/// 
		/// For a live table this value is always <c>true</c>.
		/// </summary>
		bool IDataTable.SupportsUnaggregatedQueries
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the additional selections of this view.
		/// </summary>
		protected IList<DataSelection> AdditionalSelections
		{
			get { return additionalSelections; }
		}

		/// <summary>
		/// Returns a data column based on name.
		/// </summary>
		/// <param name="columnName">Column name.</param>
		/// <returns>Column.</returns>
		IDataColumn IDataTable.this[string columnName]
		{
			get { return GetColumn(columnName); }
		}

		/// <summary>
		/// Returns a data column based on index.
		/// </summary>
		/// <param name="index">Column index.</param>
		/// <returns>Column.</returns>
		IDataColumn IDataTable.this[int index]
		{
			get { return GetColumn(index); }
		}

		#endregion

        /// <summary>
        /// Gets CursorExpression from the specified plotDataAxis
        /// </summary>
        /// <param name="baseTable"></param>
        /// <param name="rowCursorBuilder"></param>
        /// <param name="dataTypes"></param>
        /// <param name="expressions"></param>
        /// <param name="axis"></param>
        /// <returns>the number of expressions created</returns>
        public int GetCursorExpressionAndDataType(DataTable baseTable, DataRowCursorBuilder rowCursorBuilder, List<DataType> dataTypes, List<AxisExpressionParsed> expressions, PlotDataAxisConfiguration axis)
        {
            ImmutableList<AxisExpressionParsed> axisExpression;
            // A hierarchy replaces the axis's plain expression list with one expression per
            // hierarchy level.
            if (axis.HierarchyExpression != null)
            {
                axisExpression = axis.HierarchyExpression.GetLevelsAsAxisExpressions();
            }
            else
            {
                axisExpression = axis.Expressions;
            }

            int numberOfLevels = axisExpression.Count;
            int numberOfExpressions = 0;
            for (int i = 0; i < numberOfLevels; i++)
            {
                AxisExpressionParsed expression = axisExpression[i];
                // Column-name and subset levels are not evaluated per row, so they get no cursor
                // and no tuple slot.
                if (expression.IsColumnNamesOrSubsets == false)
                {
                    string name = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, i);
                    var keyExpression = axis.KeyExpressions[i];
                    // When a level has a key expression, both the expression and the view column
                    // switch to the key variant. The tuple then filters on keys instead of on
                    // display values.
                    if (keyExpression != null)
                    {
                        expression = keyExpression.AsAxisExpression();
                        name = PlotDataModelNames.GetAxisKeyColumnName(axis.Name, i);
                    }

                    IDataColumn column = GetColumn(name);
                    // The cursor is created in the same order that the expressions and data types
                    // are appended. BuildTuplesIn depends on these positions.
                    rowCursorBuilder.Create(column);
                    expression = expression.QualifyNames(baseTable.Name);
                    // After-filtering axes are rewritten so that they evaluate against the
                    // filtered base table.
                    if (axis.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering)
                    {
                        expression = expression.RewriteForEvaluatingAfterFiltering(baseTable);
                    }

                    expressions.Add(expression);
                    dataTypes.Add(column.Properties.DataType);
                    numberOfExpressions++;
                }
            }
            // The return value counts only the expressions added by this call. The lists may
            // already hold entries from earlier axes.
            return numberOfExpressions;
        }

		/// <summary>
		/// Builds an indexset on the base table from an indexset on the visible table, taking into account
		/// if the view is unaggregated in which case no recalculation is needed
		/// </summary>
		/// <param name="rows">Indexset on the visible table.</param>
		/// <param name="baseTable">Basetable</param>
        /// <returns>Indexset over base table</returns>
		public IndexSet CreateIndexSetForBaseTableFromMarkedRows(IndexSet rows, DataTable baseTable)
		{
			DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
			List<IDataRowCompatibleCursor> baseTableCursors = new List<IDataRowCompatibleCursor>();

			// This needs the view's "__RowId__" column, which maps each view row back to a
			// base-table row. Without that column the method throws an exception.
			IDataColumn rowId = GetColumn("__RowId__");
			if (rowId == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create where clause for unaggregated view with no row identifier column.");
			}

			ExpressionCursor<int> ruRowIdCursor = rowCursorBuilder.Create<int>(rowId);
			baseTableCursors.Add(ruRowIdCursor);

			rowCursorBuilder.Where(rows);

			// The builder is sized to the base table's row count, so every row id must fall within
			// that range.
			IndexSetBuilder indexSetBuilder = new IndexSetBuilder(baseTable.RowCount);

			using (DataRowCursor2 unaggregatedRowCursor = rowCursorBuilder.Build())
			{
				while (unaggregatedRowCursor.MoveNext())
				{
					// Rows with an invalid row id are skipped rather than added.
					if (ruRowIdCursor.IsCurrentValueValid)
					{
						int currentRowId = ruRowIdCursor.CurrentValue;
						indexSetBuilder.AddIndex(currentRowId);
					}
				}
			}

			return indexSetBuilder.Build().SetReadOnly();
		}

        /// <summary>
        /// Gets the indexSet of "Interactive" rows
        /// </summary>
        /// <param name="viewIndexSet"></param>
        /// <returns>an indexset</returns>
        public IndexSet GetInteractiveRows(IndexSet viewIndexSet)
        {
            // An all-false set sized to the whole view. Only the rows that are interactive in
            // viewIndexSet get set.
            IndexSet interactive = new IndexSet(GetRowCount(), false);

            IDataColumn interactiveCol;
            // If the view has no "Interactive" column, every requested row is treated as
            // interactive and the input set is returned as it is.
            if (!TryGetColumn("Interactive", out interactiveCol))
            {
                return viewIndexSet;
            }

            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
            rowCursorBuilder.Where(viewIndexSet);
            ExpressionCursor<bool> interactiveCursor = rowCursorBuilder.Create<bool>(interactiveCol);

            using (DataRowCursor2 unaggregatedRowCursor = rowCursorBuilder.Build())
            {
                IEnumerator<int> viewRowIndexSetEnumerator = viewIndexSet.GetEnumerator();
                while (unaggregatedRowCursor.MoveNext())
                {
                    // The indexset enumerator is advanced in step with the cursor. This assumes
                    // the cursor yields exactly the rows of viewIndexSet, in ascending order.
                    viewRowIndexSetEnumerator.MoveNext();
                    if (interactiveCursor.CurrentValue)
                    {
                        interactive[viewRowIndexSetEnumerator.Current] = true;
                    }
                }
            }
            return interactive;
        }

        /// <summary>
        /// Adds a trellis filter to the current selection
        /// </summary>
        /// <param name="clause">selection to filter</param>
        /// <param name="rowIndex">rowindex on non-aggregated table</param>
        /// <param name="conf">PlotData-configuration</param>
        /// <param name="filtering">Filtering to add</param>
        /// <param name="selectionComplexity">computed selection complexity</param>
        /// <returns>filtered selection</returns>
        public Selection AddTrellisExpression(Selection clause, int rowIndex, PlotDataConfiguration conf, Func<Selection> filtering, out int selectionComplexity)
        {
            // The clause's own complexity is the starting point. The trellis complexity is added
            // on top before the limit check.
            selectionComplexity = clause.SelectionComplexity;

            int trellisSelectionComplexity;
            Dictionary<string, Selection> namedSelections = new Dictionary<string, Selection>();
            string trellisConstraint = TrellisExpression(rowIndex, conf, filtering, namedSelections, out trellisSelectionComplexity);
            Selection result = clause;
            // A null constraint means no trellis axis contributed an expression, so the clause is
            // returned unchanged.
            if (trellisConstraint != null)
            {
                Selection trellis = Selection.CreateFromQuery(trellisConstraint, conf.DataTable, namedSelections, trellisSelectionComplexity);
                selectionComplexity += trellisSelectionComplexity;
                // Reaching the where-clause limit yields an invalid BrokenRelation selection,
                // wrapping an empty selection, instead of combining the clauses with AND.
                if (selectionComplexity >= conf.DataTable.Capabilites.MarkingWhereClauseLimit)
                {
                    return Selection.CreateInvalid(SelectionValidity.BrokenRelation, Selection.CreateEmpty());
                }
                result = clause.And(trellis);
            }

            return result;
        }

        /// <summary>
        /// Created trellis where expression
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="conf"></param>
        /// <param name="filtering"></param>
        /// <param name="namedSelections"></param>
        /// <param name="selectionComplexity"></param>
        /// <returns></returns>
        public string TrellisExpression(int rowIndex, PlotDataConfiguration conf, Func<Selection> filtering, Dictionary<string, Selection> namedSelections, out int selectionComplexity)
        {
            DataTable baseTable = conf.DataTable;
            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
            // Only a single view row is read, so each trellis axis yields exactly one value tuple.
            rowCursorBuilder.WhereRow(rowIndex);
            List<DataType> dataTypes = new List<DataType>();
            List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();

            // This is the fixed order in which trellis axes are collected. It determines the
            // column order of the tuple.
            string[] axisNames = { "Panels", "Rows", "Columns", "Pages" };
            foreach (string axisName in axisNames)
            {
                PlotDataAxisConfiguration axis = conf.GetAxisConfiguration(axisName);
                if (axis != null)
                {
                    GetCursorExpressionAndDataType(baseTable, rowCursorBuilder, dataTypes, expressions, axis);
                }
            }

            // With no trellis expressions the method returns null with a complexity of 0, and
            // BuildTuplesIn is never run.
            if (expressions.Count == 0)
            {
                selectionComplexity = 0;
                return null;
            }

            // The filtering delegate is only invoked if an expression references FilteredRows.
            AddFilteringSelection(expressions, filtering, namedSelections);

            return BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, out selectionComplexity);
        }

        /// <summary>
		/// Creates a <see cref="Selection"/> as a conjunction of the category values of the categorical axes in the <paramref name="conf"/> configuration.
        /// </summary>
        /// <param name="viewRows">Rows in the view</param>
		/// <param name="conf">PlotData-configuration</param>
        /// <param name="filtering">The <see cref="Selection"/> on the rows of the data table with the active data filters applied.</param>
		/// <param name="allMarked">Out, whether all the rows in <paramref name="viewRows"/> are marked.</param>
		/// <returns>A symbolic <see cref="Selection"/></returns>
        public Selection CreateWhereClauseConjunctionOfCategoricalAxes(IndexSet viewRows, PlotDataConfiguration conf, Selection filtering, out bool allMarked)
        {
            DataTable baseTable = conf.DataTable;
            List<string> whereConditions = new List<string>();
            // allMarked starts as true so that an empty conjunction means all rows are included.
            // It is only and-ed down afterward.
            allMarked = true;  // As a conjuction, assume that all categorical axes are null, then in essence the complete table and all rows are included.

            int selectionComplexity = 0;
            Dictionary<string, Selection> namedSelections = new Dictionary<string, Selection>();

			// Crude optimization to avoid checking tons of rows in llmatrix. If we're only checking inner, just skip and check the indexset later on instead.
	        if (!viewRows.IsFull)
	        {
		        foreach (PlotDataAxisConfiguration axis in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
		        {
			        // No need to evaluate axes that we're not interested in (outer/inner markings).
			        if (axis.IsInner && (ViewType != DataViewType.Inner))
			        {
				        continue;
			        }

			        DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
			        rowCursorBuilder.Where(viewRows);

			        List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();
			        List<DataType> dataTypes = new List<DataType>();
			        if (GetCursorExpressionAndDataType(baseTable, rowCursorBuilder, dataTypes, expressions, axis) > 0)
			        {
				        // The marking cursor is created after the axis cursors, so that
				        // BuildTuplesIn's positional cursor-to-dataType mapping still holds.
				        ExpressionCursor<bool> markedCursor = rowCursorBuilder.Create<bool>(GetColumn("__Marking__"));

				        bool tmpAllMarked = true;
				        int axisComplexity;
				        string axisWhereCondition = BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, () => tmpAllMarked &= markedCursor.CurrentValue, out axisComplexity);
				        selectionComplexity += axisComplexity;
				        allMarked = allMarked && tmpAllMarked;

				        // If one axis alone overflows the limit, the whole conjunction is reported
				        // as too complex, with a full selection as its fallback.
				        if (string.IsNullOrEmpty(axisWhereCondition))
				        {
					        return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateFull());
				        }

				        whereConditions.Add(axisWhereCondition);

				        foreach (AxisExpressionParsed expression in expressions)
				        {
					        foreach (TableSelection tableSelection in expression.TableSelections)
					        {
						        // Every table-selection name used by the axis expressions is bound
						        // to the same filtering selection, and its complexity is charged
						        // once per reference.
						        namedSelections[tableSelection.SelectionName] = filtering;
						        selectionComplexity += filtering.SelectionComplexity;
					        }
				        }
			        }
		        }
	        }

            // If no axis produced a condition, or every view row was requested, the result is the
            // full table. allMarked is then recomputed directly from the marking column, and the
            // scan stops at the first unmarked row.
            if ((whereConditions.Count == 0) || viewRows.IsFull)
            {
	            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
	            rowCursorBuilder.Where(viewRows);
				ExpressionCursor<bool> markedCursor = rowCursorBuilder.Create<bool>(GetColumn("__Marking__"));

				allMarked = true;

				using (DataRowCursor2 rows = rowCursorBuilder.Build())
				{
					while (rows.MoveNext())
					{
						if (!markedCursor.CurrentValue)
						{
							allMarked = false;
							break;
						}
					}

					return Selection.CreateFull();
				}
            }

            // The axis conditions are joined with AND in balanced form, rather than as one long
            // left-leaning chain.
            string whereClause = Selection.BuildBalancedExpression(whereConditions, " AND ");
            return Selection.CreateFromQuery(whereClause, baseTable, namedSelections, selectionComplexity);
        }

        /// <summary>
        /// Creates selection for a single PlotData DistinctColumns that is a list of ColumnNames
        /// </summary>
        /// <param name="rows">Indexset in llm</param>
        /// <param name="conf">PlotDataconfiguration</param>
        /// <returns>a selection object</returns>
        public Selection CreateSymbolicSelectionForRowsInNonAggregatedViewUsingDistinct(IndexSet rows, PlotDataConfiguration conf)
        {
            // The distinct variant requires at least one distinct column and throws otherwise.
            if (conf.DistinctColumns.Count == 0)
            {
				throw new InvalidOperationException("CreateSymbolicSelectionForRowsInNonAggregatedViewUsingDistinct is only intended for configurations that has distinct columns.");
			}

			// An empty row set short-circuits to an empty selection without building a cursor.
			if (rows.IsEmpty)
			{
				return Selection.CreateEmpty();
			}

            DataTable baseTable = conf.DataTable;

            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);

            List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();
            List<DataType> dataTypes = new List<DataType>();
            foreach (QualifiedName column in conf.DistinctColumns)
            {
                IDataColumn baseTableColumn = GetColumn(column.Name);
                rowCursorBuilder.Create(baseTableColumn);

                // Single throws unless there is exactly one valid expression column with that
                // name.
                PlotDataExpressionColumnConfiguration listColumn = conf.ValidExpressionColumns.Single(vec => vec.ColumnName.Name == column.Name);
                expressions.Add(listColumn.Expression);
                dataTypes.Add(baseTableColumn.Properties.DataType);
            }

            // The row filter is applied after the value cursors are created. It restricts which
            // tuples are emitted.
            rowCursorBuilder.Where(rows);

            int selectionComplexity;
            string whereClause = BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, out selectionComplexity);
            // An overflow here falls back to an invalid TooComplex selection wrapping an empty
            // selection.
            if (string.IsNullOrEmpty(whereClause))
            {
				return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
			}

            Dictionary<string, Selection> namedSelections = new Dictionary<string, Selection>();
            return Selection.CreateFromQuery(whereClause, baseTable, namedSelections, selectionComplexity);
        }

        /// <summary>
        /// Creates selection for the primary key columns of external data
        /// </summary>
        /// <param name="rows">Indexset in llm</param>
        /// <param name="conf">PlotDataconfiguration</param>
        /// <returns>a selection object</returns>
        public Selection CreateSymbolicSelectionForRowsInNonAggregatedView(IndexSet rows, PlotDataConfiguration conf)
        {
            // Only external tables with at least one primary key column are accepted. The tuples
            // are built from the key values.
            if (!conf.DataTable.IsExternal || conf.DataTable.ExternalPrimaryKeyColumns == null || conf.DataTable.ExternalPrimaryKeyColumns.Count == 0)
            {
				throw new InvalidOperationException("CreateSymbolicSelectionForRowsInNonAggregatedView is only intended for external data that has a primary key.");
			}

			if (rows.IsEmpty)
			{
				return Selection.CreateEmpty();
			}

            DataTable baseTable = conf.DataTable;

            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);

            List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();
            List<DataType> dataTypes = new List<DataType>();

            foreach (DataColumnSignature column in conf.DataTable.ExternalPrimaryKeyColumns)
            {
                rowCursorBuilder.Create(GetColumn(column.Name));

                PlotDataExpressionColumnConfiguration listColumn = conf.ValidExpressionColumns.Single(vec => vec.ColumnName.Name == column.Name);
                expressions.Add(listColumn.Expression);
                // The data type comes from the key column's signature, not from the view column.
                dataTypes.Add(column.DataType);
            }

            rowCursorBuilder.Where(rows);

            int selectionComplexity;
            string whereClause = BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, out selectionComplexity);
            if (string.IsNullOrEmpty(whereClause))
            {
				return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
			}

            Dictionary<string, Selection> namedSelections = new Dictionary<string, Selection>();
            return Selection.CreateFromQuery(whereClause, baseTable, namedSelections, selectionComplexity);
        }

        /// <summary>
		/// Creates a symbolic selection for the specified <paramref name="rows"/>. 
        /// 
		/// For an aggregated view, the number of rows in the returned <see cref="Selection"/> will equal the number of rows in <paramref name="rows"/>.
        /// The dimension of the returned selection (<see cref="Selection.Dimension"/>) will be equal to the number of axis expressions from the <paramref name="conf"/>'s continuous axes (including the empty continuous axes)
        /// which produce a result and that are not unary operators.
        /// 
        /// The returned <see cref="Selection"/> does not operate on any tables, and the encoding may include syntax not recognized by all tables.
        /// </summary>
		/// <param name="rows">View rows in the view to build a symbolic selection representation of</param>
		/// <param name="conf">Configuration to use for building a symbolic selection representation of <paramref name="rows"/>.</param>
        /// <param name="filtering">The <see cref="Selection"/> on the rows of the data table with the active data filters applied.</param>
        /// <param name="axesToIgnore">Optional set of axes names to ignore (that is, to allow all variations of) when building selection.</param>
        /// <returns>A symbolic <see cref="Selection"/></returns>
        public Selection CreateSymbolicSelectionForRowsInAggregatedView(IndexSet rows, PlotDataConfiguration conf, Selection filtering, ISet<string> axesToIgnore = null)
        {
            DataTable baseTable = conf.DataTable;
			if (rows.IsEmpty)
			{
				return Selection.CreateEmpty();
			}

            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
            List<AxisExpressionParsed> expressions = new List<AxisExpressionParsed>();
            List<DataType> dataTypes = new List<DataType>();

            // Add evaluation expressions for the axis expressions in the non-empty categorical axes' levels.
            bool includeInner = (ViewType == DataViewType.Inner);
            // The categorical level cursors are added first, and the continuous-axis cursors
            // follow in the same order as their expressions.
            GetLevelExpressionsAndCursorsExceptColumnNamesFromCategoricalAxis(baseTable, conf, rowCursorBuilder, dataTypes, expressions, axesToIgnore);

            // Add evaluation expressions for the axis expressions in the non-empty continuous axes.
            foreach (PlotDataAxisConfiguration axis in conf.ContinuousNonEmptyAxisConfigurations)
            {
                if (axesToIgnore != null && axesToIgnore.Contains(axis.Name))
                    continue;

                if (axis.IsInner && (!includeInner))
                    continue;
                // Continuous-binning axes were already handled with the categorical axes above.
                if (axis.IsContinuousBinning)
                    continue;
                if (!string.IsNullOrEmpty(axis.AnnotatesAxis))
                    continue;

                // dataAxisPart indexes into IsAggregating and must advance for every expression,
                // including the ones skipped below.
                int dataAxisPart = 0;
                foreach (AxisExpressionParsed expression in axis.Expressions)
                {
                    // Skip if it's the unpivot id level.
                    if (expression.IsSimpleColumn && expression.FirstColumnNameQualified.Name == "__UnpivotId__")
                    {
                        dataAxisPart++;
                        continue;
                    }
                    // Skip if it's for "Subset" (i.e. SBDF index column) and the data axis is aggregated,
                    // as the "selection symbol" would otherwise be "special" and we cannot make a SQL expression out of it.
                    if (expression.IsSimpleColumn && expression.FirstColumnNameQualified.Name == "__Subset__")
                    {
                        dataAxisPart++;
                        continue;
                    }

                    // Only the non-aggregated parts of an aggregating axis produce a value slot.
                    // The aggregated parts and the non-aggregating axes add nothing.
                    if (axis.ShouldAggregate)
                    {
                        if (!axis.IsAggregating[dataAxisPart])
                        {
                            string columnName = axis.Name;
                            // The value is read from the view column named after the axis itself.
                            IDataColumn column = GetColumn(columnName);
                            rowCursorBuilder.Create(column);

                            var evalExpr = expression.QualifyNames(baseTable.Name);
                            if (axis.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering)
                            {
                                evalExpr = evalExpr.RewriteForEvaluatingAfterFiltering(baseTable);
                            }
                            expressions.Add(evalExpr);
                            dataTypes.Add(column.Properties.DataType);
                        }
                    }

                    dataAxisPart++;
                }
            }

            // If there's nothing, all points are in the active selection - select all.
            if (expressions.Count == 0)
            {
                return Selection.CreateFull();
            }

            rowCursorBuilder.Where(rows);

            int selectionComplexity;
            string whereClause = BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, out selectionComplexity);

            if (string.IsNullOrEmpty(whereClause))
            {
                return Selection.CreateInvalid(SelectionValidity.TooComplex, Selection.CreateEmpty());
            }

            // If we're using the TEXT expressions, we must "hack-in" the "Filtered Rows" into the named selections.
            Dictionary<string, Selection> namedSelections = new Dictionary<string, Selection>();
            // Each reference to a table selection binds it to the filtering selection and adds
            // that selection's complexity. Repeated references are charged again.
            foreach (AxisExpressionParsed expression in expressions)
            {
                foreach (TableSelection tableSelection in expression.TableSelections)
                {
                    namedSelections[tableSelection.SelectionName] = filtering;
                    selectionComplexity += filtering.SelectionComplexity;
                }
            }

            return Selection.CreateFromQuery(whereClause, baseTable, namedSelections, selectionComplexity);
        }

	    /// <summary>
		/// Builds the S-Expressions for the provided <paramref name="expressions"/> and <paramref name="dataTypes"/>, used within an
		/// in-clause. The contents of the provided <paramref name="rowCursorBuilder"/> is used to obtain a set of values.
	    /// This method builds an in-clause from a single expression if the provided <paramref name="baseTable"/> supports the syntax otherwise it will
		/// assume that the provided <paramref name="baseTable"/> only supports filters.
	    /// </summary>
		/// <param name="rowCursorBuilder">The <see cref="DataRowCursorBuilder"/>. The properties of the provided <paramref name="rowCursorBuilder"/>, that describes
		/// which values that will be iterated to build the in-clause, may change during the execution of this method.</param>
		/// <param name="expressions">The expressions to build S-Expressions for.</param>
		/// <param name="dataTypes">The data types of the values of the provided cursors.</param>
		/// <param name="baseTable">The base table of the <paramref name="expressions"/>. This is used to determine the capabilities of the underlying datasource.</param>
		/// <param name="selectionComplexity">Out, the computed selection complexity.</param>
		/// <returns>The expression or <c>null</c> if the in-clause was immediately proved to be too-complex.</returns>
        internal static string BuildTuplesIn(DataRowCursorBuilder rowCursorBuilder, IEnumerable<AxisExpressionParsed> expressions, IList<DataType> dataTypes,
			DataTable baseTable, out int selectionComplexity)
        {
	        // This overload uses a no-op row action, so only the clause and its complexity matter
	        // here.
	        return BuildTuplesIn(rowCursorBuilder, expressions, dataTypes, baseTable, () => { }, out selectionComplexity);
        }

        /// <summary>
        /// Adds a {FilteredRows} named selection if the expressions contains any selections which are missing from
        /// the namedSelections dictionary.
        /// </summary>
        /// <param name="expressions">Expressions</param>
        /// <param name="getFiltering">Filtering</param>
        /// <param name="namedSelections">Named selections</param>
        internal static void AddFilteringSelection(IList<AxisExpressionParsed> expressions, Func<Selection> getFiltering, IDictionary<string, Selection> namedSelections)
        {
            // "FilteredRows" is only looked up when some expression references it. This saves
            // calling getFiltering, which may be costly, when nothing needs it.
            if (expressions.SelectMany(expression => expression.TableSelections).Any(selection => "FilteredRows".EqualsOrdinal(selection.SelectionName)))
            {
                namedSelections["FilteredRows"] = getFiltering();
            }
        }

		/// <summary>
		/// Builds the S-Expressions for the provided <paramref name="expressions"/> and <paramref name="dataTypes"/>, used within an
		/// in-clause. The contents of the provided <paramref name="rowCursorBuilder"/> is used to obtain a set of values.
		/// This method builds an in-clause from a single expression if the provided <paramref name="baseTable"/> supports the syntax otherwise it will
		/// assume that the provided <paramref name="baseTable"/> only supports filters.
		/// </summary>
		/// <param name="rowCursorBuilder">The <see cref="DataRowCursorBuilder"/>. The properties of the provided <paramref name="rowCursorBuilder"/>, that describes
		/// which values that will be iterated to build the in-clause, may change during the execution of this method.</param>
		/// <param name="expressions">The expressions to build S-Expressions for.</param>
		/// <param name="dataTypes">The data types of the values of the provided cursors.</param>
		/// <param name="baseTable">The base table of the <paramref name="expressions"/>. This is used to determine the capabilities of the underlying datasource.</param>
		/// <param name="rowAction">An action to execute for each row.</param>
		/// <param name="selectionComplexity">Out, the computed selection complexity.</param>
		/// <returns>The expression or <c>null</c> if the in-clause was immediately proved to be too-complex (<see cref="DataCapabilities.MarkingWhereClauseLimit"/> is exceeded).</returns>
		private static string BuildTuplesIn(DataRowCursorBuilder rowCursorBuilder, IEnumerable<AxisExpressionParsed> expressions, IList<DataType> dataTypes,
			DataTable baseTable, Action rowAction, out int selectionComplexity)
		{
			// Builds a clause shaped like "{expr1, expr2} IN ({v1, v2}, {v3, v4})". It returns
			// null once the value count reaches the source limit, and callers treat null or empty
			// as too complex.
			StringBuilder whereClause = new StringBuilder();

			using (DataRowCursor2 rows = rowCursorBuilder.Build())
			{
				string prefix = String.Empty;

				whereClause.Append('{');

				// By default every emitted value counts against MarkingWhereClauseLimit, and each
				// tuple adds the sum of the expression complexity estimates. For example, two
				// expressions estimated at 3 and 2 give 5 per tuple.
				int complexityLimit = baseTable.Capabilites.MarkingWhereClauseLimit;
				int singleMultiplier = 0;

				// Build the "{col1, col2,...}" part of the x IN {{(1, 1), (2, 2), ...}}
				foreach (AxisExpressionParsed expression in expressions)
				{
					whereClause.Append(prefix);
					// If an expression has a post-aggregate part but no initial expression, its
					// header slot is left empty. The value column still follows in every tuple.
					whereClause.Append(expression.HasPostAggregateExpressionWithoutInitialExpression
						? String.Empty

						// We use without alias to keep the result aggregated.
						: expression.WithoutPostAggregations().WithoutAlias().PrettyPrint());
					prefix = ", ";
					singleMultiplier += expression.ComplexityEstimate;
				}

				// Preparing the number of rows to add to the IN-clause.
				if (rows.Cursors.Count == 1 || baseTable.Capabilites.SupportsTupleIn)
				{
					complexityLimit = baseTable.Capabilites.MarkingInQueryLimit;
					singleMultiplier = 1;
				}

				whereClause.Append("} IN (");

				selectionComplexity = 0;
				prefix = String.Empty;

				int counter = 0;

				// Build the "{(tuple1), (tuple2),...}" part of the x IN {{(1, 1), (2, 2), ...}}
				while (rows.MoveNext())
				{
					// This runs once per row before the row's values are appended.
					// CreateWhereClauseConjunctionOfCategoricalAxes uses it to fold each row's
					// marking flag into its allMarked result.
					rowAction();
					whereClause.Append(prefix);
					whereClause.Append('{');
					prefix = ", ";

					string whereClausePrefix = String.Empty;
					var cursorIndex = 0;
					// Build the "(data1, data2,...)" part of the x IN {{(1, 1), (2, 2), ...}}
					foreach (DataType dataType in dataTypes)
					{
						// This assumes the cursors were created in the same order as dataTypes.
						// Any extra cursor, such as a marking cursor, must be created after the
						// value cursors so that the indexes still line up.
						IDataRowCompatibleCursor cursor = rows.Cursors[cursorIndex];
						cursorIndex++;
						whereClause.Append(whereClausePrefix);
						whereClausePrefix = ", ";

						// An invalid value, for example an empty cell, is written as null so that
						// the tuple keeps one slot per expression.
						if (cursor.IsCurrentValueValid)
						{
							FormatConstantVisitor formatConstants = new FormatConstantVisitor(cursor.CurrentValueAsObject);
							whereClause.Append(dataType.Accept(formatConstants));
						}
						else
						{
							whereClause.Append("null");
						}

						// We're done if we exceeded the number of allowed filters.
						if (++counter >= complexityLimit)
						{
							selectionComplexity = baseTable.Capabilites.MarkingWhereClauseLimit;
							return null;
						}
					}

					whereClause.Append('}');
					// Complexity is only added for complete tuples, so an early return never
					// reports a partial sum.
					selectionComplexity += singleMultiplier;
				}

				whereClause.Append(')');
			}

			return whereClause.ToString();
		}

        /// <summary>
        /// Gets the columns in this view.
        /// </summary>
        /// <returns>An enumerable of the data columns in this data table.</returns>
        public IEnumerable<IDataColumn> GetColumns()
        {
            int columnCount = GetColumnCount();
            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
            {
                yield return GetColumn(columnIndex);
            }
        }

        /// <summary>
        /// Returns the low level identifier of the table
        /// </summary>
        /// <returns>mangled id of the table</returns>
        /// <remarks>
        /// This method is not for general purpose use. It is used to create certain
        /// stored procedures etc from within extensions.
        /// </remarks>
        public CxxTableId GetLowLevelId()
        {
            var viewResult = GetCxxViewResult();
            if (viewResult == null)
            {
                return CxxTableId.None;
            }
            return viewResult.ViewId;
        }

        /// <summary>
        /// This method gets the rows which are currently marked.
        /// </summary>
        /// <returns>An index set of the rows which are marked.</returns>
        /// <remarks>Obsolete</remarks>
        /// <deprecated>Will be removed in a future release. Do no use for new code.</deprecated>
        public IndexSet GetMarkedRows_DoNotUseForNewCode()
        {
            IDataColumn marking;
            if (!TryGetColumn("__Marking__", out marking))
            {
                // If there is no marking column, the result is an empty set.
                return new IndexSet();
            }
            DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(this);
            ExpressionCursor<int> rowCursor = dataRowCursorBuilder.CreateRowIndex();
            dataRowCursorBuilder.WhereColumnIs(marking, true);

            IndexSetBuilder builder = new IndexSetBuilder(GetRowCount());
            foreach (CursorRow row in dataRowCursorBuilder.Build())
            {
                builder.AddIndex(rowCursor.CurrentValue);
            }
            return builder.Build();
        }

        /// <summary>
		/// Gets a value indicating if all the rows in the provided <paramref name="rows"/> are marked.
        /// </summary>
        /// <param name="rows">An <see cref="IndexSet"/></param>
        /// <returns>A <c>bool</c> indicating if all rows are marked</returns>
        public bool IsAllMarked(IndexSet rows)
		{
            IDataColumn marking;
            // An empty input or a missing marking column both report false, so "all marked" is
            // never vacuously true.
            if (rows.IsEmpty || !TryGetColumn("__Marking__", out marking))
            {
                return false;
            }
	        DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
	        rowCursorBuilder.Create<bool>(marking);
	        rowCursorBuilder.Where(rows);
	        // The method searches for any unmarked row within the set. Finding one means not all
	        // rows are marked.
	        rowCursorBuilder.WhereColumnIs(marking, false);
	        using (DataRowCursor2 rowCursor = rowCursorBuilder.Build())
	        {
				while (rowCursor.MoveNext()) return false;
			}
	        return true;
        }

        /// <summary>
        /// Gets a value indicating whether or not any of the rows in this view is marked.
        /// </summary>
        /// <returns><c>true</c> if any row is currently marked, otherwise <c>false</c>.</returns>
        public bool IsAnyMarked()
        {
            IDataColumn marking;
            // A view without a marking column counts as having no marks.
            if (!TryGetColumn("__Marking__", out marking))
			{
				return false;
            }

            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
            rowCursorBuilder.Create<bool>(marking);
            rowCursorBuilder.WhereColumnIs(marking, true);

            using (DataRowCursor2 unaggregatedRowCursor = rowCursorBuilder.Build())
            {
                while (unaggregatedRowCursor.MoveNext())
                    return true;
            }

            return false;
        }

        /// <summary>
		/// Gets a value indicating whether or not any of the rows in this view is marked given the provided <paramref name="rows"/>.
        /// </summary>
		/// <param name="rows">The rows to check for markings.</param>
		/// <returns><c>true</c> if any row is currently marked given the provided <paramref name="rows"/>, otherwise <c>false</c>.</returns>
        public bool IsAnyMarked(IndexSet rows)
        {
            DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(this);
            rowCursorBuilder.Where(rows);
            // Unlike the parameterless overload, this assumes "__Marking__" exists and does not
            // check for it first.
            ExpressionCursor<bool> markingCursor = rowCursorBuilder.Create<bool>(GetColumn("__Marking__"));

            using (DataRowCursor2 unaggregatedRowCursor = rowCursorBuilder.Build())
            {
                while (unaggregatedRowCursor.MoveNext())
                {
                    if (markingCursor.CurrentValue)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the name of this view.
        /// </summary>
        /// <returns>The name.</returns>
        public string GetName()
        {
            return name.Value;
        }

        /// <summary>
        /// Checks if the view types evaluation result will produce errors,
        /// and if it streaming data is not finished.
        /// </summary>
        /// <returns>true if the type has errors.</returns>
        public bool HasErrorOrAwaitsStreamingData()
        {
            // Pending streaming data counts as an error state before the evaluation errors are
            // even gathered.
            if (IsAwaitingStreamingData())
            {
                return true;
            }

            List<ViewHandleError> errors = new List<ViewHandleError>();
            GetViewEvaluationErrors(errors);
            return errors.Count > 0;
        }

        /// <summary>
        /// Checks if the view is valid not only in transactions in progress, but also in the
        /// last committed transaction. This method is used to prevent references between views
        /// that are invalid only in transactions in progress.
        /// </summary>
        /// <returns>True if the view is valid in transactions in progress as well as the
        /// last committed transaction</returns>
        public bool IsEvaluatedAndValidInLive()
        {
            // A detached view is never treated as evaluated and valid.
            if (!IsAttached)
                return false;
            return IsEvaluatedAndValidInLiveCore();
        }

        /// <summary>
        /// Finds all columns matching the search string.
        /// </summary>
        /// <param name="searchString">String to search for.</param>
        /// <returns>The matching columns.</returns>
        IEnumerable<IDataColumn> IDataTable.FindAll(string searchString)
        {
            foreach (SearchbleColumnWrapper wrapper in SearchableCollection.FindAll(searchString, GetSearchableColumns()))
            {
                yield return wrapper.Column;
            }
        }

        PreviewTable IDataTable.CreatePreviewTable(int requestedRowCountHint)
		{
			throw ExceptionHelper.NotSupported("Not supported.");
		}

        bool IDataTable.IsValidColumnName(string columnName)
        {
            // A name counts as valid only when no column already uses it.
            return !ContainsColumn(columnName);
        }

        /// <summary>
        /// Method for interface compliance, do not use.
        /// </summary>
        /// <param name="columnName">ColumnName.</param>
        /// <param name="column"><see cref="IDataColumn"/>, or null.</param>
        /// <returns>True if the column exists.</returns>
        bool IDataTable.TryGetColumn(string columnName, out IDataColumn column)
        {
            return TryGetColumn(columnName, out column);
        }

        #region Query base

        /// <summary>
        /// Implemented so that <see cref="IDataTable.Contains"/> works.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns>True if the column exists.</returns>
        bool IDataTable.Contains(string columnName)
        {
            return ContainsColumn(columnName);
        }

        public abstract bool ContainsColumn(string name);
        public abstract bool ContainsHierarchy(string name);
        public abstract void ForceComputation();
        public abstract DataView2 GetBaseTable();
        public abstract DataTable GetMainDataTable();
        public abstract IDataColumn GetColumn(string name);
        public abstract IDataColumn GetColumn(int index);
        public abstract ImmutableDataColumnProperties GetColumnProperties(string name, out ColumnOrigin origin);
        public abstract int GetColumnCount();
        public abstract IList<string> GetColumnNames();
        public abstract CxxCreateViewResult GetCxxViewResult();
        public abstract IEnumerable<object[]> GetHierarchyKeySet(string name);
        protected abstract DataTableProperties GetTableProperties();
        public abstract bool HasDirectRootTable();
        public abstract QualifiedTypeCheckContext CreateContextForMarking();
        public abstract bool IsAwaitingStreamingData();
        public abstract bool IsAwaitingNonMarkingStreamingData();
        public abstract bool IsEvaluated();
        public abstract bool TryGetColumn(string name, out IDataColumn column);
        public abstract bool TryGetFeatureMap(string name, out FeatureMap featureMap);
        public abstract Trigger GetViewDefinitionTrigger();
        public abstract DataTable GetRootTable();
        public abstract int GetRowCount();
        public abstract ViewHandle GetViewHandle();
        public abstract void GetViewEvaluationErrors(ICollection<ViewHandleError> errors);
        public abstract void GetViewEvaluationWarnings(ICollection<string> errors);
		public abstract StreamingSubscriptionHandle SubscribeToStreamingData();
        public abstract string ConvertWhereClause(string whereClause, DisposableCollection objectsToDispose);
        protected abstract bool IsEvaluatedAndValidInLiveCore();
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The serialization order mirrors the deserialization constructor: name, selections,
            // then view type.
            SerializeProperty(info, context, additionalSelections);
            SerializeProperty(info, context, name);

            SerializeReadOnlyProperty(info, context, PropertyNames.DataViewType, ViewType);
        }

        #endregion

        /// <summary>
        /// Slightly modified wrapper for <see cref="IDataColumn"/>, so the legacy search logic
        /// can be applied to the new data column interface.
        /// </summary>
        private class SearchbleColumnWrapper : ISearchablePropertyContainer, INamable
        {
            private readonly IDataColumn column;

            public SearchbleColumnWrapper(IDataColumn column)
            {
                this.column = column;
            }

            public IDataColumn Column
            {
                get { return column; }
            }

            string INamable.Name
            {
                get { return column.Properties.Name; }
            }

            object ISearchablePropertyContainer.GetPropertyValue(string propertyName)
            {
                return column.Properties.GetProperty(propertyName);
            }

            bool ISearchablePropertyContainer.HasPropertyValue(string propertyName)
            {
                return column.Properties.HasPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Returns all searchable columns in this table.
        /// </summary>
        /// <returns>All searchable columns in this table.</returns>
        private IEnumerable<SearchbleColumnWrapper> GetSearchableColumns()
        {
            foreach (IDataColumn column in GetColumns())
            {
                yield return new SearchbleColumnWrapper(column);
            }
        }
        private bool GetLevelExpressionsAndCursorsExceptColumnNamesFromCategoricalAxis(DataTable baseTable, PlotDataConfiguration conf, DataRowCursorBuilder rowCursorBuilder, List<DataType> dataTypes, List<AxisExpressionParsed> expressions, ISet<string> axesToIgnore = null)
        {
            // The result stays true only if no categorical axis contributed an expression.
            bool lastLevelIsVirtual = true;
            // Inner axes are requested only when this view is Inner.
            foreach (PlotDataAxisConfiguration categorical in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(ViewType == DataViewType.Inner))
            {
                if (axesToIgnore != null && axesToIgnore.Contains(categorical.Name))
                    continue;

                var numExpressions = GetCursorExpressionAndDataType(baseTable, rowCursorBuilder, dataTypes, expressions, categorical);
                if (numExpressions > 0)
                    lastLevelIsVirtual = false;
            }
            return lastLevelIsVirtual;
        }
    }


}
