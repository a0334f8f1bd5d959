/*
 * Keeps a lookup from the names used in parsed expressions to live document objects:
 * table-qualified columns and hierarchies, tables, column, table and document properties, implicit
 * document properties, column search tables and expression functions, each in its own undoable
 * dictionary. Add scans one ParsedExpression against a set of source tables and fills the
 * dictionaries inside one transaction, and InitializeFromNameMapper clears everything and copies
 * the entries of an unqualified NameMapper under one table's name. The TryGet methods and
 * enumerators read the stored references back. The IsBroken runtime property turns true when any
 * checked entry has lost its target, and it is recomputed when a dictionary changes or when a
 * reference below this node changes. The mapper serializes all nine dictionaries and creates an
 * empty function dictionary when it reads data persisted before version 14.0.
 */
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
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions
{
  /// <summary>
  /// An implementation of a lookup table between qualified names and IDataColumns.
  /// </summary>
  [PersistenceVersion(14, 0)]
  [ExcludeSubtreeFromState]
  [Serializable]
  internal sealed class QualifiedNameMapper : DocumentNode, IEnumerable<MapperReference>
  {
    /// <summary>
    /// Public property names: Items is the relayed change event for the dictionaries and IsBroken
    /// is the computed runtime property.
    /// </summary>
    public abstract class PropertyNames : DocumentNode.PropertyNames
    {
      #region Constructors
      // Not to be instantiated
      protected PropertyNames() : base() { }
      #endregion

      /// <summary>
      /// No dictionary is stored under Items; it is the name under which ItemsTrigger relays
      /// changes of all nine private dictionary properties (see InitRuntimeProperties), so
      /// listeners can watch one name.
      /// </summary>
      public static readonly PropertyName Items = CreatePropertyName("Items");
      /// <summary>
      /// Name of the runtime property created in InitRuntimeProperties and computed by
      /// IsBrokenCompute.
      /// </summary>
      public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");
    }

    // Marked as private so that they will not be shared with subclasses.
    private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
    {
      #region Constructors
      // Not to be instantiated
      protected PrivatePropertyNames() : base() { }
      #endregion

      /// <summary>
      /// These names identify the dictionary properties for CreateProperty, DeserializeProperty and
      /// ItemsTrigger_, so each constructor and the trigger must use the same name for the same
      /// dictionary.
      /// </summary>
      public static readonly PropertyName Columns = CreatePropertyName("Columns");
      public static readonly PropertyName Hierarchies = CreatePropertyName("Hierarchies");
      public static readonly PropertyName Tables = CreatePropertyName("Tables");
      public static readonly PropertyName ColumnProperties = CreatePropertyName("ColumnProperties2");
      public static readonly PropertyName TableProperties = CreatePropertyName("TableProperties2");
      public static readonly PropertyName DocumentProperties = CreatePropertyName("DocumentProperties2");
      public static readonly PropertyName ImplicitDocumentProperties = CreatePropertyName("ImplicitDocumentProperties");
      public static readonly PropertyName ColumnSearchTables = CreatePropertyName("ColumnSearchTables");
      public static readonly PropertyName FunctionReferences = CreatePropertyName("FunctionReferences");
    }
    #region Member fields

    /// <summary>
    /// Keyed by table-qualified column name. An entry whose Reference is null records a column that
    /// Add looked up in a known table and did not find, and such an entry makes IsBroken true.
    /// </summary>
    private readonly UndoableDictionary<QualifiedName, DataColumnReference> columns;
    /// <summary>
    /// Same layout as columns but holds only hierarchy columns; a null Reference marks a hierarchy
    /// name that was not found in its table.
    /// </summary>
    private readonly UndoableDictionary<QualifiedName, DataColumnReference> hierarchies;
    /// <summary>
    /// Keyed by the preprocessor reference string of each column property (see the second
    /// AddProperties overload), not by the plain property name.
    /// </summary>
    private readonly UndoableDictionary<string, PropertyReference> columnProperties;
    /// <summary>
    /// Table properties, keyed the same way as columnProperties.
    /// </summary>
    private readonly UndoableDictionary<string, PropertyReference> dataTableProperties;
    /// <summary>
    /// Analysis (document) properties, keyed the same way as columnProperties.
    /// </summary>
    private readonly UndoableDictionary<string, PropertyReference> documentProperties;
    /// <summary>
    /// Keyed by the method name as it appears in the expression; Add replaces the entry each time
    /// that name is resolved again.
    /// </summary>
    private readonly UndoableDictionary<string, DataFunctionExpressionNodeReference> functionReferences;
    /// <summary>
    /// Keyed by the preprocessor variable name built from the implicit property's name.
    /// </summary>
    private readonly UndoableDictionary<string, ImplicitDocumentPropertyReference> implicitDocumentProperties;
    /// <summary>
    /// Keyed by table name; filled whenever a column, hierarchy or property resolves to a table,
    /// and also by InitializeFromNameMapper.
    /// </summary>
    private readonly UndoableDictionary<string, DataTableReference> tables;
    /// <summary>
    /// Keyed by table name, although the expression supplies table ids; AddColumnSearchTables
    /// converts each id to its table.
    /// </summary>
    private readonly UndoableDictionary<string, ColumnSearchTableReference> columnSearchTables;

    /// <summary>
    /// Event trigger.
    /// </summary>
    private static readonly StatelessDependencyDeclarer ItemsTrigger = new StatelessDependencyDeclarer(ItemsTrigger_);

    /// <summary>
    /// Fires when any of the nine dictionary properties changes; InitRuntimeProperties relays it as
    /// the Items event.
    /// </summary>
    private static Trigger ItemsTrigger_(DocumentNode node)
    {
      return Trigger.CreatePropertyTrigger(node,
                                           PrivatePropertyNames.Hierarchies,
                                           PrivatePropertyNames.DocumentProperties,
                                           PrivatePropertyNames.ColumnProperties,
                                           PrivatePropertyNames.TableProperties,
                                           PrivatePropertyNames.Columns,
                                           PrivatePropertyNames.Tables,
                                           PrivatePropertyNames.ColumnSearchTables,
                                           PrivatePropertyNames.FunctionReferences,
                                           PrivatePropertyNames.ImplicitDocumentProperties);
    }

    #region Runtime property

    /// <summary>
    /// Indicates whether the name mapper references data that is no longer available.
    /// </summary>
    [NonSerialized]
    private readonly RuntimeProperty<bool> isBroken;

    // Function and dependency trigger for isBroken.
    private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = new StatelessPropertyComputer<bool>(
      node =>
      {
        // The cast holds because this computer is registered only on this class, in
        // InitRuntimeProperties.
        QualifiedNameMapper me = (QualifiedNameMapper)node;

        // Column and hierarchy entries count as broken when their Reference is null; the other
        // kinds are tested through HasReference. The first dictionary with a dangling entry ends
        // the scan.
        if (me.columns.Values.Any(item => null == item.Reference))
        {
          return true;
        }
        if (me.hierarchies.Values.Any(item => null == item.Reference))
        {
          return true;
        }
        if (me.documentProperties.Values.Any(item => !item.HasReference))
        {
          return true;
        }
        if (me.implicitDocumentProperties.Values.Any(item => !item.HasReference))
        {
          return true;
        }
        if (me.columnProperties.Values.Any(item => !item.HasReference))
        {
          return true;
        }
        if (me.dataTableProperties.Values.Any(item => !item.HasReference))
        {
          return true;
        }
        if (me.functionReferences.Values.Any(item => !item.HasReference))
        {
          return true;
        }
        // The result is false only when every entry of the eight dictionaries tested here has a
        // target, so an empty mapper is not broken.
        return me.columnSearchTables.Values.Any(item => !item.HasReference);
      });

    // Dependency trigger for isBroken.
    private static readonly StatelessDependencyDeclarer IsBrokenTrigger = new StatelessDependencyDeclarer(IsBrokenTrigger_);

    /// <summary>
    /// Recomputes IsBroken when Items fires, which covers adding, removing or replacing entries,
    /// and when any MapperReference below this node changes its IsAttached or Reference value, for
    /// example when a referenced column is deleted.
    /// </summary>
    private static Trigger IsBrokenTrigger_(DocumentNode node)
    {
      // Items is relayed from ItemsTrigger, so this part reacts to changes of the dictionaries
      // themselves.
      Trigger childrenTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
      Trigger subTreeTrigger = Trigger.CreateSubTreeTrigger(node, typeof(MapperReference), DocumentNode.PropertyNames.IsAttached, MapperReference.PropertyNames.Reference);
      return Trigger.CreateCompositeTrigger(childrenTrigger, subTreeTrigger);
    }

    /// <summary>
    /// Both constructors call this last, after every dictionary field is assigned, because the
    /// relay and the computer read those properties; the out parameter is how the readonly field
    /// gets set.
    /// </summary>
    private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
    {
      CreateEventRelay(PropertyNames.Items, ItemsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
      CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
    }

    #endregion
    #endregion
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public QualifiedNameMapper() : base()
    {
      // Each call creates an empty undoable dictionary registered as a document property under its
      // private name, the same name the deserialization constructor reads.
      CreateProperty(PrivatePropertyNames.Columns, out columns);
      CreateProperty(PrivatePropertyNames.Hierarchies, out hierarchies);
      CreateProperty(PrivatePropertyNames.DocumentProperties, out documentProperties);
      CreateProperty(PrivatePropertyNames.ImplicitDocumentProperties, out implicitDocumentProperties);
      CreateProperty(PrivatePropertyNames.Tables, out tables);
      CreateProperty(PrivatePropertyNames.TableProperties, out dataTableProperties);
      CreateProperty(PrivatePropertyNames.ColumnProperties, out columnProperties);
      CreateProperty(PrivatePropertyNames.ColumnSearchTables, out columnSearchTables);
      CreateProperty(PrivatePropertyNames.FunctionReferences, out functionReferences);
      //Set up the runtime properties
      InitRuntimeProperties(out isBroken);
    }

    // Deserialization constructor.
    private QualifiedNameMapper(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Restores the dictionaries from the stream by the same names the default constructor
      // registers.
      DeserializeProperty(info, context, PrivatePropertyNames.Columns, out columns);
      DeserializeProperty(info, context, PrivatePropertyNames.Hierarchies, out hierarchies);
      DeserializeProperty(info, context, PrivatePropertyNames.TableProperties,
                          out dataTableProperties);
      DeserializeProperty(info, context, PrivatePropertyNames.ColumnProperties, out columnProperties);
      DeserializeProperty(info, context, PrivatePropertyNames.DocumentProperties, out documentProperties);
      DeserializeProperty(info, context, PrivatePropertyNames.Tables, out tables);

      // Read before the optional properties so that the FunctionReferences branch below can decide
      // by stored version.
      PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(QualifiedNameMapper));

      DeserializeProperty(info, context, PrivatePropertyNames.ImplicitDocumentProperties, out implicitDocumentProperties);

      DeserializeProperty(info, context, PrivatePropertyNames.ColumnSearchTables, out columnSearchTables);
      // Data persisted before version 14.0 holds no function references, so an empty dictionary is
      // created instead of reading a missing entry; newer data is read normally.
      if (persistedVersion.IsLessThan(14,0))
      {
        CreateProperty(PrivatePropertyNames.FunctionReferences, out functionReferences);
      }
      else
      {
        DeserializeProperty(info, context, PrivatePropertyNames.FunctionReferences,out functionReferences);
      }            

      //Set up the runtime properties
      InitRuntimeProperties(out isBroken);
    }
    #endregion


    #region Public Properties

    /// <summary>
    /// Adds references to the names used in the given parsed expression to this name mapper.
    /// </summary>
    /// <param name="expression">The expression to scan for names.</param>
    /// <param name="sourceTables">The tables to be used for object lookup.</param>
    /// <param name="tableToPickTablePropertiesFrom">The table from which table properties should be picked from.</param>
    public void Add(ParsedExpression expression, IEnumerable<DataTable> sourceTables, string tableToPickTablePropertiesFrom)
    {
      // Lets tables be found by name during the scan; when two source tables share a name, the
      // later one wins.
      Dictionary<string, DataTable> tableNameToTable = new Dictionary<string, DataTable>();
      foreach (DataTable table in sourceTables)
      {
        tableNameToTable[table.Name] = table;
      }

      // All dictionary changes below, including those made by AddColumnSearchTables and
      // AddProperties, run in this one transaction.
      InternalTransaction(() =>
                            {
                              // Column search tables come from the preprocessor variables, not
                              // from column names, so they are handled before the name loops.
                              AddColumnSearchTables(expression.UsedPreprocessorVariables);

                              foreach (QualifiedName columnName in expression.ColumnNamesQualified)
                              {
                                // Contains is true only for an entry with a live reference, so a
                                // name recorded earlier as missing is looked up again on every
                                // Add.
                                if (Contains(TypeCheckCategory.Column, columnName))
                                {
                                  continue;
                                }

                                // Unqualified names are rejected, but only when the name is not
                                // already mapped to a live column.
                                if (!columnName.HasTableName)
                                {
                                  throw ExceptionHelper.InvalidOperation(
                                    "A parsed expression should be fully qualified to work with the qualified namemapper");
                                }

                                DataTable table;
                                // A table missing from sourceTables is skipped with no entry at
                                // all, so its columns do not count toward IsBroken.
                                if (!tableNameToTable.TryGetValue(columnName.TableName, out table))
                                {
                                  continue;
                                }

                                DataColumn column;
                                // A column missing from a known table is recorded with a null
                                // reference, which makes IsBroken true; the ContainsKey test adds
                                // that entry at most once.
                                if (!table.Columns.TryGetValue(columnName.Name, out column))
                                {
                                  if (!columns.ContainsKey(columnName))
                                  {
                                    columns.Add(columnName, new DataColumnReference(null));
                                  }
                                }
                                else
                                {
                                  // A found column that is a hierarchy column gets no entry here;
                                  // it is mapped only through the hierarchy loop below.
                                  if (!column.IsHierarchyColumn)
                                  {
                                    // The indexer is used instead of Add. A key that is
                                    // present here can only hold a null reference, because live
                                    // entries were skipped above, so re-finding a column that had
                                    // been missing replaces that entry.
                                    columns[columnName] = new DataColumnReference(column);
                                    // The owning table is recorded the first time one of its
                                    // columns resolves, so TryGetTableReference can find it later.
                                    if (!tables.ContainsKey(columnName.TableName))
                                    {
                                      tables.Add(columnName.TableName, DataTableReference.Create(table));
                                    }
                                  }
                                }
                              }


                              // Function references are resolved only when a DataManager service
                              // is present; method names with no matching expression function are
                              // skipped without an entry.
                              DataManager dataManager = Context.GetService<DataManager>();
                              if (dataManager != null)
                              {
                                foreach (string methodName in expression.MethodNames)
                                {
                                  DataFunctionExpressionFunctionNode exprNode;
                                  bool hasFunction = dataManager.ExpressionFunctions.TryGetExpressionFunctionNode(methodName, out exprNode);
                                  if (hasFunction)
                                  {
                                    // The indexer replaces any earlier reference for the same
                                    // method name with the node found now.
                                    functionReferences[methodName] = new DataFunctionExpressionNodeReference(exprNode);
                                  }
                                }
                              }

                              // Mirrors the column loop for hierarchy names: skip live entries,
                              // reject unqualified names, skip unknown tables and record missing
                              // hierarchies with a null reference.
                              foreach (QualifiedName hierarchyName in expression.DataTableHierarchyNames)
                              {
                                if (Contains(TypeCheckCategory.Hierarchy, hierarchyName))
                                {
                                  continue;
                                }

                                if (!hierarchyName.HasTableName)
                                {
                                  throw ExceptionHelper.InvalidOperation(
                                    "A parsed expression should be fully qualified to work with the qualified namemapper");
                                }

                                DataTable table;
                                if (!tableNameToTable.TryGetValue(hierarchyName.TableName, out table))
                                {
                                  continue;
                                }

                                DataColumn column;
                                if (!table.Columns.TryGetValue(hierarchyName.Name, out column))
                                {
                                  if (!hierarchies.ContainsKey(hierarchyName))
                                  {
                                    hierarchies.Add(hierarchyName, new DataColumnReference(null));
                                  }
                                }
                                else
                                {
                                  // A found column that is not a hierarchy column is ignored here,
                                  // so a hierarchy name that points to an ordinary column gets no
                                  // entry.
                                  if (column.IsHierarchyColumn)
                                  {
                                    hierarchies[hierarchyName] = new DataColumnReference(column);
                                    if (!tables.ContainsKey(hierarchyName.TableName))
                                    {
                                      tables.Add(hierarchyName.TableName, DataTableReference.Create(table));
                                    }
                                  }
                                }
                              }

                              GlobalMethodRegistry methodRegistry =
                                Context.GetService<GlobalMethodRegistry>();
                              // Maps each column property name to the qualified columns it is used
                              // on, including uses that come through preprocessor variables.
                              Dictionary<string, HashSet<QualifiedName>> columnPropertyToColumnsMapping =
                                expression.GetColumnPropertyToColumnsMappingIncludingPreProcessor(methodRegistry);
                              // Maps each table property name to table names;
                              // tableToPickTablePropertiesFrom is passed to the expression to
                              // decide which table a property refers to.
                              Dictionary<string, HashSet<string>> dataTablePropertyToTablesMapping =
                                expression.GetDataTablePropertyToTablesMapping(tableToPickTablePropertiesFrom, methodRegistry);

                              Set<string> documentProperties = expression.DocumentProperties;
                              // Runs inside the outer transaction, so the property entries are
                              // part of the same change as the columns and hierarchies above.
                              AddProperties(columnPropertyToColumnsMapping, dataTablePropertyToTablesMapping, documentProperties, tableNameToTable);
                            });
   }
    #endregion

    #region IEnumerable<MapperReference> Members

    /// <summary>
    /// Yields every stored reference in a fixed order: columns, hierarchies, document, implicit
    /// document, table and column properties, tables, column search tables, then functions. The
    /// sequence is produced lazily from the live dictionaries.
    /// </summary>
    IEnumerator<MapperReference> IEnumerable<MapperReference>.GetEnumerator()
    {
      foreach (DataColumnReference item in columns.Values)
      {
        yield return item;
      }
      foreach (DataColumnReference item in hierarchies.Values)
      {
        yield return item;
      }
      foreach (PropertyReference item in documentProperties.Values)
      {
        yield return item;
      }
      foreach (ImplicitDocumentPropertyReference item in implicitDocumentProperties.Values)
      {
        yield return item;
      }
      foreach (PropertyReference item in dataTableProperties.Values)
      {
        yield return item;
      }
      foreach (PropertyReference item in columnProperties.Values)
      {
        yield return item;
      }
      foreach (DataTableReference item in tables.Values)
      {
        yield return item;
      }
      foreach (ColumnSearchTableReference item in columnSearchTables.Values)
      {
        yield return item;
      }
      foreach (DataFunctionExpressionNodeReference item in functionReferences.Values)
      {
        yield return item;
      }
    }
    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Delegates to the generic enumerator, so both forms yield the same sequence.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return ((IEnumerable<MapperReference>)this).GetEnumerator();
    }
    #endregion

    #region Internal methods + properties

    /// <summary>
    /// Reads the runtime property, which is recomputed from IsBrokenTrigger as needed.
    /// </summary>
    public bool IsBroken
    {
      get { return isBroken.Value; }
    }

    /// <summary>
    /// Goes through the columns and tables of the supplied name mapper and stores a reference to each into the
    /// current name mapper.
    /// </summary>
    /// <param name="nameMapper">Name mapper from where to get the columns from.</param>
    /// <param name="table">The table whose name to use for the columns of <paramref name="nameMapper"/>.</param>
    public void InitializeFromNameMapper(NameMapper nameMapper, DataTable table)
    {
      // Clearing first leaves only the copied entries. Clear runs its own transaction and the
      // additions below are not wrapped in one here.
      Clear();
      foreach (KeyValuePair<string, DataColumnReference> keyValue in nameMapper.GetColumns())
      {
        string columnName = keyValue.Key;
        DataColumnReference dataColumnReference = keyValue.Value;
        // Names from the unqualified mapper are qualified with the given table's name; for example
        // column "Sales" and table "Orders" become QualifiedName("Sales", "Orders").
        QualifiedName qname = new QualifiedName(columnName, table.Name);
        // A new reference object is built around the same target rather than reusing the other
        // mapper's reference object; a null target stays null and still counts toward IsBroken.
        columns.Add(qname, new DataColumnReference(dataColumnReference.Reference));
      }
      foreach (KeyValuePair<string, DataColumnReference> keyValue in nameMapper.GetHierarchies())
      {
        string hierarchyName = keyValue.Key;
        DataColumnReference dataColumnReference = keyValue.Value;
        QualifiedName qname = new QualifiedName(hierarchyName, table.Name);
        hierarchies.Add(qname, new DataColumnReference(dataColumnReference.Reference));
      }
      foreach (KeyValuePair<string, DataTableReference> keyValue in nameMapper.GetTables())
      {
        // Tables keep the other mapper's keys, and new references are created from each table.
        tables.Add(keyValue.Key, DataTableReference.Create(keyValue.Value.Table));
      }

      // The target table is always recorded, even when the other mapper held no entry for it.
      if (!tables.ContainsKey(table.Name))
      {
        tables.Add(table.Name, DataTableReference.Create(table));
      }

      foreach (KeyValuePair<string, PropertyReference> keyValue in nameMapper.GetColumnProperties())
      {
        // Property keys are copied unchanged, so they stay in the preprocessor reference form the
        // other mapper used.
        columnProperties.Add(keyValue.Key, new PropertyReference(keyValue.Value.ManagedDataProperty));
      }
      foreach (KeyValuePair<string, PropertyReference> keyValue in nameMapper.GetDataTableProperties())
      {
        dataTableProperties.Add(keyValue.Key, new PropertyReference(keyValue.Value.ManagedDataProperty));
      }
      foreach (KeyValuePair<string, PropertyReference> keyValue in nameMapper.GetDocumentProperties())
      {
        documentProperties.Add(keyValue.Key, new PropertyReference(keyValue.Value.ManagedDataProperty));
      }
      foreach (KeyValuePair<string, ImplicitDocumentPropertyReference> keyValue in
        nameMapper.GetImplicitDocumentProperties())
      {
        // The implicit property reference is rebuilt from the existing reference.
        implicitDocumentProperties.Add(keyValue.Key, new ImplicitDocumentPropertyReference(keyValue.Value));
      }
      foreach (KeyValuePair<string, ColumnSearchTableReference> keyValue in nameMapper.GetColumnSearchTables())
      {
        // Search tables keep their keys, and new references are created from each table.
        columnSearchTables.Add(keyValue.Key, ColumnSearchTableReference.Create(keyValue.Value.Table));
      }
    }

    /// <summary>
    /// Returns false both when the name is unknown and when it is recorded with a null reference,
    /// so callers cannot tell a missing column from an unmapped one.
    /// </summary>
    public bool TryGetColumn(QualifiedName name, out DataColumn column)
    {
      column = GetColumn(TypeCheckCategory.Column, name);
      return null != column;
    }

    /// <summary>
    /// Same behavior as TryGetColumn but looks only in the hierarchies dictionary.
    /// </summary>
    public bool TryGetHierarchy(QualifiedName name, out DataColumn hierarchy)
    {
      hierarchy = GetColumn(TypeCheckCategory.Hierarchy, name);
      return null != hierarchy;
    }

    /// <summary>
    /// Returns false with a null table both for an unknown name and for an entry whose table
    /// reference is gone.
    /// </summary>
    public bool TryGetTableReference(string tableName, out DataTable dataTable)
    {
      DataTableReference dtRef;
      if (!tables.TryGetValue(tableName, out dtRef) || !dtRef.HasReference)
      {
        dataTable = null;
        return false;
      }

      dataTable = dtRef.Table;
      return true;
    }


    /// <summary>
    /// Gets a direct reference to the underlying values collection.
    /// </summary>
    /// <returns>the underlying values collection.</returns>
    internal IEnumerable<DataColumnReference> GetColumnReferences()
    {
      // Returns the live values collection, so callers see later changes and must not keep it
      // across edits they do not expect.
      return columns.Values;
    }

    /// <summary>
    /// Gets a direct reference to the underlying values collections for columns and hierarchies.
    /// </summary>
    /// <returns>the underlying values collections for columns and hierarchies.</returns>
    internal IEnumerable<DataColumnReference> GetColumnAndHierarchyReferences()
    {
      // Yields columns first, then hierarchies, lazily from the live dictionaries; entries with
      // null references are included.
      foreach (DataColumnReference col in columns.Values)
      {
        yield return col;
      }
      foreach (DataColumnReference h in hierarchies.Values)
      {
        yield return h;
      }
    }

    /// <summary>
    /// Yields the live name and reference pairs lazily, including references whose table is gone.
    /// </summary>
    internal IEnumerable<KeyValuePair<string, DataTableReference>> GetTables()
    {
      foreach (KeyValuePair<string, DataTableReference> table in tables)
      {
        yield return table;
      }
    }

    /// <summary>
    /// Removes all references from this instance.
    /// </summary>
    internal void Clear()
    {
      // All nine dictionaries are emptied in one transaction, so Items and IsBroken see a single
      // change.
      Transactions.ExecuteTransaction(() =>
                                        {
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

    #region Private methods

    /// <summary>
    /// Turns the name mappings from an expression into property name and container pairs. Document
    /// properties are resolved through the property registry, with implicit ones set aside, and the
    /// second overload stores them.
    /// </summary>
    private void AddProperties(Dictionary<string, HashSet<QualifiedName>> columnPropertyToColumnsMapping,
                               Dictionary<string, HashSet<string>> dataTablePropertyToTablesMapping,
                               IEnumerable<string> documentProperties,
                               Dictionary<string, DataTable> tableNameToTable)
    {
      var propertyNameAndContainer = new List<Pair<string, DataPropertyContainer>>();

      foreach (KeyValuePair<string, HashSet<QualifiedName>> pair in columnPropertyToColumnsMapping)
      {
        foreach (var columnName in pair.Value)
        {
          // Column property uses must be table-qualified, just as plain column names must be in
          // Add.
          if (!columnName.HasTableName)
          {
            throw ExceptionHelper.InvalidOperation(
              "A parsed expression should be fully qualified to work with the qualified namemapper");
          }

          DataTable table;
          DataColumn column;
          // A pair is added only when both the table and the column are found; otherwise the use
          // is dropped with no dangling entry, so it does not count toward IsBroken.
          if (tableNameToTable.TryGetValue(columnName.TableName, out table) &&
              table.Columns.TryGetValue(columnName.Name, out column))
          {
            propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(pair.Key, column.DataPropertyContainer));
          }
        }
      }

      foreach (KeyValuePair<string, HashSet<string>> pair in dataTablePropertyToTablesMapping)
      {
        foreach (string tableName in pair.Value)
        {
          DataTable table;
          // Table properties on tables not in sourceTables are dropped the same way.
          if (tableNameToTable.TryGetValue(tableName, out table))
          {
            propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(pair.Key, table.DataPropertyContainer));
          }
        }
      }

      // Ordinary document properties are looked up later in this analysis-level container.
      DataPropertyContainer analysisPropertiesContainer = Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
      IDataPropertyRegistry registry = Context.GetService<IDataPropertyRegistry>();

      // Will contain all implicit analysis properties that were found in the expression.
      // Normal analysis properties are added to propertyNameAndContainer.
      // Will be null unless some implicit property is found.
      List<ImplicitlyDefinedDataProperty> implicitPropertiesFound=null;
      foreach (string documentProperty in documentProperties)
      {
        IDataProperty property;
        // Only names registered as analysis properties are kept; other names are dropped without
        // an entry.
        if (registry.TryGetProperty(DataPropertyClass.Analysis, documentProperty, out property))
        {
          // Implicitly defined properties have no managed property in the container, so they go to
          // a separate list and are stored by name instead.
          ImplicitlyDefinedDataProperty implProperty = property as ImplicitlyDefinedDataProperty;
          if (implProperty != null)
          {
            // Found implicit property, handle separately
            if (implicitPropertiesFound == null)
            {
              implicitPropertiesFound = new List<ImplicitlyDefinedDataProperty>();
            }
            implicitPropertiesFound.Add(implProperty);
            continue;
          }

          propertyNameAndContainer.Add(new Pair<string, DataPropertyContainer>(documentProperty, analysisPropertiesContainer));
        }
      }

      // The implicit list may be null when none was found; the second overload accepts that.
      AddProperties(propertyNameAndContainer,implicitPropertiesFound);
    }

    /// <summary>
    /// Stores one reference per property name and container pair, routed to a dictionary by the
    /// container's property class, then records the implicit document properties. It uses its own
    /// InternalTransaction call, which Add already wraps in its transaction.
    /// </summary>
    private void AddProperties(IEnumerable<Pair<string, DataPropertyContainer>> propertyNameAndContainer,
                               IEnumerable<ImplicitlyDefinedDataProperty> implicitProperties)
    {
      InternalTransaction(() =>
                      {
                        foreach (var nameContainerPair in propertyNameAndContainer)
                        {
                          string propertyName = nameContainerPair.First;
                          DataPropertyContainer owningContainer = nameContainerPair.Second;

                          ManagedDataProperty managedDataProperty = null;
                          // When the container has no such property, managedDataProperty stays
                          // null and the pair is dropped at the null check below, so no dangling
                          // property entry is created.
                          if (owningContainer.PropertyExists(propertyName))
                          {
                            managedDataProperty = owningContainer.GetManagedDataProperty(propertyName);
                          }

                          PropertyReference prop = new PropertyReference(managedDataProperty);
                          IDictionary<string, PropertyReference> propertyDictionaryToAdd;
                          DataColumn column = null;
                          DataTable table = null;
                          // The container's class picks the target dictionary: Analysis goes to
                          // documentProperties, Column to columnProperties and Table to
                          // dataTableProperties; any other class throws.
                          switch (owningContainer.DataPropertyClass)
                          {
                            case DataPropertyClass.Analysis:
                              propertyDictionaryToAdd = documentProperties;
                              break;
                            case DataPropertyClass.Column:
                              propertyDictionaryToAdd = columnProperties;

                              if (null != managedDataProperty)
                              {
                                // For a column property the owning column and its ancestor table
                                // are looked up, so the column and table can be recorded too.
                                column = prop.ManagedDataProperty.GetOwningDataColumn();
                                if (null != column)
                                {
                                  table = column.Context.GetAncestor<DataTable>();
                                }
                              }
                              break;
                            case DataPropertyClass.Table:
                              propertyDictionaryToAdd = dataTableProperties;

                              if (null != managedDataProperty)
                              {
                                // For a table property only the owning table is recorded.
                                table = prop.ManagedDataProperty.GetOwningDataTable();
                              }
                              break;
                            default:
                              throw ExceptionHelper.InvalidOperation(
                                "{0} is an unknown property class",
                                owningContainer.DataPropertyClass);
                          }

                          if (null != managedDataProperty)
                          {
                            // The key is the property's preprocessor reference, and the first
                            // reference stored under a key is kept.
                            var preprocVar = prop.GetPreprocessorReference();
                            if (!propertyDictionaryToAdd.ContainsKey(preprocVar))
                            {
                              propertyDictionaryToAdd.Add(preprocVar, prop);
                            }

                            // A column used only through one of its properties is still added to
                            // columns and tables, so it is tracked like a directly named column.
                            if (null != column)
                            {
                              var qColumnName = new QualifiedName(column.Name, table.Name);
                              if (!columns.ContainsKey(qColumnName))
                              {
                                columns.Add(qColumnName, new DataColumnReference(column));
                              }
                            }

                            if (null != table)
                            {
                              string tableName = table.Name;
                              if (!tables.ContainsKey(tableName))
                              {
                                tables.Add(tableName, DataTableReference.Create(table));
                              }
                            }
                          }
                        }

                        if (null != implicitProperties)
                        {
                          foreach (ImplicitlyDefinedDataProperty implProp in implicitProperties)
                          {
                            // Enter the qualified document property into the list as a preprocessor variable
                            string preprocVar = ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(implProp.Name);
                            if (!implicitDocumentProperties.ContainsKey(preprocVar))
                            {
                              implicitDocumentProperties.Add(preprocVar, new ImplicitDocumentPropertyReference(implProp));
                            }
                          }
                        }
             
                      });
    }

    private void AddColumnSearchTables(UsedPreprocessorVariables usedPreprocessorVariables)
    {
      // Runs only when the expression used preprocessor variables that name at least one column
      // search table.
      if (null != usedPreprocessorVariables && usedPreprocessorVariables.ColumnSearchTables.Count > 0)
      {
        DataManager dataManager = Context.GetService<DataManager>();
        foreach (KeyValuePair<string, bool> searchTable in usedPreprocessorVariables.ColumnSearchTables)
        {
          string tableId = searchTable.Key;
          DataTable table;
          // Keys are table ids looked up in DataManager.Tables; ids with no table are skipped, and
          // found tables are stored under their name.
          if (dataManager.Tables.TryGetValue(tableId, out table))
          {
            string tableName = table.Name;
            if (!columnSearchTables.ContainsKey(tableName))
            {
              columnSearchTables.Add(tableName, ColumnSearchTableReference.Create(table));
            }
          }
        }
      }
    }

    /// <summary>
    /// True only when the name has an entry with a live reference; a null reference counts as
    /// absent, so Add retries such names.
    /// </summary>
    private bool Contains(TypeCheckCategory category, QualifiedName name)
    {
      IDictionary<QualifiedName, DataColumnReference> dictionary = GetDictionary(category);
      if (null == dictionary)
      {
        return false;
      }
      DataColumnReference colRef;
      if (!dictionary.TryGetValue(name, out colRef))
      {
        return false;
      }
      return colRef.Reference != null;
    }

    /// <summary>
    /// Only the Column and Hierarchy categories map to a dictionary; any other category throws.
    /// </summary>
    private IDictionary<QualifiedName, DataColumnReference> GetDictionary(TypeCheckCategory category)
    {
      switch (category)
      {
        case TypeCheckCategory.Column:
          return columns;
        case TypeCheckCategory.Hierarchy:
          return hierarchies;
        default:
          throw new InvalidOperationException("Invalid type check category.");
      }
    }

    /// <summary>
    /// Returns the stored column, or null both for an unknown name and for an entry whose reference
    /// is null.
    /// </summary>
    private DataColumn GetColumn(TypeCheckCategory category, QualifiedName name)
    {
      IDictionary<QualifiedName, DataColumnReference> dictionary = GetDictionary(category);
      if (null == dictionary)
      {
        return null;
      }
      DataColumnReference colRef;
      if (!dictionary.TryGetValue(name, out colRef))
      {
        return null;
      }
      return colRef.Reference;
    }
    #endregion
    #region ISerializable Members

    /// <summary>
    /// Derived classes should override this method if there is a need to serialize additional
    /// data when serializing objects of this type.
    /// </summary>
    /// <param name="info">A <see cref="SerializationInfo"/> record into which the required
    /// serialization members can be placed.</param>
    /// <param name="context">The <see cref="StreamingContext"/> that will determine the actual
    /// serialization process.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Writes the base state and then all nine dictionaries, including FunctionReferences, which
      // the deserialization constructor reads back unless the persisted version is older than
      // 14.0.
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
  }
}
