using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions {
	/// <summary>
	/// A name mapper is an object that keeps track of references to all the columns, tables,
	/// document/column/table properties, for a given expression.
	/// 
	/// The purpose of the mapper is to simplify the actual evaluation process of an expression, by not
	/// spreading that logic over several assemblies.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ExcludeSubtreeFromState]
	internal sealed class NameMapper : DocumentNode, IEnumerable<MapperReference> {

		#region Fields
		/// <summary>
		/// Fixed key under which a null reference is stored whenever something cannot be resolved.
		/// Because every reference map is checked for unresolved entries by IsBrokenCompute, one
		/// entry under this key is enough to make the mapper report IsBroken. Several failures
		/// collapse into the one entry, so it records that something broke, not how many things
		/// did.
		/// </summary>
		private const string BrokenGuid = "99996463-1130-45b4-a4dd-a43469dcc358";

		/// <summary>
		/// List of references to columns that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, DataColumnReference> columns;

		/// <summary>
		/// List of references to hierarchy columns that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, DataColumnReference> hierarchies;

		/// <summary>
		/// List of references to tables that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, DataTableReference> tables;

		/// <summary>
		/// List of references to column properties that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, PropertyReference> columnProperties;

		/// <summary>
		/// List of references to table properties that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, PropertyReference> dataTableProperties;

		/// <summary>
		/// List of references to document properties that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, PropertyReference> documentProperties;

		private readonly UndoableDictionary<string, ImplicitDocumentPropertyReference> implicitDocumentProperties;

		/// <summary>
		/// List of references to column search tables that can be found inside a expression.
		/// </summary>
		private readonly UndoableDictionary<string, ColumnSearchTableReference> columnSearchTables;

		/// <summary>
		/// Reference to expression functions that can be found <c>[Document.Property(...)]</c> sections.
		/// </summary>
		private readonly UndoableDictionary<string, DataFunctionExpressionNodeReference> functionReferences;

		/// <summary>
		/// Tells if the expression is supposed to be an error or broken expression.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> isBroken;
		#endregion

		#region Constructors
		public NameMapper() {
			CreateProperty(PrivatePropertyNames.Columns, out columns);
			CreateProperty(PrivatePropertyNames.Hierarchies, out hierarchies);
			CreateProperty(PrivatePropertyNames.DocumentProperties, out documentProperties);
			CreateProperty(PrivatePropertyNames.ImplicitDocumentProperties, out implicitDocumentProperties);
			CreateProperty(PrivatePropertyNames.Tables, out tables);
			CreateProperty(PrivatePropertyNames.TableProperties, out dataTableProperties);
			CreateProperty(PrivatePropertyNames.ColumnProperties, out columnProperties);
			CreateProperty(PrivatePropertyNames.ColumnSearchTables, out columnSearchTables);
			CreateProperty(PrivatePropertyNames.FunctionReferences, out functionReferences);
			InitRuntimeProperties(out isBroken);
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Old document property references are rebuilt against the current document property
			// container and keyed by the new reference's preprocessor reference. This keeps their keys in line
			// with those made by Build.
			var documentPropsChanges = (UndoableDictionary<string, DataPropertyReference>)compatibilityItems.Get(this, "pre60DocumentProperties");
			if (documentPropsChanges != null)//We have converted analysis-props (these used to be in document root)
			{
				var dpp = Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
				foreach (var propRef in documentPropsChanges) {
					var val = new PropertyReference(dpp.GetManagedDataProperty(propRef.Key));
					documentProperties.Add(val.GetPreprocessorReference(), val);
				}
			}
			var tablePropsChanges = (UndoableDictionary<string, DataPropertyReference>)compatibilityItems.Get(this, "pre60TableProperties");
			// Table and column properties found in files older than 6.0 cannot be mapped to the
			// current model. Any non-empty old set is therefore turned into a single broken entry,
			// which keeps the formula reported as broken.
			if ((tablePropsChanges != null) && (tablePropsChanges.Count > 0))//We have forced cross-table props to be broken (they used to not exist)
			{
				dataTableProperties[BrokenGuid] = new PropertyReference(null);
			}
			var colPropsChanges = (UndoableDictionary<string, DataPropertyReference>)compatibilityItems.Get(this, "pre60ColumnProperties");
			if ((colPropsChanges != null) && (colPropsChanges.Count > 0))//We have forced cross-table props to be broken (they used to not exist)
			{
				columnProperties[BrokenGuid] = new PropertyReference(null);
			}
		}
		#endregion

		#region Deserialization

		private NameMapper(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PrivatePropertyNames.Columns, out columns);
			DeserializeProperty(info, context, PrivatePropertyNames.Hierarchies, out hierarchies);

			var persistedVersion = context.GetPersistedVersion(info, typeof(NameMapper));
			// Files older than 6.0 kept property references under the old names, as
			// DataPropertyReference maps, and had no tables or column search tables. The new maps
			// start empty, and the old maps are passed on as compatibility items.
			// ResolveCompatibility converts them once the document context is available, which it
			// is not during deserialization.
			if (persistedVersion.IsLessThan(6, 0))
			{
				CreateProperty(PrivatePropertyNames.ColumnSearchTables, out columnSearchTables);
				CreateProperty(PrivatePropertyNames.ColumnProperties, out columnProperties);
				CreateProperty(PrivatePropertyNames.DocumentProperties, out documentProperties);
				CreateProperty(PrivatePropertyNames.TableProperties, out dataTableProperties);
				CreateProperty(PrivatePropertyNames.Tables, out tables);

				//Properties used before version 6.0... Store references here and fix up in ResolveCompatibility
				UndoableDictionary<string, DataPropertyReference> value;

				DeserializeProperty(info, context, PrivatePropertyNames.Pre60DocumentProperties, out value);
				AddCompatibilityItem(context, "pre60DocumentProperties", value);

				DeserializeProperty(info, context, PrivatePropertyNames.Pre60TableProperties, out value);
				AddCompatibilityItem(context, "pre60TableProperties", value);

				DeserializeProperty(info, context, PrivatePropertyNames.Pre60ColumnProperties, out value);
				AddCompatibilityItem(context, "pre60ColumnProperties", value);
			}
			else {
				DeserializeProperty(info, context, PrivatePropertyNames.TableProperties, out dataTableProperties);
				DeserializeProperty(info, context, PrivatePropertyNames.ColumnProperties, out columnProperties);
				DeserializeProperty(info, context, PrivatePropertyNames.DocumentProperties, out documentProperties);
				DeserializeProperty(info, context, PrivatePropertyNames.Tables, out tables);
				DeserializeProperty(info, context, PrivatePropertyNames.ColumnSearchTables, out columnSearchTables);
			}
			// Implicit document properties were first saved at 12.0 and function references at
			// 14.0. Older files get empty maps instead. Any new map needs a matching version gate
			// and a new PersistenceVersion, or files written before it will fail to load.
			if (persistedVersion.IsLessThan(12, 0)) {
				CreateProperty(PrivatePropertyNames.ImplicitDocumentProperties, out implicitDocumentProperties);
			}
			else {
				DeserializeProperty(info, context, PrivatePropertyNames.ImplicitDocumentProperties, out implicitDocumentProperties);
			}

			if (persistedVersion.IsLessThan(14, 0)) {
				CreateProperty(PrivatePropertyNames.FunctionReferences, out functionReferences);
			}
			else {
				DeserializeProperty(info, context, PrivatePropertyNames.FunctionReferences, out functionReferences);
			}

			// Runtime properties are not serialized, so they are wired again here in the same way
			// as in the public constructor.
			InitRuntimeProperties(out isBroken);
		}
		#endregion

		#region Public Methods/Properties

		/// <summary>
		/// Gets if this <see cref="NameMapper"/> is broken, which means that some of the
		/// references could not be resolved.
		/// </summary>
		public bool IsBroken {
			get { return isBroken.Value; }
		}

		/// <summary>
		/// Gets if the name mapper has no desired properties.
		/// </summary>
		internal bool IsEmpty => columns.Count == 0 && hierarchies.Count == 0 && tables.Count == 0 && columnProperties.Count == 0 &&
								dataTableProperties.Count == 0 && documentProperties.Count == 0 &&
								implicitDocumentProperties.Count == 0 && columnSearchTables.Count == 0;

		/// <summary>
		/// Gets a reference to a column with name <paramref name="name"/>.
		/// </summary>
		/// <param name="category">The type check category.</param>
		/// <param name="name">The column name.</param>
		/// <returns>Reference to a data column.</returns>
		public IDataColumn GetColumn(TypeCheckCategory category, string name) {
			// An unsupported category throws an exception instead of returning null, while an
			// unknown name returns null. The entry may also exist with a null Reference.
			var dict = GetDictionary(category);
			if (dict == null) {
				return null;
			}

			DataColumnReference reference;
			if (!dict.TryGetValue(name, out reference)) {
				return null;
			}
			return reference.Reference;
		}

		/// <summary>
		/// Returns true if the mapper has a reference to a data column with name <paramref name="name"/>.
		/// </summary>
		/// <param name="category">The type check category.</param>
		/// <param name="name">The column name.</param>
		/// <returns>True if a data column reference exists; otherwise false.</returns>
		public bool Contains(TypeCheckCategory category, string name) {
			var dict = GetDictionary(category);
			if (dict == null) {
				return false;
			}

			DataColumnReference reference;
			if (!dict.TryGetValue(name, out reference)) {
				return false;
			}
			// An entry stored for an unresolved name still returns false.
			return (reference.Reference != null);
		}

		/// <summary>
		/// Gets a reference to a table with name <paramref name="tableName"/>.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <param name="dataTable">The referenced <see cref="DataTable"/>, if this method returns true, otherwise null_ref.</param>
		/// <returns>Reference to a data table if there is a reference for the name; Otherwise null_ref.</returns>
		public bool TryGetTableReference(string tableName, out DataTable dataTable) {
			DataTableReference reference;
			if (!tables.TryGetValue(tableName, out reference) || !reference.HasReference) {
				dataTable = null;
				return false;
			}

			dataTable = reference.Table;
			return true;
		}

		public bool TryGetColumnSearchTableReference(string tableName, out DataTable dataTable) {
			ColumnSearchTableReference reference;
			if (!columnSearchTables.TryGetValue(tableName, out reference) || !reference.HasReference) {
				dataTable = null;
				return false;
			}

			dataTable = reference.Table;
			return true;
		}

		/// <summary>
		/// Gathers all data columns that are accessed on rows that we are filtering on.
		/// </summary>
		/// <param name="usedPreprocessorVariables">The used preprocessor variables.</param>
		public void Build(UsedPreprocessorVariables usedPreprocessorVariables) {
			// Column and table property mappings are copied mutably before use. Property
			// references are added with no default table, so unqualified column properties become
			// broken.
			InternalTransaction(delegate {
			  AddColumnSearchTables(usedPreprocessorVariables);

			  var columnProperties = usedPreprocessorVariables.ColumnPropertiesAsMutableCopy;
			  var dataTableProperties = usedPreprocessorVariables.TablePropertiesAsMutableCopy;
			  var documentProperties = usedPreprocessorVariables.DocumentProperties;

			  AddProperties(columnProperties, dataTableProperties, documentProperties, null);
		  });
		}

		/// <summary>
		/// Gathers all data columns that are accessed on rows that we are filtering on.
		/// </summary>
		/// <param name="columnExpression">The column expression.</param>
		/// <param name="dataManager">The data manager.</param>
		public void Build(ColumnExpressionParsed columnExpression, DataManager dataManager) {
			InternalTransaction(delegate {
			  AddColumnSearchTables(columnExpression.UsedPreprocessorVariables);

			  foreach (var table in columnExpression.TableNames) {
				  DataTable dataTable;
				  if (dataManager.Tables.TryGetValue(table, out dataTable)) {
					  Build(columnExpression, dataTable);
				  }
			  }

			  // Properties are added without a table only when the expression names no tables.
			  // Otherwise each table Build, run for tables that could be found, adds them with
			  // that table.
			  if (columnExpression.TableNames.Count == 0) {
				  AddProperties(columnExpression);
			  }
		  });
		}

		/// <summary>
		/// Gathers all referenced columns and hierarchies into sets, with either Name, Table.Name or .Name.
		/// </summary>
		/// <param name="hierarchyExpression">The expression.</param>
		/// <param name="dataTable">The data table.</param>
		public void Build(HierarchyExpressionParsed hierarchyExpression, DataTable dataTable) {
			Build(hierarchyExpression, dataTable, false, AllColumnsSelector, AllHierarchiesSelector);
		}

		/// <summary>
		/// Gathers all referenced columns and hierarchies into sets, with either Name, Table.Name or .Name.
		/// </summary>
		/// <param name="columnExpressions">The expression.</param>
		/// <param name="dataTable">The data table.</param>
		public void Build(IEnumerable<ColumnExpressionParsed> columnExpressions, DataTable dataTable) {
			InternalTransaction(delegate {
			  foreach (var expr in columnExpressions)
				  Build(expr, dataTable);
		  });
		}

		public void Build(HierarchyExpressionParsed hierarchyExpression, DataTable dataTable, bool buildFromInvalid, Predicate<QualifiedName> columnSelector, Predicate<QualifiedName> hierarchySelector) {
			// Invalid expressions are skipped unless buildFromInvalid is true. The same columns
			// and hierarchies are gathered again in the four-argument Build called next. Adding
			// them twice does nothing, because existing keys are skipped.
			if (hierarchyExpression.IsValid || buildFromInvalid) {
				columnSelector = columnSelector ?? AllColumnsSelector;
				hierarchySelector = hierarchySelector ?? AllHierarchiesSelector;

				var columnNames = new HashSet<QualifiedName>();
				var hierarchyNames = new HashSet<QualifiedName>();

				foreach (var column in hierarchyExpression.ColumnNamesQualified) {
					if (columnSelector(column))
						columnNames.Add(column);
				}
				foreach (var hierarchyColumn in hierarchyExpression.DataTableHierarchyNames) {
					if (hierarchySelector(hierarchyColumn))
						hierarchyNames.Add(hierarchyColumn);
				}
				Build(columnNames, hierarchyNames, dataTable);
				Build(hierarchyExpression, dataTable, columnSelector, hierarchySelector);
			}
		}

		/// <summary>
		/// Gathers all referenced columns and hierarchies into sets, with either Name, Table.Name or .Name.
		/// </summary>
		/// <param name="hierarchyExpression">The expression.</param>
		/// <param name="dataTable">The data table.</param>
		public void Build(HierarchyExpressionParsed hierarchyExpression, DataTable dataTable, Predicate<QualifiedName> columnSelector, Predicate<QualifiedName> hierarchySelector) {
			InternalTransaction(delegate {
			  var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

			  columnSelector = columnSelector ?? AllColumnsSelector;
			  hierarchySelector = hierarchySelector ?? AllHierarchiesSelector;

			  var columnNames = new HashSet<QualifiedName>();
			  var hierarchyNames = new HashSet<QualifiedName>();

			  foreach (var column in hierarchyExpression.ColumnNamesQualified) {
				  if (columnSelector(column))
					  columnNames.Add(column);
			  }
			  foreach (var hierarchyColumn in hierarchyExpression.DataTableHierarchyNames) {
				  if (hierarchySelector(hierarchyColumn))
					  hierarchyNames.Add(hierarchyColumn);
			  }

			  var dataManager = Context.GetService<DataManager>();
			  if (dataManager != null) {
				  foreach (string globalMethodName in hierarchyExpression.MethodNames) {
					  DataFunctionExpressionFunctionNode node;
					  if (dataManager.ExpressionFunctions.TryGetExpressionFunctionNode(globalMethodName, out node)) {
						  functionReferences[globalMethodName] = new DataFunctionExpressionNodeReference(node);
					  }
				  }
			  }
			  Build(columnNames, hierarchyNames, dataTable);

			  var columnPropertyToColumnsMapping = hierarchyExpression.GetColumnPropertyToColumnsMappingIncludingPreProcessor(globalMethodRegistry);
			  var dataTablePropertyToTablesMapping = hierarchyExpression.GetDataTablePropertyToTablesMapping(dataTable, globalMethodRegistry);
			  var documentProperties = hierarchyExpression.DocumentProperties;

			  AddProperties(columnPropertyToColumnsMapping, dataTablePropertyToTablesMapping, documentProperties, dataTable);
		  });
		}

		/// <summary>
		/// Gathers all referenced columns and hierarchies into sets, with either Name, Table.Name or .Name.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="dataTable">The data table.</param>
		public void Build(ParsedExpression expression, DataTable dataTable) {
			Build(expression, dataTable, null, null);
		}

		/// <summary>
		/// Gathers all referenced columns and hierarchies into sets, with either Name, Table.Name or .Name.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="dataTable">The data table.</param>
		/// <param name="hierarchySelector">
		/// Allows only selected hierarchies to be added to this <see cref="NameMapper"/>, used for document properties since
		/// they can't handle unresolved hierarchies. Set to null to add all.
		/// </param>
		public void Build(ParsedExpression expression, DataTable dataTable, Predicate<QualifiedName> columnSelector, Predicate<QualifiedName> hierarchySelector) {
			// A null selector means that every name is accepted.
			columnSelector = columnSelector ?? AllColumnsSelector;
			hierarchySelector = hierarchySelector ?? AllHierarchiesSelector;

			InternalTransaction(delegate {
			  // An invalid expression is marked broken through a document property entry and
			  // nothing else is gathered. This leaves any earlier references in place.
			  if (!expression.IsValid) {
				  documentProperties[BrokenGuid] = new PropertyReference(null);
				  return;
			  }

			  AddColumnSearchTables(expression.UsedPreprocessorVariables);

			  var columnNames = new HashSet<QualifiedName>();
			  var hierarchyNames = new HashSet<QualifiedName>();

			  foreach (var column in expression.ColumnNamesQualified) {
				  if (columnSelector(column))
					  columnNames.Add(column);
			  }
			  foreach (var hierarchyColumn in expression.DataTableHierarchyNames) {
				  if (hierarchySelector(hierarchyColumn))
					  hierarchyNames.Add(hierarchyColumn);
			  }

			  var dataManager = Context.GetService<DataManager>();
			  if (dataManager != null) {
				  foreach (string globalMethodName in expression.MethodNames) {
					  DataFunctionExpressionFunctionNode node;
					  if (dataManager.ExpressionFunctions.TryGetExpressionFunctionNode(globalMethodName, out node)) {
						  functionReferences[globalMethodName] = new DataFunctionExpressionNodeReference(node);
					  }
				  }
			  }
			  // The context table is added even if no column from it is referenced. The first
			  // reference added for a table name is kept.
			  if (dataTable != null && !tables.ContainsKey(dataTable.Name))
				  tables.Add(dataTable.Name, DataTableReference.Create(dataTable));

			  Build(columnNames, hierarchyNames, dataTable);
			  AddProperties(expression, dataTable);
		  });
		}

		/// <summary>
		/// Adds <c>QualifiedName</c>s for columns and hierarchies that are not found in the
		/// <paramref name="dataTable"/> schema.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		public void Build(IEnumerable<QualifiedName> referencedColumns, IEnumerable<QualifiedName> referencedHierarchies, DataTable dataTable) {
			// All three arguments are required. dataTable cannot be null here, unlike in the Build
			// overloads that accept a null table.
			Robustness.ValidateArgumentNotNull("referencedColumns", referencedColumns);
			Robustness.ValidateArgumentNotNull("referencedHierarchies", referencedHierarchies);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			InternalTransaction(delegate {
			  using (Timing.BeginBlock("NameMapper.Build")) {
				  foreach (QualifiedName column in referencedColumns) {
					  // A name already present keeps its earlier reference, even if that reference
					  // is the broken null one, and it is not looked up again. Clear must be
					  // called before rebuilding against a changed schema.
					  if (columns.ContainsKey(column.Name))
						  continue;

					  DataColumn dataColumn;
					  // A column is matched as a plain column only when it is not a hierarchy
					  // column, and the hierarchy loop below needs the opposite. A name that
					  // exists as the wrong kind is stored with a null reference, so it counts as
					  // broken.
					  if (dataTable.Columns.TryGetValue(column.Name, out dataColumn) && dataColumn.IsHierarchyColumn == false)
						  columns[column.Name] = new DataColumnReference(dataColumn);
					  else
						  columns[column.Name] = new DataColumnReference(null);
				  }

				  foreach (QualifiedName hierarchy in referencedHierarchies) {
					  if (hierarchies.ContainsKey(hierarchy.Name))
						  continue;

					  DataColumn hierarchyDataColumn;
					  if (dataTable.Columns.TryGetValue(hierarchy.Name, out hierarchyDataColumn) && hierarchyDataColumn.IsHierarchyColumn)
						  hierarchies[hierarchy.Name] = new DataColumnReference(hierarchyDataColumn);
					  else
						  hierarchies[hierarchy.Name] = new DataColumnReference(null);
				  }
			  }
		  });
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		IEnumerator<MapperReference> IEnumerable<MapperReference>.GetEnumerator() {
			// Yields references from every map, including broken entries, in a fixed order:
			// columns, hierarchies, document, implicit, table and column properties, then tables,
			// search tables and functions.
			foreach (var item in columns) {
				yield return item.Value;
			}
			foreach (var item in hierarchies) {
				yield return item.Value;
			}
			foreach (var item in documentProperties) {
				yield return item.Value;
			}
			foreach (var item in implicitDocumentProperties) {
				yield return item.Value;
			}
			foreach (var item in dataTableProperties) {
				yield return item.Value;
			}
			foreach (var item in columnProperties) {
				yield return item.Value;
			}
			foreach (var item in tables) {
				yield return item.Value;
			}
			foreach (var item in columnSearchTables) {
				yield return item.Value;
			}
			foreach (var item in functionReferences) {
				yield return item.Value;
			}
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<MapperReference>)this).GetEnumerator();
		}

		/// <summary>
		/// Columns and hierarchies are gathered only for valid expressions, but properties are
		/// always added. An invalid expression still gets its broken marker that way. This runs
		/// outside any InternalTransaction.
		/// </summary>
		internal void Build_REFERENCELINE_HACK_FORDATATABLEMODEONLY_DONOTUSE(ParsedExpression columnExpression, DataTable dataTable) {
			if (columnExpression.IsValid)
				Build(columnExpression.ColumnNamesQualified, columnExpression.DataTableHierarchyNames, dataTable);
			AddProperties(columnExpression, dataTable);
		}

		internal void AddProperties_REFERENCELINE_HACK_DONOTUSE(ParsedExpression columnExpression, DataTable dataTable) {
			AddProperties(columnExpression, dataTable);
		}

		private void AddProperties(ParsedExpression columnExpression, DataTable dataTable) {
			if (!columnExpression.IsValid) {
				this.documentProperties[BrokenGuid] = new PropertyReference(null);
				return;
			}

			var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

			var columnPropertyToColumnsMapping = columnExpression.GetColumnPropertyToColumnsMappingIncludingPreProcessor(globalMethodRegistry);
			var dataTablePropertyToTablesMapping = columnExpression.GetDataTablePropertyToTablesMapping(dataTable, globalMethodRegistry);
			var documentProperties = columnExpression.DocumentProperties;

			AddProperties(columnPropertyToColumnsMapping, dataTablePropertyToTablesMapping, documentProperties, dataTable);
		}

		private void AddProperties(ParsedExpression columnExpression) {
			AddProperties(columnExpression, null);
		}

		/// <summary>
		/// Gets data column references.
		/// </summary>
		/// <returns>A list of <c>DataColumnReference</c> objects.</returns>
		internal IEnumerable<DataColumnReference> GetColumnReferences() {
			foreach (var reference in columns.Values) {
				yield return reference;
			}
		}

		/// <summary>
		/// Gets column references identified by name.
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>KeyValuePair</c> objects with string keys and <c>DataColumnReference</c> values.</returns>
		internal IEnumerable<KeyValuePair<string, DataColumnReference>> GetColumns() {
			foreach (var item in columns) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets hierarchy references, identified by name.
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>KeyValuePair</c> objects with string keys and <c>DataColumnReference</c> values.</returns>
		internal IEnumerable<KeyValuePair<string, DataColumnReference>> GetHierarchies() {
			foreach (var item in hierarchies) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets table references, indexed by name.
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>KeyValuePair</c> objects with string keys and <c>DataTableReference</c> values.</returns>
		internal IEnumerable<KeyValuePair<string, DataTableReference>> GetTables() {
			foreach (var item in tables) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets column property references, indexed by preprocessor reference.
		/// </summary>
		/// <returns>A lazily itereated, read-only collection of <code>KeyValuePair</code> objects with string keys and <code>PropertyReference</code> values.</returns>
		internal IEnumerable<KeyValuePair<string, PropertyReference>> GetColumnProperties() {
			foreach (var item in columnProperties) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets data table property references, indexed by preprocessor reference.
		/// </summary>
		/// <returns>A lazily itereated, read-only collection of <code>KeyValuePair</code> objects with string keys and <code>PropertyReference</code> values.</returns>
		internal IEnumerable<KeyValuePair<string, PropertyReference>> GetDataTableProperties() {
			foreach (var item in dataTableProperties) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets document property references, indexed by (pre-processor reference+namespace).
		/// </summary>
		/// <returns>A lazily itereated, read-only collection of <code>KeyValuePair</code> objects with string keys and <code>PropertyReference</code> values.</returns>
		internal IEnumerable<KeyValuePair<string, PropertyReference>> GetDocumentProperties() {
			foreach (var item in documentProperties) {
				yield return item;
			}
		}
		/// <summary>
		/// Gets document property references, indexed by (pre-processor reference+namespace).
		/// </summary>
		/// <returns>A lazily itereated, read-only collection of <code>KeyValuePair</code> objects with string keys and <code>PropertyReference</code> values.</returns>
		internal IEnumerable<KeyValuePair<string, ImplicitDocumentPropertyReference>> GetImplicitDocumentProperties() {
			foreach (var item in implicitDocumentProperties) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets column search table references, indexed by table name.
		/// </summary>
		/// <returns>A lazily itereated, read-only collection of <code>KeyValuePair</code> objects with string keys and <code>ColumnSearchTableReference</code> values.</returns>
		internal IEnumerable<KeyValuePair<string, ColumnSearchTableReference>> GetColumnSearchTables() {
			foreach (var item in columnSearchTables) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets data column and hierarchy references.
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>DataColumnReference</c> objects.</returns>
		internal IEnumerable<DataColumnReference> GetReferences() {
			foreach (var item in columns.Values) {
				yield return item;
			}
			foreach (var item in hierarchies.Values) {
				yield return item;
			}
		}

		/// <summary>
		/// Gets all references to properties (column property, all-table property and document property references).
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>PropertyReference</c> objects.</returns>
		internal IEnumerable<PropertyReference> GetAllPropertyReferences() {
			foreach (var reference in documentProperties.Values) {
				yield return reference;
			}
			foreach (var reference in dataTableProperties.Values) {
				yield return reference;
			}
			foreach (var reference in columnProperties.Values) {
				yield return reference;
			}
		}

		/// <summary>
		/// Gets a reference to a property.
		/// </summary>
		/// <param name="fullPropertyName">Fully qualified name for the property name to get.</param>
		/// <returns>Reference or null if no reference exists with given property.</returns>
		internal PropertyReference GetPropertyReference(string fullPropertyName) {
			PropertyReference reference;
			// Searched in this order: document, column, then table properties. A key found in more
			// than one map returns the first match. BrokenGuid may match an entry in any of them.
			if (documentProperties.TryGetValue(fullPropertyName, out reference))
				return reference;
			if (columnProperties.TryGetValue(fullPropertyName, out reference))
				return reference;
			if (dataTableProperties.TryGetValue(fullPropertyName, out reference))
				return reference;
			return null;
		}

		/// <summary>
		/// Gets references to all table properties used
		/// </summary>
		internal IEnumerable<PropertyReference> GetTablePropertyReferences() {
			foreach (var reference in dataTableProperties.Values) {
				yield return reference;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<DataFunctionExpressionNodeReference> GetExpressionFunctionReferences() {
			// Returns the live value collection, not a snapshot. Later changes to the mapper show
			// through it.
			return functionReferences.Values;
		}

		/// <summary>
		/// Gets document property references, where the fully qualified property name is the key.
		/// </summary>
		/// <returns>A lazily iterated, read-only collection of <c>PropertyReference</c> objects.</returns>
		internal IEnumerable<PropertyReference> GetDocumentPropertyReferences() {
			foreach (var reference in documentProperties.Values) {
				yield return reference;
			}
		}

		/// <summary>
		/// Clears the name mapper completely.
		/// </summary>
		internal void Clear() {
			// Every map is emptied in one transaction, so listeners see a single change.
			Transactions.ExecuteTransaction(delegate {
			  columns.Clear();
			  hierarchies.Clear();
			  columnProperties.Clear();
			  dataTableProperties.Clear();
			  documentProperties.Clear();
			  implicitDocumentProperties.Clear();
			  tables.Clear();
			  columnSearchTables.Clear();
			  functionReferences.Clear();
		  });
		}
		#endregion

		#region ISerializable Members

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, columns);
			SerializeProperty(info, context, hierarchies);
			SerializeProperty(info, context, columnProperties);
			SerializeProperty(info, context, dataTableProperties);
			SerializeProperty(info, context, documentProperties);
			SerializeProperty(info, context, implicitDocumentProperties);
			SerializeProperty(info, context, tables);
			SerializeProperty(info, context, columnSearchTables);
			SerializeProperty(info, context, functionReferences);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Uses dataTable's context when one is given, and otherwise this node's context. The
		/// mapper itself may not yet be attached to a document when it is built.
		/// </summary>
		private void AddProperties(
			Dictionary<string, HashSet<QualifiedName>> columnPropertyToColumnsMapping,
			Dictionary<string, HashSet<string>> dataTablePropertyToTablesMapping,
			IEnumerable<string> documentProperties,
			DataTable dataTable) {

			DocumentNode root = dataTable ?? (DocumentNode)this;
			var dataManager = root.Context.GetService<DataManager>();

			var propertyNameAndContainer =
				new List<Pair<string, DataPropertyContainer>>();

			var defaultTable = dataTable;

			foreach (var kvp in columnPropertyToColumnsMapping) {
				var propertyName = kvp.Key;
				var qualifiedNames = kvp.Value;

				foreach (var qualifiedName in qualifiedNames) {
					DataTable qualifiedDataTable;
					if (qualifiedName.HasTableName)
						dataManager.Tables.TryGetValue(qualifiedName.TableName, out qualifiedDataTable);
					else {
						// A column property with no table name needs a default table. Without one
						// the reference cannot be resolved, so it is recorded as broken and the
						// rest of the names are still processed.
						if (defaultTable == null) {
							columnProperties[BrokenGuid] = new PropertyReference(null);
							continue;
						}
						qualifiedDataTable = defaultTable;
					}

					// Reached only when a named table was not found, because TryGetValue leaves it
					// null.
					if (qualifiedDataTable == null) {
						columnProperties[BrokenGuid] = new PropertyReference(null);
						continue;
					}

					DataColumn column;
					if (qualifiedDataTable.Columns.TryGetValue(qualifiedName.Name, out column))
						propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(propertyName, column.DataPropertyContainer));
					else
						columnProperties[BrokenGuid] = new PropertyReference(null);
				}
			}

			foreach (var kvp in dataTablePropertyToTablesMapping) {
				var propertyName = kvp.Key;
				var tableNames = kvp.Value;

				foreach (var tableName in tableNames) {
					DataTable qualifiedDataTable;
					if (dataManager.Tables.TryGetValue(tableName, out qualifiedDataTable))
						propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(propertyName, qualifiedDataTable.DataPropertyContainer));
					else
						dataTableProperties[BrokenGuid] = new PropertyReference(null);
				}
			}

			var documentPropertyContainer = dataManager.Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;

			IDataPropertyRegistry dataPropertyRegistry = null;
			List<ImplicitlyDefinedDataProperty> implicitProperties = null;
			// The registry is looked up lazily, only when there are document properties to handle.
			// Names the registry does not know are dropped without a broken entry. Implicitly
			// defined properties go to their own map instead of the container list.
			foreach (var propertyName in documentProperties) {
				if (dataPropertyRegistry == null) {
					dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();
				}
				IDataProperty prop;
				if (dataPropertyRegistry.TryGetProperty(DataPropertyClass.Analysis, propertyName, out prop)) {
					var imp = prop as ImplicitlyDefinedDataProperty;
					if (imp != null) {
						if (implicitProperties == null) {
							implicitProperties = new List<ImplicitlyDefinedDataProperty>();
						}
						implicitProperties.Add(imp);
					}
					else {
						propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(propertyName, documentPropertyContainer));
					}
				}
			}
			AddProperties(propertyNameAndContainer, implicitProperties);

		}

		private void AddProperties(IEnumerable<Pair<string, DataPropertyContainer>> propertyNameAndContainer, IEnumerable<ImplicitlyDefinedDataProperty> implicitProperties = null) {
			InternalTransaction(delegate {
				foreach (var pair in propertyNameAndContainer) {
					var propertyName = pair.First;
					var propertyContainer = pair.Second;

					ManagedDataProperty property = null;
					// A property that does not exist in its container gives a null
					// ManagedDataProperty. This null is stored below under BrokenGuid.
					if (propertyContainer.PropertyExists(propertyName))
						property = propertyContainer.GetManagedDataProperty(propertyName);

					var reference = new PropertyReference(property);

					// Maps fully-qualified property names to PropertyReferences
					IDictionary<string, PropertyReference> propertyDic;

					DataColumn dataColumn = null;
					DataTable dataColumnsTable = null;

					switch (propertyContainer.DataPropertyClass) {
						case DataPropertyClass.Analysis:
							propertyDic = documentProperties;
							break;

						case DataPropertyClass.Column:
							propertyDic = columnProperties;
							if (property != null) {
								dataColumn = reference.ManagedDataProperty.GetOwningDataColumn();
								if (dataColumn != null)
									dataColumnsTable = dataColumn.Context.GetAncestor<DataTable>();
							}
							break;

						case DataPropertyClass.Table:
							propertyDic = dataTableProperties;
							if (property != null)
								dataColumnsTable = reference.ManagedDataProperty.GetOwningDataTable();
							break;

						default:
							throw ExceptionHelper.InvalidOperation("{0} is an unknown property class",
																 propertyContainer.DataPropertyClass);
					}

					if (property == null)
						propertyDic[BrokenGuid] = reference;
					else {
						var referenceKey = reference.GetPreprocessorReference();
						// The first reference under a preprocessor key wins and later duplicates
						// are ignored. The same holds for the column, hierarchy and table entries
						// added just below.
						if (!propertyDic.ContainsKey(referenceKey))
							propertyDic.Add(referenceKey, reference);

						// Resolving a column or table property also records its owning column or
						// hierarchy and its table. This lets the mapper follow that column or
						// table as well.
						if (dataColumn != null) {
							var columnName = dataColumn.Name;
							if (dataColumn.IsHierarchyColumn) {
								if (!hierarchies.ContainsKey(columnName))
									hierarchies[columnName] = new DataColumnReference(dataColumn);
							}
							else {
								if (!columns.ContainsKey(columnName)) {
									columns.Add(columnName, new DataColumnReference(dataColumn));
								}
							}
						}

						if (dataColumnsTable != null) {
							var tableName = dataColumnsTable.Name;
							if (!tables.ContainsKey(tableName))
								tables.Add(tableName, DataTableReference.Create(dataColumnsTable));
						}
					}
				}

				if (implicitProperties != null) {
					foreach (var imp in implicitProperties) {
						var reference = ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(imp.Name);
						if (!implicitDocumentProperties.ContainsKey(reference))
							implicitDocumentProperties.Add(reference, new ImplicitDocumentPropertyReference(imp));
					}
				}
			});
		}

		private void AddColumnSearchTables(UsedPreprocessorVariables usedPreprocessorVariables) {
			if (usedPreprocessorVariables != null && usedPreprocessorVariables.ColumnSearchTables.Count > 0) {
				var dataManager = Context.GetService<DataManager>();
				foreach (var kvp in usedPreprocessorVariables.ColumnSearchTables) {
					// key is table name, value is whether table is ignoring sectioning/markings
					var tableName = kvp.Key;

					DataTable table;
					// Column search tables are keyed by the table's own Name, not by the lookup
					// key. A table reached under several keys therefore maps to one entry. A name
					// that cannot be found becomes a broken entry.
					if (dataManager.Tables.TryGetValue(tableName, out table)) {
						// Use table name to index our dictionary instead of preprocessor reference, because
						// the preprocessor references involve markings and filtering and we need the actual
						// table reference in FilterNameMapper, to move along when sectioning gets applied.
						// In FilterNameMapper, we later get back a reference to the actual columns through
						// sectioning, by using the raw table reference.
						var actualTableName = table.Name;
						if (!columnSearchTables.ContainsKey(actualTableName)) {
							columnSearchTables.Add(actualTableName, ColumnSearchTableReference.Create(table));
						}
					}
					else {
						columnSearchTables[BrokenGuid] = ColumnSearchTableReference.Create(null);
					}
				}
			}
		}

		private IDictionary<string, DataColumnReference> GetDictionary(TypeCheckCategory category) {
			switch (category) {
				case TypeCheckCategory.Column:
					return columns;
				case TypeCheckCategory.Hierarchy:
					return hierarchies;
				default:
					throw new InvalidOperationException("Invalid type check category.");
			}
		}

		#endregion

		#region Triggers
		private static readonly StatelessDependencyDeclarer ItemsTrigger = ItemsTrigger_;
		private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;

		private static readonly Predicate<QualifiedName> AllHierarchiesSelector = a => true;
		private static readonly Predicate<QualifiedName> AllColumnsSelector = a => true;

		private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node => {
			var nameMapper = (NameMapper)node;
			// The checks run in order and stop at the first unresolved entry. Column and hierarchy
			// references are tested through Reference == null, while every other kind uses
			// HasReference. Tables are not checked here, so a table reference that no longer
			// resolves does not by itself make the mapper broken.
			if (nameMapper.columns.Values.Any(item => item.Reference == null))
				return true;
			if (nameMapper.hierarchies.Values.Any(item => item.Reference == null))
				return true;
			if (nameMapper.documentProperties.Values.Any(item => !item.HasReference))
				return true;
			if (nameMapper.implicitDocumentProperties.Values.Any(item => !item.HasReference))
				return true;
			if (nameMapper.columnProperties.Values.Any(item => !item.HasReference))
				return true;
			if (nameMapper.dataTableProperties.Values.Any(item => !item.HasReference))
				return true;
			if (nameMapper.functionReferences.Values.Any(item => !item.HasReference))
				return true;
			return nameMapper.columnSearchTables.Values.Any(item => !item.HasReference);
		};

		private static Trigger ItemsTrigger_(DocumentNode node) {
			// Items fires for these property maps only. Changes to implicit document properties or
			// column search tables do not raise Items, although IsBrokenCompute still reads both.
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Hierarchies, PrivatePropertyNames.DocumentProperties, PrivatePropertyNames.ColumnProperties, PrivatePropertyNames.TableProperties, PrivatePropertyNames.Columns, PrivatePropertyNames.FunctionReferences, PrivatePropertyNames.Tables);
		}
		private static Trigger IsBrokenTrigger_(DocumentNode node) {
			var itemsTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
			// IsBroken is recomputed when Items fires, and also when any MapperReference below
			// this node is attached, detached or has its Reference changed. The second case
			// catches a referenced column or property disappearing without the maps themselves
			// changing.
			var referencesTrigger = Trigger.CreateSubTreeTrigger(node, typeof(MapperReference), DocumentNode.PropertyNames.IsAttached, MapperReference.PropertyNames.Reference);
			return Trigger.CreateCompositeTrigger(itemsTrigger, referencesTrigger);
		}

		private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken) {
			// AfterTransaction means Items fires once after the surrounding transaction, not once
			// for each dictionary edit made inside it.
			CreateEventRelay(PropertyNames.Items, ItemsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
		}
		#endregion

		#region Embedded classes
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			protected PropertyNames() { }
			public static readonly PropertyName Items = CreatePropertyName("Items");
			public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }
			public static readonly PropertyName Columns = CreatePropertyName("Columns");
			public static readonly PropertyName Tables = CreatePropertyName("Tables");
			public static readonly PropertyName Hierarchies = CreatePropertyName("Hierarchies");
			/// <summary>
			/// The saved names end in "2" because the plain names are still read from files older
			/// than 6.0, where they held a different value type. Renaming either set would stop old
			/// or new files from loading.
			/// </summary>
			public static readonly PropertyName ColumnProperties = CreatePropertyName("ColumnProperties2");
			public static readonly PropertyName TableProperties = CreatePropertyName("TableProperties2");
			public static readonly PropertyName DocumentProperties = CreatePropertyName("DocumentProperties2");
			public static readonly PropertyName ImplicitDocumentProperties = CreatePropertyName("ImplicitDocumentProperties");
			public static readonly PropertyName Pre60ColumnProperties = CreatePropertyName("ColumnProperties");
			public static readonly PropertyName Pre60TableProperties = CreatePropertyName("TableProperties");
			public static readonly PropertyName Pre60DocumentProperties = CreatePropertyName("DocumentProperties");
			public static readonly PropertyName ColumnSearchTables = CreatePropertyName("ColumnSearchTables");
			public static readonly PropertyName FunctionReferences = CreatePropertyName("FunctionReferences");
		}

		#endregion

		#region MarkingChangesPrivateImplementation

		private delegate T ReferenceCloner<T>(T reference);

		/// <summary>
		/// Copies into a new dictionary, so the result does not change when the mapper is edited
		/// later. Keys keep their mapping, and func runs once for each value.
		/// </summary>
		private static ImmutableDictionary<TKey, T1> ApplyToDictionaryValues<TKey, T0, T1>(UndoableDictionary<TKey, T0> dict, Func<T0, T1> func) {
			var newDictionary = new Dictionary<TKey, T1>();
			foreach (var pair in dict) {
				var key = pair.Key;
				var val = pair.Value;
				newDictionary.Add(key, func(val));
			}
			return new ImmutableDictionary<TKey, T1>(newDictionary);
		}

		#endregion

		public SignableNameMapper CreateSignable() {
			// Only tables, columns and hierarchies are carried over. Property, search table and
			// function references are left out of the signable copy.
			var newColumns = ApplyToDictionaryValues(columns, reference => reference.CreateSignable());
			var newHierarchies = ApplyToDictionaryValues(hierarchies, reference => reference.CreateSignable());

			return new SignableNameMapper(ApplyToDictionaryValues(tables, reference => reference.CreateSignable()), newColumns, newHierarchies);
		}
	}
}
