using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Selections
{
	/// <summary>
	/// Represents a marking in an analysis or a filter in a data table.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Represents the content of a marking, or a selection of rows in a data table.
	/// </para>
	/// <para>
	/// Selection objects can be combined with the methods <see cref="And(Selection)"/>, <see cref="Or(Selection)"/>, <see cref="Subtract(Selection)"/> and <see cref="Xor(Selection)"/>.
	/// </para>
	/// </remarks>
	[Serializable]
	[Elteno.Dxp.Framework.DocumentModel.Immutable]
	[PersistenceVersion(11, 0)]
	abstract class Selection : ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Selection"/> class.
		/// </summary>
		protected Selection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Selection"/> class.
		/// </summary>
		protected Selection(SerializationInfo info, StreamingContext context)
		{
		}

		#region Public properties

		/// <summary>
		/// Gets the number of children in the selection.
		/// </summary>
		public virtual int ChildCount
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the complexity of the selection. The complexity represents how resource intensive the actual selection
		/// is computed.
		/// </summary>
		public abstract int SelectionComplexity { get; }

		/// <summary>
		/// Gets the validity of the selection.
		/// </summary>
		public virtual SelectionValidity Validity
		{
			get { return SelectionValidity.Valid; }
		}

		/// <summary>
		/// Gets a value indicating if the selection is valid.
		/// </summary>
		public bool IsValid
		{
			get { return Validity == SelectionValidity.Valid; }
		}

		/// <summary>
		/// Gets a value indicating if the expression defining the selection contains any index sets.
		/// </summary>
		public bool ContainsIndexSet
		{
			get
			{
				// Walks the whole selection tree, including named selections and fallbacks, to
				// find index sets.
				var visitor = new IndexSetCollectorSelectionVisitor();
				Accept(visitor);
				return visitor.IndexSets.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating if the expression defining the selection uses any <c>rowid</c> references.
		/// </summary>
		/// <remarks>
		/// This will only check the components that is part of the active rule definition. For instance,
		/// when the active rule is a named selection the expression from that selection will be evaluated
		/// and any inner rules will be ignored.
		/// </remarks>
		public bool ContainsRowId
		{
			get
			{
				var visitor = new RowIdSelectionVisitor();
				Accept(visitor);
				return visitor.HasRowIdReference;
			}
		}

		#endregion

		/// <summary>
		/// Builds an expression by balancing the sub expression binary tree with the given separator.
		/// Not using a balanced tree could result in a stack overflow in runtime. It's better to do it in the client than in the server.
		/// </summary>
		public static string BuildBalancedExpression(List<string> expressions, string separator)
		{
			return DoBuildBalancedExpression(expressions, 0, expressions.Count, separator);
		}

		/// <summary>
		/// Creates an empty selection.
		/// This will result in the <see cref="EmptySelection"/> instance.
		/// </summary>
		/// <returns>An empty selection.</returns>
		public static Selection CreateEmpty()
		{
			return EmptySelection.Instance;
		}

		/// <summary>
		/// Creates a selection with invalid validity.
		/// This will result in a new instance of <see cref="InvalidSelection"/>.
		/// </summary>
		/// <param name="validity">The validity of the instance to be created.</param>
		/// <param name="fallback">The fallback selection to be used when the validity is not <see cref="F:SelectionValidity.Valid"/>.</param>
		/// <returns>An invalid selection with given validity.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Fallback selection has already been validated by the constructor.")]
		public static Selection CreateInvalid(SelectionValidity validity, Selection fallback)
		{
			return new InvalidSelection(validity, fallback);
		}

		/// <summary>
		/// Creates a selection which is true for rows where the given
		/// column contains a value in the given set.
		/// </summary>
		/// <param name="column">The column to use as output.</param>
		/// <param name="values">The set of values to check.</param>
		/// <returns>A selection based on the given column and set of values.</returns>
		public static Selection CreateFromColumnValues(DataColumn column, System.Collections.IList values)
		{
			// No values means no rows, so an empty selection is returned before the table or the
			// marking limit is looked up.
			if (values.Count == 0)
			{
				return CreateEmpty();
			}

			DataTable table = column.Context.GetAncestor<DataTable>();
			DataType dataType = column.Properties.DataType;
			string escapedQualifiedName = column.QualifiedName.EscapeQualifiedName();

			string whereClause = CreateWhereClauseFromColumnValues(values.Cast<object>(), escapedQualifiedName, dataType, table.Capabilites.MarkingInQueryLimit);

			// Null means the number of values reached MarkingInQueryLimit and no IN clause was
			// built.
			return whereClause == null
					   ? CreateInvalid(SelectionValidity.TooComplex, null)
					   : new WhereSelection(whereClause, table, true, 1);
		}

		/// <summary>
		/// Creates a selection which is true for rows where the given
		/// column contains a value corresponding to any of the given
		/// formatted values.
		/// </summary>
		/// <param name="column">The column to use as output.</param>
		/// <param name="values">The set of formatted values to check.</param>
		/// <returns>A selection based on the given column and formatted values.</returns>
		public static Selection CreateFromFormattedColumnValues(DataColumn column, IEnumerable<string> values)
		{
			IDataFormatter formatter = column.Properties.DataType.CreateLocalizedFormatter();
			List<object> deformattedValues = new List<object>();
			foreach (string formattedValue in values)
			{
				object value;

				// Strings that fail to parse are dropped silently. If none parse, the resulting
				// empty list becomes an empty selection.
				if (formatter.TryParse(formattedValue, out value))
				{
					deformattedValues.Add(value);
				}
			}

			return CreateFromColumnValues(column, deformattedValues);
		}

		/// <summary>
		/// Creates a new selection defined by an <see cref="IndexSet"/>.
		/// This will result in an instance of <see cref="IndexSetSelection"/>.
		/// </summary>
		/// <param name="indexSet">The <see cref="IndexSet"/> to create the <see cref="Selection"/> with.</param>
		/// <param name="dataTable">The <see cref="DataTable"/> that the set of row indexes will apply to.</param>
		/// <returns>An <see cref="IndexSetSelection"/>.</returns>
		public static Selection CreateFromIndexSet(IndexSet indexSet, DataTable dataTable)
		{
			// Empty and full index sets are normalized to the shared singleton selections, so
			// IsEmpty and IsFull short-cuts apply later.
			if (indexSet.IsEmpty)
			{
				return CreateEmpty();
			}

			if (indexSet.IsFull)
			{
				return CreateFull();
			}

			return new IndexSetSelection(indexSet, dataTable);
		}

		/// <summary>
		/// Creates a new selection which selects all rows in a table where the specified where clause evaluates to true.
		/// </summary>
		/// <param name="whereClause">The query that defines the selection.</param>
		/// <param name="dataTable">The data table that the selection is defined in.</param>
		/// <param name="selectionComplexity">Sets the value of the <see cref="SelectionComplexity"/> property.</param>
		/// <returns></returns>
		public static Selection CreateFromQuery(string whereClause, DataTable dataTable, int selectionComplexity = 1)
		{
			return CreateFromQuery(whereClause, dataTable, new Dictionary<string, Selection>(), selectionComplexity);
		}

		/// <summary>
		/// Creates a new selection which selects all rows in a table where the specified where clause evaluates to true and allows for named selections to be included in the where clause.
		/// </summary>
		/// <param name="whereClause">The query that defines the selection.</param>
		/// <param name="dataTable">The data table that the selection is defined in.</param>
		/// <param name="namedSelections">Mapping between named selection names and selections.</param>
		/// <param name="selectionComplexity">Sets the value of the <see cref="SelectionComplexity"/> property.</param>
		/// <returns></returns>
		public static Selection CreateFromQuery(string whereClause, DataTable dataTable, IDictionary<string, Selection> namedSelections, int selectionComplexity = 1)
		{
			return new WhereSelection(whereClause, dataTable, false, selectionComplexity, namedSelections);
		}

		/// <summary>
		/// Creates a marking where all rows with a null value in a given column are included.
		/// </summary>
		/// <param name="column">The column in which to check for <b>null</b> values. The column has to be a native column in a <see cref="DataTable"/>.</param>
		/// <returns>A selection based on the given column.</returns>
		public static Selection CreateIsNull(DataColumn column)
		{
			return CreateFromQuery(column.EscapedQualifiedName + " IS NULL", column.Context.GetAncestor<DataTable>());
		}

		/// <summary>
		/// Creates a marking where all rows with non-null values in a given column are included.
		/// </summary>
		/// <param name="column">The column in which to check non-null values for. The column has to be a native column in a <see cref="DataTable"/>.</param>
		/// <returns>A selection based on the given column.</returns>
		public static Selection CreateIsNotNull(DataColumn column)
		{
			return CreateFromQuery(column.EscapedQualifiedName + " IS NOT NULL", column.Context.GetAncestor<DataTable>());
		}

		/// <summary>
		/// Creates a selection containing all valid rows (i.e. not containing null or NaN) for a given column.
		/// </summary>
		/// <param name="column">The column to use as input. The column has to be a native column in a <see cref="DataTable"/>.</param>
		/// <returns>A selection of the non-null rows if there are invalid rows or otherwise a <see cref="FullSelection"/>.</returns>
		public static Selection CreateFromValidRows(DataColumn column)
		{
			// With no null or NaN rows, the IS NOT NULL filter would match every row, so the full
			// selection is returned without a query.
			if (column.InternalRowValues.HasNoInvalidRows)
			{
				return CreateFull();
			}

			return CreateIsNotNull(column);
		}

		/// <summary>
		/// Creates a new selection containing all rows.
		/// This will result in an instance of <see cref="FullSelection"/>.
		/// </summary>
		/// <returns>An <see cref="FullSelection"/>.</returns>
		public static Selection CreateFull()
		{
			return FullSelection.Instance;
		}

		/// <summary>
		/// Creates a new selection with an intersection between a selection without column names and an index set.
		/// The column names that may be part of the selection are evaluated with and without its row indexes intersected with a given index set.
		/// This will result in an instance of <see cref="SelectionWithIndexSet"/>.
		/// </summary>
		/// <param name="withoutColumnNames">The selection without column names.</param>
		/// <param name="withIndexSet">Gets the <see cref="IndexSet"/>.</param>
		/// <param name="viewId">The id of the application's data view.</param>
		/// <param name="filtering">The <see cref="Selection"/> that will apply to the data view.</param>
		/// <returns>A new selection instance.</returns>
		public static Selection CreateWithIndexSet(
			Selection withoutColumnNames,
			IndexSet withIndexSet,
			CxxTableId viewId,
			Selection filtering = null)
		{
			// A missing filter defaults to the full selection, so every row passes filtering.
			filtering = filtering ?? CreateFull();

			return new SelectionWithIndexSet(withoutColumnNames, filtering, withIndexSet, viewId);
		}

		public static Selection CreateFromXml(XmlNode xmlNode)
		{
			// Each CreateFromXmlCore returns null when the node is not its own kind, so the first
			// non-null result wins. Any kind missing from this chain cannot be read back from XML.
			Selection result = CombineSelection.CreateFromXmlCore(xmlNode)
				?? EmptySelection.CreateFromXmlCore(xmlNode)
				?? FullSelection.CreateFromXmlCore(xmlNode)
				?? IntersectSelection.CreateFromXmlCore(xmlNode)
				?? IndexSetSelection.CreateFromXmlCore(xmlNode)
				?? NotSelection.CreateFromXmlCore(xmlNode)
				?? SubtractSelection.CreateFromXmlCore(xmlNode)
				?? WhereSelection.CreateFromXmlCore(xmlNode)
				?? XorSelection.CreateFromXmlCore(xmlNode)
				?? GhostSelection.CreateFromXmlCore(xmlNode);
			if (result == null)
			{
				// A root node has no parent, so its name is reported as the literal 'Root'.
				string parent = xmlNode.ParentNode != null ? xmlNode.ParentNode.LocalName : "'Root'";
				throw new ArgumentException(Localization.FormatInvariant("Invalid xml. Expected selection in node {0}", parent));
			}
			return result;
		}

		/// <summary>
		/// Adds this selection's hash value into given hash builder.
		/// </summary>
		/// <remarks>
		/// This method returns immediately without calculating any hash value if the given data table is <c>null</c>.
		/// </remarks>
		/// <param name="builder">The hash builder instance to add to.</param>
		/// <param name="dataTable">The data table that the given selection is defined for.</param>
		public void AddToHashValue(HashValueBuilder builder, DataTable dataTable)
		{
			// A null table makes this a no-op, so no hash contribution is added for it.
			if (dataTable != null)
			{
				AddToHashValueCore(builder, dataTable);
			}
		}

		/// <summary>
		/// Calculates the number of evaluation resulting in non-invalid values, in a given data table.
		/// </summary>
		/// <param name="dataTable">The data tables to use as input.</param>
		/// <returns>The number of included rows.</returns>
		public int CalculateNumberOfIncludedRows(DataTable dataTable)
		{
			// Empty and full selections are answered without running a query. A failed expression
			// counts as zero rows.
			if (IsEmpty())
			{
				return 0;
			}

			if (IsFull())
			{
				return dataTable.RowCount;
			}

			try
			{
				using (var objectsToDispose = new DisposableCollection())
				{
					string whereQuery = GetWhereQuery(dataTable, objectsToDispose);
					return (int)QueryExecutionUtilities.CalculateSingleRowOneColumn("SELECT Count() as [_Count_] FROM " + dataTable.NameEscapedForExpression + " WHERE " + whereQuery, dataTable);
				}
			}
			catch (ExpressionException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Determines whether a <see cref="Selection"/> is a <c>subset</c> of another <see cref="Selection"/> in a given <see cref="DataTable"/>.
		/// </summary>
		/// <param name="selection">The selection to be tested.</param>
		/// <param name="dataTable">The data table for both selections to be applied on.</param>
		/// <returns>true if selection is contained in this instance.</returns>
		public bool Contains(Selection selection, DataTable dataTable)
		{
			// An empty selection contains only another empty selection, and a full one contains
			// everything. Other cases compare index sets evaluated on the same table.
			if (IsEmpty())
			{
				return selection.IsEmpty();
			}

			if (IsFull())
			{
				return true;
			}


			IndexSet indexSet = GetIndexSet(dataTable);
			IndexSet subsetIndexSet = selection.GetIndexSet(dataTable);
			return indexSet.Contains(subsetIndexSet);
		}

		/// <summary>
		/// Gets a <see cref="T:IEnumerator{bool}"/> containing on entry per row in the given data table.
		/// </summary>
		/// <param name="dataTable">The data table to be enumerated.</param>
		/// <returns>An <see cref="T:IEnumerator{bool}"/>.</returns>
		public IEnumerator<bool> GetBooleanEnumerator(DataTable dataTable)
		{
			IndexSet indexSet = GetIndexSet(dataTable);
			return indexSet.GetBooleanEnumerator();
		}

		/// <summary>
		/// Get the set of rows included in the selection depending on what is able to run internally.
		/// </summary>
		/// <param name="dataTable">The data table to use as input.</param>
		/// <returns>An <see cref="IndexSet"/> describing what rows the selection includes.</returns>
		public IndexSet GetIndexSet(DataTable dataTable)
		{
			DataManager manager = dataTable.Context.GetService<DataManager>();
			DataTable underlyingDataTable = GetDefinedForTable(manager.Tables);

			bool hasWhereSelection = ContainsWhereSelection();

			// Without a where selection the index set comes straight from the subclass. It uses
			// the table the selection is defined for when one is found, otherwise the given table.
			if (!hasWhereSelection)
			{
				if (underlyingDataTable == null)
				{
					return GetIndexSetWithoutTranslating(dataTable);
				}
				return GetIndexSetWithoutTranslating(underlyingDataTable);
			}

			IndexSet result;
			using (DisposableCollection objectsToDispose = new DisposableCollection())
			{
				if (underlyingDataTable == null)
				{
					try
					{
						StringBuilder queryBuilder = new StringBuilder();
						queryBuilder.Append("SELECT _InternalRowIndex()");
						queryBuilder.Append(" FROM ");
						queryBuilder.Append(dataTable.Name.EscapeIdentifier());
						queryBuilder.Append(" WHERE ");
						queryBuilder.Append(GetWhereQueryWithoutTranslating(dataTable, objectsToDispose));

						// Cancellation is checked after the query text is built and before the
						// query is executed.
						ProgressService.CurrentProgress.CheckCancel();
						return QueryExecutionUtilities.CalculateIndexSet(queryBuilder.ToString(), dataTable);
					}
					catch (ExpressionException)
					{
						// If the expression fails, an all-false index set sized to the table is
						// returned rather than an error.
						return new IndexSet(dataTable.RowCount, false);
					}
				}
				try
				{
					StringBuilder queryBuilder = new StringBuilder();
					queryBuilder.Append("SELECT _InternalRowIndex()");
					queryBuilder.Append(" FROM ");
					queryBuilder.Append(underlyingDataTable.Name.EscapeIdentifier());
					queryBuilder.Append(" WHERE ");
					queryBuilder.Append(GetWhereQueryWithoutTranslating(underlyingDataTable, objectsToDispose));
					ProgressService.CurrentProgress.CheckCancel();

					result = QueryExecutionUtilities.CalculateIndexSet(queryBuilder.ToString(), underlyingDataTable);
				}
				catch (ExpressionException)
				{
					return new IndexSet(underlyingDataTable.RowCount, false);
				}
			}

			// When the selection is defined for another table, the rows are wrapped as an index
			// set selection and translated into the requested table.
			if (underlyingDataTable == dataTable)
			{
				return result;
			}

			IndexSetSelection selection = new IndexSetSelection(result, underlyingDataTable);
			return manager.Tables.TranslateRows(underlyingDataTable, dataTable, selection).GetIndexSet(dataTable);
		}

		/// <summary>
		/// Get the set of rows included in the selection depending on what is able to run internally.
		/// </summary>
		/// <param name="dataView">The data view to use as input.</param>
		/// <param name="plotDataConfiguration">The plot data configuration to use.</param>
		/// <returns>An <see cref="IndexSet"/> describing what rows the selection includes.</returns>
		public virtual IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
		{
			IndexSet indexSet = new IndexSet(dataView.GetRowCount(), false);
			try
			{
				using (var objectsToDispose = new DisposableCollection())
				{
					DataManager context = dataView.Context.GetService<DataManager>();

					var qualifiedContext = new QualifiedTypeCheckContext(context);
					qualifiedContext.Add(dataView);

					DataView t = dataView.GetRootTable() as DataView;
					if (t != null)
					{
						qualifiedContext.Add(t);
					}

					var metaBuilder = MetadataBuilder.Create(context);
					metaBuilder.Add(dataView);

					string whereQuery;
					if (TryGetWhereQuery(dataView, plotDataConfiguration, objectsToDispose, (name, type, id, origin) =>
						{
							qualifiedContext.AddAdditionalColumn(name, type.DefaultProperties, origin);
							metaBuilder.AddAdditionalColumn(name, id, type.DefaultProperties);
						},
						out whereQuery))
					{
						StringBuilder queryBuilder = new StringBuilder();
						queryBuilder.Append("SELECT _InternalRowIndex()");
						queryBuilder.Append(" FROM ");
						queryBuilder.Append(dataView.GetName().EscapeIdentifier());
						queryBuilder.Append(" WHERE ");
						queryBuilder.Append(whereQuery);

						indexSet = QueryExecutionUtilities.CalculateIndexSet(queryBuilder.ToString(), qualifiedContext, metaBuilder, dataView.GetName(), dataView.GetRowCount());
					}
					else
					{
						// For an external root table no local rows can be mapped, so the empty
						// index set is returned.
						if (dataView.GetRootTable().IsExternal)
						{
							return indexSet;
						}

						// Fallback when no where query is available: evaluate on the root table,
						// map to view rows, then keep the interactive rows.
						IndexSet derivedIndexSet = GetIndexSet(dataView.GetRootTable());
						IndexSet baseRowIndexes = dataView.CreateBaseMap(objectsToDispose).GetDerivedRowIndexes(derivedIndexSet);

						indexSet = dataView.GetInteractiveRows(baseRowIndexes);
					}
				}
			}
			catch (ExpressionException)
			{
				// Return an empty index set...
			}
			return indexSet;
		}

		/// <summary>
		/// Get the set of rows included in the selection depending on what is able to run internally.
		/// </summary>
		/// <param name="dataView">The data view to use as input.</param>
		/// <param name="plotDataConfiguration">The plot data configuration to use.</param>
		/// <param name="filtering">Filtering selection for current data view.</param>
		/// <returns>An <see cref="IndexSet"/> describing what rows the selection includes.</returns>
		public virtual IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration, Selection filtering)
		{
			// The filtering argument is ignored here; subclasses may override this to use it.
			return GetIndexSet(dataView, plotDataConfiguration);
		}
		/// <summary>
		/// Get the where query for this selection as an expression.
		/// </summary>
		/// <param name="dataTable">The data table to use.</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <param name="temporaryColumnHandler">The action for handling a temporary column.</param>
		/// <returns>A parsed column expression.</returns>
		public virtual ColumnExpressionParsed GetParsedWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
		{
			return ColumnExpressionParsed.Create(GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler), dataTable);
		}

		/// <summary>
		/// Get the where query for this selection used when creating a selection state description to reproduce the state.
		/// The string should be valid as an expression in
		/// It represents the selection in the given data table
		/// when it is part of an expression in the data table.
		/// </summary>
		/// <param name="dataTable">The data table to use.</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <returns>An expression string.</returns>
		public string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose)
		{
			return GetWhereQuery(dataTable, objectsToDispose, null);
		}

		/// <summary>
		/// Get the where query for this selection used when creating a selection state description to reproduce the state.
		/// The string should be valid as an expression in
		/// It represents the selection in the given data table
		/// when it is part of an expression in the data table.
		/// </summary>
		/// <param name="dataTable">The data table to use.</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <param name="temporaryColumnHandler">The action for handling a temporary column.</param>
		/// <returns>An expression string.</returns>
		public abstract string GetWhereQuery(DataTable dataTable, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler);

		/// <summary>
		/// Gets the names of any columns used by this selection.
		/// </summary>
		/// <returns>An enumeration of all column names used by this selection.</returns>
		public abstract IEnumerable<QualifiedName> GetReferredColumns();

		/// <summary>
		/// Determines whether this selection is empty.
		/// </summary>
		/// <returns><c>true</c> if selection is empty; otherwise, <c>false</c>.</returns>
		public virtual bool IsEmpty()
		{
			return false;
		}

		/// <summary>
		/// Determines whether this selection is full.
		/// </summary>
		/// <returns><c>true</c> if selection is full; otherwise, <c>false</c>.</returns>
		public virtual bool IsFull()
		{
			return false;
		}

		/// <summary>
		/// Determines whether this selection refers to any tables that does not exist.
		/// </summary>
		/// <param name="dataTableCollection">The data table collection to use as input.</param>
		/// <returns><c>true</c> if selection is not able to run on given data table collection; otherwise, <c>false</c>.</returns>
		public abstract bool ReferringToNonExistingTable(DataTableCollection dataTableCollection);

		/// <summary>
		/// Determines whether this selection contains row indexes or rowids.
		/// </summary>
		/// <returns><c>true</c> if selection is row index based; otherwise, <c>false</c>.</returns>
		public bool IsRowIndexBased()
		{
			// A selection counts as row-index based if it contains an index set or refers to
			// rowid. Such selections are shown as row lists in GetStringRepresentation.
			return ContainsIndexSet || ContainsRowId;
		}

		/// <summary>
		/// Determines whether this is able to run on the given columns.
		/// </summary>
		/// <param name="sourceColumnExpressions">The column expressions to use as input.</param>
		/// <returns><c>true</c> if selection is able to run on given column expressions; otherwise, <c>false</c>.</returns>
		public abstract bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions);

		/// <summary>
		/// Return a selection that has the opposite selection to the current one.
		/// </summary>
		/// <returns>A new selection.</returns>
		public virtual Selection Not()
		{
			if (IsEmpty())
			{
				return CreateFull();
			}

			if (IsFull())
			{
				return CreateEmpty();
			}

			{
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.Not());
				}
			}

			{
				// Double negation is removed by returning the inner child, which stops NOT chains
				// from nesting.
				NotSelection notSelection = this as NotSelection;
				if (notSelection != null)
				{
					return notSelection.Child;
				}
			}

			return new NotSelection(this);
		}

		/// <summary>
		/// Return a selection that is the combination of the selections with the AND operator.
		/// </summary>
		/// <param name="selection">The right hand selection.</param>
		/// <returns>A new selection.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Incorrect, all arguments are validated in Not().")]
		public virtual Selection And(Selection selection)
		{
			// AND with an empty left or a full right keeps the left side unchanged, since the
			// result is the same rows. The order of the checks decides which operand instance is
			// returned when both sides are trivial.
			if (IsEmpty() || selection.IsFull())
			{
				return this;
			}

			if (selection.IsEmpty() || IsFull())
			{
				return selection;
			}

			{
				// An invalid operand stays invalid but carries the combined fallback forward, so
				// the validity flag survives every combinator while the fallback still reflects
				// the full operation.
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.And(selection));
				}
			}

			{
				InvalidSelection invalidSelection = selection as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, this.And(invalidSelection.FallbackSelection));
				}
			}

			return new IntersectSelection(this, selection);
		}

		/// <summary>
		/// Return a selection that is the combination of the selections with the OR operator.
		/// </summary>
		/// <param name="selection">The right hand selection.</param>
		/// <returns>A new selection.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Incorrect, all arguments are validated in Not().")]
		public virtual Selection Or(Selection selection)
		{
			// OR mirrors the AND short-cuts: an empty left or a full right means the right side
			// alone defines the result.
			if (IsEmpty() || selection.IsFull())
			{
				return selection;
			}

			if (selection.IsEmpty() || IsFull())
			{
				return this;
			}

			{
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.Or(selection));
				}
			}

			{
				InvalidSelection invalidSelection = selection as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, this.Or(invalidSelection.FallbackSelection));
				}
			}

			return new CombineSelection(this, selection);
		}

		/// <summary>
		/// Return a selection that is the subtraction of the selections.
		/// </summary>
		/// <param name="selection">The right hand selection.</param>
		/// <returns>A new selection.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Not incorrect")]
		public virtual Selection Subtract(Selection selection)
		{
			// Full minus X is the complement of X. This check runs before the empty checks, so
			// Full - Full goes through Not and gives Empty.
			if (IsFull())
			{
				return selection.Not();
			}

			if (IsEmpty())
			{
				return this;
			}

			if (selection.IsEmpty())
			{
				return this;
			}

			if (selection.IsFull())
			{
				return CreateEmpty();
			}

			{
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.Subtract(selection));
				}
			}

			{
				InvalidSelection invalidSelection = selection as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, this.Subtract(invalidSelection.FallbackSelection));
				}
			}

			{
				// Walks down the left-nested chain of SubtractSelection instances and removes each
				// left operand from the right-hand side. For (A - B) - C, the right side has both
				// A - B and A removed from it, because those rows are already handled by the left
				// side.
				Selection left = this;
				// RemoveSubSelection returns a full selection when the right side equals the left,
				// so subtracting a selection from itself becomes A - Full rather than a redundant
				// subtraction tree.
				selection = selection.RemoveSubSelection(left);
				while (true)
				{
					SubtractSelection subtractSelection = left as SubtractSelection;
					if (subtractSelection == null)
					{
						break;
					}

					left = subtractSelection.First;
					selection = selection.RemoveSubSelection(left);
				}
			}

			return new SubtractSelection(this, selection);
		}

		/// <summary>
		/// Return a selection that is the exclusive-or of the selections.
		/// </summary>
		/// <param name="selection">The right hand selection.</param>
		/// <returns>A new selection.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Incorrect, all arguments are validated in Not().")]
		public virtual Selection Xor(Selection selection)
		{
			// Xor with Empty is the identity and Xor with Full is the complement. The right
			// operand is tested first, so Full xor Full gives Full.Not(), which is Empty.
			if (selection.IsEmpty())
			{
				return this;
			}

			if (selection.IsFull())
			{
				return this.Not();
			}

			if (IsEmpty())
			{
				return selection;
			}

			if (IsFull())
			{
				return selection.Not();
			}

			{
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.Xor(selection));
				}
			}

			{
				InvalidSelection invalidSelection = selection as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, this.Xor(invalidSelection.FallbackSelection));
				}
			}

			return new XorSelection(this, selection);
		}

		/// <summary>
		/// Return a selection that is ghosts the current selection. Ghosting a marking means that all empty markings are interpreted as a full marking.
		/// </summary>
		/// <returns>A new selection.</returns>
		public Selection Ghost()
		{
			// Ghosting treats an empty marking as full, and a full one stays full, so both cases
			// collapse to the full selection.
			if (IsEmpty() || IsFull())
			{
				return CreateFull();
			}

			{
				InvalidSelection invalidSelection = this as InvalidSelection;
				if (invalidSelection != null)
				{
					return new InvalidSelection(invalidSelection.Validity, invalidSelection.FallbackSelection.Ghost());
				}
			}

			return new GhostSelection(this);
		}

		/// <summary>
		/// Gets a string representation reflecting actual values of the selection.
		/// </summary>
		/// <param name="activeTable">The table to use as input.</param>
		/// <param name="maxLength">The maximum length of the string representation. If set to -1 (default) there is no limit.</param>
		/// <returns>A string representation of the selection.</returns>
		/// <remarks>
		/// <para>
		/// The actual content of this string may change in the future.
		/// </para>
		/// </remarks>
		public string GetStringRepresentation(DataTable activeTable, int maxLength = -1)
		{
			string result;
			if (IsRowIndexBased())
			{
				result = GetIndexSet(activeTable).ToString(maxLength);
			}
			else
			{
				using (var objectsToDispose = new DisposableCollection())
				{
					result = GetWhereQuery(activeTable, objectsToDispose);

					// A negative maxLength, with -1 as the default, means no truncation.
					// Index-based text passes maxLength to IndexSet.ToString instead.
					if (maxLength >= 0)
					{
						if (result.Length > maxLength)
						{
							// The cut leaves room for the three-dot suffix, so the result never
							// exceeds maxLength. With a maxLength below 3, Math.Max keeps the
							// substring length at 0 and only "..." is returned.
							result = result.Substring(0, Math.Max(0, maxLength - 3)) + "...";
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Try to get a where query for the selection of a data view.
		/// </summary>
		/// <param name="dataView">The data view to use as input.</param>
		/// <param name="plotDataConfiguration">The plot data configuration.</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <param name="temporaryColumnHandler">The action for handling a temporary column.</param>
		/// <param name="whereQuery">Set to the where query string on success, else it is undefined.</param>
		/// <returns><c>true</c> if where query is successfully retrieved; otherwise, <c>false</c>.</returns>
		public bool TryGetWhereQuery(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
		{
			if (!TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out whereQuery))
			{
				return false;
			}

			// For non-external roots, rows in non-interactive subsets are excluded by prefixing a
			// __Subset__ NOT IN (...) test.
			if (!dataView.GetRootTable().IsExternal)
			{
				StringBuilder expression = new StringBuilder();
				Elteno.Dxp.Data.Computations.Internals.Utilities.AppendIdentifier(expression, "__Subset__", dataView.GetName());
				expression.Append(" NOT IN (");
				string separator = string.Empty;
				foreach (PlotDataSelectionConfiguration selectionConfiguration in plotDataConfiguration.SelectionConfigurations)
				{
					if (!selectionConfiguration.Interactive)
					{
						expression.Append(separator);
						separator = ", ";
						expression.Append(selectionConfiguration.NameEscapedForExpression);
					}
				}
				expression.Append(')');

				// The separator stays empty when no subset was added, so the prefix expression is
				// discarded and the query is left as it was.
				if (!string.IsNullOrWhiteSpace(separator)) // Don't add this to queries without any subsets in them.
				{
					expression.Append(" AND (");
					expression.Append(whereQuery);
					expression.Append(')');

					whereQuery = expression.ToString();
				}
			}
			return true;
		}

		/// <summary>
		/// Removes any instance of a sub selection from this instance.
		/// </summary>
		/// <param name="selection">The selection instance to remove.</param>
		/// <returns>The resulting selection after removal of the sub selection.</returns>
		public Selection RemoveSubSelection(Selection selection)
		{
			if (IsEmpty())
			{
				return this;
			}

			// Removing a selection from itself leaves a full selection, which is the neutral
			// element when this result is intersected or subtracted by the caller.
			if (this.Equals(selection))
			{
				return CreateFull();
			}

			// When an intersection is removed, each of its children is removed in turn, because
			// the intersection's rows are implied by every child.
			IntersectSelection intersectSelection = selection as IntersectSelection;
			if (intersectSelection != null)
			{
				Selection result = this;
				foreach (Selection child in intersectSelection.Children)
				{
					result = result.RemoveSubSelection(child);
				}
				return result;
			}

			return RemoveSubSelectionCore(selection);
		}

		/// <summary>
		/// Writes the xml serialized representation of this instance to the supplied <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="session">The session in which the serialization takes place.</param>
		public abstract void WriteToXml(XmlWriter writer, CxxSession session);

		/// <summary>
		/// Serializes this instance to the specified <see cref="T:SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">The <see cref="T:SerializationInfo"/>.</param>
		/// <param name="context">The <see cref="StreamingContext"/>.</param>
		public abstract void GetObjectData(SerializationInfo info, StreamingContext context);

		/// <summary>
		/// Make the <see cref="SelectionVisitor" /> visit this instance.
		/// </summary>
		/// <param name="visitor">The selection visitor.</param>
		public abstract void Accept(SelectionVisitor visitor);

		/// <summary>
		/// Converts the expression to a string that can be used in an expression.
		/// </summary>
		/// <param name="value">Value to convert.</param>
		/// <param name="dataType">Type to convert to.</param>
		/// <returns>String representation.</returns>
		[DoNotUseOutsideAssembly]
		internal static string ConvertToExpressionConstant(object value, DataType dataType)
		{
			return dataType.Accept(new FormatConstantVisitor(value));
		}

		/// <summary>
		/// Get the defined for table in the given <see cref="DataTableCollection" />.
		/// </summary>
		/// <param name="dataTableCollection">The data table collection.</param>
		/// <returns>The defined for table.</returns>
		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract DataTable GetDefinedForTable(DataTableCollection dataTableCollection);

		/// <summary>
		/// Tries to retrieve the where query for this selection.
		/// </summary>
		/// <param name="dataView">The data view to use as input.</param>
		/// <param name="plotDataConfiguration">The plot data configuration</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <param name="temporaryColumnHandler">The action for handling a temporary column.</param>
		/// <param name="whereQuery">The where query on success.</param>
		/// <returns><c>true</c> if successful; otherwise, <c>false</c>.</returns>
		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery);

		/// <summary>
		/// Creates the where clause from column values.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="escapedQualifiedName">Name of the column.</param>
		/// <param name="dataType">Type of the column.</param>
		/// <param name="markingInQueryLimit">The limit of the number of values the @Marking function can take.</param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal static string CreateWhereClauseFromColumnValues(IEnumerable<object> values, string escapedQualifiedName, DataType dataType, int markingInQueryLimit)
		{
			List<string> expressions = values.Select(o => ConvertToExpressionConstant(o, dataType)).ToList();

			string whereClause = null;

			// Limited to the number of values that @Marking can take
			if (expressions.Count < markingInQueryLimit && expressions.Any())
			{
				whereClause = Localization.FormatInvariant("({0}) IN ({1})", escapedQualifiedName, string.Join(", ", expressions));
			}

			return whereClause;
		}

		/// <summary>
		/// Gets the set of rows included in the selection in the given data table, without translating rows between tables.
		/// </summary>
		/// <param name="dataTable">The data table to use as input.</param>
		/// <returns>An <see cref="IndexSet"/> describing what rows the selection includes.</returns>
		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract IndexSet GetIndexSetWithoutTranslating(DataTable dataTable);

		/// <summary>
		/// Gets the where query for the given data table, without translating rows between tables.
		/// </summary>
		/// <param name="dataTable">The data table to use.</param>
		/// <param name="objectsToDispose">The collection to add any new disposable objects to.</param>
		/// <returns>An expression string.</returns>
		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose);

		/// <summary>
		/// Determines whether this selection contains a where selection.
		/// </summary>
		/// <returns><c>true</c> if a where selection is contained; otherwise, <c>false</c>.</returns>
		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract bool ContainsWhereSelection();

		abstract protected void AddToHashValueCore(HashValueBuilder builder, DataTable dataTable);

		/// <summary>
		/// Removes any instance of a sub selection from this instance.
		/// </summary>
		/// <param name="selection">The selection instance to remove.</param>
		/// <returns>The resulting selection after removal of the sub selection.</returns>
		protected abstract Selection RemoveSubSelectionCore(Selection selection);

		/// <summary>
		/// Gets row indexes in a given output table as a result of evaluation of a given selection defined for a given input table.
		/// </summary>
		/// <param name="inputTable">The input data table.</param>
		/// <param name="outputTable">The output data table.</param>
		/// <param name="inputTableIndexes">The row indexes in the input table.</param>
		/// <param name="dataView">The data view.</param>
		/// <returns>The translated index set.</returns>
		protected static IndexSet GetDerivedRowIndexes(DataTable inputTable, DataTable outputTable, IndexSet inputTableIndexes, DataView2WithHierarchies dataView)
		{
			DataTableCollection manager = inputTable.Context.GetAncestor<DataTableCollection>();
			// Rows are translated between tables only when the input and output tables differ,
			// before they are mapped through the view's base map.
			if (!inputTable.Equals(outputTable))
			{
				Selection inputTableSelection = Selection.CreateFromIndexSet(inputTableIndexes, inputTable);
				inputTableIndexes = manager.TranslateRows(inputTable, outputTable, inputTableSelection).GetIndexSet(outputTable);
			}

			using (DisposableCollection objectsToDispose = new DisposableCollection())
			{
				return dataView.CreateBaseMap(objectsToDispose).GetDerivedRowIndexes(inputTableIndexes);
			}
		}

		/// <summary>
		/// Removes all sub selections from a selection enumerable.
		/// </summary>
		protected static IEnumerable<Selection> RemoveSubSelectionMany(IEnumerable<Selection> selections, Selection oldValue)
		{
			foreach (var selection in selections)
			{
				yield return selection.RemoveSubSelection(oldValue);
			}
		}

		/// <summary>
		/// Builds an expression by balancing the sub expression binary tree with the given separator.
		/// Not using a balanced tree could result in a stack overflow in runtime. It's better to do it in the client than in the server.
		/// </summary>
		private static string DoBuildBalancedExpression(List<string> expressions, int start, int length, string separator)
		{
			string result;
			// An empty list yields an empty string, so a caller joining zero clauses gets no
			// expression at all rather than an empty pair of parentheses.
			if (length == 0)
			{
				result = string.Empty;
			}
			else
			{
				if (length == 1)
				{
					// Each leaf is wrapped in parentheses so that an operator inside a
					// sub-expression cannot bind with the separator.
					result = "(" + expressions[start] + ")";
				}
				else
				{
					// Splits the range into halves so nesting depth grows as log2 of the count.
					// For 5 expressions, indexBelow is 2 and the upper half takes 3, giving ((a)
					// sep (b)) sep ((c) sep ((d) sep (e))) with parentheses at each level.
					int indexBelow = length / 2;
					int lengthBelow = length - indexBelow;
					int indexAbove = start + indexBelow;

					var expressionBelow = DoBuildBalancedExpression(expressions, start, indexBelow, separator);
					var expressionAbove = DoBuildBalancedExpression(expressions, indexAbove, lengthBelow, separator);

					result = "(" + expressionBelow + separator + expressionAbove + ")";
				}
			}

			return result;
		}

		/// <summary>
		/// Collects whether any visited where clause or named selection refers to rowid.
		/// </summary>
		private class RowIdSelectionVisitor : SelectionVisitor
		{
			bool hasRowIdReference;

			public bool HasRowIdReference
			{
				get { return hasRowIdReference; }
			}

			public override void Visit(WhereSelection selection)
			{
				base.Visit(selection);

				// Do another check for rowid on the query itself, since the call to base
				// might not visit all expressions used in this selection in case they are not used in the query.
				if (ColumnExpressionParsed.Create(selection.WhereClause).ContainsRowIdQuery)
				{
					hasRowIdReference = true;
				}
			}
		}

	}
}
