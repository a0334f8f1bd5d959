/*
 * Collects table metadata under table names and hands the collection to Metadata when Build is
 * called. MetadataBuilder's Add overloads wrap data tables, views, engine view results, hierarchy
 * producers or plain column lists in TableMetadata, and the first entry stored for a name wins.
 * TableMetadata answers table-level property queries through one property accessor and column
 * queries through an IPropertiesWrapper chosen by its constructor, plus a dictionary of extra
 * columns added later. Tables must be added before extra columns are attached, because those calls
 * look the table up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Hub
{
	internal sealed class MetadataBuilder
	{
		private readonly IDataPropertyRegistry propertyRegistry;

		/// <summary>
		/// Keyed by table name, or for hierarchy columns by the converted column id; this instance
		/// is passed unchanged to Metadata in Build.
		/// </summary>
		private readonly Dictionary<string, TableMetadata> tables;

		public MetadataBuilder(IDataPropertyRegistry propertyRegistry) : this(propertyRegistry, new Dictionary<string, TableMetadata>())
		{
		}

		/// <summary>
		/// The caller's dictionary is used directly rather than copied, so tables it already holds
		/// take precedence and later additions show up in it.
		/// </summary>
		public MetadataBuilder(IDataPropertyRegistry propertyRegistry, Dictionary<string, TableMetadata> tables)
		{
			this.propertyRegistry = propertyRegistry;

			this.tables = tables;
		}

		/// <summary>
		/// Creates a table with no columns and no column ids, and with an empty ResultProperties as
		/// its table-level properties.
		/// </summary>
		public TableMetadata AddEmpty(string name, CxxTableId tableId)
		{
			return Add(name, new TableMetadata(propertyRegistry, new ResultProperties(), tableId, Array.Empty<IDataPropertiesAccessor>(), Array.Empty<CxxColumnId>()));
		}

		public TableMetadata Add(DataTable table, bool includeHierarchies = true)
		{
			var tableMetadata = new TableMetadata(propertyRegistry, table);

			Add(table.Name, tableMetadata);

			// Hierarchy tables are registered only for non-external tables that have at least one
			// hierarchy column. Ids missing from the column collection and columns without a
			// producer are skipped.
			if (includeHierarchies && !table.IsExternal && table.Columns.ColumnTypeToId.TryGetValue(DataColumnType.Hierarchy, out ImmutableList<Guid> hierarchyIds))
			{
				foreach (Guid columnId in hierarchyIds)
				{
					if (table.Columns.TryGetValue(columnId, out DataColumn column))
					{
						var producer = (HierarchyColumnProducer)column.Source.Producer;
						if (producer != null)
						{
							// Each hierarchy gets its own entry keyed by the converted column id,
							// so lookups need that key and not the owning table's name.
							Add(GuidConverter.Convert(column.Id), new TableMetadata(propertyRegistry, producer));
						}
					}
				}
			}

			return tableMetadata;
		}

		public TableMetadata Add(DataView2 view)
		{
			return Add(view.Name, new TableMetadata(propertyRegistry, view));
		}

		/// <summary>
		/// When viewNameOverride is null, the view result's own name is used as the key.
		/// </summary>
		public TableMetadata Add(CxxSession session, GlobalMethodRegistry methodRegistry, CxxCreateViewResult view, string viewNameOverride = null)
		{
			return Add(viewNameOverride ?? view.ViewName, new TableMetadata(propertyRegistry, new ResultProperties(), session, methodRegistry, view));
		}

		public TableMetadata Add(string name, IList<CxxDataColumn> columns)
		{
			return Add(name, new TableMetadata(propertyRegistry, columns));
		}

		/// <summary>
		/// The first registration for a name is kept. For example, Add("Orders", a) followed by
		/// Add("Orders", b) returns a and discards b, so callers should use the returned instance.
		/// </summary>
		public TableMetadata Add(string name, TableMetadata tableMetadata)
		{
			if (tables.TryGetValue(name, out TableMetadata existingTable))
			{
				return existingTable;
			}

			tables.Add(name, tableMetadata);

			return tableMetadata;
		}

		public void Add(DataTableGroup tableGroup)
		{
			foreach (DataTable table in tableGroup.Tables)
			{
				// Tables already present are skipped before Add(table) runs, so no TableMetadata
				// or hierarchy entries are created for them.
				if (!tables.ContainsKey(table.Name))
				{
					Add(table);
				}
			}
		}

		/// <summary>
		/// Adds the referenced columns whose names are GUIDs as extra columns to their tables, when missing.
		/// </summary>
		/// <param name="parsed">The parsed expression.</param>
		public void HorribleHackForFreeColumnsDoNotUse(ParsedExpression parsed)
		{
			foreach (QualifiedName qualifiedName in parsed.ColumnNamesQualified)
			{
				// A name is handled only when it parses as a Guid, its table is already registered
				// and the column is not yet known. Names for unregistered tables are ignored. The
				// column id is built from the same string, and the column gets Boolean default
				// properties.
				if (Guid.TryParse(qualifiedName.Name, out Guid _) && this.tables.TryGetValue(qualifiedName.TableName, out TableMetadata tableMetadata) && !tableMetadata.ContainsColumn(qualifiedName.Name))
				{
					tableMetadata.AddExtraColumn(qualifiedName.Name, DataType.Boolean.DefaultProperties, new CxxColumnId(qualifiedName.Name));
				}
			}
		}

		/// <summary>
		/// Adds the given columns whose names are GUIDs as extra columns to their tables, when missing.
		/// </summary>
		/// <param name="tableNameToColumnsToAdd">A mapping of table names to column names to add.</param>
		public void HorribleHackForFreeColumnsDoNotUse(IDictionary<string, List<string>> tableNameToColumnsToAdd)
		{
			foreach (KeyValuePair<string, List<string>> kvp in tableNameToColumnsToAdd)
			{
				// Table names that are not registered are skipped along with all of their columns.
				if (this.tables.TryGetValue(kvp.Key, out TableMetadata tableMetadata))
				{
					foreach (var columnName in kvp.Value)
					{
						if (Guid.TryParse(columnName, out Guid _) && !tableMetadata.ContainsColumn(columnName))
						{
							tableMetadata.AddExtraColumn(columnName, DataType.Boolean.DefaultProperties, new CxxColumnId(columnName));
						}
					}
				}
			}
		}

		public void AddAdditionalColumn(QualifiedName name, CxxColumnId id, IDataPropertiesAccessor properties)
		{
			// The Dictionary indexer throws KeyNotFoundException if the table was not added first.
			// Re-adding the same name with a different id throws through AddExtraColumn.
			this.tables[name.TableName].AddExtraColumn(name.Name, properties, id);
		}

		public static MetadataBuilder Create(DataManager dataManager)
		{
			// The registry comes from the manager, and every table is added with its hierarchies.
			var builder = new MetadataBuilder(dataManager.Properties);
			foreach (DataTable dataTable in dataManager.Tables)
			{
				builder.Add(dataTable);
			}

			return builder;
		}

		public static MetadataBuilder Create(DataTable table, bool includeHierarchies = true)
		{
			// The registry is resolved from the table's context services rather than passed in.
			var builder = new MetadataBuilder(table.Context.GetService<IDataPropertyRegistry>());
			builder.Add(table, includeHierarchies);

			return builder;
		}

		public static MetadataBuilder Create(DataView2 view)
		{
			var builder = new MetadataBuilder(view.Context.GetService<IDataPropertyRegistry>());
			builder.Add(view);

			return builder;
		}

		public Metadata Build()
		{
			// The builder's own dictionary instance is passed, not a snapshot.
			return new Metadata(propertyRegistry, tables);
		}
	}

	/// <summary>
	/// Exposes table-level properties through the IDataPropertiesAccessor members, which always use
	/// the registry held here. Column lookups go first to extraColumns and then to the wrapper.
	/// </summary>
	internal sealed class TableMetadata : IDataPropertiesAccessor
	{
		private readonly IDataPropertiesAccessor propertyValues;

		private readonly IPropertiesWrapper columnProperties;

		private readonly IDataPropertyRegistry registry;

		/// <summary>
		/// Columns attached after construction, keyed by column name. They shadow wrapper columns
		/// of the same name in GetColumnMetadata.
		/// </summary>
		private readonly Dictionary<string, ColumnMetadata> extraColumns = new Dictionary<string, ColumnMetadata>();

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, IDataPropertiesAccessor tableProperties, CxxTableId tableId, IList<IDataPropertiesAccessor> columnProperties, IEnumerable<CxxColumnId> columnIds)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = tableProperties;

			// Column names are read from each accessor's "Name" property. The Select is deferred,
			// so they are read only when the wrapper's lazy dictionary is first built.
			var names = columnProperties.Select(c => (string)c.GetProperty("Name"));
			this.columnProperties = new PropertyListPropertiesWrapper(tableId, names, columnProperties, columnIds);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, IDataPropertiesAccessor tableProperties, CxxSession session, GlobalMethodRegistry methodRegistry, CxxCreateViewResult viewResult)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = tableProperties;

			this.columnProperties = new CreateViewResultWrapper(viewResult, session, methodRegistry);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, CxxTableId tableId, IEnumerable<string> columnNames, IEnumerable<IDataPropertiesAccessor> columnProperties, IEnumerable<CxxColumnId> columnIds)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = new ResultProperties();

			this.columnProperties = new PropertyListPropertiesWrapper(tableId, columnNames, columnProperties, columnIds);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, GlobalMethodRegistry methodRegistry, CxxViewResult viewResult)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = viewResult.ResultProperties;

			this.columnProperties = new CreateViewResultWrapper(viewResult.View, viewResult.Session, methodRegistry);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, IList<CxxDataColumn> columns)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = new ResultProperties();

			// The table id is taken from the first column, so every column is assumed to belong to
			// that table. First throws InvalidOperationException on an empty list.
			CxxTableId tableId = columns.First().TableId;
			var names = columns.Select(c => c.Properties.Name);
			var properties = columns.Select(c => c.Properties);
			var ids = columns.Select(c => c.Id);

			this.columnProperties = new PropertyListPropertiesWrapper(tableId, names, properties, ids);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, HierarchyColumnProducer hierarchyProducer)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = hierarchyProducer.ResultProperties;

			this.columnProperties = new HierarchyProducerWrapper(hierarchyProducer);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, DataView2 dataView)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = dataView.DataTableProperties;

			this.columnProperties = new DataView2PropertiesWrapper(dataView);
		}

		public TableMetadata(IDataPropertyRegistry dataPropertyRegistry, DataTable dataTable)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = dataTable.DataPropertyContainer;

			this.columnProperties = new DataTablePropertiesWrapper(dataTable);
		}

		/// <summary>
		/// Used only by Clone, so that the wrappers can be shared while a separate extra-column
		/// dictionary is supplied.
		/// </summary>
		private TableMetadata(IDataPropertyRegistry dataPropertyRegistry, IDataPropertiesAccessor propertyValues, IPropertiesWrapper columnProperties, Dictionary<string, ColumnMetadata> extraColumns)
		{
			this.registry = dataPropertyRegistry;

			this.propertyValues = propertyValues;

			this.columnProperties = columnProperties;

			this.extraColumns = extraColumns;
		}

		public CxxTableId TableId => columnProperties.TableId;

		public IEnumerable<string> PropertyNames => propertyValues.GetPropertyNames(registry);

		public DocumentNode TryGetDocumentNode() => columnProperties.TryGetDocumentNode();

		/// <summary>
		/// A column counts as present if either the wrapper or the extra columns know it.
		/// </summary>
		public bool ContainsColumn(string columnName) => columnProperties.ContainsColumn(columnName) || extraColumns.ContainsKey(columnName);

		public ColumnMetadata GetColumnMetadata(string columnName)
		{
			// A new ColumnMetadata is built on every call for wrapper columns, while extra columns
			// return the stored instance. For unknown names, the dictionary-based wrappers throw
			// KeyNotFoundException.
			return extraColumns.TryGetValue(columnName, out ColumnMetadata foundColumnMetadata)
				? foundColumnMetadata
				: new ColumnMetadata(columnProperties.GetProperties(columnName), registry, columnProperties.GetColumnId(columnName));
		}

		public ColumnMetadata AddExtraColumn(string columnName, IDataPropertiesAccessor properties, CxxColumnId columnId)
		{
			// Re-adding a name with an equal id returns the stored column and ignores the new
			// properties. An unequal id throws InvalidOperationException, so one name never maps
			// to two ids.
			if (extraColumns.TryGetValue(columnName, out ColumnMetadata foundColumnMetadata))
			{
				if (foundColumnMetadata.ColumnId != columnId)
				{
					throw new InvalidOperationException();
				}
			}
			else
			{
				foundColumnMetadata = new ColumnMetadata(properties, registry, columnId);
				extraColumns.Add(columnName, foundColumnMetadata);
			}

			return foundColumnMetadata;
		}

		public TableMetadata Clone()
		{
			// Makes a shallow copy: property values and the column wrapper are shared, but the
			// extra-column dictionary is new, so AddExtraColumn on the clone leaves the original
			// unchanged.
			return new TableMetadata(this.registry, this.propertyValues, this.columnProperties, new Dictionary<string, ColumnMetadata>(this.extraColumns));
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return this.PropertyNames;
		}

		/// <summary>
		/// The registry argument is ignored in favour of the one supplied at construction. The same
		/// holds for the other explicit members.
		/// </summary>
		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return this.GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return this.PropertyExists(name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return this.HasPropertyValue(name);
		}

		public object GetProperty(string name)
		{
			return propertyValues.GetProperty(registry, name);
		}

		public bool PropertyExists(string name)
		{
			return propertyValues.PropertyExists(registry, name);
		}

		public bool HasPropertyValue(string name)
		{
			return propertyValues.HasPropertyValue(registry, name);
		}

		/// <summary>
		/// Every column gets CxxColumnId.None, and the table id is CxxTableId.None.
		/// </summary>
		public static TableMetadata CreateWithoutIds(IDataPropertyRegistry dataPropertyRegistry, IDataPropertiesAccessor tableProperties, IList<IDataPropertiesAccessor> columnProperties)
		{
			return new TableMetadata(dataPropertyRegistry, tableProperties, CxxTableId.None, columnProperties, GenerateFakeIds());
		}

		/// <summary>
		/// An endless sequence. It is safe only because Zip in PropertyListPropertiesWrapper stops
		/// at the shortest input, so three column properties yield three None ids.
		/// </summary>
		private static IEnumerable<CxxColumnId> GenerateFakeIds()
		{
			while (true)
			{
				yield return CxxColumnId.None;
			}
		}

		/// <summary>
		/// The session and method registry are resolved when the wrapper is constructed, but the
		/// hierarchy columns are created only on the first column query. TableId does not trigger
		/// that.
		/// </summary>
		private class HierarchyProducerWrapper : IPropertiesWrapper
		{
			private readonly HierarchyColumnProducer producer;

			private readonly Lazy<Dictionary<string, CxxDataColumn>> columns;

			public HierarchyProducerWrapper(HierarchyColumnProducer producer)
			{
				CxxSession session = producer.Context.GetService<CxxSession>();
				GlobalMethodRegistry methodRegistry = producer.Context.GetService<GlobalMethodRegistry>();

				this.producer = producer;
				// ToDictionary throws ArgumentException if two created columns share a name.
				this.columns = new Lazy<Dictionary<string, CxxDataColumn>>(() => producer.HierarchyTableViewResult.CreateColumns(session, methodRegistry).ToDictionary(c => c.Properties.Name));
			}

			public CxxTableId TableId => producer.HierarchyTableViewResult.ViewId;

			public bool ContainsColumn(string columnName) => columns.Value.ContainsKey(columnName);

			public IDataPropertiesAccessor GetProperties(string columnName) => columns.Value[columnName].Properties;

			public CxxColumnId GetColumnId(string columnName) => columns.Value[columnName].Id;

			public DocumentNode TryGetDocumentNode() => producer;
		}

		/// <summary>
		/// Reads the view on every call, so it reflects the view's columns at query time rather
		/// than at construction.
		/// </summary>
		private class DataView2PropertiesWrapper : IPropertiesWrapper
		{
			private readonly DataView2 dataView;

			public DataView2PropertiesWrapper(DataView2 dataView)
			{
				this.dataView = dataView;
			}

			public CxxTableId TableId => dataView.GetLowLevelId();

			public bool ContainsColumn(string columnName) => dataView.ContainsColumn(columnName);

			public IDataPropertiesAccessor GetProperties(string columnName) => dataView.GetColumn(columnName).Properties;

			/// <summary>
			/// The id comes from the implementation column returned by
			/// DataColumn.GetImplementationColumn, not from the view column itself.
			/// </summary>
			public CxxColumnId GetColumnId(string columnName) => DataColumn.GetImplementationColumn(dataView.GetColumn(columnName)).Id;

			public DocumentNode TryGetDocumentNode() => dataView;
		}

		/// <summary>
		/// Like the view wrapper, it queries the live column collection on every call.
		/// </summary>
		private class DataTablePropertiesWrapper : IPropertiesWrapper
		{
			private readonly DataTable dataTable;

			public DataTablePropertiesWrapper(DataTable dataTable)
			{
				this.dataTable = dataTable;
			}

			public CxxTableId TableId => dataTable.LowLevelId;

			public bool ContainsColumn(string columnName) => dataTable.Columns.Contains(columnName);

			public IDataPropertiesAccessor GetProperties(string columnName) => dataTable.Columns[columnName].Properties;

			public CxxColumnId GetColumnId(string columnName) => DataColumn.GetImplementationColumn(this.dataTable.Columns[columnName]).Id;

			public DocumentNode TryGetDocumentNode() => dataTable;
		}

		/// <summary>
		/// Unlike the hierarchy wrapper, it creates columns eagerly in its constructor. Duplicate
		/// column names make ToDictionary throw there.
		/// </summary>
		public class CreateViewResultWrapper : IPropertiesWrapper
		{
			private readonly CxxCreateViewResult viewResult;

			private readonly Dictionary<string, CxxDataColumn> columns;

			public CreateViewResultWrapper(CxxCreateViewResult viewResult, CxxSession session, GlobalMethodRegistry methodRegistry)
			{
				this.viewResult = viewResult;

				this.columns = this.viewResult.CreateColumns(session, methodRegistry).ToDictionary(c => c.Properties.Name);
			}

			public CxxTableId TableId => viewResult.ViewId;

			public bool ContainsColumn(string columnName) => columns.ContainsKey(columnName);

			public IDataPropertiesAccessor GetProperties(string columnName) => columns[columnName].Properties;

			public CxxColumnId GetColumnId(string columnName) => columns[columnName].Id;

			/// <summary>
			/// A bare view result has no document node to return.
			/// </summary>
			public DocumentNode TryGetDocumentNode() => null;
		}

		private class PropertyListPropertiesWrapper : IPropertiesWrapper
		{
			private readonly CxxTableId tableId;

			private readonly Lazy<Dictionary<string, Tuple<IDataPropertiesAccessor, CxxColumnId>>> columnNameToColumnProperties;

			public PropertyListPropertiesWrapper(CxxTableId tableId, IEnumerable<string> names, IEnumerable<IDataPropertiesAccessor> columnProperties, IEnumerable<CxxColumnId> columnIds)
			{
				this.tableId = tableId;

				// Built on first access, so the name, property and id sequences are enumerated
				// once, then.
				this.columnNameToColumnProperties = new Lazy<Dictionary<string, Tuple<IDataPropertiesAccessor, CxxColumnId>>>
				(() =>
				{
					var kvps = new Dictionary<string, Tuple<IDataPropertiesAccessor, CxxColumnId>>();

					// Zip pairs names, properties and ids by position and stops at the shortest
					// input, so extra items in a longer sequence are dropped. For example, names
					// [A, B] with three property accessors gives two columns.
					kvps.AddRange(names.Zip(columnProperties.Zip(columnIds, (p, i) => Tuple.Create(p, i)), (n, v) => new KeyValuePair<string, Tuple<IDataPropertiesAccessor, CxxColumnId>>(n, v)));

					return kvps;
				});
			}

			public CxxTableId TableId => tableId;

			public bool ContainsColumn(string columnName) => columnNameToColumnProperties.Value.ContainsKey(columnName);

			public IDataPropertiesAccessor GetProperties(string columnName) => columnNameToColumnProperties.Value[columnName].Item1;

			public CxxColumnId GetColumnId(string columnName) => columnNameToColumnProperties.Value[columnName].Item2;

			public DocumentNode TryGetDocumentNode() => null;
		}

		/// <summary>
		/// The common column-lookup surface that TableMetadata uses regardless of the metadata's
		/// source. GetProperties and GetColumnId expect a name for which ContainsColumn is true.
		/// </summary>
		private interface IPropertiesWrapper
		{
			CxxTableId TableId { get; }

			bool ContainsColumn(string columnName);

			IDataPropertiesAccessor GetProperties(string columnName);

			CxxColumnId GetColumnId(string columnName);

			DocumentNode TryGetDocumentNode();
		}
	}
}
