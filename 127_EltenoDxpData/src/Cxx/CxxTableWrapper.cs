/*
 * Wraps a native table built from a DataTableSchema, exposes its columns and hierarchies by name
 * as IDataColumn, and removes the native table on Dispose. CreateFromSchema first builds an empty
 * native table with one typed writer per schema column. It then takes the table's column ids,
 * creates a CxxDataColumn per schema column with a unique name and a column origin, describes the
 * hierarchies in terms of those columns, and may run column heuristics. The constructor wraps
 * every column and hierarchy in a cached column keyed by its property name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx {

	[Immutable]
	internal class CxxTableWrapper : IDisposableRuntimePropertyValue {

		/// <summary>
		/// Entries are added with Add, so a duplicate name among the columns and hierarchies throws
		/// ArgumentException; CreateFromSchema draws all of these names from a single
		/// UniqueNameGenerator.
		/// </summary>
		private readonly Dictionary<string, IDataColumn> cachedColumnMap = new Dictionary<string, IDataColumn>();

		private readonly CxxDataColumn[] columns;
		private readonly ResultProperties resultProperties;
		private readonly CxxSession session;

		/// <summary>
		/// This field is not readonly because Dispose sets it to null, which makes a second Dispose
		/// do nothing and makes TableId return null afterwards.
		/// </summary>
		private CxxTableId tableId;

		private CxxTableWrapper(CxxSession session, CxxTableId tableId, IEnumerable<CxxDataColumn> columns, IEnumerable<CxxDataHierarchy> hierarchies, ResultProperties resultProperties) {

			this.session = session;
			this.resultProperties = resultProperties;
			this.columns = columns.ToArray();
			this.tableId = tableId;
			
			// Cached wrappers are built from the final column list, which has already been
			// replaced if column heuristics ran.
			foreach (CachedDataColumn column in this.columns.Select(column => new CachedDataColumn(column))) {
				this.cachedColumnMap.Add(column.Properties.Name, column);
			}

			// Enumerating this sequence is what runs the lazy hierarchy iterator, so hierarchy
			// names are generated here, after all column names.
			foreach (CachedHierarchyColumn hierarchy in hierarchies.Select(hierarchy => new CachedHierarchyColumn(hierarchy))) {
				this.cachedColumnMap.Add(hierarchy.Properties.Name, hierarchy);
			}
		}
		
		public IEnumerable<IDataColumn> CachedColumns {
			get { return this.cachedColumnMap.Values; }
		}

		public IEnumerable<CxxDataColumn> Columns {
			get { return this.columns; }
		}

		public ResultProperties Properties {
			get { return resultProperties; }
		}

		public CxxTableId TableId => this.tableId;

		public static CxxTableWrapper CreateFromSchema(CxxSession session,
		                                               GlobalMethodRegistry globalMethodRegistry,
		                                               GlobalDataAdapterRegistry globalDataAdapterRegistry,
		                                               ManagedDataConnection connection,
		                                               DataTableSchema schema,
		                                               ColumnHeuristicsRegistry columnHeuristics) {
			CxxTableId cxxTableId;
			using (CxxTableBuilder builder = new CxxTableBuilder(session)) {
				for (int i = 0; i < schema.Columns.Count; i++) {
					DataColumnSchema columnSchema = schema.Columns[i];
					// Requesting a writer per column only defines that column's native value type;
					// no rows are written, and the returned writer is discarded.
					_ = builder.GetRowValuesWriter(DataValueTypeToCxxValueTypeConverter.ToCxxDataValueType(columnSchema.ValueType));
				}

				cxxTableId = builder.BuildTable();
			}

			UniqueNameGenerator uniqueNameGenerator = new UniqueNameGenerator();
			var dataColumns = new Dictionary<DataColumnSchema, CxxDataColumn> ();
			List<CxxDataColumn> tempCxxDataColumns = new List<CxxDataColumn>(schema.Columns.Count);
			// The first schema.Columns.Count column ids of the new table are taken to be in schema
			// order, and the loop below pairs columnIds[index] and columnOrigins[index] with the
			// schema column at the same position.
			ImmutableList<CxxColumnId> columnIds = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetFirstCurrentColumnIds(cxxTableId, (ulong)schema.Columns.Count));
			var dds = connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
			ImmutableList<ColumnOrigin> columnOrigins = ColumnOrigin.Create(globalDataAdapterRegistry,
			                                                       new DataAdapterExecutionContext(connection),
			                                                       dds,
			                                                       connection.ManagedDataConnectionLink.ExtendedDataSchema,
			                                                       schema);
			int index = 0;
			foreach (DataColumnSchema dataColumn in schema.Columns) {
				var dataColumnProperties = DataColumnProperties.Create(dataColumn, uniqueNameGenerator, true);
				var cxxDataColumn = CxxDataColumn.Create(session, globalMethodRegistry, dataColumnProperties, columnIds[index], cxxTableId, dataColumnProperties.Name, columnOrigins[index]);

				// The map is keyed by the schema column object, so the hierarchies can find the
				// CxxDataColumn for each of their schema columns.
				dataColumns.Add(dataColumn, cxxDataColumn);
				tempCxxDataColumns.Add(cxxDataColumn);
				index++;
			}

			// This is a lazy iterator that shares the name generator; it refers to the columns as
			// they were before the heuristics.
			IEnumerable<CxxDataHierarchy> hierarchies = CreateCxxDataHierarchiesFromSchema(schema,
			                                                                               uniqueNameGenerator,
			                                                                               dataColumns);

			var resultProperties = ResultProperties.Create(schema);

			// When the feature toggle is on, the heuristics' output replaces the column list
			// handed to the wrapper.
			if (FeatureToggles.InDbColumnHeuristics) {
				tempCxxDataColumns = new List<CxxDataColumn>(columnHeuristics.ComputeHeuristics(globalMethodRegistry, session, tempCxxDataColumns));
			}

			return new CxxTableWrapper(session, cxxTableId, tempCxxDataColumns, hierarchies, resultProperties);
		}

		public bool TryGetColumn(string name, out IDataColumn column) {
			return this.cachedColumnMap.TryGetValue(name, out column);
		}

		/// <summary>
		/// Removes the C++ Table
		/// </summary>
		public void Dispose() {
			if (tableId != null) {
				new CxxTableCollection(session).Remove(TableId);
				tableId = null;
			}
		}

		/// <summary>
		/// With no display name, the unique display name or else the raw name is used as given and
		/// only recorded as taken; otherwise the generator derives a unique name from the display
		/// name, so a second "Region" gets a different name.
		/// </summary>
		private static string CreateUniqueColumnName(string displayName,
		                                             string uniqueDisplayName,
		                                             string uniqueName,
		                                             UniqueNameGenerator takenColumnNames) {
			if (displayName == null) {
				string name = uniqueDisplayName ?? uniqueName;
				takenColumnNames.Add(name);
				return name;
			}

			return takenColumnNames.CreateUniqueName(displayName);
		}

		private static IEnumerable<CxxDataHierarchy> CreateCxxDataHierarchiesFromSchema(DataTableSchema tableSchema,
		                                                                             UniqueNameGenerator takenColumnNames,
		                                                                             Dictionary<DataColumnSchema, CxxDataColumn> columnNameMap) {
			foreach (var tableSchemaHierarchy in tableSchema.Hierarchies) {
				string name = CreateUniqueColumnName(tableSchemaHierarchy.DisplayName,
				                                     tableSchemaHierarchy.UniqueDisplayName,
				                                     tableSchemaHierarchy.Name,
				                                     takenColumnNames);

				var properties = new DataColumnProperties {
					Name = name,
					ExternalName = name,
					ExternalId = tableSchemaHierarchy.Name,
					IsValid = true,
					ColumnType = DataColumnType.Hierarchy
				};

				// Schema attributes are copied only for keys not already set, so Name,
				// ExternalName, ExternalId, IsValid and ColumnType above keep their values.
				foreach (var attribute in tableSchemaHierarchy.Attributes.Where(kvp => !properties.PropertyExists(kvp.Key))) {
					properties.SetProperty(attribute.Key, attribute.Value);
				}

				// A hierarchy that refers to a column missing from the map throws
				// KeyNotFoundException.
				List<string> columnNames = tableSchemaHierarchy.Columns.Select(column => columnNameMap[column].Name).ToList();
				// The column's caption is used when it has one, otherwise the generated column
				// name.
				List<string> displayNames = tableSchemaHierarchy.Columns.Select(column => column.Caption ?? columnNameMap[column].Name).ToList();
				List<DataType> dataTypes = tableSchemaHierarchy.Columns.Select(column => DataType.ToDataType(column.ValueType)).ToList();

				var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
				foreach (var c in tableSchemaHierarchy.Columns) {
					columnOrigins.Add(columnNameMap[c].ColumnOrigin);
				}

				yield return new ExternalDataHierarchy(properties.Name, columnNames, displayNames, dataTypes, columnOrigins.Build(), properties, tableSchemaHierarchy.IsPartial);
			}
		}
	}
}
