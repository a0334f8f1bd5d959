using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Search;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// NB! DistinctKeys is immutable!
	/// </summary>
	internal sealed class DistinctKeys
	{
		public const string TableName = "DistinctKeys";
		public static readonly QualifiedName KeysColumnName = new QualifiedName("Keys", TableName);
		public static readonly QualifiedName ValuesColumnName  = new QualifiedName("Values", TableName);
		public static readonly QualifiedName LabelsColumnName = new QualifiedName("Labels", TableName);

		#region Data Members

		// Consider the differences between the "Key" column and the "Value" column.
		//
		// Real world data e.g categories: You might find that sorting on a categorical column doesn't put the items in
		//  the correct order. Even if you set it as nominal explicitly.  For example Value=["small", "medium", "large"] may be sorted to ["large", "medium", "small"]. This is because the sorting takes place in cross tab level and depends on key column order. To work around this we introduced that key column. The cross tab now uses this column for sorting instead. In most cases the key and value column is the same. Examples of when key tables have different key/value columns includes:
		// * In Cover flow the key values are maintained in the cover flow provider. This gave several benefits, amongst which are currently not being dependent on the data type of key/value columns. 
		// * Index column belonging to another custom expression. You will have different indexes in a different expressions.
		// * Categorical column with explicitly set sort order. Like described above.
		// * When a custom expression resides in a dynamic environment we cannot determine the sort order from the key/value columns.
		// 
		// We have seen that custom expressions such as CASE WHEN could produce new categories. The category will be placed first, in the internal category order, but the category may not actually be visible in the currently active filter. The effect is that the first category will be missing in the returned list of categories. Using a key/value pair, that discrepancy is handled.
		//
		// labelsColumn denotes the column from where to take the labels the values are displayed with. If labelsColumn is null, valuesColumn is used. 
		private readonly CxxDataColumn keyColumn; // The "Keys" column in DistinctKeys table
		private readonly CxxDataColumn valueColumn; // The "Values" column in DistinctKeys table
		private readonly CxxDataColumn labelsColumn; // The "Labels" column in DistinctKeys table - can be null
		private readonly GlobalMethodRegistry methodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;

		private readonly ViewHandleError error;
		/// <summary>
		/// When false, ExecuteQuery and GetIndicesMatching wrap the table in a GROUP BY subquery so
		/// that repeated key/value rows collapse to one entry before the query runs.
		/// </summary>
		private readonly bool distinct; // Flag used internally to distinguish if keys and values are already distinct.

		#endregion

		#region Construction

		private DistinctKeys(CxxDataColumn keyColumn, CxxDataColumn valueColumn, CxxDataColumn labelsColumn,
			GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, ViewHandleError error, bool distinct)
		{
			Robustness.ValidateArgumentNotNull("keyColumn", keyColumn);
			Robustness.ValidateArgumentNotNull("valueColumn", valueColumn);

			this.keyColumn = keyColumn;
			this.valueColumn = valueColumn;
			this.labelsColumn = labelsColumn;
			this.methodRegistry = methodRegistry;
			this.propertyRegistry = propertyRegistry;
			this.error = error;
			this.distinct = distinct;
		}

		/// <summary>
		/// Create a non-external non-distinct <see cref="DistinctKeys" /> from a <see cref="DataColumn"/> value column.
		/// </summary>
		public static DistinctKeys CreateFromValueColumn(DataColumn column)
		{
			if (column.Values.IsExternal)
			{
				throw ExceptionHelper.Argument("Can only be used with in-memory columns");
			}
			CxxDataColumn snapshot = column.AsCxxDataColumn();
			GlobalMethodRegistry methodRegistry = column.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = column.Context.GetService<IDataPropertyRegistry>();
			return new DistinctKeys(snapshot, snapshot, null, methodRegistry, propertyRegistry, null, false);
		}

		/// <summary>
		/// Create a <see cref="DistinctKeys"/> from data in the current view.
		/// </summary>
		public static DistinctKeys CreateFromView(DataColumn column, ViewHandle sortedExternalDistinctValues)
		{
			GlobalMethodRegistry methodRegistry = column.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = column.Context.GetService<IDataPropertyRegistry>();
			CxxDataColumn valueColumn = sortedExternalDistinctValues.GetColumn("Values");
			CxxDataColumn keyColumn = sortedExternalDistinctValues.GetColumn("Key");
			if (keyColumn == null)
			{
				keyColumn = valueColumn;
			}
			CxxDataColumn labelsColumn = sortedExternalDistinctValues.GetColumn("Labels");
			return new DistinctKeys(keyColumn, valueColumn, labelsColumn, methodRegistry,
				propertyRegistry, sortedExternalDistinctValues.Error, true);
		}

		#endregion

		#region Properties

		public bool IsValid { get { return error == null; } }
		public ViewHandleError Error { get { return error; } }

		public int Count => keyColumn.DistinctValues.Count;

		public DataType ValueDataType => valueColumn.Properties.DataType;

		public DataType KeyDataType => keyColumn.Properties.DataType;

		public CxxDataColumn KeyColumn => keyColumn;

		public bool HasEmptyValues => keyColumn.InternalRowValues.HasInvalidRows;

		/// <summary>
		/// Key/value mode is on when the key column is a different instance from the value column,
		/// or when labels exist. The reference check means that two equal but separate columns
		/// still count as pairs.
		/// </summary>
		private bool HasKeyValuePairs => !ReferenceEquals(keyColumn, valueColumn) || labelsColumn != null;

		#endregion

		/// <summary>
		/// Executes a generated query against the data. Meant to be used to handle range expression, i.e. a custom expression that publishes a range.
		/// </summary>
		public CxxCreateViewResult ExecuteQuery(string query)
		{
			var queryParsed = QueryExpressionParsed.Create(query);

			if (!distinct)
			{
				// The table is rewritten as the grouped, sorted subquery so that callers see one
				// row per key/value pair, ordered by key and then by value, just as a distinct set
				// would be.
				var replacement = QueryExpressionParsed.Create(Localization.FormatInvariant("SELECT {0} AS {2}, {1} AS {3} FROM {4} GROUP BY {0}, {1} ORDER BY {2} ASC, {3} ASC",
					KeysColumnName.PrettyPrint(), ValuesColumnName.PrettyPrint(), KeysColumnName.Name, ValuesColumnName.Name, TableName));
				queryParsed = queryParsed.ReplaceTableWithSubQuery(TableName, replacement);
			}

			// A fresh GUID gives each generated view its own name, so repeated calls never
			// collide.
			var createView = queryParsed.AsCreateViewExpression(Guid.NewGuid().ToString());
			QualifiedTypeCheckContext context = CreateTypeCheckContext();
			CreateViewExpressionTypeChecked expression =
					createView.CreateTypecheckedExpression(context, TableName);
			MetadataBuilder metadata = CreateMetadata();
			return CxxCreateViewResult.Create(expression, metadata.Build(), context.Session,
				false, null);
		}

		private MetadataBuilder CreateMetadata()
		{
			MetadataBuilder builder = new MetadataBuilder(this.propertyRegistry);
			TableMetadata tableMetadata = builder.AddEmpty(TableName, this.valueColumn.TableId);
			tableMetadata.AddExtraColumn(KeysColumnName.Name, this.keyColumn.Properties, this.keyColumn.Id);
			tableMetadata.AddExtraColumn(ValuesColumnName.Name, this.valueColumn.Properties, this.valueColumn.Id);
			if (labelsColumn != null)
			{
				tableMetadata.AddExtraColumn(LabelsColumnName.Name, this.labelsColumn.Properties, this.labelsColumn.Id);
			}
			return builder;
		}

		private QualifiedTypeCheckContext CreateTypeCheckContext()
		{
			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(this.methodRegistry,
				this.propertyRegistry, this.valueColumn.CxxSession);
			context.AddEmptyFakeTable(TableName, this.methodRegistry);
			context.AddAdditionalColumn(KeysColumnName, this.keyColumn.Properties, this.keyColumn.ColumnOrigin);
			context.AddAdditionalColumn(ValuesColumnName, this.valueColumn.Properties, this.valueColumn.ColumnOrigin);
			if (labelsColumn != null)
			{
				context.AddAdditionalColumn(LabelsColumnName, this.labelsColumn.Properties, this.labelsColumn.ColumnOrigin);
			}
			return context;
		}

		public bool Contains(object key)
		{
			return IndexOf(key) > -1;
		}

		/// <summary>
		/// Gets the string representation and resulting culture aware string of value.
		/// </summary>
		public string Format(object value)
		{
			IDataFormatter formatter = this.valueColumn.Properties.Formatter;
			if (value == null)
			{
				return formatter.FormatInvalid(null);
			}

			return formatter.Format(value);
		}

		/// <summary>
		/// Testable equivalent to DataColumnContent.
		/// Default comparer
		/// </summary>
		public MinAndMax FindMinAndMax()
		{
			// This takes the first and last keys in enumeration order, so it is only a true min
			// and max when the pairs are sorted. An empty set gives null for both.
			var min = GetKeyValuePairs().Select(kvp => kvp.Key).FirstOrDefault();
			// The pairs are enumerated a second time, which runs a second cursor pass in key/value
			// mode.
			var max = GetKeyValuePairs().Select(kvp => kvp.Key).LastOrDefault();

			return new MinAndMax(min, max);
		}

		/// <summary>
		/// Executes a search expression against the value of the distinct keys. Return the key for a match or null if there was no match.
		/// </summary>
		public object GetFirstMatch(string expression)
		{
			try
			{
				var firstMatch = this.valueColumn.GetFirstMatch(expression);
				// A null match passes through GetKeyForValue, which maps it to null.
				return GetKeyForValue(firstMatch);
			}
			catch (ExpressionException)
			{
				return null;
			}
		}

		/// <summary>
		/// Executes a search expression against the value of the distinct keys. Return the key for a match or null if there was no match.
		/// </summary>
		public object GetLastMatch(string expression)
		{
			try
			{
				var lastMatch = this.valueColumn.GetLastMatch(expression);
				return GetKeyForValue(lastMatch);
			}
			catch (ExpressionException)
			{
				return null;
			}
		}

		public object FindNextValue(object value, CxxDataColumn.SearchMode searchMode)
		{
			return this.keyColumn.FindNextValue(value, searchMode);
		}

		public object FindPreviousValue(object value, CxxDataColumn.SearchMode searchMode)
		{
			return this.keyColumn.FindPreviousValue(value, searchMode);
		}

		public IEnumerable<object> GetEquiDistSampledValues(double minNumericValue, double maxNumericValue, int maxItems)
		{
			// The last argument tells the sampler whether keys come from a separate key/value
			// table.
			return this.keyColumn.DistinctValues.GetEquiDistSampledValues(minNumericValue, maxNumericValue, maxItems, HasKeyValuePairs);
		}

		public IndexSet GetIndicesFor(IEnumerable<object> keys)
		{
			if (HasKeyValuePairs)
			{
				// The scan runs over keys × requested keys. For example, 1000 entries and 50
				// requested keys gives 50,000 Equals calls. A duplicate requested key only sets
				// the same bit again.
				var result = new IndexSet(this.Count);
				int i = 0;
				// The keys are materialized because they are enumerated once for every pair.
				var keysList = keys.ToList();

				foreach (var keyValuePair in GetKeyValuePairs())
				{
					foreach (var key in keysList)
					{
						if (Equals(keyValuePair.Key, key))
						{
							result[i] = true;
						}
					}
					i++;
				}
				return result;
			}
			else
			{
				// Legacy behavior of the DistinctValues.GetIndicesFor(keys) method is to almost treat them as selections.
				// When row not present, the index in skipped.
				// When multiple rows are present in the distinct set, their indexes are both instantiated.
				// Bottom line - go to DistinctValues for matching of non-key/value column.
				return this.keyColumn.DistinctValues.GetIndicesFor(keys);
			}
		}

		/// <summary>
		/// Same as GetIndicesFor, but doesn't skip indices that are not present.
		/// </summary>
		public IndexSet GetIndicesForPossiblyNonPresentValues(IEnumerable<object> values)
		{
			if (HasKeyValuePairs)
			{
				// In key/value mode, keys not present are simply left unset, so both methods
				// behave the same here.
				return GetIndicesFor(values);
			}
			return this.keyColumn.DistinctValues.GetIndicesForPossiblyNonPresentValues(values);
		}

		public IndexSet GetIndicesMatching(SearchExpression expression)
		{
			StringBuilder queryBuilder = new StringBuilder();
			queryBuilder.Append("SELECT _InternalRowIndex() as [I] FROM ");
			if (this.distinct)
			{
				Utilities.AppendIdentifier(queryBuilder, TableName);
			}
			else
			{
				// This mirrors the grouping in ExecuteQuery, because a non-distinct table must be
				// collapsed first so that the row indices match the distinct positions.
				queryBuilder.AppendFormat(
					"(SELECT {0} AS {2}, {1} AS {3} FROM {4} GROUP BY {0}, {1} ORDER BY {2} ASC, {3} ASC) AS {4}",
					ExpressionUtilities.EscapeQualifiedName(KeysColumnName), 
					ExpressionUtilities.EscapeQualifiedName(ValuesColumnName), KeysColumnName.Name, ValuesColumnName.Name, TableName);
			}

			// Null values are excluded before matching. When labels exist, a row matches if either
			// its value or its label satisfies the expression.
			queryBuilder.Append(" WHERE ");
			Utilities.AppendIdentifier(queryBuilder, ValuesColumnName);
			queryBuilder.Append(" IS NOT NULL");
			queryBuilder.Append(" AND (");
			queryBuilder.Append(expression.SyntaxTree.Accept(new GenerateExpressionVisitor(ValuesColumnName)));
			if (labelsColumn != null)
			{
				queryBuilder.Append(" OR ");
				queryBuilder.Append(expression.SyntaxTree.Accept(new GenerateExpressionVisitor(LabelsColumnName)));
			}
			queryBuilder.Append(')');

			QualifiedTypeCheckContext context = CreateTypeCheckContext();
			MetadataBuilder metadata = CreateMetadata();
			return QueryExecutionUtilities.CalculateIndexSet(queryBuilder.ToString(), context, metadata, TableName, Count);
		}

		/// <summary>
		/// Gets the distinct key at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The distinct key.</returns>
		public object GetKey(int index)
		{
			// An index out of range gives null instead of throwing.
			if (index < 0 || index >= this.Count)
			{
				return null;
			}

			if (HasKeyValuePairs)
			{
				// A single-bit index set restricts the cursor to one row, so the key is read
				// without enumerating every pair.
				var isset = new IndexSet(this.Count);
				isset[index] = true;
				return GetKeyValuePairs(isset).Select(kvp => kvp.Key).First();
			}

			return this.keyColumn.DistinctValues[index];
		}

		/// <summary>
		/// Get key that matches given value.
		/// </summary>
		public object GetKeyForValue(object value)
		{
			if (value == null)
			{
				return null;
			}

			// Without key/value pairs, each key is its own value.
			if (!HasKeyValuePairs)
			{
				return value;
			}

			var valueCursorBuilder = new DataRowCursorBuilder(CreateCursorContext());
			// The visitor casts the value to the column's CLR type. A value of another type makes
			// the cast throw an InvalidCastException.
			this.valueColumn.Properties.DataType.Accept(new Typer(valueCursorBuilder, value, this.valueColumn));

			var keyCursor = valueCursorBuilder.Create(this.keyColumn);

			using (var rows = valueCursorBuilder.Build())
			{
				// The first row with a valid key wins. If no row has a valid key, the result is
				// null.
				while (rows.MoveNext())
				{
					if (keyCursor.IsCurrentValueValid)
					{
						return keyCursor.CurrentValueAsObject;
					}
				}
			}

			return null;
		}

		public IEnumerable<KeyValuePair<object, object>> GetKeyValuePairsForValues(IEnumerable<object> values)
		{
			var cursorBuilder = new DataRowCursorBuilder(CreateCursorContext());
			// Without pairs, the value comes from the key column, which is the same column in that
			// case.
			CxxDataColumn valueColumn2 = this.HasKeyValuePairs ? this.valueColumn : this.keyColumn;
			string name = valueColumn2.Properties.Name;
			DataType dataType = valueColumn2.DataType;

			// This builds "column IN (values...)" with every constant typed to the column's data
			// type. An empty values sequence yields an IN with no items.
			var parsedInComparison = new ParsedInComparison(ParsedSelectItem.Column(new QualifiedName(name, cursorBuilder.TableName)), new ImmutableList<ParsedSelectItem>(values.Select(v => ParsedSelectItem.Constant(v, dataType))), false);
			cursorBuilder.Where(new ColumnExpressionParsed(parsedInComparison));

			if (HasKeyValuePairs)
			{
				IDataRowCompatibleCursor keyCursor = cursorBuilder.Create(this.keyColumn);
				IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(this.valueColumn);
				using (var rows = cursorBuilder.Build())
				{
					while (rows.MoveNext())
					{
						if (keyCursor.IsCurrentValueValid)
						{
							yield return new KeyValuePair<object, object>(keyCursor.CurrentValueAsObject, valueCursor.CurrentValueAsObject);
						}
					}
				}
			}
			else
			{
				IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(valueColumn2);
				// Returns all rows so do dedup if k/v not provided.
				cursorBuilder.Distinct = true;

				using (var rows = cursorBuilder.Build())
				{
					while (rows.MoveNext())
					{
						if (valueCursor.IsCurrentValueValid)
						{
							yield return new KeyValuePair<object, object>(valueCursor.CurrentValueAsObject, valueCursor.CurrentValueAsObject);
						}
					}
				}
			}
		}

		public IEnumerable<KeyValuePair<object, string>> GetKeysAndFormattedValues(IndexSet indexSet = null)
		{
			if (HasKeyValuePairs)
			{
				var cursorBuilder = new DataRowCursorBuilder(CreateCursorContext());
				if (indexSet != null)
				{
					cursorBuilder.Where(indexSet);
				}
				var keyCursor = cursorBuilder.Create(this.keyColumn);
				// Labels are formatted when present, otherwise values. Rows with an invalid key
				// are skipped, so positions in the output can differ from row indices.
				var valueCursor = cursorBuilder.CreateFormatted(this.labelsColumn ?? this.valueColumn, true, false);

				using (var rows = cursorBuilder.Build())
				{
					while (rows.MoveNext())
					{
						if (keyCursor.IsCurrentValueValid)
						{
							yield return new KeyValuePair<object, string>(keyCursor.CurrentValueAsObject, valueCursor.CurrentValue);
						}
					}
				}
			}
			else
			{
				// i tracks the position in the distinct list, so indexSet bits line up with
				// distinct indices.
				int i = 0;
				foreach (var value in this.keyColumn.DistinctValues)
				{
					if (indexSet == null || indexSet[i])
					{
						yield return new KeyValuePair<object, string>(value, this.keyColumn.Properties.Formatter.Format(value));
					}
					i++;
				}
			}
		}

		/// <summary>
		/// Gets all key-value pairs that are matched by indexSet.
		/// </summary>
		public IEnumerable<KeyValuePair<object, object>> GetKeyValuePairs(IndexSet indexSet = null)
		{
			if (HasKeyValuePairs)
			{
				var cursorBuilder = new DataRowCursorBuilder(CreateCursorContext());
				if (indexSet != null)
				{
					cursorBuilder.Where(indexSet);
				}
				var keyCursor = cursorBuilder.Create(this.keyColumn);
				var valueCursor = cursorBuilder.Create(this.valueColumn);

				using (var rows = cursorBuilder.Build())
				{
					while (rows.MoveNext())
					{
						if (keyCursor.IsCurrentValueValid)
						{
							yield return new KeyValuePair<object, object>(keyCursor.CurrentValueAsObject, valueCursor.CurrentValueAsObject);
						}
					}
				}
			}
			else
			{
				int i = 0;
				foreach (var value in this.keyColumn.DistinctValues)
				{
					if (indexSet == null || indexSet[i])
					{
						yield return new KeyValuePair<object, object>(value, value);
					}
					i++;
				}
			}
		}

		public IEnumerable<object> GetKeys(IndexSet indexSet = null)
		{
			// With no index set, or in key/value mode, the enumeration is the same. Otherwise only
			// the selected indices are read directly.
			if (indexSet == null || HasKeyValuePairs)
			{
				return GetKeyValuePairs(indexSet).Select(kvp => kvp.Key);
			}

			return GetDistinctKeys(indexSet);
		}

		public int GetUniqueCountWithLimit(int limit)
		{
			return this.keyColumn.DistinctValues.GetUniqueCountWithLimit(limit);
		}

		public IndexSet FindMatching(string expression)
		{
			try
			{
				using (Timing.BeginBlock("RowSearch"))
				{
					// "*", null and empty all mean "match everything".
					if (StringExtensionMethods.EqualsOrdinal("*", expression) || string.IsNullOrEmpty(expression))
					{
						return new IndexSet(this.Count, true);
					}

					SearchExpression expressionHandle;
					using (Timing.BeginBlock("Parse expression"))
					{
						expressionHandle = ExpressionParser.ParseSearchExpression(expression);
					}

					return FindMatching(expressionHandle);
				}
			}
			catch (ExpressionException)
			{
				return new IndexSet(this.Count, true);
			}
			catch (ArgumentException)
			{
				return new IndexSet(this.Count, true);
			}
		}

		public IndexSet FindMatching(SearchExpression expressionHandle)
		{
			var matchedBuildr = new IndexSetBuilder(this.Count);
			using (Timing.BeginBlock("Match"))
			{
				int i = 0;
				// Matching runs on the formatted text, so a search sees what is displayed, such as
				// labels, not raw keys. Index i counts the enumerated rows.
				foreach (var formattedValue in GetKeysAndFormattedValues().Select(kvp => kvp.Value))
				{
					if (expressionHandle.SyntaxTree.Match<object>(formattedValue, null))
					{
						matchedBuildr.AddIndex(i);
					}
					i++;
				}
			}

			return matchedBuildr.Build();
		}

		public string GetFormattedValue(int index)
		{
			if (HasKeyValuePairs)
			{
				// The index is not range-checked here. An index outside the range reaches the
				// IndexSet indexer.
				var isset = new IndexSet(this.Count);
				isset[index] = true;
				return GetKeysAndFormattedValues(isset).Select(kvp => kvp.Value).First();
			}

			// This branch cannot run, because labelsColumn being non-null already makes
			// HasKeyValuePairs true.
			if (this.labelsColumn != null)
			{
				return (string)this.labelsColumn.InternalRowValues[index] ?? Format(null);
			}

			Debug.Assert(ReferenceEquals(this.keyColumn.InternalRowValues, this.valueColumn.InternalRowValues), "Difference between the engine and Elteno cannot be met by formatting.");
			return Format(GetKey(index));
		}

		/// <summary>
		/// Get value for a given key
		/// </summary>
		public object GetValueForKey(object key)
		{
			if (key == null)
			{
				return null;
			}

			if (HasKeyValuePairs)
			{
				// key.Equals is called on the caller's object, so a boxed int key does not match a
				// long stored key. A missing key gives null.
				return GetKeyValuePairs().Where(kvp => key.Equals(kvp.Key)).Select(kvp => kvp.Value).FirstOrDefault();
			}

			return key;
		}

		/// <summary>
		/// Get formatted value for a given key
		/// </summary>
		public string GetFormattedValueForKey(object key)
		{
			if (key != null && HasKeyValuePairs)
			{
				return GetKeysAndFormattedValues().Where(kvp => key.Equals(kvp.Key)).Select(kvp => kvp.Value).FirstOrDefault();
			}
			return Format(key);
		}

		public bool HasCountLessThan(int value)
		{
			return this.keyColumn.DistinctValues.HasCountLessThan(value);
		}

		/// <summary>
		/// Get index of key.
		/// </summary>
		public int IndexOf(object key)
		{
			if (key == null)
			{
				return -1;
			}

			if (HasKeyValuePairs)
			{
				int i = 0;
				// This is a linear scan through a cursor, so its cost grows with Count. It returns
				// the position of the first equal key.
				foreach (var k in GetKeyValuePairs().Select(kvp => kvp.Key))
				{
					if (Equals(k, key))
					{
						return i;
					}
					i++;
				}

				return -1;
			}

			return this.keyColumn.DistinctValues.IndexOf(key);
		}

		public IList ObsoleteGetIListForKeys()
		{
			return this.keyColumn.DistinctValues.ObsoleteGetIList();
		}

		public IEnumerable<string> SampleAndFormatNValues(GlobalMethodRegistry methodRegistry, uint sampleCount)
		{
			// uint.MaxValue is passed as the evaluation limit, so evaluation is not capped.
			uint maxEvaluation = uint.MaxValue; // Unlimited.

			// Converting the distinct values into their string representation.
			return (this.labelsColumn ?? this.valueColumn).DistinctValues.SampleAndFormatNValues(methodRegistry, sampleCount, maxEvaluation);
		}

		private DataRowCursorBuilderContext CreateCursorContext()
		{
			// The key column is always first. The value column is added only when it is a separate
			// instance, so one column is never registered twice.
			var columns = new List<CxxDataColumn> { this.keyColumn };
			if (!ReferenceEquals(this.keyColumn, this.valueColumn))
			{
				columns.Add(this.valueColumn);
			}
			if (this.labelsColumn != null)
			{
				columns.Add(this.labelsColumn);
			}

			return DataRowCursorBuilderContext.CreateWithInventedTableName(this.propertyRegistry, this.methodRegistry, columns.ToArray());
		}

		private IEnumerable<object> GetDistinctKeys(IndexSet indexSet)
		{
			// Enumerating the set bits yields the selected distinct positions in set order.
			foreach (int index in indexSet)
			{
				yield return this.keyColumn.DistinctValues[index];
			}
		}

		/// <summary>
		/// Creates a typed filter for the specified value column using type dispatch (<see cref="DataType.Accept(Elteno.Dxp.Data.IDataTypeVisitor)"/>.
		/// </summary>
		private sealed class Typer : DataTypeVisitorAdapter
		{
			public Typer(DataRowCursorBuilder rowCursorBuilder, object value, CxxDataColumn column)
			{
				this.rowCursorBuilder = rowCursorBuilder;
				this.value = value;
				this.column = column;
			}

			protected override void Visit<T>(DataType dataType)
			{
				this.rowCursorBuilder.WhereColumnIs(this.column, (T)this.value);
			}

			private readonly DataRowCursorBuilder rowCursorBuilder;
			private readonly object value;
			private readonly CxxDataColumn column;
		}
	}
}
