using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using IImmutableSet = Elteno.Dxp.Internal.Utilities.Collections.IImmutableSet<string>;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Defines a collection of <see cref="DataColumn"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(4, 0)]
	public sealed class DataColumnCollection : DocumentNode, IEnumerable<DataColumn>
	{
		/// <summary>
		/// Defines the property names for <see cref="DataColumnCollection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			[DoNotUseOutsideAssembly]
			internal PropertyNames()
			{
			}

			/// <summary>
			/// Holds a value that is a key to the items in the collection.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			internal static readonly PropertyName Dictionary = CreatePropertyName("Dictionary");

			internal static readonly PropertyName SearchableColumnCollection = CreatePropertyName("SearchableColumnCollection");

			internal static readonly PropertyName ColumnNames = CreatePropertyName("ColumnNames");

			internal static readonly PropertyName ColumnTypeToId = CreatePropertyName("ColumnTypeToId");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName IdToColMap = CreatePropertyName("IdToColMap");
		}

		readonly UndoableKeyedZombieCollection<string, DataColumn, RemovedDataColumn> columns;
		[NonSerialized] readonly RuntimeProperty<ImmutableSet<string>> columnNames;
		[NonSerialized] readonly RuntimeProperty<Dictionary<Guid, string>> columnIdentifierToColumnName;
		[NonSerialized] readonly RuntimeProperty<ImmutableDictionary<DataColumnType, ImmutableList<Guid>>> columnTypeToId;

		private static readonly StatelessDependencyDeclarer ColumnIdentifierToColumnNameTrigger = new StatelessDependencyDeclarer(ColumnIdentifierToColumnNameTrigger_);
		private static readonly StatelessPropertyComputer<Dictionary<Guid, string>> ColumnIdentifierToColumnNameCompute = new StatelessPropertyComputer<Dictionary<Guid, string>>(ColumnIdentifierToColumnNameCompute_);

		private static readonly StatelessDependencyDeclarer ColumnNamesTrigger = new StatelessDependencyDeclarer(ColumnNamesTrigger_);
		private static readonly StatelessPropertyComputer<ImmutableSet<string>> ColumnNamesCompute = new StatelessPropertyComputer<ImmutableSet<string>>(ColumnNamesCompute_);

		private static readonly StatelessDependencyDeclarer ColumnTypeToIdTrigger = new StatelessDependencyDeclarer(ColumnTypeToIdTrigger_);
		private static readonly StatelessPropertyComputer<ImmutableDictionary<DataColumnType, ImmutableList<Guid>>> ColumnTypeToIdCompute = new StatelessPropertyComputer<ImmutableDictionary<DataColumnType, ImmutableList<Guid>>>(ColumnTypeToIdCompute_);

		[DoNotUseOutsideAssembly]
		internal DataColumnCollection()
		{
			// The order is important because some triggers are defined on columns and names of columns.
			this.CreateProperty(PropertyNames.Items, DataColumn.PropertyNames.Name, RemovedDataColumn.Create, out this.columns);
			InitRuntimeProperties(out this.columnNames, out this.columnIdentifierToColumnName, out this.columnTypeToId);
		}

		// Used for deserialization.
		DataColumnCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The order is important because some triggers are defined on columns and names of columns.
			this.DeserializeProperty(info, context, PropertyNames.Items, DataColumn.PropertyNames.Name, RemovedDataColumn.Create, out this.columns);
			InitRuntimeProperties(out this.columnNames, out this.columnIdentifierToColumnName, out this.columnTypeToId);
		}

		/// <summary>
		/// Gets the number of columns in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			get { return this.columns.Count; }
		}

		internal ImmutableDictionary<DataColumnType, ImmutableList<Guid>> ColumnTypeToId
		{
			get { return this.columnTypeToId.Value; }
		}

		/// <summary>
		/// Gets the first hierarchy column, or null if there is no hierarchy column in the collection.
		/// </summary>
		internal DataColumn FirstHierarchy
		{
			get {
				foreach (var column in this)
				{
					if (column.IsHierarchyColumn)
						return column;
				}
				return null;
			}
		}

		internal IEnumerable<string> Names
		{
			get
			{
				foreach (var column in this.columns)
				{
					yield return column.Name;
				}
			}
		}

		/// <summary>
		/// Gets a set of all column names, also invalid ones.
		/// The names doesn't have to be sorted.
		/// The names are compared with <see cref="StringComparer.CurrentCultureIgnoreCase"/>.
		/// </summary>
		internal ImmutableSet<string> ColumnNames
		{
			get { return this.columnNames.Value; }
		}

		/// <summary>
		/// Gets whether this table has source columns.
		/// </summary>
		internal bool HasSourceColumns
		{
			get
			{
				foreach (var c in this)
				{
					if (c.Source is SourceColumnImpl)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a data column by name.
		/// </summary>
		/// <param name="name">The name of the data column.</param>
		/// <returns>The column with the provided name.</returns>
		/// <exception cref="ArgumentException">Thrown if the column does not exist.</exception>
		[ApiVersion("2.0")]
		public DataColumn this[string name]
		{
			get {
				DataColumn dataColumn;
				if (!this.columns.TryGetValue(name, out dataColumn))
					throw new ArgumentException(Localization.FormatInvariant("The column '{0}' does not exist in the collection.", name));
				return dataColumn;
			}
		}

		/// <summary>
		/// Gets a data column by index.
		/// </summary>
		/// <param name="index">Index of the data column</param>
		/// <returns>The <see cref="DataColumn"/> at the specified index.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the index is out of bounds.</exception>
		[ApiVersion("2.0")]
		public DataColumn this[int index]
		{
			get {
				Robustness.ValidateArgumentIndex("index", this.Count, index);
				return this.columns[index];
			}
		}

		internal DataColumn this[Guid id]
		{
			// Throws KeyNotFoundException for an unknown id, not the ArgumentException thrown by
			// the name indexer.
			get { return this[this.columnIdentifierToColumnName.Value[id]]; }
		}

		/// <summary>
		/// Checks if a column with the provided name exists in the table.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>True if the column exists, otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(string name)
		{
			return this.columns.ContainsKey(name);
		}

		/// <summary>
		/// Searches the column with the provided name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <param name="dataColumn">On return, contains the value if found; otherwise <CODE>null</CODE>(<CODE>Nothing</CODE> in Visual Basic).</param>
		/// <returns><CODE>True</CODE> if a column with the specified name was found; otherwise <CODE>false</CODE>.</returns>
		[ApiVersion("2.0")]
		public bool TryGetValue(string name, out DataColumn dataColumn)
		{
			return this.columns.TryGetValue(name, out dataColumn);
		}

		/// <summary>
		/// Adds a new calculated column to a data table.
		/// </summary>
		/// <param name="name">The name of the column to be added. For more information about column name limitations, see the <see cref="DataColumn.Name"/> property.</param>
		/// <param name="expression">An expression defining the new column.</param>
		/// <returns>If succesful, the calculated column added to the data table.</returns>
		/// 
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="name"/> is <CODE>NULL</CODE>, or if the supplied <paramref name="expression"/> is <CODE>NULL</CODE>.</exception> 
		/// <exception cref="ArgumentException">Thrown if the supplied <paramref name="name"/> is an empty string, <CODE>Axis.*</CODE>, or all data in the column being added is NULL.</exception>
		/// <exception cref="ArgumentException">Thrown if a column with the name supplied in the <paramref name="name"/> parameter already exists in the data table.</exception>
		/// <exception cref="ExpressionException">Thrown if the value in the <paramref name="expression"/> parameter contains invalid data, or if the data table is <CODE>NULL</CODE>.</exception>
		/// <exception cref="NotSupportedException">Thrown if the DataTable does not support the given column type.</exception>
		[ApiVersion("2.0")]
		public DataColumn AddCalculatedColumn(string name, string expression)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);

			DataTable thisTable = this.Context.GetAncestor<DataTable>();
			if (!thisTable.Capabilites.SupportsCalculatedColumns)
			{
				throw ExceptionHelper.NotSupported("Attempt to add a calculated column to non supporting DataTable.");
			}

			DataColumn calculatedColumn = null;
			var dataPool = this.Context.GetService<DataPool>();
			CalculatedColumnProducer calculatedColumnProducer = null;

			// The producer is nursed only for the span of the inner transaction so the new
			// column's source can resolve it; it is removed afterwards, so validity is checked a
			// second time once it is gone.
			this.Transactions.ExecuteTransaction(() => {
				InternalTransaction(() => {

					// The name is checked inside the transaction so that a failure rolls back
					// together with the producer registration below.
					if (!NameString.IsValidName(name))
					{
						throw new ArgumentException(Localization.FormatInvariant("The name '{0}' is not a valid column name. The name may be empty, too long, or have starting or ending whitespace.", name));
					}

					// Create a producer that computes the calculated column
					calculatedColumnProducer = new CalculatedColumnProducer(name, expression, thisTable);
					dataPool.AddNursedProducer(calculatedColumnProducer);

					// Add the calculated column in this table
					calculatedColumn = Add(name, new CalculatedColumnImpl(name, calculatedColumnProducer), true);

					// Checks that the expression is valid
					if (!calculatedColumn.Source.InternalIsValid)
					{
						throw new Exceptions.ExpressionException("The calculated column is not valid.");
					}

					// A source can report itself valid while still yielding no implementation
					// column; both cases reject the expression.
					if(calculatedColumn.ImplementationColumn == null)
					{
						throw new Exceptions.ExpressionException("The calculated column is not valid.");
					}
				});

				// The calculated column producer is no longer needed, since the calculated column are cross producer things.
				if (calculatedColumnProducer != null)
				{
					dataPool.RemoveNursedProducer(calculatedColumnProducer);
				}

				// Checks that the expression is valid
				if (!calculatedColumn.Source.InternalIsValid)
				{
					throw new Exceptions.ExpressionException("The calculated column is not valid.");
				}
			});

			return calculatedColumn;
		}

		/// <summary>
		/// Adds a new hierarchy column to a data table.
		/// </summary>
		/// <param name="name">The name of the column to be added. For more information about column name limitations, see the <see cref="DataColumn.Name"/> property.</param>
		/// <param name="hierarchyDefinition">An <see cref="HierarchyDefinition"/> defining how the values in the hierarchy should be generated.</param>
		/// <returns>The hierarchy column added to the data table.</returns>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="hierarchyDefinition"/> is <see langword="null"/>.</exception>
		/// <exception cref="NameArgumentException">Thrown if the supplied <paramref name="name"/> is an empty string or <see langword="null"/>.</exception> 
		/// <exception cref="ArgumentException">Thrown if a column with the name supplied in the <paramref name="name"/> parameter already exists in the data table.</exception>
		/// <exception cref="ExpressionException">Thrown if the provided hierarchy definition expression for multi-level hierarchies is not valid.</exception>
		/// <exception cref="NotSupportedException">Thrown if the DataTable does not support the given column type.</exception>
		[ApiVersion("2.0")]
		public DataColumn AddHierarchyColumn(string name, HierarchyDefinition hierarchyDefinition)
		{
			Robustness.ValidateArgumentNotNull("hierarchyDefinition", hierarchyDefinition);
			return this.AddHierarchyColumn(name, hierarchyDefinition.GetHierarchyExpression(name));
		}

		/// <summary>
		/// Adds a new tags column to the data table.
		/// </summary>
		/// <param name="name">The name of the column to be added. For more information about column name limitations, see the <see cref="DataColumn.Name"/> property.</param>
		/// <param name="tagValues">A list of the tag values to be used in the new column.</param>
		/// <returns>The tags column added to the data table.</returns>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="tagValues"/> is <see langword="null"/>.</exception>
		/// <exception cref="NameArgumentException">Thrown if the supplied <paramref name="name"/> is an empty string or <see langword="null"/>.</exception> 
		/// <exception cref="ArgumentException">Thrown if a column with the name supplied in the <paramref name="name"/> parameter already exists in the data table.</exception>
		/// <exception cref="NotSupportedException">Thrown if the DataTable does not support the given column type.</exception>
		[ApiVersion("2.0")]
		public DataColumn AddTagsColumn(string name, IList<string> tagValues)
		{
			Robustness.ValidateArgumentNotNull("tagValues", tagValues);
			NameString.ValidateNameArgument("name", name);
			// Trimmed because stored names are compared trimmed; the name set compares
			// case-insensitively, so "Tag" clashes with an existing "tag ".
			if (this.ColumnNames.Contains(name.Trim()))
				throw new NameArgumentException("The column name is not unique in the table.");
			var table = this.Context.GetAncestor<DataTable>();
			table.ValidateNotExternal("Add tags column");
			return this.Add(name, new TagsColumnImpl(tagValues, table.RowCount), true);
		}

		/// <summary>
		/// Removes multiple columns from the table.
		/// </summary>
		/// <param name="dataColumns">A collection of columns to remove.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="dataColumns"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if a column is not part of this collection.</exception>
		/// <exception cref="ExpressionException">Thrown if a calculated column depends on the removed columns.</exception>
		[ApiVersion("2.0")]
		public void Remove(IEnumerable<DataColumn> dataColumns)
		{
			Remove(dataColumns, true);
		}

		/// <summary>
		/// Removes multiple columns from the table.
		/// </summary>
		/// <param name="names">A collection of names of the columns to remove.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="names"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if a column with a specified name does not exist.</exception>
		[ApiVersion("2.0")]
		public void Remove(IEnumerable<string> names)
		{
			var dataColumns = new List<DataColumn>();
			foreach (string name in names)
			{
				dataColumns.Add(this[name]);
			}
			Remove(dataColumns, true);
		}

		/// <summary>
		/// Removes a column from the table.
		/// </summary>
		/// <param name="dataColumn">The column to remove.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="dataColumn"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Thrown if a column is not part of this collection.</exception>
		/// <exception cref="NotSupportedException">Thrown if you remove a column from a table that is not editable.</exception>
		[ApiVersion("2.0")]
		public void Remove(DataColumn dataColumn)
		{
			Remove(new[] { dataColumn }, true);
		}

		/// <summary>
		/// Removes a column.
		/// </summary>
		/// <param name="name">The name of the value column to remove.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="name"/> is a <see langword="null"/> reference.</exception>
		/// <exception cref="ArgumentException">Thrown if no column with the specified name could be found.</exception>
		/// <exception cref="NotSupportedException">Thrown if you remove a column from a table that is not editable.</exception>
		[ApiVersion("2.0")]
		public void Remove(string name)
		{
			Remove((new[] { this[name] }), true);
		}

		/// <summary>
		/// Creates a new unique name for a column.
		/// If the name contains invalid characters, these are removed.
		/// </summary>
		/// <param name="columnName">The desired name of a column.</param>
		/// <returns>A new unique name for a column.</returns>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="columnName"/> is a <see langword="null"/> reference.</exception>
		/// <exception cref="ArgumentException">Thrown if the supplied <paramref name="columnName"/> is empty.</exception>
		/// <example>
		/// <code language="cs">
		/// newColumnName = dataTable.Columns.CreateUniqueName("Cost");
		/// </code>
		/// </example>
		[ApiVersion("2.2.0")]
		public string CreateUniqueName(string columnName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);

			// Reserved prefixes are rewritten rather than rejected, so the result is always a
			// usable name; IsValidName rejects the same prefixes instead.
			if (columnName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
				columnName = columnName.ReplaceOrdinal("Axis.", "Axis_");
			if (columnName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
				columnName = columnName.ReplaceOrdinal("Hierarchy.", "Hierarchy_");

			// Trimmed before the uniqueness check to match how names are compared in ColumnNames.
			return NameString.CreateUniqueNameUsingSet(columnName.Trim(), this.ColumnNames);
		}

		/// <summary>
		/// Validates if the specified column could be used as a new name in this document.
		/// If true, the specified name is a valid one. If false, the specified name could
		/// not be used in this document.
		/// </summary>
		/// <param name="columnName">The new column name.</param>
		/// <example>
		/// <code language="cs">
		/// if (dataTable.Columns.IsValidName("Cost")) Console.WriteLine("OK!");
		/// </code>
		/// </example>
		[ApiVersion("2.2.0")]
		public bool IsValidName(string columnName)
		{
			// the column should not be stored as special columns
			if (columnName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			if (columnName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			string localizedError;
			return NameString.IsValidUniqueNameFromNames(columnName.Trim(), this.ColumnNames, out localizedError);
		}

		/// <summary>
		/// Finds all columns in the collection matching the specified search pattern.
		/// </summary>
		/// <param name="searchPattern">The search pattern to be matched against the column names, can be null or empty.</param>
		/// <returns>A readonly collection of matching columns.</returns>
		[ApiVersion("2.0")]
		public IEnumerable<DataColumn> FindAll(string searchPattern)
		{
			return Collections.SearchableCollection.FindAll(searchPattern, this.columns);
		}

		/// <summary>
		/// Finds all columns in the collection matching the specified predicate.
		/// </summary>
		/// <param name="match">The predicate</param>
		/// <returns>A readonly collection of matching columns.</returns>
		[ApiVersion("2.2.0")]
		public IEnumerable<DataColumn> FindAll(Predicate<DataColumn> match)
		{
			return this.columns.FindAll(match);
		}

		/// <summary>
		/// Retrieves an enumerator that can iterate through the DataColumnCollection object.
		/// Gets an <see cref="IEnumerable"/> that can iterate through the <see cref="DataColumnCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> that can be used to iterate the <see cref="DataColumnCollection"/>.</returns>
		[ApiVersion("2.0")]
		public IEnumerator<DataColumn> GetEnumerator()
		{
			return this.columns.GetEnumerator();
		}

		/// <summary>
		/// Gets an <see cref="IEnumerable"/> that can iterate through the <see cref="DataColumnCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> that can be used to iterate the <see cref="DataColumnCollection"/>.</returns>
		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Same rules as the public overload, but also reports a localized reason for the failure.
		/// </summary>
		internal bool IsValidName(string columnName, out string localizedError)
		{
			// the column should not be stored as special columns
			if (columnName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
			{
				localizedError = Resources.InvalidColumnName_StartWithAxis;
				return false;
			}
			if (columnName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
			{
				localizedError = Resources.InvalidColumnName_StartsWithHierarchy;
				return false;
			}

			return NameString.IsValidUniqueNameFromNames(columnName.Trim(), this.ColumnNames, out localizedError);
		}

		internal DataColumn FindMapYCenterColumn(HashSet<DataColumn> avoidColumns)
		{
			return this.FindFirst(delegate(DataColumn column)
			{
				if (column.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
				{
					var key = (string)column.Properties.GetProperty("MapChart.ColumnTypeId");
					return string.Equals(Visuals.MapDataSourceColumn.YCenter.Name, key, StringComparison.OrdinalIgnoreCase);
				}
				return false;
			}, avoidColumns);
		}

		internal DataColumn FindMapXCenterColumn(HashSet<DataColumn> avoidColumns)
		{
			return this.FindFirst(delegate(DataColumn column)
			{
				if (column.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
				{
					var key = (string)column.Properties.GetProperty("MapChart.ColumnTypeId");
					return string.Equals(Visuals.MapDataSourceColumn.XCenter.Name, key, StringComparison.OrdinalIgnoreCase);
				}
				return false;
			}, avoidColumns);
		}

		/// <summary>
		/// A column with 3 to 10 distinct values is preferred; only if none is found does the range
		/// widen to 2 to 100.
		/// </summary>
		internal DataColumn FindCategoricalColumn(HashSet<DataColumn> avoidColumns)
		{
			int minValueCount = 3;
			int maxValueCount = 10;
			DataColumn col = FindCategoricalColumn(minValueCount, maxValueCount, avoidColumns);
			if (col != null)
			{
				return col;
			}

			minValueCount = 2;
			maxValueCount = 100;
			return FindCategoricalColumn(minValueCount, maxValueCount, avoidColumns);
		}

		internal DataColumn FindFirst(Predicate<DataColumn> predicate)
		{
			return FindFirst(predicate, null);
		}

		/// <summary>
		/// Hidden and null columns are never returned; the first visible match not in avoidColumns
		/// wins, in collection order, and a null avoidColumns avoids nothing.
		/// </summary>
		internal DataColumn FindFirst(Predicate<DataColumn> predicate, HashSet<DataColumn> avoidColumns)
		{
			foreach (DataColumn dataColumn in this)
			{
				if (dataColumn != null && dataColumn.Visible && predicate(dataColumn))
				{
					if (avoidColumns == null || !avoidColumns.Contains(dataColumn))
					{
						return dataColumn;
					}
				}
			}
			return null;
		}

		private DataColumn FindCategoricalColumn(int minValueCount, int maxValueCount, HashSet<DataColumn> avoidColumns)
		{
			return FindFirst(delegate(DataColumn column)
			{
				// No use in using hierarchy columns.
				if (column.IsHierarchyColumn || !column.Properties.DataType.IsSimple)
				{
					return false;
				}

				return column.DistinctValues.HasCountBetween(minValueCount, maxValueCount);
			}, avoidColumns);
		}

		internal bool Contains(Guid id)
		{
			return this.columnIdentifierToColumnName.Value.ContainsKey(id);
		}

		/// <summary>
		/// Unlike the calculated variant, this adds no uniqueness or name-format check beyond Add's
		/// own, and registers no producer with the data pool.
		/// </summary>
		internal DataColumn AddHierarchyColumn(string name, string expression)
		{
			DataColumn hierarchyColumn = null;
			InternalTransaction(() => {
				var table = this.Context.GetAncestor<DataTable>();

				var producer = new HierarchyColumnProducer(name, expression, table);

				hierarchyColumn = this.Add(name, new HierarchyColumnImpl(name, producer), true);

				// Checks if the expression is valid
				if (!hierarchyColumn.Source.InternalIsValid)
				{
					throw new Exceptions.ExpressionException("The hierarchy column is not valid.");
				}
			});

			return hierarchyColumn;
		}

		/// <summary>
		/// Adds a new data source column with the specified name and definition to the collection.
		/// </summary>
		/// <param name="name">The name of the new column. The name must be unique among the columns and hierarchies of the table.</param>
		/// <param name="dataColumnImpl">The definition of the new column.</param>
		/// <param name="checkColumnName">True if the column name should be validated, otherwise false.</param>
		/// <returns>The newly added column.</returns>
		[DoNotUseOutsideAssembly]
		internal DataColumn Add(string name, DataColumnImpl dataColumnImpl, bool checkColumnName)
		{
			var table = this.Context.GetAncestor<DataTable>();
			var column = new DataColumn(name, dataColumnImpl, table.IsExternal, table.IsContinuousStreaming);

			// The DataColumn is built before the uniqueness check, so a duplicate name throws
			// after construction but before anything is added.
			if (checkColumnName && this.ColumnNames.Contains(name.Trim()))
				throw new NameArgumentException("The column name is not unique in the table.");

			this.columns.Add(column);
			return column;
		}

		[DoNotUseOutsideAssembly]
		internal void AddBatchSourceColumns(IEnumerable<IDataColumn> producerColumns)
		{
			using (Timing.BeginBlock("DataColumnCollection.AddBatchSourceColumns"))
			{
				InternalTransaction(() => {
					// Use localColumnNames to insure that no name occurs twice in the batch.
					var localColumnNames = new UniqueNameGenerator(this.ColumnNames, StringComparer.CurrentCultureIgnoreCase);
					var table = this.Context.GetAncestor<DataTable>();
					bool isExternal = table.IsExternal;
					bool isStreaming = table.IsContinuousStreaming;
					// Select is lazy, so names are generated while AddRange enumerates; the
					// generator therefore sees the batch in source order.
					this.columns.AddRange(producerColumns.Select(column =>
					{
						string name = column.Properties.Name;
						// Names beginning with "Axis." or "Hierarchy." are reserved for special
						// columns, so the dot is replaced with an underscore before making the
						// name unique; for example "Axis.X" becomes "Axis_X".
						if (name.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
							name = name.ReplaceOrdinal("Axis.", "Axis_");
						if (name.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
							name = name.ReplaceOrdinal("Hierarchy.", "Hierarchy_");
						string uniqueName = localColumnNames.CreateUniqueName(name);
						DataColumnImpl dataColumnImpl = CreateDataColumnImpl(column);
						return new DataColumn(uniqueName, dataColumnImpl, isExternal, isStreaming);
					}));
				});
			}
		}

		[DoNotUseOutsideAssembly]
		internal DataColumnImpl CreateDataColumnImpl(IDataColumn column)
		{
			// Only CachedHierarchyColumn is accepted for hierarchy columns; partial hierarchies
			// keep only name and expression, while full ones get their own producer bound to this
			// table.
			if (column.Properties.ColumnType == DataColumnType.Hierarchy)
			{
				var hierarchyColumn = column as CachedHierarchyColumn;
				if (hierarchyColumn == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to add a hierarchy column of unknown type.");
				}
				var table = this.Context.GetAncestor<DataTable>();
				var implHierarchy = hierarchyColumn.ImplementationHierarchy;
				string expression = implHierarchy.Expression;
				if (implHierarchy.IsPartialHierarchy)
				{
					return new SourcePartialHierarchyImpl(column.Properties.Name, expression);
				}
				return new SourceHierarchyImpl(new HierarchyColumnProducer(column.Properties.Name, expression, table));
			}

			return new SourceColumnImpl(column.Properties.Name);
		}

		/// <summary>
		/// Removes a set of columns and optionally updates the additional producers.
		/// </summary>
		/// <param name="columnsToRemoveEnumeration">Columns to remove.</param>
		/// <param name="explicitlyRemoved">If true, pre-step changes are made, additional producer reset is done, CheckPoint() is called on the table.</param>
		[DoNotUseOutsideAssembly]
		internal void Remove(IEnumerable<DataColumn> columnsToRemoveEnumeration, bool explicitlyRemoved)
		{
			// The input is copied once so a lazy or caller-modified sequence is enumerated a
			// single time and stays stable across the check, notify and remove phases.
			var columnsToRemove = new List<DataColumn>(columnsToRemoveEnumeration);
			using (Timing.BeginBlock("DataColumnCollection.Remove"))
			{
				var table = this.Context.GetAncestor<DataTable>();
				using (Timing.BeginBlock("DataColumnCollection.Remove.Check"))
				{
					// Every column is validated before anything is changed, so a foreign column
					// aborts the call with the collection untouched.
					foreach (var column in columnsToRemove)
					{
						var owningCollection = column.Context.GetAncestor<DataColumnCollection>();
						if (owningCollection == null || owningCollection != this)
							throw new ArgumentException("The column is not part of this collection.");

						// A column that is not deletable can still be removed explicitly, but only
						// when the table is not external; ValidateNotExternal throws otherwise.
						if (explicitlyRemoved && !column.IsDeletable)
						{
							table.ValidateNotExternal("Remove columns");
						}
					}
				}

				this.InternalTransaction(() => {
					using (Timing.BeginBlock("DataColumnCollection.Remove.ExplicitlyRemoved"))
					{
						if (explicitlyRemoved)
						{
							// Group columns on their producer.
							var producerToColumns = new Dictionary<DataColumnProducer, List<DataColumnSignature>>();
							foreach (DataColumn column in columnsToRemove)
							{
								DataColumnProducer producer = column.Source.Producer;
								if (producer != null)
								{
									List<DataColumnSignature> signatures;
									if (!producerToColumns.TryGetValue(producer, out signatures))
									{
										signatures = new List<DataColumnSignature>();
										producerToColumns.Add(producer, signatures);
									}

									signatures.Add(new DataColumnSignature(column, true));
								}
							}

							// Create a remove column producer if necessary.
							DataColumnProducer tableProducer = table.Producer;
							table.CreateRemoveColumnsProducerIfNecessary(producerToColumns.ContainsKey, p => producerToColumns[p]);

							// Notify producers about the removal.
							foreach (KeyValuePair<DataColumnProducer, List<DataColumnSignature>> pair in producerToColumns)
							{
								if (pair.Key != tableProducer)
									pair.Key.HandleColumnRemoval(pair.Value);
							}
						}
					}

					// Columns leave the internal collection only after producers are notified,
					// while their sources and producers are still reachable.
					using (Timing.BeginBlock("DataColumnCollection.Remove.InternalCollection"))
					{
						foreach (var column in columnsToRemove)
						{
							this.columns.Remove(column);
						}
					}

					// Additional producers are refreshed inside the transaction so the refresh is
					// undone with the removal if anything fails.
					if (explicitlyRemoved)
					{
                        table.RefreshAdditionalProducers();
					}
				});

				// Invariants and ownership are checked after the transaction has committed,
				// against the final column set.
				if (explicitlyRemoved)
				{
                    table.EnsureAllDataTypeInvariants();
                    table.ValidateColumnOwnership();
				}
			}
		}

		internal bool TryGetValue(Guid id, out DataColumn dataColumn)
		{
			string name;
			if (this.columnIdentifierToColumnName.Value.TryGetValue(id, out name))
			{
				dataColumn = this[name];
				return true;
			}

			dataColumn = null;
			return false;
		}

		internal bool IsAnyCalculatedColumnDependentOnColumns(IList<DataColumn> columns)
		{
			foreach (var column in this)
			{
				var calcImpl = column.Source as CalculatedColumnImpl;
				if (calcImpl != null && calcImpl.IsDependentOn(columns))
				{
					return true;
				}
			}
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal void AddCalculationColumns(DataColumnProducer prod)
		{
			InternalTransaction(() => {
				// Use localColumnNames to insure that no name occurs twice in the batch.
				var localColumnNames = new UniqueNameGenerator(this.ColumnNames, StringComparer.CurrentCultureIgnoreCase);
				foreach (IDataColumn column in prod)
				{
					// The column keeps its producer-side name in CalculationColumnImpl while the
					// collection uses the unique name, so the two can differ; name checking in Add
					// is skipped because the generator already guarantees uniqueness.
					string uniqueName = localColumnNames.CreateUniqueName(column.Properties.Name);
					this.Add(uniqueName, new CalculationColumnImpl(column.Properties.Name, prod), false);
				}
			});
		}

		[DoNotUseOutsideAssembly]
		internal void Move(DataColumn datacolumn, int index)
		{
			// If the column is not in the collection, IndexOf gives -1, which is passed on to
			// Move.
			int currentIndex = this.columns.IndexOf(datacolumn);
			if (currentIndex != index)
			{
				this.columns.Move(currentIndex, index);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void ReplaceAll(IEnumerable<DataColumn> columns)
		{
			this.columns.ReplaceAll(columns);
		}

		internal void RenameColumn(DataColumn dataColumn, string newName)
		{
			// Renaming a column that is not in this collection, to an empty name, or to the same
			// name is silently ignored.
			if (!Contains(dataColumn.Name))
				return;

			if (String.IsNullOrEmpty(newName) || newName == dataColumn.Name)
				return;

			// A change of letter case only keeps the name as given, since making it unique would
			// clash with the column's own current name under the case-insensitive comparison.
			if (!newName.Equals(dataColumn.Name, StringComparison.OrdinalIgnoreCase))
				newName = CreateUniqueName(newName);

			dataColumn.Name = newName;
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/>.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		/// <exception cref="ArgumentNullException">Thrown if the supplied <paramref name="info"/> is <see langword="null"/>.</exception>
		protected override void GetObjectData(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.columns);
		}

		/// <summary>
		/// Rebuilt when columns are added, removed or renamed, since the map stores names.
		/// </summary>
		private static Trigger ColumnIdentifierToColumnNameTrigger_(DocumentNode node)
		{
			Trigger items = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
			Trigger nameChanged = Trigger.CreateSubTreeTrigger(node, typeof(DataColumn), DataColumn.PropertyNames.Name);
			return Trigger.CreateCompositeTrigger(items, nameChanged);
		}

		private static Dictionary<Guid, string> ColumnIdentifierToColumnNameCompute_(DocumentNode node)
		{
			var thisNode = (DataColumnCollection)node;
			var map = new Dictionary<Guid, string>();
			foreach (var column in thisNode)
			{
				// Dictionary.Add throws if two columns share an id.
				map.Add(column.Id, column.Name);
			}
			return map;
		}

		/// <summary>
		/// Rebuilt on a change of a column's Source as well as of Items, since the column type
		/// comes from its source.
		/// </summary>
		private static Trigger ColumnTypeToIdTrigger_(DocumentNode node)
		{
			Trigger items = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
			Trigger columnChanged = Trigger.CreateSubTreeTrigger(node, typeof(DataColumn), DataColumn.PropertyNames.Source);
			return Trigger.CreateCompositeTrigger(items, columnChanged);
		}

		private static ImmutableDictionary<DataColumnType, ImmutableList<Guid>> ColumnTypeToIdCompute_(DocumentNode node)
		{
			var thisNode = (DataColumnCollection)node;
			var map = new Dictionary<DataColumnType, List<Guid>>();
			foreach (var column in thisNode.columns)
			{
				List<Guid> columns;
				DataColumnType key = column.Properties.ColumnType;
				if (!map.TryGetValue(key, out columns))
				{
					columns = new List<Guid>();
					map.Add(key, columns);
				}

				columns.Add(column.Id);
			}

			// Each list keeps the collection order of its columns; types with no columns have no
			// key.
			var builder = new ImmutableDictionaryBuilder<DataColumnType, ImmutableList<Guid>>();
			foreach (var item in map)
			{
				builder[item.Key] = new ImmutableList<Guid>(item.Value);
			}
			return builder.Build();
		}

		private static Trigger ColumnNamesTrigger_(DocumentNode node)
		{
			Trigger items = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
			Trigger nameChanged = Trigger.CreateSubTreeTrigger(node, typeof(DataColumn), DataColumn.PropertyNames.Name);
			return Trigger.CreateCompositeTrigger(items, nameChanged);
		}

		private static ImmutableSet<string> ColumnNamesCompute_(DocumentNode node)
		{
			var thisNode = (DataColumnCollection)node;
			// Case-insensitive in the current culture, so names differing only in case count as
			// duplicates.
			var builder = new ImmutableSetBuilder<string>(StringComparer.CurrentCultureIgnoreCase);
			foreach (DataColumn column in thisNode.columns)
			{
				builder.Add(column.Name);
			}
			return builder.Build();
		}

		private void InitRuntimeProperties(
			out RuntimeProperty<ImmutableSet<string>> columnNames,
			out RuntimeProperty<Dictionary<Guid, string>> columnIdentifierToColumnName,
			out RuntimeProperty<ImmutableDictionary<DataColumnType, ImmutableList<Guid>>> columnTypeToId)
		{
			CreateRuntimeProperty(PropertyNames.ColumnNames, out columnNames, ColumnNamesTrigger, ColumnNamesCompute);
			CreateRuntimeProperty(PrivatePropertyNames.IdToColMap, out columnIdentifierToColumnName, ColumnIdentifierToColumnNameTrigger, ColumnIdentifierToColumnNameCompute);
			CreateRuntimeProperty(PropertyNames.ColumnTypeToId, out columnTypeToId, ColumnTypeToIdTrigger, ColumnTypeToIdCompute);
		}
	}
}
