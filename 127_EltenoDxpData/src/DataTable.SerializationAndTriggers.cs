/*
 * Keeps a data table's producers refreshed, serializes its fields, and builds the triggers, event
 * handlers and property overrides that decide when its derived properties are recomputed.
 * Table-defining producers are embedded in place, while the other producers are refreshed in the
 * order returned by SortProducersTopologically. CalculateMeasureCore evaluates one expression to a
 * single value: it wraps the expression in a SELECT query, type-checks it, and runs it through the
 * Cxx session. Most of the static trigger factories combine property and subtree triggers, so a
 * cached value is invalidated when either the watched node or one of its descendants changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
  /// <summary>
  /// A DataTable is a central type in the Elteno object model and is contained 
  /// by the DataTableCollection class.
  /// </summary>
  public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
  {
    /// <summary>
    /// Refreshes all producers (calculated columns and derived views) that are not tableDefining.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Throws a RefreshFailedException if the compilation of an expression fails.
    /// </para>
    /// </remarks>
    /// <exception cref="Elteno.Dxp.Data.OperationCanceledException">Thrown if the operation is canceled.</exception>
    /// <exception cref="Elteno.Dxp.Framework.WorkerTasks.WorkerTaskFailedException">Thrown if an unexpected exception occurs.</exception>
    [DoNotUseOutsideAssembly]
    internal void RefreshAdditionalProducers()
    {
      // Reference equality lets a calculation shared by several producers be tracked as one entry.
      // A calculation is added only when a producer invokes the callback passed to it below.
      var updatedCalculations = new HashSet<Calculation>(ReferenceEqualityComparer<Calculation>.Default);
      var nonTablDefiningProducers = new List<DataColumnProducer>();
      
      // Splits the producers into two groups: table producers are embedded right away and are not
      // refreshed by this method, while all others are collected for the sorted pass.
      foreach (var p in Producers)
      {
        if(p.IsTableProducer)
        {
          p.EmbedIfNeeded();
        }
        else
        {
          nonTablDefiningProducers.Add(p);
        }
      }

      foreach (var producer in SortProducersTopologically(nonTablDefiningProducers, false))
      { 
        if(producer is CalculationColumnProducer calculationColumnProducer)
        {
          // Standins are the default impostors for standin columns.
          // They are not converted into real calculation columns.
          if(calculationColumnProducer.Calculation.IsStandIn || !updatedCalculations.Contains(calculationColumnProducer.Calculation))
          { 
            producer.RefreshNonTableDefiningProducer(() => 
            {
              updatedCalculations.Add(calculationColumnProducer.Calculation);
            });
          }
        }
        else
        {
          // Only calculation producers are tracked for duplicates, so this callback does nothing.
          producer.RefreshNonTableDefiningProducer(() => { });
        }
      }
    }

    /// <summary>
    /// This is an iterator, so nothing runs until the caller enumerates it. The transaction is
    /// flagged for commit only after every prompt request has been yielded and no exception was
    /// thrown. If enumeration stops early, the using blocks are disposed without reaching
    /// FlagForCommit.
    /// </summary>
    internal IEnumerable<PromptRequest> RefreshNonLeafProducer(DataColumnProducer producer)
    {
      using (var transaction = BeginInternalTransaction())
      {
        var producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
        // Fills the set with every producer on the path to the given producer. Reference equality
        // keeps each producer object in the set only once.
        Producer.GetAllProducersInPathTo(producer, producers);
        // The primary key table is obtained before any producer is refreshed, is passed to
        // AfterRefresh, and is disposed after AfterRefresh has been fully enumerated.
        using (var primaryKeyTable = GetPrimaryKeyForRefresh())
        {
          foreach (var p in SortProducersTopologically(producers.ToList(), false))
          {
            // Each producer refreshes only itself, one at a time, in the sorted order.
            p.RefreshThisProducerOnly();
          }

          // Prompt requests from AfterRefresh are passed straight to the caller. The callback
          // rethrows any non-null exception, which aborts the enumeration before the commit flag
          // is set.
          foreach (var request in AfterRefresh(null, true, primaryKeyTable, null, false, DataValue.Create<bool>(),
                                               (e) =>
                                               {
                                                 if (e != null)
                                                 {
                                                   throw e;
                                                 }
                                               })) { yield return request;}
        }

        transaction.FlagForCommit();
      }
    }

    protected override void OnConfigure()
    {
      base.OnConfigure();
    }

    protected override void OnConfigured()
    {
      base.OnConfigured();

      // Derived views skip the low-level id update. Every table, including views, still runs
      // UpdateInDbConnection.
      if(!(this is DataView))
      {
        // low level id may change due to because creators change or properties are changed
        UpdateLowLevelId();
      }

      // Make sure the inDbConnection matches the current column producer
      UpdateInDbConnection();
    }

    protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
    {
      base.DeclareInternalEventHandlers(eventManager);

      // Handlers declared with ExecuteInAffectedViews are registered with that execution mode on
      // the event manager.
      eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, RowSelectionNeedsUpdateChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.RowSelectionNeedsUpdate));

      // Fires when columns are added to or removed from the collection, or when the Source
      // property of any column in the collection changes.
      var dataColumnSourceChangedTrigger = Trigger.CreateCompositeTrigger(
        Trigger.CreatePropertyTrigger(Columns, DataColumnCollection.PropertyNames.Items),
        Trigger.CreateSubTreeTrigger(Columns, typeof(DataColumn), DataColumn.PropertyNames.Source)
      );

      eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, HasSourceColumnChanged,
        dataColumnSourceChangedTrigger);

      // UpdateInDbConnection also runs from OnConfigured. This handler runs it again whenever
      // ColumnProducer is replaced.
      eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, UpdateInDbConnection,
        Trigger.CreatePropertyTrigger(this, PropertyNames.ColumnProducer));
    }

    [ApiVersion("2.0")]
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      // Read-only fields are written under their private property names; the other fields go
      // through SerializeProperty.
      SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, this.id);
      SerializeProperty(info, context, this.name);
      SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, this.columns);
      SerializeProperty(info, context, this.primaryKey);
      SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, this.dataPropertyContainer);
      SerializeProperty(info, context, this.columnProducer);
      SerializeProperty(info, context, this.columnProducers); 
      SerializeProperty(info, context, this.updateSchedule);
      SerializeProperty(info, context, this.primaryKeyProducerContext);
      SerializeProperty(info, context, this.refreshing);
      SerializeProperty(info, context, this.autoCreateFilters);
      SerializeProperty(info, context, this.includeInAxisControls);
      SerializeProperty(info, context, this.externalTableReferesh);
      SerializeProperty(info, context, this.preferredSorting);
      SerializeProperty(info, context, this.inDbConnection);
      // For persistence serialization, lowLevelId is not written at all; it is included only for
      // other serialization contexts.
      if (!context.IsPersistenceSerialization())
      {
        // never serialize lowLevelId if cross-platform serialized.
        // It is Important since the worker process (32-bits) doesn't know how to serialize
        // this properly!
        SerializeProperty(info, context, this.lowLevelId);
      }
      // When the persisting version is below 57.0, showColumnMatchPrompt is left out of the
      // stream.
      if (context.GetPersistingVersion().IsGreaterThanOrEqual(57, 0))
        SerializeProperty(info, context, this.showColumnMatchPrompt);
    }

    /// <summary>
    /// Copies a bag, replacing each distinct item with the shared instance from the factory and
    /// keeping its count. For example, an item held 3 times becomes one entry with multiplicity 3.
    /// An item is added only if the factory invokes the callback.
    /// </summary>
    private static Bag<InternalEventHandlerConnection> CreateBag(IBag<InternalEventHandlerConnection> bag, SharedComponentFactory sharedComponentFactory)
    {
      var entries = new Bag<InternalEventHandlerConnection>();
      foreach (var item in bag)
      {
        var multiplicity = bag.GetMultiplicity(item);

        sharedComponentFactory.Get(item, sharedItem => entries.Add(new KeyValuePair<InternalEventHandlerConnection, int>(sharedItem, multiplicity)));

      }

      return entries;
    }

    private static Trigger GetColorTrigger(DocumentNode node)
    {
      // The color lives on the table groups held by the DataManager service, so the trigger
      // watches those groups instead of this table.
      DataTableGroupCollection groups = node.Context.GetService<DataManager>().Tables.Groups;
      // Fires when the list of groups changes, or when the Color of any group changes.
      return Trigger.CreateCompositeTrigger(
        Trigger.CreatePropertyTrigger(groups, DataTableGroupCollection.PropertyNames.Groups),
        Trigger.CreateSubTreeTrigger(groups, typeof(DataTableGroup), DataTableGroup.PropertyNames.Color));
    }

    private static Color GetColor(DocumentNode node)
    {
      // The cast throws InvalidCastException if the node is not a DataTable.
      DataTable table = (DataTable)node;
      return table.TableGroup.Color;
    }

    private static void SetColor(Color value, DocumentNode node)
    {
      DataTable table = (DataTable)node;
      // Writes the color to the table's group, so every table reading its color from that group
      // sees the new value.
      table.TableGroup.Color = value;
    }

    private static Dictionary<string, DataPropertyOverride> GetPropertyValueOverrides()
    {
      // Maps the "Color" data property to the table group, using GetColor and SetColor for access
      // and GetColorTrigger for invalidation.
      return
        new Dictionary<string, DataPropertyOverride>
        {
          { "Color", new DataPropertyOverride<Color>(GetColor, SetColor, GetColorTrigger) }
        };
    }

    private static Dictionary<string, DataPropertyOverride> GetPropertyDefaultOverrides()
    {
      // No default values are overridden; the dictionary is returned empty.
      return new Dictionary<string, DataPropertyOverride>();
    }

    private static IEnumerable<ImmutableBackupContainerOverride> GetPropertyBackupContainerOverrides()
    {
      return
        new List<ImmutableBackupContainerOverride>
        {
          new ImmutableBackupContainerOverride(GetResultProperties)
        };
    }

    private static ResultProperties GetResultProperties(DocumentNode node)
    {
      DataTable table = (DataTable)node;
      // Falls back to a new, empty ResultProperties when the producer has none, so callers never
      // receive null.
      return table.Producer.ResultProperties ?? new ResultProperties();
    }

    /// <summary>
    /// If both columns have non-empty external identifiers that are equal ignoring case (invariant
    /// culture), the change is not reported. Otherwise it is reported only if the names differ
    /// ignoring case (current culture). Example: "Sales" to "sales" gives false; "Sales" to
    /// "Revenue" gives true.
    /// </summary>
    private static bool ShouldReportNameChange(DataColumnSignature originalColumn, DataColumnSignature newColumn)
    {
      //only report changed column name if we don't match the source column
      if (!string.IsNullOrEmpty(originalColumn.ExternalIdentifier) &&
          !string.IsNullOrEmpty(newColumn.ExternalIdentifier) &&
          originalColumn.ExternalIdentifier.Equals(newColumn.ExternalIdentifier, StringComparison.InvariantCultureIgnoreCase))
        return false;  //if they match - don't report

      if (originalColumn.Name.Equals(newColumn.Name, StringComparison.CurrentCultureIgnoreCase))
        return false;

      return true;
    }

    /// <summary>
    /// Derived views are rejected. An expression or query that fails to parse gives an empty string
    /// value and the string formatter instead of an exception.
    /// </summary>
    private static DataValue CalculateMeasureCore(DataTable table, string expression, Selection mask, out IDataFormatter formatter)
    {
      if (table is DataView)
      {
        throw new InvalidOperationException("Calculate measure is not supported for derived views.");
      }

      ColumnExpressionParsed parsedExpression = ColumnExpressionParsed.Create(expression, table);

      if (!parsedExpression.IsValid)
      {
        formatter = DataType.String.Formatter;
        return DataValue.Create(DataType.String);
      }

      GlobalMethodRegistry methods = table.Context.GetService<GlobalMethodRegistry>();
      IDataPropertyRegistry dataPropertyRegistry = table.Context.GetService<IDataPropertyRegistry>();
      CxxSession cxxSession = table.Context.GetService<CxxSession>();

      QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methods, dataPropertyRegistry, cxxSession);
      // Adding the table's group makes its tables' columns visible to the aggregation check and to
      // type checking.
      typeCheckContext.Add(table.TableGroup);

      if (!parsedExpression.ContainsAggregationMethod(typeCheckContext, table.Name))
      {
        // Forces a single result row. For example, "[A] * 2" becomes "First([A] * 2)", while
        // "Sum([A])" is left unchanged.
        expression = "First(" + expression + ")";
      }

      // Build query
      StringBuilder queryBuilder = new StringBuilder();
      queryBuilder.Append("SELECT ");
      queryBuilder.Append(expression);
      queryBuilder.Append(" FROM ");

      // True when the expression references any column.
      var hasSelectionDependencies = parsedExpression.ColumnNamesQualified.Count > 0;

      using (var disposables = new DisposableCollection())
      {
        // If the table is empty and the expression references no column, the query reads from a
        // one-row subquery. For example, "SELECT 1+1 FROM (SELECT First(null) AS Nil FROM T) AS
        // <new guid>" still yields one value. An empty table whose expression references columns
        // is queried directly.
        if (table.RowCount == 0 && !hasSelectionDependencies)
        {
          // To be able to calculate the expression we need some kind of row context 
          // so if the table is empty we just add a null column to get at least on row
          // to apply the expression on.
          queryBuilder.AppendFormat("(SELECT First(null) AS Nil FROM {0}) AS ", table.NameEscapedForExpression);
          Computations.Internals.Utilities.AppendIdentifier(queryBuilder, Guid.NewGuid().ToString()); // Make sure the alias does not conflict with any existing identifiers
        }
        else
        {
          queryBuilder.Append(table.NameEscapedForExpression);

          // A null mask or a full mask adds no WHERE clause. Objects created for the filter go
          // into disposables and live until the query has run.
          if (mask != null && !mask.IsFull())
          {
            queryBuilder.Append(" WHERE ");
            queryBuilder.Append(mask.GetWhereQuery(table, disposables));
          }
        }

        QueryExpressionParsed parsedQuery = QueryExpressionParsed.Create(queryBuilder.ToString());

        if (!parsedQuery.IsValid)
        {
          formatter = DataType.String.Formatter;
          return DataValue.Create(DataType.String);
        }

        // Bit of a hack but TypeCheckContext is used more or less as a place to pass context around at the moment  
        typeCheckContext.HorribleHackForFreeColumnsDoNotUse(parsedQuery); // See horrible comments on that method

        // The type-checked query is built after the free-column context has been attached to
        // typeCheckContext.
        QueryExpressionTypeChecked typecheckedQuery = parsedQuery.CreateTypecheckedExpression(typeCheckContext, table.Name);

        // The metadata is built from the same table group and parsed query that were used for type
        // checking.
        var metadataBuilder = new MetadataBuilder(dataPropertyRegistry);
        metadataBuilder.Add(table.TableGroup);
        metadataBuilder.HorribleHackForFreeColumnsDoNotUse(parsedQuery); // See horrible comments on that method

        using (CxxQueryExecutionContext cxxContext = new CxxQueryExecutionContext(cxxSession))
        {
          CxxSelectStatement cxxSelect = typecheckedQuery.CreateLowLevelQuery(
            cxxSession,
            metadataBuilder.Build(),
            cxxContext);

          // Runs the low-level query and reads the one column of the one row it returns.
          object value = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(cxxSession, cxxSelect, cxxContext);

          // The formatter comes from the first select column's return type, which is the wrapped
          // expression.
          DataType resultColumnType = typecheckedQuery.TypecheckedSyntaxTree.Select.Columns[0].ReturnType.DataType;
          formatter = resultColumnType.Formatter;

          // A null result is returned as an empty DataValue of the result type rather than as a
          // string value.
          if (value == null)
          {
            return DataValue.Create(resultColumnType);
          }
          else
          {
            return DataValue.Create(resultColumnType, value);
          }
        }
      }
    }

    private static Trigger GetIsPrimaryKeyDefinedTrigger(DocumentNode node)
    {
      // A mutable property trigger keeps watching the current PrimaryKey object even after the
      // property is assigned a new one.
      return Trigger.CreateMutablePropertyTrigger<PrimaryKeyColumns>(node, PropertyNames.PrimaryKey,
          IsPrimaryKeyDefinedReferenceTrigger);
    }

    /// <summary>
    /// Fires when key column references are added or removed, or when the Reference property of any
    /// MapperReference under the key changes.
    /// </summary>
    private static Trigger GetIsPrimaryKeyDefinedReferenceTrigger(PrimaryKeyColumns pkc)
    {
      Trigger itemsTrigger = Trigger.CreatePropertyTrigger(pkc, DocumentNodeListBase<DataColumnReference>.PropertyNames.Items);

      Trigger mapperTrigger = Trigger.CreateSubTreeTrigger(pkc, typeof(MapperReference), MapperReference.PropertyNames.Reference);

      return Trigger.CreateCompositeTrigger(
          itemsTrigger,
          mapperTrigger);

    }

    /// <summary>
    /// Watches only the ColumnProducer property, so replacing the producer object is the only event
    /// that invalidates the value.
    /// </summary>
    private static Trigger GetIsRefreshableTrigger(DocumentNode node)
    {
      return Trigger.CreatePropertyTrigger(node, PropertyNames.ColumnProducer);
    }

    /// <summary>
    /// Fires when any descendant producer's IsRefreshableByNeed changes, or when the
    /// ColumnProducers property itself changes.
    /// </summary>
    private static Trigger GetIsRefreshableByNeedTrigger(DocumentNode node)
    {
      Trigger columnProducersLifeCycle = Trigger.CreateCompositeTrigger(
              Trigger.CreateSubTreeTrigger(node, typeof(DataColumnProducer), DataColumnProducer.PropertyNames.IsRefreshableByNeed),
              Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ColumnProducers));

      return columnProducersLifeCycle;
    }

    /// <summary>
    /// Same structure as the refreshable-by-need trigger, but watches NeedsRefresh on descendant
    /// producers.
    /// </summary>
    private static Trigger GetNeedsRefreshTrigger(DocumentNode node)
    {
      return Trigger.CreateCompositeTrigger(
              Trigger.CreateSubTreeTrigger(node, typeof(DataColumnProducer), DataColumnProducer.PropertyNames.NeedsRefresh),
              Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ColumnProducers));
    }

    private static Trigger GetIsExternalTrigger(DocumentNode node)
    {
      //When a CDC table changes provider type UpdateInDbConnection is invoked, which may change
      //whether a table is external or not.
      return Trigger.CreatePropertyTrigger(node, PropertyNames.ColumnProducer);
    }

    /// <summary>
    /// Combines an explicit refresh signal with the row-values trigger of whichever connection is
    /// currently stored in InDbConnection.
    /// </summary>
    private static Trigger GetExternalTableRowValuesTrigger(DocumentNode node)
    {
      DataTable t = (DataTable)node;
      Trigger explicitRefresh = Trigger.CreatePropertyTrigger(t, PropertyNames.ExternalTableRefresh);

      // use a trigger to get the rows values from the database. we need to register the notification before
      // we simulate the triggering so that we never miss a notification
      // We use a mutable trigger because the datatable can be disconnected.
      Trigger dbLifetime =
        Trigger.CreateMutablePropertyTrigger<ManagedDataConnection>(t, PrivatePropertyNames.InDbConnection, dataConnection => dataConnection.GetRowValuesTrigger());

      return Trigger.CreateCompositeTrigger(explicitRefresh, dbLifetime);
    }

    /// <summary>
    /// Derived views follow the source table's Properties through their producer. Plain tables
    /// watch the Properties of their own data property container.
    /// </summary>
    private static Trigger GetPropertiesTrigger(DocumentNode node)
    {
      DataTable t = (DataTable)node;
      if (t is DataView)
      {
        return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(t, PropertyNames.ColumnProducer, PropertiesDataViewReferenceTrigger);
      }

      return Trigger.CreatePropertyTrigger(t.DataPropertyContainer, DataPropertyContainer.PropertyNames.Properties);
    }

    private static Trigger GetPropertiesDataViewReferenceTrigger(DataColumnProducer dataColumnProducer)
    {
      // The cast assumes a view's producer is a DataViewColumnProducer; any other producer type
      // throws InvalidCastException. The mutable trigger keeps following SourceTable if it is
      // replaced.
      return Trigger.CreateMutablePropertyTrigger<DataTable>((DataViewColumnProducer)dataColumnProducer, DataViewColumnProducer.PropertyNames.SourceTable, DataTable.PropertyNames.Properties);
    }

    /// <summary>
    /// Fires on explicit external row value updates, on column changes of connector-in on-demand
    /// producers, and on either the producer's columns (views) or the low-level id (other tables).
    /// </summary>
    private static Trigger GetRowCountTrigger(DocumentNode node)
    {
      DataTable t = (DataTable)node;

      // Sometimes when a row count is precomputed (e.g. due to being constant), we still want to 
      // take updates and refreshes of external tables into account
      Trigger explicitRefresh = Trigger.CreatePropertyTrigger(t, PropertyNames.ExternalTableRowValues);

      // depending on the connector-in details. Connector-in based on OrdinalPosition needs column count change
      // to recompute the row count
      Trigger ododRefresh =
        Trigger.CreateSubTreeTrigger(node, typeof(ConnectorInDbDataOnDemandColumnProducer), DataColumnProducer.PropertyNames.Columns);

      Trigger computedRowCountTrigger;
      if (t is DataView)
      {
        // Views follow the Columns of whichever ColumnProducer is currently assigned.
        computedRowCountTrigger = Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(t, PropertyNames.ColumnProducer, DataColumnProducer.PropertyNames.Columns);
      }
      else
      {
        // reload the low level id when deciding if to count the rows
        computedRowCountTrigger = Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.LowLevelId);
      }

      return Trigger.CreateCompositeTrigger(
        explicitRefresh,
        ododRefresh,
        computedRowCountTrigger);
    }

    private static Trigger GetColumnProducerColumnsTrigger(DocumentNode node)
    {
      // Follows the Columns of the current ColumnProducer, re-attaching when the producer itself
      // is replaced.
      return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PropertyNames.ColumnProducer, DataColumnProducer.PropertyNames.Columns);
    }

    private static Trigger GetViewRowSelectionNeedsUpdateTrigger(DocumentNode node)
    {
      // Only derived views react to producer column changes; any other table gets NeverTrigger.
      if (node is DataView)
      {
        return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PropertyNames.ColumnProducer, ViewRowSelectionNeedsUpdateReferenceTrigger);
      }

      return Trigger.NeverTrigger;
    }

    private static Trigger GetViewRowSelectionNeedsUpdateReferenceTrigger(DataColumnProducer dcp)
    {
      return Trigger.CreatePropertyTrigger(dcp, DataColumnProducer.PropertyNames.Columns);
    }

    /// <summary>
    /// Fires either when the key definition state changes or through the mutable trigger on the
    /// current PrimaryKey object.
    /// </summary>
    private static Trigger GetHasValidPrimaryKeyTrigger(DocumentNode node)
    {
      // When the key structure has changed.
      var isPrimaryKeyDefinedTrigger = Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.IsPrimaryKeyDefined);

      // When the key columns are added or removed.
      var referencesTrigger = Trigger.CreateMutablePropertyTrigger<PrimaryKeyColumns>(node, PropertyNames.PrimaryKey, HasValidPrimaryKeyReferenceTrigger);

      return Trigger.CreateCompositeTrigger(
        isPrimaryKeyDefinedTrigger,
        referencesTrigger);
    }
  }
}
