/*
 * Resolves qualified column names (table name plus column name) to column properties and origins
 * while expressions are type checked. It gathers many kinds of named sources into one name-keyed
 * map of TableEntry objects: data tables, view results, views, view definitions, hierarchy column
 * producers, plain column lists, fake tables and axis hierarchies. A lookup finds the entry by
 * table name and asks it for the column. The entry checks its own columns first, then columns
 * added later, then an optional propagated-columns table. Properties handed out by
 * TryGetColumnInformation are cached per qualified name in the owning context. Combine and the
 * copy constructor rebind entries to another context. CreatePostAggregationTypeCheckContext builds
 * a separate context around one pseudo table. Document nodes are held through NodeWrapper, so a
 * clone can tell when a node no longer resolves.
 */
namespace Elteno.Dxp.Data.Expressions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DataProperties;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Services;

	/// <summary>
	/// Instances are filled by the constructors, the static Create methods and the Add methods, and
	/// are then queried. Any table name can be registered only once through the Add methods,
	/// because they use Dictionary.Add.
	/// </summary>
	internal sealed class QualifiedTypeCheckContext
	{
		/// <summary>
		/// Table name of the fake table built by CreatePostAggregationTypeCheckContext. Every
		/// column that method creates (Value, the FinalValue columns, the CategoryIndex columns and
		/// the level columns) is qualified with this name.
		/// </summary>
		public const string PostAggregatePseudoTableName = "PostAgg{2CA662FF-5314-477B-8FC0-C6C0728C90CF}";
		/// <summary>
		/// Maps an axis name to the key of its hierarchy table in tableNameToId.
		/// TryGetAxisHierarchyEntry indexes tableNameToId with the value, so each value must also
		/// be registered there; AddAxisHierarchy and AddFakeAxisHierarchy add both.
		/// </summary>
		private readonly Dictionary<string, string> axisHierarchyToHierarchyTableMap;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;
		private readonly CxxSession session;
		/// <summary>
		/// Names of markings and filterings; the set ignores a name that is added again.
		/// </summary>
		private readonly HashSet<string> selections = new HashSet<string>();
		/// <summary>
		/// Cache of the properties returned by TryGetColumnInformation and by the entries'
		/// CreateProperties calls, keyed by qualified column name. The first value built for a name
		/// is reused for the context's lifetime.
		/// </summary>
		private readonly Dictionary<QualifiedName, ImmutableDataColumnProperties> propertiesCache;
		/// <summary>
		/// Every registered source, keyed by the table name used in expressions. Most adds use
		/// Dictionary.Add and throw ArgumentException on a repeated name. Hierarchy producers and
		/// Combine with overwriteExisting use the indexer instead and replace silently.
		/// </summary>
		private readonly Dictionary<string, TableEntry> tableNameToId = new Dictionary<string, TableEntry>();
		/// <summary>
		/// Axis names that later expressions can refer to, each with its value type and origin. The
		/// property exposes the live dictionary, so callers fill it directly.
		/// </summary>
		private readonly Dictionary<string, Pair<DataType, ColumnOrigin>> thenReferrableAxisNamesAndDataTypes;

		/// <summary>
		/// Copies another context: it shares that context's method registry and session, and passes
		/// that context's property registry through CreateSnapshotSafe again. Combine then clones
		/// that context's tables into this one. Because this context starts empty, the
		/// non-overwriting Combine cannot collide on names.
		/// </summary>
		public QualifiedTypeCheckContext(QualifiedTypeCheckContext that) : this(that.globalMethodRegistry, that.propertyRegistry, that.Session)
		{
			// The chained constructor already created an empty cache; it is replaced by another
			// empty one, which Combine then fills with the other context's cached properties.
			this.propertiesCache = new Dictionary<QualifiedName, ImmutableDataColumnProperties>();
			this.Combine(that);
		}

		/// <summary>
		/// Constructor that the other constructors chain to. It keeps the result of
		/// CreateSnapshotSafe rather than the registry passed in, and starts with no tables, axes,
		/// selections or then-referrable axes.
		/// </summary>
		public QualifiedTypeCheckContext(GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session)
		{
			this.globalMethodRegistry = globalMethodRegistry;
			this.propertyRegistry = propertyRegistry.CreateSnapshotSafe();
			this.session = session;

			this.axisHierarchyToHierarchyTableMap = new Dictionary<string, string>();
			this.propertiesCache = new Dictionary<QualifiedName, ImmutableDataColumnProperties>();
			this.thenReferrableAxisNamesAndDataTypes = new Dictionary<string, Pair<DataType, ColumnOrigin>>();
		}

		/// <summary>
		/// Takes all services from the table's context and uses the context's IDataPropertyRegistry
		/// when none is passed. It registers the table (and its hierarchy tables) and records the
		/// names of every marking and filtering in the DataManager.
		/// </summary>
		public QualifiedTypeCheckContext(DataTable dataTable, IDataPropertyRegistry propertyRegistry = null) : this(dataTable.Context.GetService<GlobalMethodRegistry>(),
			propertyRegistry ?? dataTable.Context.GetService<IDataPropertyRegistry>(), dataTable.Context.GetService<CxxSession>())
		{
			this.Add(dataTable);
			DataManager manager = dataTable.Context.GetService<DataManager>();
			manager.Markings.ForEach(s => this.AddSelection(s.Name));
			manager.Filterings.ForEach(s => this.AddSelection(s.Name));
		}

		/// <summary>
		/// Starts a context that contains only the given view result, under its ViewName.
		/// </summary>
		public QualifiedTypeCheckContext(CxxCreateViewResult view, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, CxxSession session) : this(
			methodRegistry, propertyRegistry, session)
		{
			this.Add(view);
		}

		/// <summary>
		/// Registers every table of the manager and the names of its markings and filterings. When
		/// no registry is passed, it defaults to dataManager.Properties, not to a context service.
		/// Two tables with the same name make the second Add throw.
		/// </summary>
		public QualifiedTypeCheckContext(DataManager dataManager, IDataPropertyRegistry propertyRegistry = null) : this(dataManager.Context.GetService<GlobalMethodRegistry>(),
			propertyRegistry ?? dataManager.Properties, dataManager.Context.GetService<CxxSession>())
		{
			foreach (var table in dataManager.Tables)
			{
				this.Add(table);
			}
			foreach (var marking in dataManager.Markings)
			{
				this.AddSelection(marking.Name);
			}
			foreach (var filtering in dataManager.Filterings)
			{
				this.AddSelection(filtering.Name);
			}
		}

		public GlobalMethodRegistry GlobalMethodRegistry
		{
			get { return this.globalMethodRegistry; }
		}

		public IDataPropertyRegistry PropertyRegistry
		{
			get { return this.propertyRegistry; }
		}

		public CxxSession Session
		{
			get { return this.session; }
		}

		public IEnumerable<string> Selections
		{
			get { return this.selections; }
		}

		/// <summary>
		/// Returns the live dictionary rather than a copy; entries added through it affect this
		/// context and any later post-aggregation context.
		/// </summary>
		public Dictionary<string, Pair<DataType, ColumnOrigin>> ThenReferrableAxisNamesAndDataTypes
		{
			get { return this.thenReferrableAxisNamesAndDataTypes; }
		}

		/// <summary>
		/// Takes the session from view.CxxSession instead of the CxxSession service. The main view
		/// and each extra view are registered under their own names, so two views with the same
		/// name throw.
		/// </summary>
		public static QualifiedTypeCheckContext Create(DataView2 view, params DataView2[] extraViews)
		{
			GlobalMethodRegistry methodRegistry = view.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = view.Context.GetService<IDataPropertyRegistry>();
			var context = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, view.CxxSession);
			context.Add(view);
			extraViews.ForEach(context.Add);
			return context;
		}

		/// <summary>
		/// Like the DataTable constructor, but it does not record markings or filterings as
		/// selections.
		/// </summary>
		public static QualifiedTypeCheckContext Create(DataTable table)
		{
			GlobalMethodRegistry globalMethodRegistry = table.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = table.Context.GetService<IDataPropertyRegistry>();
			var context = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, table.Context.GetService<CxxSession>());
			context.Add(table);
			return context;
		}

		/// <summary>
		/// Creates a type check context for expressions evaluated at post-aggregation level.
		/// </summary>
		public QualifiedTypeCheckContext CreatePostAggregationTypeCheckContext(DataType axisValueType, ColumnOrigin axisOrigin)
		{
			// The new context starts empty. It gets no tables, selections, cached properties or
			// then-referrable axes from this one, only what the steps below add.
			var context = new QualifiedTypeCheckContext(this.GlobalMethodRegistry, this.PropertyRegistry, this.Session);

			// Add a fake table for the pseudo view for post-aggregation level expressions, which contains the 'Value' column and axis referral columns.
			context.AddEmptyFakeTable(PostAggregatePseudoTableName, this.GlobalMethodRegistry);

			// Add a column to the fake table for the 'Value' column, if an axis value type is given.
			if (axisValueType != null)
			{
				context.AddAdditionalFakeColumn(new QualifiedName("Value", PostAggregatePseudoTableName),
					ImmutableDataColumnProperties.Create(axisValueType),
					axisOrigin);
			}

			// Add a column to the fake table for each then-referrable axis.
			foreach (var referrable in this.ThenReferrableAxisNamesAndDataTypes)
			{
				// For example, a then-referrable axis named Color produces the column
				// Color.FinalValue in the pseudo table, typed with the axis's recorded data type
				// and origin.
				var referrableColumnName = new QualifiedName(referrable.Key + ".FinalValue", PostAggregatePseudoTableName);
				context.AddAdditionalFakeColumn(referrableColumnName,
					ImmutableDataColumnProperties.Create(referrable.Value.First),
					referrable.Value.Second);
			}

			// For all axis hierarchies of this context, place the hierarchy in the new context and
			// add auxiliary columns to the fake table of the new context for indexing.
			foreach (var entry in axisHierarchyToHierarchyTableMap)
			{
				var axis = entry.Key;
				var hierTable = entry.Value;

				// Copy the axis hierarchy
				context.tableNameToId.Add(hierTable, this.tableNameToId[hierTable]);
				context.axisHierarchyToHierarchyTableMap.Add(axis, hierTable);

				QualifiedTypeCheckContext.HierarchyEntry hierarchTableEntry;
				// The return value is not checked. Entries added through AddAxisHierarchy or
				// AddFakeAxisHierarchy carry a HierarchyEntry named after the axis, so this lookup
				// finds it; Levels is read right after.
				this.TryGetAxisHierarchyEntry(axis, out hierarchTableEntry);

				// Collects the origin of every level, including levels without a display name, as
				// the inputs of the category index.
				var origins = new ImmutableListBuilder<ColumnOrigin>();
				foreach (var level in hierarchTableEntry.Levels)
				{
					origins.Add(level.Item3);
				}

				// Add CategoryIndex calculations column to new context
				var postAggregateIndexColumnRef = new QualifiedName("CategoryIndex." + axis, PostAggregatePseudoTableName);
				context.AddAdditionalFakeColumn(postAggregateIndexColumnRef,
					ImmutableDataColumnProperties.Create(DataType.Integer),
					ColumnOrigin.Indirect(OriginCalculationType.PostAggregatingCategoryIndex, origins.Build()));

				// Add definitions for the category column references of each named level.
				foreach (var level in hierarchTableEntry.Levels)
				{
					// Levels with no name get no column of their own, but their origin was already
					// counted in the CategoryIndex origin above.
					if (string.IsNullOrEmpty(level.Item1))
					{
						continue;
					}

					// The hierarchy entry's name is the axis name, so a level Year on axis Rows
					// becomes Rows.Year. Two levels with the same name make
					// AddAdditionalFakeColumn throw on the second one.
					var columnRef = new QualifiedName(hierarchTableEntry.Name.Name + "." + level.Item1, PostAggregatePseudoTableName);
					context.AddAdditionalFakeColumn(columnRef, level.Item2, level.Item3);
				}
			}

			return context;
		}

		/// <summary>
		/// Precondition: the column must resolve. When it does not, GetColumnEntry returns null and
		/// reading DataType throws. The type comes from the raw entry, not from the cached
		/// properties.
		/// </summary>
		public DataType GetColumnDataType(QualifiedName name)
		{
			ColumnOrigin origin;
			return this.GetColumnEntry(name, out origin).DataType;
		}

		/// <summary>
		/// For each qualified column name in the parsed expression whose name part parses as a
		/// GUID, and whose table is registered but has no such column, adds a Boolean column with
		/// IndexSet origin. ContainsColumn runs first and throws ExpressionTypeException for an
		/// unqualified name.
		/// </summary>
		public void HorribleHackForFreeColumnsDoNotUse(ParsedExpression parsed)
		{
			foreach (QualifiedName name in parsed.ColumnNamesQualified)
			{
				// If it is a GUID, it is probably a View Id, and we need to add it
				Guid guid;
				if (Guid.TryParse(name.Name, out guid))
				{
					if (!this.ContainsColumn(name) && this.ContainsTable(name.TableName))
					{
						this.AddAdditionalColumn(name, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);
					}
				}
			}
		}

		/// <summary>
		/// Same as the overload above, but driven by a map from table name to column names. Unknown
		/// tables are skipped. Names that are not GUIDs, or that already resolve, are skipped, so
		/// repeated calls do not hit the duplicate-column exception.
		/// </summary>
		public void HorribleHackForFreeColumnsDoNotUse(IDictionary<string, List<string>> tableNameToColumnsToAdd)
		{
			foreach (KeyValuePair<string, List<string>> kvp in tableNameToColumnsToAdd)
			{
				if (this.ContainsTable(kvp.Key))
				{
					foreach (string columnName in kvp.Value)
					{
						var name = new QualifiedName(columnName, kvp.Key);
						Guid guid;
						if (Guid.TryParse(columnName, out guid))
						{
							if (!this.ContainsColumn(name))
							{
								this.AddAdditionalColumn(name, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);
							}
						}
					}
				}
			}
		}

		public void AddColumnAsTable(string tableName, CxxDataColumn column)
		{
			this.AddColumnsAsTable(tableName, new[] {column});
		}

		/// <summary>
		/// Column names come from each column's Properties.Name. Two columns with the same name
		/// make the ColumnsTableEntry constructor throw, and a table name that is already
		/// registered throws here.
		/// </summary>
		public void AddColumnsAsTable(string tableName, IEnumerable<CxxDataColumn> columns)
		{
			this.tableNameToId.Add(tableName, TableEntry.Create(tableName, columns, this));
		}

		/// <summary>
		/// Registers the hierarchy view under its own name and maps the axis to that name. If the
		/// axis is already mapped, the second Add throws after the view has already been
		/// registered.
		/// </summary>
		public void AddAxisHierarchy(string axisName, DataView2 view, HierarchyExpressionParsed expression)
		{
			this.tableNameToId.Add(view.Name, TableEntry.CreateAxis(view, expression, axisName, this));
			this.axisHierarchyToHierarchyTableMap.Add(axisName, view.Name);
		}

		/// <summary>
		/// Builds a placeholder view result with one column per hierarchy level: the column id is
		/// CxxColumnId.None and the name is the level alias. levelProps and columnOrigins are read
		/// by index for each level name, so both lists must be at least as long as the list of
		/// levels.
		/// </summary>
		public void AddFakeAxisHierarchy(string axisName,
			HierarchyExpressionParsed expression,
			ImmutableList<ImmutableDataColumnProperties> levelProps,
			ImmutableList<ColumnOrigin> columnOrigins)
		{
			var columnIds = new ImmutableListBuilder<CxxColumnId>();
			var columnNames = new ImmutableListBuilder<string>();
			foreach (ColumnExpressionParsed level in expression.LevelExpressions)
			{
				columnIds.Add(CxxColumnId.None);
				columnNames.Add(level.Alias);
			}

			// The view name is the hierarchy alias followed by a new GUID, so repeated calls for
			// the same hierarchy get distinct table keys; only the axis mapping can collide.
			var viewResult = new CxxCreateViewResult(expression.Alias + Guid.NewGuid(), CxxTableId.None, columnNames.Build(), columnIds.Build(), levelProps, columnOrigins, 0, 0);
			this.tableNameToId.Add(viewResult.ViewName, TableEntry.CreateFakeAxis(viewResult, expression, axisName, this));
			this.axisHierarchyToHierarchyTableMap.Add(axisName, viewResult.ViewName);
		}

		/// <summary>
		/// Adds an additional fake column.
		/// </summary>
		/// <param name="name">This must have the name of a table already added.</param>
		public void AddAdditionalFakeColumn(QualifiedName name, ImmutableDataColumnProperties properties, ColumnOrigin columnOrigin)
		{
			// Forwards unchanged to AddAdditionalColumn; a fake column is stored the same way as
			// any other added column.
			this.AddAdditionalColumn(name, properties, columnOrigin);
		}

		public void AddAdditionalColumn(QualifiedName name, ImmutableDataColumnProperties properties, ColumnOrigin columnOrigin)
		{
			this.AddAdditionalColumn(name.TableName, name.Name, properties, columnOrigin);
		}

		/// <summary>
		/// Throws InvalidOperation when the table is unknown. The entry throws when the name was
		/// already added. Added columns are looked up after the entry's own columns, so an added
		/// column that shares a name with an existing one is hidden by it.
		/// </summary>
		public void AddAdditionalColumn(string existingTableName, string columnName, ImmutableDataColumnProperties properties, ColumnOrigin columnOrigin)
		{
			TableEntry entry;
			if (!this.tableNameToId.TryGetValue(existingTableName, out entry))
			{
				throw ExceptionHelper.InvalidOperation("You can only add columns to a table you've already added");
			}

			entry.AddAdditionalColumn(columnName, properties, columnOrigin);
		}

		public bool TryGetAxisHierarchyEntry(string axisName, out HierarchyEntry entry)
		{
			// An empty or null axis name is rejected before any lookup.
			Robustness.ValidateArgumentNotNullOrEmptyString("axisName", axisName);

			string tableName;
			if (!this.axisHierarchyToHierarchyTableMap.TryGetValue(axisName, out tableName))
			{
				entry = null;
				return false;
			}

			// The map value is always a registered key here (see the axis map field). The entry is
			// asked for the axis name with no table part, and AxisHierarchyEntry compares only the
			// name part.
			return this.tableNameToId[tableName].TryGetHierarchyEntry(new QualifiedName(axisName, null), out entry);
		}

		public void AddSelection(string name)
		{
			this.selections.Add(name);
		}

		public void AddAllTables(DataManager manager)
		{
			foreach (var table in manager.Tables)
			{
				this.Add(table);
			}
		}

		/// <summary>
		/// Registers the table under its own name; see the overload below for the hierarchy tables
		/// it also adds.
		/// </summary>
		public void Add(DataTable table)
		{
			this.Add(table, table.Name);
		}

		/// <summary>
		/// Adds each table of the group unless a DataTable-backed entry already exists under its
		/// name. A name taken by a non-table entry (such as a view) still reaches Add and throws.
		/// </summary>
		public void Add(DataTableGroup tableGroup)
		{
			foreach (var table in tableGroup.Tables)
			{
				DataTable dataTable;
				if (!this.TryGetDataTable(table.Name, out dataTable))
				{
					this.Add(table);
				}
			}
		}

		/// <summary>
		/// The table is registered under tableNameOverride. For tables that are not external, each
		/// hierarchy column listed in the collection is also registered as its own table, keyed by
		/// the converted column id. Ids that no longer resolve to a column are skipped.
		/// </summary>
		public void Add(DataTable table, string tableNameOverride)
		{
			// Registration comes before the external check, so external tables are looked up like
			// any other table but contribute no hierarchy tables.
			this.tableNameToId.Add(tableNameOverride, TableEntry.Create(table, this));

			if (table.IsExternal)
			{
				return;
			}

			DataColumnCollection columns = table.Columns;
			ImmutableList<Guid> hierTables;
			if (!columns.ColumnTypeToId.TryGetValue(DataColumnType.Hierarchy, out hierTables))
			{
				return;
			}
			foreach (Guid id in hierTables)
			{
				DataColumn dataColumn;
				if (!columns.TryGetValue(id, out dataColumn))
				{
					continue;
				}
				// The cast assumes every hierarchy column's producer is a HierarchyColumnProducer;
				// any other producer throws InvalidCastException.
				var metaData = (HierarchyColumnProducer)dataColumn.Source.Producer;
				// Uses the indexer, so adding the same table twice under different override names
				// replaces, rather than duplicates, its hierarchy entries.
				this.tableNameToId[GuidConverter.Convert(dataColumn.Id)] = TableEntry.Create(metaData, this);
			}
		}

		public void Add(string name, DataViewDefinition2 viewDefinition)
		{
			// Column names come from the view expression and column properties from the
			// definition's result column dictionary.
			this.tableNameToId.Add(name, TableEntry.Create(viewDefinition, this));
		}

		/// <summary>
		/// Shortcut for a fake table with exactly one column that uses the data type's default
		/// properties.
		/// </summary>
		public void AddFakeTableWithDefaults(string name, string columnName, DataType dataType, ColumnOrigin columnOrigin, ITypeCheckMethodRegistry methodRegistry)
		{
			var columns = new ImmutableList<string>(new[] {columnName});
			var properties = new ImmutableList<ImmutableDataColumnProperties>(new[] {dataType.DefaultProperties});
			this.AddFakeTable(name, columns, properties, new ImmutableList<ColumnOrigin>(new[] {columnOrigin}), methodRegistry);
		}

		/// <summary>
		/// The three lists are paired by index with columnNames. A shorter properties or origins
		/// list throws during construction, and a repeated column name throws in FakeTable.Create.
		/// </summary>
		public void AddFakeTable(string name, ImmutableList<string> columnNames, ImmutableList<ImmutableDataColumnProperties> properties,
			ImmutableList<ColumnOrigin> columnOrigins, ITypeCheckMethodRegistry methodRegistry)
		{
			this.tableNameToId.Add(name, TableEntry.CreateFake(name, columnNames, properties, columnOrigins, methodRegistry, this));
		}

		/// <summary>
		/// Starts with no columns; columns are added later through AddAdditionalColumn, as
		/// CreatePostAggregationTypeCheckContext does.
		/// </summary>
		public void AddEmptyFakeTable(string name, ITypeCheckMethodRegistry methodRegistry)
		{
			this.tableNameToId.Add(name, TableEntry.CreateFake(name, ImmutableList<string>.Empty, ImmutableList<ImmutableDataColumnProperties>.Empty,
				ImmutableList<ColumnOrigin>.Empty, methodRegistry, this));
		}

		/// <summary>
		/// The name must already be registered (the indexer throws otherwise), and a second call
		/// for the same name throws InvalidOperation. Afterwards column lookups fall back to this
		/// table's columns, and MethodRegistry returns this table's registry.
		/// </summary>
		public void AddPropagatedColumnsTable(DataTable table, string name)
		{
			this.tableNameToId[name].SetPropagatedColumnsTable(table);
		}

		/// <summary>
		/// Makes sure that the table behind every column and hierarchy reference of the mapper is
		/// registered, and skips references with no target. With tableNameOverride every source
		/// maps to that one name, so only the first source table found is added and later ones are
		/// skipped as already present.
		/// </summary>
		public void Add(NameMapper nameMapper, string tableNameOverride = null)
		{
			foreach (var kvp in nameMapper.GetColumns())
			{
				DataColumnReference columnReference = kvp.Value;

				if (columnReference.Reference == null)
				{
					continue;
				}

				// The owning table is found through the referenced node's context, not through the
				// mapper key.
				DataTable sourceTable = columnReference.Reference.Context.GetAncestor<DataTable>();
				string tableName = tableNameOverride ?? sourceTable.Name;
				TableEntry tableEntry;
				if (!this.tableNameToId.TryGetValue(tableName, out tableEntry))
				{
					this.Add(sourceTable, tableName);
				}
			}

			foreach (var kvp in nameMapper.GetHierarchies())
			{
				DataColumnReference columnReference = kvp.Value;

				if (columnReference.Reference == null)
				{
					continue;
				}

				DataTable sourceTable = columnReference.Reference.Context.GetAncestor<DataTable>();
				string tableName = tableNameOverride ?? sourceTable.Name;
				TableEntry tableEntry;
				if (!this.tableNameToId.TryGetValue(tableName, out tableEntry))
				{
					this.Add(sourceTable, tableName);
				}
			}
		}

		/// <summary>
		/// Yields one entry per mapped axis, in the map's order. An axis whose lookup fails yields
		/// null. Enumeration is lazy, so adding an axis while iterating makes the dictionary
		/// enumerator throw.
		/// </summary>
		public IEnumerable<HierarchyEntry> GetAxisHierarchies()
		{
			foreach (KeyValuePair<string, string> kvp in this.axisHierarchyToHierarchyTableMap)
			{
				HierarchyEntry entry;
				this.TryGetAxisHierarchyEntry(kvp.Key, out entry);
				yield return entry;
			}
		}

		/// <summary>
		/// Pairs each table key with the entry's non-hierarchy column names (own columns first,
		/// then added ones). Hierarchy producer and axis entries contribute only added columns.
		/// </summary>
		public IEnumerable<QualifiedName> GetColumnNamesForAllNonHierarchyEntries()
		{
			foreach (var kvp in this.tableNameToId)
			{
				foreach (string name in kvp.Value.GetColumnNamesForNonHierarchyEntries())
				{
					yield return new QualifiedName(name, kvp.Key);
				}
			}
		}

		/// <summary>
		/// An unknown table gives an empty sequence. For data tables, hierarchy columns are left
		/// out and added columns are included at the end.
		/// </summary>
		public IEnumerable<string> GetColumnNames(string tableName)
		{
			TableEntry table;
			if (!this.tableNameToId.TryGetValue(tableName, out table))
			{
				return Array.Empty<string>();
			}

			return table.GetColumnNames();
		}

		/// <summary>
		/// Yields only for entries backed by a DataTable; every other entry kind, and an unknown
		/// name, yields nothing.
		/// </summary>
		public IEnumerable<string> GetDataTableHierarchyNames(string tableName)
		{
			TableEntry table;
			if (this.tableNameToId.TryGetValue(tableName, out table))
			{
				foreach (string name in table.GetDataTableHierarchyNames())
				{
					yield return name;
				}
			}
		}

		/// <summary>
		/// Clones each of the other context's entries so that it caches into this context. A null
		/// clone means the node no longer resolves or the producer is detached. Without
		/// overwriting, a shared table name throws from Dictionary.Add. With overwriting, entries
		/// are replaced, and a null clone also removes this context's entry of the same name. Axis
		/// maps, cached properties and then-referrable axes then merge so that values already
		/// present here win, and selections are united.
		/// </summary>
		public void Combine(QualifiedTypeCheckContext that, bool overwriteExisting = false)
		{
			if (overwriteExisting)
			{
				foreach (var kvp in that.tableNameToId)
				{
					TableEntry clone = kvp.Value.CloneExisting(this);
					if (clone != null)
					{
						this.tableNameToId[kvp.Key] = clone;
					}
					else
					{
						this.tableNameToId.Remove(kvp.Key);
					}
				}
			}
			else
			{
				foreach (var kvp in that.tableNameToId)
				{
					TableEntry clone = kvp.Value.CloneExisting(this);
					if (clone != null)
					{
						this.tableNameToId.Add(kvp.Key, clone);
					}
				}
			}

			MergeDictionaries(this.axisHierarchyToHierarchyTableMap, that.axisHierarchyToHierarchyTableMap);
			MergeDictionaries(this.propertiesCache, that.propertiesCache);
			this.selections.AddRange(that.selections);

			MergeDictionaries(this.ThenReferrableAxisNamesAndDataTypes, that.ThenReferrableAxisNamesAndDataTypes);
		}

		/// <summary>
		/// Unlike TryGetColumnInformation, returns the entry's properties directly, without the
		/// cache and without the unqualified-name check.
		/// </summary>
		public bool TryCreateColumnAliasReference(QualifiedName name, out ImmutableDataColumnProperties reference, out ColumnOrigin columnOrigin)
		{
			TableEntry tableEntry;
			if (this.tableNameToId.TryGetValue(name.TableName, out tableEntry))
			{
				return tableEntry.TryGetColumnEntry(name.Name, out reference, out columnOrigin);
			}

			reference = null;
			columnOrigin = null;
			return false;
		}

		public void Add(IEnumerable<CxxCreateViewResult> views)
		{
			foreach (CxxCreateViewResult view in views)
			{
				this.Add(view);
			}
		}

		public void Add(DataView2 view)
		{
			this.Add(view, view.Name);
		}

		public void Add(DataView2 view, string viewNameOverride)
		{
			this.tableNameToId.Add(viewNameOverride, TableEntry.Create(view, this));
		}

		public void Add(CxxCreateViewResult view)
		{
			this.Add(view, view.ViewName);
		}

		/// <summary>
		/// Adds the view, then its root table, then the other tables of the root table's group. The
		/// group step skips the root table because it is already a DataTable entry. A view named
		/// like any of these tables makes the later Add throw.
		/// </summary>
		public void AddIncludingRelatedTables(DataView2 dataView)
		{
			this.Add(dataView);
			this.Add(dataView.GetRootTable());
			this.Add(dataView.GetRootTable().TableGroup);
		}

		public void Add(CxxCreateViewResult view, string viewNameOverride)
		{
			this.tableNameToId.Add(viewNameOverride, TableEntry.Create(view, this));
		}

		public bool ContainsTable(string name)
		{
			return this.tableNameToId.ContainsKey(name);
		}

		public bool IsExternal(string tableName)
		{
			// Throws KeyNotFoundException for an unknown name.
			return this.tableNameToId[tableName].IsExternal();
		}

		public bool TryGetTableMethodRegistry(string name, out ITypeCheckMethodRegistry registry)
		{
			TableEntry table;
			if (!this.tableNameToId.TryGetValue(name, out table))
			{
				registry = null;
				return false;
			}

			// This is the propagated table's registry when one is set, and otherwise the registry
			// the entry was created with.
			registry = table.MethodRegistry;
			return true;
		}

		public bool TryGetDataTable(string name, out DataTable dataTable)
		{
			TableEntry table;
			if (!this.tableNameToId.TryGetValue(name, out table))
			{
				dataTable = null;
				return false;
			}

			// Returns false for unknown names and for entries that are not backed by a DataTable.
			return table.TryGetDataTable(out dataTable);
		}

		public Set<string> GetTableNames()
		{
			// A copy of the keys, so later additions do not change the returned set.
			return new Set<string>(this.tableNameToId.Keys);
		}

		public bool ContainsColumn(QualifiedName qualifiedName)
		{
			ValidateName(qualifiedName);
			ColumnOrigin origin;
			// Requires a qualified name. The column counts as present if it is found in the
			// entry's own columns, its added columns or its propagated table.
			return this.GetColumnEntry(qualifiedName, out origin) != null;
		}

		public bool ContainsValidDataTableHierarchy(QualifiedName qualifiedName)
		{
			ValidateName(qualifiedName);
			TableEntry table;
			// True only for entries that know the hierarchy: data table columns with valid
			// hierarchy metadata, or an axis entry whose axis name matches.
			return this.tableNameToId.TryGetValue(qualifiedName.TableName, out table) && table.ContainsHierarchyEntry(qualifiedName);
		}

		public bool ContainsAxisHierarchy(string name)
		{
			return this.axisHierarchyToHierarchyTableMap.ContainsKey(name);
		}

		public bool ContainsSelection(string name)
		{
			return this.selections.Contains(name);
		}

		/// <summary>
		/// Returns the properties cached under the qualified name; the first call for a name builds
		/// them through CreateForTypeCheck with this context's property registry. The origin comes
		/// directly from the entry on every call.
		/// </summary>
		public bool TryGetColumnInformation(QualifiedName qualifiedName, out ImmutableDataColumnProperties properties, out ColumnOrigin columnOrigin)
		{
			ValidateName(qualifiedName);
			ImmutableDataColumnProperties entry = this.GetColumnEntry(qualifiedName, out columnOrigin);

			if (entry != null)
			{
				properties = this.CreateProperties(qualifiedName, entry);
				return true;
			}

			properties = null;
			return false;
		}

		public bool TryGetValidDataTableHierarchyEntry(QualifiedName qualifiedName, out HierarchyEntry hierarchyEntry)
		{
			// Unlike ContainsValidDataTableHierarchy, this does not reject unqualified names
			// first.
			TableEntry table;
			if (!this.tableNameToId.TryGetValue(qualifiedName.TableName, out table))
			{
				hierarchyEntry = null;
				return false;
			}

			return table.TryGetHierarchyEntry(qualifiedName, out hierarchyEntry);
		}

		/// <summary>
		/// The first value stays: a key already in dest is never overwritten. For example, merging
		/// {A:1,B:2} into {A:9} gives {A:9,B:2}.
		/// </summary>
		private static void MergeDictionaries<TKey, TValue>(IDictionary<TKey, TValue> dest, IDictionary<TKey, TValue> src)
		{
			foreach (KeyValuePair<TKey, TValue> kvp in src)
			{
				if (!dest.ContainsKey(kvp.Key))
				{
					dest[kvp.Key] = kvp.Value;
				}
			}
		}

		private static void ValidateName(QualifiedName name)
		{
			if (!name.HasTableName)
			{
				throw new ExpressionTypeException(Localization.FormatInvariant("Found unqualified name {0}", name));
			}
		}

		/// <summary>
		/// Returns null with a null origin when the table is unknown or the column is not found in
		/// any of the entry's sources.
		/// </summary>
		private ImmutableDataColumnProperties GetColumnEntry(QualifiedName qualifiedName, out ColumnOrigin columnOrigin)
		{
			TableEntry table;
			if (!this.tableNameToId.TryGetValue(qualifiedName.TableName, out table))
			{
				columnOrigin = null;
				return null;
			}

			ImmutableDataColumnProperties entry;
			if (!table.TryGetColumnEntry(qualifiedName.Name, out entry, out columnOrigin))
			{
				return null;
			}

			return entry;
		}

		/// <summary>
		/// Shared by the context and its entries, so every path that builds properties for the same
		/// qualified name returns the same cached object.
		/// </summary>
		private ImmutableDataColumnProperties CreateProperties(QualifiedName id, IDataPropertiesAccessor properties)
		{
			ImmutableDataColumnProperties retval;
			if (!this.propertiesCache.TryGetValue(id, out retval))
			{
				retval = ImmutableDataColumnProperties.CreateForTypeCheck(properties, this.propertyRegistry);
				this.propertiesCache.Add(id, retval);
			}

			return retval;
		}

		#region Helper classes

		/// <summary>
		/// Describes one hierarchy: its name, the table that holds it, its parsed expression and
		/// its levels. Each level is a display name, column properties and an origin, in level
		/// order.
		/// </summary>
		public sealed class HierarchyEntry
		{
			private readonly QualifiedName name;
			private readonly ImmutableList<Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>> levels;
			private readonly string tableName;
			private readonly HierarchyExpressionParsed expression;

			public HierarchyEntry(QualifiedName name, string hierarchyTableName, HierarchyExpressionParsed expression,
				ImmutableList<Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>> levels)
			{
				Robustness.ValidateArgumentNotNull("name", name);
				Robustness.ValidateArgumentNotNull("hierarchyTableName", hierarchyTableName);

				this.name = name;
				this.tableName = hierarchyTableName;
				this.expression = expression;
				this.levels = levels;
			}

			public QualifiedName Name
			{
				get { return this.name; }
			}

			public string TableName
			{
				get { return this.tableName; }
			}

			public HierarchyExpressionParsed Expression
			{
				get { return this.expression; }
			}

			/// <summary>
			/// Exposes the immutable level list through IList; the levels are never changed after
			/// construction.
			/// </summary>
			public IList<Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>> Levels
			{
				get { return this.levels; }
			}
		}

		/// <summary>
		/// Base of every registered source. Subclasses supply their own columns and hierarchy
		/// answers, and this base adds user-added columns and an optional propagated table on top.
		/// The private constructor means only the nested classes below can derive from it.
		/// </summary>
		private abstract class TableEntry
		{
			private readonly ITypeCheckMethodRegistry methodRegistry;
			private readonly QualifiedTypeCheckContext context;
			/// <summary>
			/// Keeps added column names in insertion order for enumeration. addedColumnsMap holds
			/// the same names for lookup, and both are kept in step by AddAdditionalColumn and
			/// CloneExisting.
			/// </summary>
			private readonly List<string> addedColumns;
			private readonly Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> addedColumnsMap;
			/// <summary>
			/// Not readonly because it is set at most once, either by SetPropagatedColumnsTable or
			/// by CloneExisting.
			/// </summary>
			private NodeWrapper<DataTable> propagatedColumnsTable;

			protected abstract TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext);

			protected abstract IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore();

			protected abstract IEnumerable<string> GetColumnNamesCore();

			public abstract bool TryGetDataTable(out DataTable dataTable);

			protected abstract bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin);

			public abstract bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry);

			public abstract bool ContainsHierarchyEntry(QualifiedName hierarchyName);

			public abstract IEnumerable<string> GetDataTableHierarchyNames();

			public abstract bool IsExternal();

			private TableEntry(ITypeCheckMethodRegistry methodRegistry, QualifiedTypeCheckContext context)
			{
				this.methodRegistry = methodRegistry;
				this.context = context;
				this.addedColumns = new List<string>();
				this.addedColumnsMap = new Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
			}

			public ITypeCheckMethodRegistry MethodRegistry
			{
				get { return this.propagatedColumnsTable == null ? this.methodRegistry : this.propagatedColumnsTable.Node.Capabilites.MethodRegistry.TypeCheckMethodRegistry; }
			}

			public static TableEntry Create(DataTable dataTable, QualifiedTypeCheckContext context)
			{
				return new DataTableEntry(dataTable, context);
			}

			public static TableEntry Create(CxxCreateViewResult view, QualifiedTypeCheckContext context)
			{
				return new ViewEntry(view, context);
			}

			public static TableEntry Create(DataView2 view, QualifiedTypeCheckContext context)
			{
				return new DataView2Entry(view, context);
			}

			public static TableEntry Create(HierarchyColumnProducer producer, QualifiedTypeCheckContext context)
			{
				return new HierarchyProducerTableEntry(producer, context);
			}

			public static TableEntry Create(string tableName, IEnumerable<CxxDataColumn> columns, QualifiedTypeCheckContext context)
			{
				return new ColumnsTableEntry(tableName, columns, context);
			}

			public static TableEntry Create(DataViewDefinition2 viewDefinition, QualifiedTypeCheckContext context)
			{
				return new ViewDefinitionTableEntry(viewDefinition.ExpressionHandle, viewDefinition.ResultColumnDefinitions, context);
			}

			public static TableEntry CreateFakeAxis(CxxCreateViewResult hierarchyTable, HierarchyExpressionParsed expression, string axisName, QualifiedTypeCheckContext context)
			{
				return new AxisHierarchyEntry(hierarchyTable, expression, axisName, context);
			}

			public static TableEntry CreateAxis(DataView2 hierarchyTable, HierarchyExpressionParsed expression, string axisName, QualifiedTypeCheckContext context)
			{
				return new AxisHierarchyEntry(hierarchyTable, expression, axisName, context);
			}

			public static TableEntry CreateFake(string name,
				ImmutableList<string> columnNames,
				ImmutableList<ImmutableDataColumnProperties> properties,
				ImmutableList<ColumnOrigin> columnOrigins,
				ITypeCheckMethodRegistry methodRegistry,
				QualifiedTypeCheckContext context)
			{
				return new FakeTable(name, columnNames, properties, columnOrigins, methodRegistry, context);
			}

			/// <summary>
			/// The subclass builds the clone; the added columns and the propagated table are then
			/// copied onto it. The column properties and origins themselves are shared, not copied.
			/// A null clone is passed through so the caller can drop the entry.
			/// </summary>
			public TableEntry CloneExisting(QualifiedTypeCheckContext newContext)
			{
				TableEntry cloned = this.CloneExistingCore(newContext);
				if (cloned != null)
				{
					cloned.addedColumns.AddRange(this.addedColumns);
					cloned.addedColumnsMap.AddRange(this.addedColumnsMap);
					cloned.propagatedColumnsTable = this.propagatedColumnsTable;
				}
				return cloned;
			}

			public IEnumerable<string> GetColumnNamesForNonHierarchyEntries()
			{
				foreach (string name in this.GetColumnNamesForNonHierarchyEntriesCore())
				{
					yield return name;
				}

				foreach (string column in this.addedColumns)
				{
					yield return column;
				}
			}

			public IEnumerable<string> GetColumnNames()
			{
				foreach (string name in this.GetColumnNamesCore())
				{
					yield return name;
				}

				foreach (string column in this.addedColumns)
				{
					yield return column;
				}
			}

			/// <summary>
			/// Lookup order is: the entry's own columns, then added columns, then the propagated
			/// table. For example, a column present both in the data table and in the added columns
			/// resolves to the data table's version.
			/// </summary>
			public bool TryGetColumnEntry(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
			{
				if (this.TryGetColumnEntryCore(columnName, out entry, out columnOrigin))
				{
					return true;
				}

				Pair<ImmutableDataColumnProperties, ColumnOrigin> originPair;
				if (this.addedColumnsMap.TryGetValue(columnName, out originPair))
				{
					entry = originPair.First;
					columnOrigin = originPair.Second;
					return true;
				}

				if (this.propagatedColumnsTable != null)
				{
					DataColumn dataColumn;
					// Columns without an ImplementationColumn are treated as absent.
					if (this.propagatedColumnsTable.Node.Columns.TryGetValue(columnName, out dataColumn) && dataColumn.ImplementationColumn != null)
					{
						CxxDataColumn column = dataColumn.ImplementationColumn;
						// The cache key is the column's own QualifiedName, which may differ from
						// the name under which this entry is registered.
						entry = this.CreateProperties(dataColumn.QualifiedName, column.Properties);
						columnOrigin = column.ColumnOrigin;
						return true;
					}
				}

				return false;
			}

			public void AddAdditionalColumn(string columnName, ImmutableDataColumnProperties properties, ColumnOrigin columnOrigin)
			{
				// Only added columns are checked for a clash; a name that matches the entry's own
				// columns is accepted but stays hidden in lookups.
				if (this.addedColumnsMap.ContainsKey(columnName))
				{
					throw ExceptionHelper.InvalidOperation("The column {0} already exists", columnName);
				}

				this.addedColumns.Add(columnName);
				this.addedColumnsMap.Add(columnName, new Pair<ImmutableDataColumnProperties, ColumnOrigin>(properties, columnOrigin));
			}

			public void SetPropagatedColumnsTable(DataTable table)
			{
				if (this.propagatedColumnsTable != null)
				{
					throw ExceptionHelper.InvalidOperation("Already added a column propagation table");
				}
				this.propagatedColumnsTable = NodeWrapper<DataTable>.Create(table);
			}

			private ImmutableDataColumnProperties CreateProperties(QualifiedName id, IDataPropertiesAccessor properties)
			{
				return this.context.CreateProperties(id, properties);
			}

			/// <summary>
			/// Backs a document data table. The method registry comes from the table's
			/// capabilities.
			/// </summary>
			private sealed class DataTableEntry : TableEntry
			{
				private readonly NodeWrapper<DataTable> table;

				public DataTableEntry(DataTable table, QualifiedTypeCheckContext context) : base(table.Capabilites.MethodRegistry.TypeCheckMethodRegistry, context)
				{
					this.table = NodeWrapper<DataTable>.Create(table);
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					// A null Node means the wrapped table can no longer be reached, and the null
					// result makes Combine drop or remove the entry.
					return this.table.Node == null ? null : new DataTableEntry(this.table.Node, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					foreach (DataColumn column in this.table.Node.Columns)
					{
						if (!column.IsHierarchyColumn)
						{
							yield return column.Name;
						}
					}
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					foreach (DataColumn column in this.table.Node.Columns)
					{
						if (column.IsHierarchyColumn)
						{
							yield return column.Name;
						}
					}
				}


				protected override IEnumerable<string> GetColumnNamesCore()
				{
					foreach (DataColumn column in this.table.Node.Columns)
					{
						if (!column.IsHierarchyColumn)
						{
							yield return column.Name;
						}
					}
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = this.table.Node;
					return true;
				}

				/// <summary>
				/// Properties go through the owning context's cache, keyed by the column's
				/// qualified name.
				/// </summary>
				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					DataColumn columnEntry;
					if (this.table.Node.Columns.TryGetValue(columnName, out columnEntry) && columnEntry.ImplementationColumn != null)
					{
						CxxDataColumn column = columnEntry.ImplementationColumn;
						entry = this.CreateProperties(columnEntry.QualifiedName, column.Properties);
						columnOrigin = column.ColumnOrigin;
						return true;
					}

					entry = null;
					columnOrigin = null;
					return false;
				}

				/// <summary>
				/// Builds the hierarchy from the column's metadata when it exists and is valid. The
				/// expression's names are qualified with the table name, and there is one level per
				/// LevelCount with that level's display name, default type properties and origin.
				/// The column id as a string becomes the hierarchy table name.
				/// </summary>
				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					DataColumn dataColumnEntry;
					if (this.table.Node.Columns.TryGetValue(hierarchyName.Name, out dataColumnEntry))
					{
						IDataHierarchyMetaData columnEntry = dataColumnEntry.GetMetadataHierarchy();
						if (columnEntry != null && columnEntry.IsValid)
						{
							HierarchyExpressionParsed expression = HierarchyExpressionParsed.Create(columnEntry.Expression).QualifyNames(this.table.Node.Name);

							var levels = new ImmutableListBuilder<Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>>();
							for (int i = 0; i < columnEntry.LevelCount; i++)
							{
								levels.Add(new Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>(
									columnEntry.GetLevelDisplayName(i),
									columnEntry.GetLevelDataType(i).DefaultProperties,
									columnEntry.GetLevelOrigin(i)));
							}

							entry = new HierarchyEntry(hierarchyName, dataColumnEntry.Id.ToString(), expression, levels.Build());

							return true;
						}
					}

					entry = null;
					return false;
				}

				/// <summary>
				/// A column that exists but is not a hierarchy column gives false, as does missing
				/// or invalid metadata.
				/// </summary>
				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					DataColumn dataColumnEntry;
					if (this.table.Node.Columns.TryGetValue(hierarchyName.Name, out dataColumnEntry))
					{
						if (!dataColumnEntry.IsHierarchyColumn)
						{
							return false;
						}

						IDataHierarchyMetaData columnEntry = dataColumnEntry.GetMetadataHierarchy();
						return columnEntry != null && columnEntry.IsValid;
					}

					return false;
				}

				public override bool IsExternal()
				{
					return this.table.Node.IsExternal;
				}
			}

			/// <summary>
			/// Backs a created view result. The names, properties and origins lists are read by the
			/// same index, and the lookup map is built on first use.
			/// </summary>
			private sealed class ViewEntry : TableEntry
			{
				private readonly CxxCreateViewResult view;
				private readonly Lazy<ImmutableDictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>> columns;

				public ViewEntry(CxxCreateViewResult view, QualifiedTypeCheckContext context) : base(context.GlobalMethodRegistry, context)
				{
					this.view = view;
					this.columns = new Lazy<ImmutableDictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>>(() =>
					{
						var columnMap = new ImmutableDictionaryBuilder<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
						for (int i = 0; i < this.view.ColumnNames.Count; i++)
						{
							columnMap.Add(this.view.ColumnNames[i], new Pair<ImmutableDataColumnProperties, ColumnOrigin>(this.view.Properties[i], this.view.ColumnOrigins[i]));
						}
						return columnMap.Build();
					});
				}

				/// <summary>
				/// The clone builds its own lazy map from the same view result.
				/// </summary>
				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					return new ViewEntry(this.view, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return this.view.ColumnNames;
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.view.ColumnNames;
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					Pair<ImmutableDataColumnProperties, ColumnOrigin> values;
					if (this.columns.Value.TryGetValue(columnName, out values))
					{
						entry = values.First;
						columnOrigin = values.Second;
						return true;
					}

					entry = null;
					columnOrigin = null;
					return false;
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override bool IsExternal()
				{
					return false;
				}
			}

			/// <summary>
			/// Backs a document view and reads its column names and properties each time. A null
			/// from GetColumnProperties means the column is unknown.
			/// </summary>
			private sealed class DataView2Entry : TableEntry
			{
				private readonly NodeWrapper<DataView2> view;

				public DataView2Entry(DataView2 view, QualifiedTypeCheckContext context) : base(context.GlobalMethodRegistry, context)
				{
					this.view = NodeWrapper<DataView2>.Create(view);
				}

				private DataView2 View
				{
					get { return this.view.Node; }
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					return new DataView2Entry(this.view.Node, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return this.View.GetColumnNames();
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.View.GetColumnNames();
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					entry = this.View.GetColumnProperties(columnName, out columnOrigin);
					return entry != null;
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override bool IsExternal()
				{
					return false;
				}
			}

			/// <summary>
			/// Column names come from the typechecked view expression, and properties from the
			/// dictionary passed in; a name present in only one of the two is listed but not
			/// resolved, or resolved but not listed.
			/// </summary>
			private sealed class ViewDefinitionTableEntry : TableEntry
			{
				private readonly CreateViewExpressionTypeChecked expression;
				private readonly IDictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> columnProperties;

				public ViewDefinitionTableEntry(CreateViewExpressionTypeChecked expression, IDictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> columnProperties, QualifiedTypeCheckContext context) : base(
					context.GlobalMethodRegistry, context)
				{
					this.expression = expression;
					this.columnProperties = columnProperties;
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					return new ViewDefinitionTableEntry(this.expression, this.columnProperties, this.context);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return this.expression.ViewColumnNames;
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.expression.ViewColumnNames;
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					Pair<ImmutableDataColumnProperties, ColumnOrigin> pair;
					if (this.columnProperties.TryGetValue(columnName, out pair))
					{
						entry = pair.First;
						columnOrigin = pair.Second;
						return true;
					}

					entry = null;
					columnOrigin = null;
					return false;
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				public override bool IsExternal()
				{
					return false;
				}
			}

			/// <summary>
			/// Exposes a hierarchy producer's table through a ViewEntry that is created on first
			/// use. It reports no non-hierarchy names, so GetColumnNamesForAllNonHierarchyEntries
			/// lists only its added columns.
			/// </summary>
			private sealed class HierarchyProducerTableEntry : TableEntry
			{
				private readonly NodeWrapper<HierarchyColumnProducer> producer;
				private readonly Lazy<ViewEntry> view;

				public HierarchyProducerTableEntry(HierarchyColumnProducer producer, QualifiedTypeCheckContext context) : base(context.GlobalMethodRegistry, context)
				{
					this.producer = NodeWrapper<HierarchyColumnProducer>.Create(producer);
					this.view = new Lazy<ViewEntry>(() => new ViewEntry(this.producer.Node.HierarchyTableViewResult, context));
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					// Dropped from the clone when the producer no longer resolves or is no longer
					// attached.
					return this.producer.Node == null || !this.producer.Node.IsAttached ? null : new HierarchyProducerTableEntry(this.producer.Node, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return Array.Empty<string>();
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.view.Value.GetColumnNames();
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					return this.view.Value.TryGetColumnEntry(columnName, out entry, out columnOrigin);
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override bool IsExternal()
				{
					return false;
				}
			}

			/// <summary>
			/// Holds a fixed set of columns: the list keeps their order and the map is keyed by
			/// each column's Properties.Name.
			/// </summary>
			private sealed class ColumnsTableEntry : TableEntry
			{
				private readonly string tableName;
				private readonly List<CxxDataColumn> columns;
				private readonly Dictionary<string, CxxDataColumn> columnsMap;

				public ColumnsTableEntry(string tableName, IEnumerable<CxxDataColumn> columns, QualifiedTypeCheckContext context) : base(context.GlobalMethodRegistry, context)
				{
					this.columns = new List<CxxDataColumn>();
					this.columnsMap = new Dictionary<string, CxxDataColumn>();
					foreach (var column in columns)
					{
						this.columnsMap.Add(column.Properties.Name, column);
						this.columns.Add(column);
					}

					this.tableName = tableName;
				}

				/// <summary>
				/// The clone shares the original's column list and map, since neither changes after
				/// construction.
				/// </summary>
				private ColumnsTableEntry(ColumnsTableEntry oldEntry, QualifiedTypeCheckContext newContext) : base(newContext.GlobalMethodRegistry, newContext)
				{
					this.tableName = oldEntry.tableName;
					this.columns = oldEntry.columns;
					this.columnsMap = oldEntry.columnsMap;
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					return new ColumnsTableEntry(this, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					foreach (var column in this.columns)
					{
						yield return column.Properties.Name;
					}
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					foreach (var column in this.columns)
					{
						yield return column.Properties.Name;
					}
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					CxxDataColumn column;
					if (!this.columnsMap.TryGetValue(columnName, out column))
					{
						entry = null;
						columnOrigin = null;
						return false;
					}

					// The cache key uses the table name given at creation, which Add passes as the
					// registered name.
					entry = this.CreateProperties(new QualifiedName(columnName, this.tableName), column.Properties);
					columnOrigin = column.ColumnOrigin;
					return true;
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override bool IsExternal()
				{
					return false;
				}
			}

			/// <summary>
			/// Holds fixed columns defined by parallel name, property and origin lists, together
			/// with an explicit method registry.
			/// </summary>
			private sealed class FakeTable : TableEntry
			{
				private readonly string viewName;
				private readonly List<string> columnNames;

				private readonly Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> columnsMap;

				public FakeTable(string viewName, ImmutableList<string> columnNames, ImmutableList<ImmutableDataColumnProperties> properties,
					ImmutableList<ColumnOrigin> origins, ITypeCheckMethodRegistry methodRegistry, QualifiedTypeCheckContext context) :
						this(viewName, columnNames, Create(columnNames, properties, origins), methodRegistry, context)
				{
				}

				private FakeTable(string viewName, IEnumerable<string> columnNames, Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> properties,
					ITypeCheckMethodRegistry methodRegistry, QualifiedTypeCheckContext context) : base(methodRegistry, context)
				{
					this.columnNames = new List<string>(columnNames);
					this.viewName = viewName;
					this.columnsMap = new Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>(properties);
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					// Passes the current MethodRegistry, which is the propagated table's registry
					// when one is set, as the clone's base registry.
					return new FakeTable(this.viewName, this.columnNames, this.columnsMap, this.MethodRegistry, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return this.columnNames;
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.columnNames;
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					Pair<ImmutableDataColumnProperties, ColumnOrigin> pair;
					if (this.columnsMap.TryGetValue(columnName, out pair))
					{
						entry = pair.First;
						columnOrigin = pair.Second;
						return true;
					}

					columnOrigin = null;
					entry = null;
					return false;
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					entry = null;
					return false;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return false;
				}

				public override bool IsExternal()
				{
					return false;
				}

				/// <summary>
				/// Pairs the lists by index; names [A, B], properties [p1, p2] and origins [o1, o2]
				/// give A to (p1, o1) and B to (p2, o2).
				/// </summary>
				private static Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>> Create(IList<string> columnNames, ImmutableList<ImmutableDataColumnProperties> properties,
					ImmutableList<ColumnOrigin> origins)
				{
					var propertyMap = new Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
					for (int i = 0; i < columnNames.Count; i++)
					{
						propertyMap.Add(columnNames[i], new Pair<ImmutableDataColumnProperties, ColumnOrigin>(properties[i], origins[i]));
					}
					return propertyMap;
				}
			}

			/// <summary>
			/// Wraps the entry of a hierarchy table (a view or a view result) and answers hierarchy
			/// lookups for one axis. Columns come from the wrapped entry; the hierarchy is fixed at
			/// construction.
			/// </summary>
			private sealed class AxisHierarchyEntry : TableEntry
			{
				private readonly TableEntry hierarchyTable;
				private readonly HierarchyEntry hierarchyEntry;

				public AxisHierarchyEntry(DataView2 hierarchyTable, HierarchyExpressionParsed expression, string axisName, QualifiedTypeCheckContext context) :
					this(Create(hierarchyTable, context), hierarchyTable.Name, expression, axisName, context)
				{
				}

				public AxisHierarchyEntry(CxxCreateViewResult hierarchyTable, HierarchyExpressionParsed expression, string axisName, QualifiedTypeCheckContext context) :
					this(Create(hierarchyTable, context), hierarchyTable.ViewName, expression, axisName, context)
				{
				}

				/// <summary>
				/// Creates the wrapped entry first and derives the hierarchy levels from its
				/// columns.
				/// </summary>
				private AxisHierarchyEntry(TableEntry hierarchyTable, string tableName, HierarchyExpressionParsed expression, string axisName, QualifiedTypeCheckContext context) :
					this(hierarchyTable, CreateHierarchyEntry(axisName, hierarchyTable, tableName, expression), context)
				{
				}

				private AxisHierarchyEntry(TableEntry hierarchyTable, HierarchyEntry hierarchyEntry, QualifiedTypeCheckContext context) : base(context.GlobalMethodRegistry, context)
				{
					this.hierarchyTable = hierarchyTable;
					this.hierarchyEntry = hierarchyEntry;
				}

				protected override TableEntry CloneExistingCore(QualifiedTypeCheckContext newContext)
				{
					// The wrapped entry is rebuilt through CloneExistingCore, so columns added to
					// it directly are not carried over; the HierarchyEntry is shared.
					return new AxisHierarchyEntry(this.hierarchyTable.CloneExistingCore(newContext), this.hierarchyEntry, newContext);
				}

				protected override IEnumerable<string> GetColumnNamesForNonHierarchyEntriesCore()
				{
					return Array.Empty<string>();
				}

				protected override IEnumerable<string> GetColumnNamesCore()
				{
					return this.hierarchyTable.GetColumnNames();
				}

				public override IEnumerable<string> GetDataTableHierarchyNames()
				{
					yield break;
				}

				public override bool TryGetDataTable(out DataTable dataTable)
				{
					dataTable = null;
					return false;
				}

				protected override bool TryGetColumnEntryCore(string columnName, out ImmutableDataColumnProperties entry, out ColumnOrigin columnOrigin)
				{
					return this.hierarchyTable.TryGetColumnEntry(columnName, out entry, out columnOrigin);
				}

				public override bool TryGetHierarchyEntry(QualifiedName hierarchyName, out HierarchyEntry entry)
				{
					// Only the name part is compared, ordinally, so for example a request for rows
					// does not match an axis named Rows; the table part is ignored.
					if (!hierarchyName.Name.Equals(this.hierarchyEntry.Name.Name, StringComparison.Ordinal))
					{
						entry = null;
						return false;
					}

					entry = this.hierarchyEntry;
					return true;
				}

				public override bool ContainsHierarchyEntry(QualifiedName hierarchyName)
				{
					return hierarchyName.Name.Equals(this.hierarchyEntry.Name.Name, StringComparison.Ordinal);
				}

				public override bool IsExternal()
				{
					return false;
				}

				/// <summary>
				/// Builds one level per non-hierarchy column of the wrapped table, in its order,
				/// with the column name as the level name. The lookup result is ignored, so a
				/// column whose properties cannot be found gets null properties and a null origin.
				/// </summary>
				private static HierarchyEntry CreateHierarchyEntry(string axisName, TableEntry hierarchyTable, string tableName, HierarchyExpressionParsed expression)
				{
					var levels = new ImmutableListBuilder<Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>>();
					foreach (string levelName in hierarchyTable.GetColumnNamesForNonHierarchyEntriesCore())
					{
						ImmutableDataColumnProperties properties;
						ColumnOrigin origin;
						hierarchyTable.TryGetColumnEntryCore(levelName, out properties, out origin);
						levels.Add(new Tuple<string, ImmutableDataColumnProperties, ColumnOrigin>(levelName, properties, origin));
					}

					return new HierarchyEntry(new QualifiedName(axisName, null), tableName, expression, levels.Build());
				}
			}
		}

		/// <summary>
		/// Holds a document node. Nodes still in the Uninitialized state are kept as direct
		/// references, and all others through a DocumentNodeHandle. DataTableEntry and
		/// HierarchyProducerTableEntry treat a null Node as a node that no longer resolves.
		/// </summary>
		private abstract class NodeWrapper<T> where T : DocumentNode
		{
			public static NodeWrapper<T> Create(T node)
			{
				if (node.InternalNodeState == InternalNodeState.Uninitialized)
				{
					return new DeserializationWrapper(node);
				}

				return new HandleWrapper(node);
			}

			public abstract T Node { get; }

			private sealed class DeserializationWrapper : NodeWrapper<T>
			{
				private readonly T node;
	
				public DeserializationWrapper(T node)
				{
					this.node = node;
				}

				public override T Node
				{
					get { return this.node; }
				}
			}

			private sealed class HandleWrapper : NodeWrapper<T>
			{
				private readonly DocumentNodeHandle<T> handle;

				public HandleWrapper(T node)
				{
					this.handle = new DocumentNodeHandle<T>(node);
				}

				public override T Node
				{
					get { return this.handle.Node; }
				}
			}
		}

		#endregion
	}
}
