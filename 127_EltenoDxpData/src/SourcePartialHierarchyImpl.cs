/*
 * Backs a hierarchy column whose nodes are loaded lazily, part by part, instead of all at once. It
 * persists only a name and a hierarchy expression; three runtime properties hold the state: an
 * empty hierarchy table with three columns per level, a main table that copies that table's
 * columns behind a row id, and an immutable PartialHierarchy that is replaced as a whole on each
 * change. To fill a missing subtree, the code builds the path of ancestor values, generates and
 * runs a CREATE VIEW query for the next level, and reads key and value pairs out of the result.
 * Background work is posted to the application thread through invocations that hold a document
 * node handle and do nothing once the node is gone. The main table depends on the hierarchy table,
 * and the core column depends on both.
 */
#pragma warning disable 436
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Formatters;



namespace Elteno.Dxp.Data
{
   /// <summary>
   /// Acts as a source column. It has no producer and no implementation column of its own, and it
   /// reads its metadata from the matching cached column of the ancestor table's producer.
   /// </summary>
   [PersistenceVersion(21, 0)]
   [PersistenceCompatibilityTypeAdded(21, 0)]
   [Serializable]
   [DoNotUseOutsideAssembly]
   internal sealed class SourcePartialHierarchyImpl : DataColumnImpl, IHierarchyColumnImpl
   {
      /// <summary>
      /// Raw hierarchy expression text, one column expression per level. It is parsed again each
      /// time the hierarchy table or the core column is built.
      /// </summary>
      private readonly string expression;

      /// <summary>
      /// A single stateless computer serves every instance, because the node is passed in and cast
      /// back to this type.
      /// </summary>
      private static readonly StatelessPropertyComputer<ViewHandle> HierarchyTableComputer = new StatelessPropertyComputer<ViewHandle>(ComputeHierarchyTable);
      /// <summary>
      /// Declares no dependencies, because the trigger is Trigger.NeverTrigger. No property change
      /// is ever listed as a reason to recompute the hierarchy table.
      /// </summary>
      private static readonly StatelessDependencyDeclarer HierarchyTableTrigger = new StatelessDependencyDeclarer(GetHierarchyTableTrigger);
      private readonly RuntimeProperty<ViewHandle> hierarchyTable;

      private static readonly StatelessPropertyComputer<ViewHandle> MainTableComputer = new StatelessPropertyComputer<ViewHandle>(ComputeMainTable);
      /// <summary>
      /// Declares the HierarchyTable property as the main table's only dependency, since the main
      /// table's columns are copied from it.
      /// </summary>
      private static readonly StatelessDependencyDeclarer MainTableTrigger = new StatelessDependencyDeclarer(GetMainTableTrigger);
      private readonly RuntimeProperty<ViewHandle> mainTable;

      /// <summary>
      /// Name under which the ancestor table's producer holds the matching cached hierarchy column.
      /// GetMetadataHierarchyColumn looks it up by this name.
      /// </summary>
      private readonly string name;

      /// <summary>
      /// Holds the current hierarchy value. Every update calls a Try method that returns a new
      /// instance, and assigns it here only when that call reports a change.
      /// </summary>
      private readonly AssignableRuntimeProperty<PartialHierarchy> partialHierarchy;
      /// <summary>
      /// Built once for the type and shared by all instances through GetOverrides.
      /// </summary>
      private static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

      /// <summary>
      /// Reads back only the name and the expression. InitRuntimeProperties then restores the
      /// hierarchy to a single missing forest, so nodes fetched before serialization have to be
      /// fetched again.
      /// </summary>
      [PersistenceConstructor]
      private SourcePartialHierarchyImpl(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
         : base(info, context)
      {
         DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out name);
         DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Expression, out expression);

         InitRuntimeProperties(out partialHierarchy, out hierarchyTable, out mainTable);
      }

      /// <summary>
      /// Both constructors must call InitRuntimeProperties after setting the read-only properties,
      /// so that every runtime property exists before it is first read.
      /// </summary>
      public SourcePartialHierarchyImpl(string name, string expression)
      {
         CreateReadOnlyProperty(PrivatePropertyNames.Name, name, out this.name);
         CreateReadOnlyProperty(PrivatePropertyNames.Expression, expression, out this.expression);

         InitRuntimeProperties(out partialHierarchy, out hierarchyTable, out mainTable);
      }

      public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
      {
         // Double dispatch: the visitor's overload for this concrete type is chosen.
         return visitor.Visit(this);
      }

      public CxxDataHierarchyImpl CxxDataHierarchyImpl
      {
         get { return ImplementationHierarchy; }
      }

      /// <summary>
      /// Returns true if this is a source partial hierarchy that does NOT contain the entire result eagerly, otherwise false.
      /// </summary>
      public bool IsPartialHierarchy
      {
         get { return true; }
      }

      /// <summary>
      /// Comes from the producer's cached column, not from this column's own core column. It throws
      /// in the same way as GetMetadataHierarchyColumn when the producer lacks that column.
      /// </summary>
      public IDataHierarchyMetaData MetaData
      {
         get { return GetMetadataHierarchyColumn().ImplementationHierarchy; }
      }

      public string Expression
      {
         get { return expression; }
      }

      internal override string ColumnProducerColumnName
      {
         get { return name; }
      }

      /// <summary>
      /// Null is returned because this column has no implementation column of its own; hierarchy
      /// access goes through CxxDataHierarchyImpl instead.
      /// </summary>
      internal override CxxDataColumn ImplementationColumn
      {
         get { return null; }
      }

      internal override bool IsDerivedColumn
      {
         get { return false; }
      }

      internal override bool IsSourceColumn
      {
         get { return true; }
      }

      internal override DataColumnProducer Producer
      {
         get { return null; }
      }

      private ViewHandle HierarchyTable
      {
         get { return hierarchyTable.Value; }
      }

      private ViewHandle MainTable
      {
         get { return mainTable.Value; }
      }

      /// <summary>
      /// Every change to the hierarchy state goes through this setter, so one assignment publishes
      /// the whole new value.
      /// </summary>
      private PartialHierarchy PartialHierarchy
      {
         get { return partialHierarchy.Value; }
         set { partialHierarchy.Value = value; }
      }

      /// <summary>
      /// Generates the column history for this column.
      /// </summary>
      /// <param name="includeChildProducers"><code>true</code> if informative without child producers.</param>
      /// <returns>A column history.</returns>
      public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
      {
         // Always throws. History for this column is added through
         // AddHistoryForColumnsThatAreReallyInTheTree as part of the main producer's history.
         throw ExceptionHelper.InvalidOperation("Source partial hierarchy impl columns should not generate a history of their own but rather be a part of their mainproducers history.");
      }

      /// <summary>
      /// Gets the corresponding cached column from the producer.
      /// </summary>
      /// <returns>The cache hierarchy.</returns>
      public CachedHierarchyColumn GetMetadataHierarchyColumn()
      {
         CachedHierarchyColumn hierarchy;

         // Looks up the name given at construction in the producer of the nearest ancestor
         // DataTable. A missing column is an invalid operation, not a null result.
         if (!Context.GetAncestor<DataTable>().Producer.TryGetColumn(ColumnProducerColumnName, out hierarchy))
         {
            throw ExceptionHelper.InvalidOperation("Failed to get column from producer.");
         }

         return hierarchy;
      }

      /// <summary>
      /// Defers the insertion to the application thread. The handle lets the invocation find this
      /// node again later, and skip the work if no live node remains.
      /// </summary>
      public void AddPartialHierarchyForests(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedForests)
      {
         var jobManager = Context.GetService<ApplicationThread>();
         var nodeHandle = new DocumentNodeHandle<SourcePartialHierarchyImpl>(this);

         jobManager.InvokeAsynchronously(CreateAddPartialHierarchyForestsInvocation(fetchedForests, nodeHandle));
      }

      /// <summary>
      /// Only PartialHierarchyNodeId entries are mapped; ids of any other type are skipped, so the
      /// result can have fewer entries than the input. The input is a set, so Add never meets a
      /// duplicate key.
      /// </summary>
      public Dictionary<HierarchyNodeId, List<DistinctDataValue>> BuildNodeIdToPathMapping(HashSet<HierarchyNodeId> nodeIds)
      {
         var partialNodeIds = new Dictionary<HierarchyNodeId, List<DistinctDataValue>>();

         foreach (var nodeId in nodeIds)
         {
            var pId = nodeId as PartialHierarchyNodeId;
            if (pId != null)
            {
               var indexPath = pId.IndexPath;
               var path = new List<DistinctDataValue>();
               PartialHierarchy.BuildPath(indexPath, path);
               partialNodeIds.Add(nodeId, path);
            }
         }

         return partialNodeIds;
      }

      /// <summary>
      /// Index i of the formatter array matches level i of the hierarchy. The builder receives the
      /// hierarchy value current at the time of the call.
      /// </summary>
      public IHierarchyCursorBuilder CreateHierarchyCursorBuilder()
      {
         var implHierarchy = ImplementationHierarchy;
         var levelCount = implHierarchy.LevelCount;
         var formatters = new IDataFormatter[levelCount];
         for (int i = 0; i < levelCount; i++)
         {
            formatters[i] = implHierarchy.GetLevelFormatter(i);
         }
         return new PartialHierarchyCursorBuilder(levelCount, formatters, PartialHierarchy);
      }

      public void EnqueueJobsToFetchMissingSubHierarchies(IList<HierarchyNodeId> nodeIds)
      {
         // An empty list posts nothing. Otherwise the filtering of ids that are no longer missing
         // happens later, on the application thread, in SpawnJobIfNeeded.
         if (nodeIds.Count > 0)
         {
            var nodeHandle = new DocumentNodeHandle<SourcePartialHierarchyImpl>(this);
            var appThread = Context.GetService<ApplicationThread>();
            appThread.InvokeAsynchronously(CreateJobEnqueueInvocation(appThread, nodeIds, nodeHandle));
         }
      }

      /// <summary>
      /// Runs synchronously. It builds the path of ancestor values, queries the next level, and
      /// stores either the query error or the found nodes on that node. A node that is no longer
      /// missing throws rather than being ignored.
      /// </summary>
      public void FetchMissingSubHierarchiesOnApplicationThread(HierarchyNodeId nodeId)
      {
         var pId = (PartialHierarchyNodeId)nodeId;
         var path = new List<object>();
         if (!PartialHierarchy.TryBuildPathToMissingSubHierarchy(pId, path))
         {
            throw new InvalidOperationException("The nodeId refers to a node in the hierararchy which is not missing");
         }
         var viewHandle = QueryForNodes(path);
         var error = viewHandle.Error;
         if (error != null)
         {
            // The error is stored on the node, which is what lets
            // MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies find it and mark it as
            // retrying later.
            UpdateHierarchyWithError(pId, error);
            return;
         }
         var foundNodes = ExtractNodes(viewHandle);
         UpdateHierarchy(pId, foundNodes);
      }

      /// <summary>
      /// Does nothing unless TryMarkErrorAsRetrying succeeds for the node. The retrying mark is
      /// assigned before the retry job is posted, so the state changes first.
      /// </summary>
      public void MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies(HierarchyNodeId nodeId)
      {
         var pId = (PartialHierarchyNodeId)nodeId;

         // Mark the error for the node as retrying on the application thread
         var jobManager = Context.GetService<ApplicationThread>();
         PartialHierarchy newPartialHierarchy;
         if (PartialHierarchy.TryMarkErrorAsRetrying(pId, out newPartialHierarchy))
         {
            PartialHierarchy = newPartialHierarchy;

            DocumentNodeHandle<SourcePartialHierarchyImpl> nodeHandle = new DocumentNodeHandle<SourcePartialHierarchyImpl>(this);
            jobManager.InvokeAsynchronously(CreateRetryInvocation(jobManager, pId, nodeHandle));
         }
      }

      /// <summary>
      /// Produces a view with a Keys column and a Values column for the level just below the given
      /// path, limited to rows whose upper levels equal the path values. The path must be shorter
      /// than the level count, or the array index below throws.
      /// </summary>
      public ViewHandle QueryForNodes(List<object> path)
      {
         var table = Context.GetAncestor<DataTable>();
         var metadataHierarchy = GetMetadataHierarchyColumn().ImplementationHierarchy;
         // If we have a.e1.b.e2.c.e3 and we have a path [a,b] we should generate
         // SELECT e2,'e3' FROM a WHERE e1 = 'a' AND e2 = 'b';

         var typeCheckedHierarchy = HierarchyExpressionParsed.Create(metadataHierarchy.Expression);
         int levelCount = typeCheckedHierarchy.LevelExpressions.Count;
         var renamedExpressions = new string[levelCount];
         var originalExpressions = new string[levelCount];
         var sourceTypes = new DataType[levelCount];
         for (int i = 0; i < levelCount; i++)
         {
            var originalExpression = typeCheckedHierarchy.LevelExpressions[i];
            ColumnExpressionParsed renamedExpression;
            // The key form of a level is its rewritten key expression when a rewrite exists, and
            // otherwise the original expression. Keys are used both to select and to filter, and
            // the original expression gives the displayed value.
            if (!originalExpression.TryRewriteKeyExpression(table, out renamedExpression))
            {
               renamedExpression = originalExpression;
            }

            // Both forms are qualified with the table name so they resolve against that table in
            // the generated view.
            renamedExpression = renamedExpression.QualifyNames(table.Name);
            originalExpression = originalExpression.QualifyNames(table.Name);
            originalExpressions[i] = originalExpression.Expression;
            renamedExpressions[i] = renamedExpression.Expression;
            sourceTypes[i] = metadataHierarchy.GetLevelDataType(i);
         }

         // The path length picks the level to fetch. An empty path queries level 0; a path of two
         // values queries level 2, which is the third level.
         string destinationExpression = renamedExpressions[path.Count]; // key
         string sourceDestination = originalExpressions[path.Count]; // value

         var sb = new System.Text.StringBuilder();
         // The column order Keys then Values matters: ExtractNodes reads column 0 as the key and
         // column 1 as the value.
         sb.Append("CREATE VIEW hierarchyNodes AS SELECT ");
         sb.Append(destinationExpression).Append(" AS ").AppendIdentifier("Keys");
         sb.Append(", ");
         sb.Append(sourceDestination).Append(" AS ").AppendIdentifier("Values");
         sb.Append(" FROM ").AppendIdentifier(table.Name);

         // An empty path produces no WHERE clause, so every row of the table contributes a
         // top-level node.
         if (path.Count > 0)
         {
            sb.Append(" WHERE ");
            // The joining string starts empty, so " AND " is written only between conditions. Two
            // path values give the shape "SN(k0 = c0, False) AND SN(k1 = c1, False)".
            string joiningString = string.Empty;
            for (int i = 0; i < path.Count; i++)
            {
               sb.Append(joiningString);
               joiningString = " AND ";
               sb.Append("SN(").Append(renamedExpressions[i]).Append(" = ");
               // Each path value is formatted as a constant according to its level's data type,
               // through FormatConstantVisitor.
               var formatConstantVisitor = new FormatConstantVisitor(path[i]);
               sb.Append(sourceTypes[i].Accept(formatConstantVisitor));
               sb.Append(", False)");

            }
         }

         var query = CreateViewExpressionParsed.Create(sb.ToString());

         // Type checking sees the table itself and also its table group.
         var context = new QualifiedTypeCheckContext(table, null);
         context.Add(table.TableGroup);

         var checkedQuery = query.CreateTypecheckedExpression(context, table.Name);

         var dataManager = Context.GetService<DataManager>();
         var parameters = new Dictionary<string, string>();
         // The query is run with an empty parameter dictionary.
         return ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, checkedQuery, parameters);
      }

      /// <summary>
      /// Reads every row; the int.MaxValue row limit means no cap. Rows whose first value is null
      /// are skipped, so the result can hold fewer nodes than the view has rows.
      /// </summary>
      internal static List<HierarchyNodeInfo> ExtractNodes(ViewHandle viewHandle)
      {
         var foundNodes = new List<HierarchyNodeInfo>();
         // The reader and anything it registers in the disposable collection are released when
         // these using blocks end.
         using (var disposables = new DisposableCollection())
         using (var result = viewHandle.CreateReader(disposables, int.MaxValue))
         {
            var cursors = result.Columns.Select(c => c.Cursor).ToList();
            while (result.MoveNext())
            {
               var currentValues = cursors.Select(c => c.CurrentDataValue.ValidValue).ToList();
               if (currentValues[0] != null)
               {
                  foundNodes.Add(new HierarchyNodeInfo(currentValues[0], currentValues[1]));
               }
            }
         }
         return foundNodes;
      }

      internal override void AddHistoryForColumnsThatAreReallyInTheTree(DataHistoryBuilder builder)
      {
         // Adds the column name and the raw expression as history details.
         builder.AddDetail(Resources.DataTableHistory_IncludedHierarchy, Name);
         builder.AddDetail(Resources.DataTableHistory_Expression, expression);
      }

      internal override ValidationResult IsValidCompute()
      {
         // We have already done this check earler when we create the temporary data cache table.
         return ValidationResult.Valid;
      }

      internal override Trigger IsValidTrigger()
      {
         // We have already done this check earler when we create the temporary data cache table.
         return Trigger.NeverTrigger;
      }

      /// <summary>
      /// Assigns the new hierarchy only when TryInsertError reports a change. Otherwise the current
      /// value stays as it is.
      /// </summary>
      internal void UpdateHierarchyWithError(PartialHierarchyNodeId nodeId, ViewHandleError error)
      {
         PartialHierarchy newPartialHierarchy;
         if (PartialHierarchy.TryInsertError(nodeId, error, out newPartialHierarchy))
         {
            PartialHierarchy = newPartialHierarchy;
         }
      }

      /// <summary>
      /// Same pattern as UpdateHierarchyWithError: the found nodes replace the node's missing state
      /// only when TryInsertNodes succeeds.
      /// </summary>
      internal void UpdateHierarchy(PartialHierarchyNodeId nodeId, List<HierarchyNodeInfo> nodes)
      {
         PartialHierarchy newPartialHierarchy;
         if (PartialHierarchy.TryInsertNodes(nodeId, nodes, out newPartialHierarchy))
         {
            PartialHierarchy = newPartialHierarchy;
         }
      }

      /// <summary>
      /// A cached column whose hierarchy name differs from this column's Name is cloned under Name,
      /// keeping its expression. A matching name returns the same instance.
      /// </summary>
      protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
      {
         if (!coreColumn.ImplementationHierarchy.Name.EqualsOrdinal(Name))
         {
            return coreColumn.Clone(Name, coreColumn.ImplementationHierarchy.Expression);
         }
         return coreColumn;
      }

      /// <summary>
      /// Properties not held by this container fall back to the producer's metadata hierarchy.
      /// </summary>
      protected override IDataPropertiesAccessor GetBackupDataPropertyContainer()
      {
         return GetMetadataHierarchyColumn().ImplementationHierarchy;
      }

      protected override DataColumnType? GetColumnType()
      {
         return DataColumnType.Hierarchy;
      }

      /// <summary>
      /// Builds the core column over MainTable and HierarchyTable, so reading those properties here
      /// makes sure they are computed first.
      /// </summary>
      protected override IDataColumn GetCoreColumn()
      {
         // The name comes from the ancestor DataColumn, not from the name field.
         string name = Context.GetAncestor<DataColumn>().Name;

         var parent = Context.GetAncestor<DataTable>();
         var context = QualifiedTypeCheckContext.Create(parent);

         var registry = Context.GetService<GlobalMethodRegistry>();

         // The syntax tree is type checked in Dev, so it should be valid here.
         // Hence no need to type check it here.
         var expressionParsed = HierarchyExpressionParsed.Create(expression);
         List<string> columnNames = new List<string>();
         UniqueNameGenerator generator = new UniqueNameGenerator();
         // One column name per level, taken from the first column referenced by that level's
         // expression. The generator keeps the names distinct, so two levels over the same column
         // get two different names.
         foreach (ColumnExpressionParsed columnExpression in expressionParsed.LevelExpressions)
         {
            string toCreateColumnName = columnExpression.FirstColumnName;
            string columnName = generator.CreateUniqueName(toCreateColumnName);
            columnNames.Add(columnName);
         }

         var coreHierarchyColumn = new CxxDataHierarchyImpl(name, expression, MainTable, HierarchyTable, parent, columnNames, -1, true, registry, context, true);
         return new CachedHierarchyColumn(coreHierarchyColumn);
      }

      /// <summary>
      /// The core column is rebuilt whenever either table property changes.
      /// </summary>
      protected override Trigger GetCoreColumnTrigger()
      {
         return Trigger.CreatePropertyTrigger(this, new[] { PropertyNames.MainTable, PropertyNames.HierarchyTable });
      }

      protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      {
         base.GetObjectData(info, context);

         // Only these two read-only values are persisted, matching what the persistence
         // constructor reads back.
         SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
         SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Expression, expression);
      }

      protected override DataPropertyContainerOverrides GetOverrides()
      {
         return PropertyOverrides;
      }

      /// <summary>
      /// Creates an empty table with three columns per level: Key{i} as a temporary string,
      /// Level{i} with the level's own properties and origin, and Index{i} as a temporary integer.
      /// For two levels the names are Key0, Level0, Index0, Key1, Level1, Index; the last level
      /// uses a plain "Index".
      /// </summary>
      private static ViewHandle ComputeHierarchyTable(DocumentNode node)
      {
         var source = (SourcePartialHierarchyImpl)node;
         var session = source.Context.GetService<CxxSession>();

         var table = node.Context.GetAncestor<DataTable>();
         var context = QualifiedTypeCheckContext.Create(table);

         var registry = source.Context.GetService<GlobalMethodRegistry>();

         // Uses this column's own expression, qualified with the table name and type checked
         // against the ancestor table.
         var checkedExpression = HierarchyExpressionParsed.Create(source.expression).QualifyNames(table.Name).CreateTypecheckedExpression(context, table.Name);

         ImmutableListBuilder<ImmutableDataColumnProperties> properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
         ImmutableListBuilder<ColumnOrigin> columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
         ImmutableListBuilder<string> columnNames = new ImmutableListBuilder<string>();
         int i = 0;

         foreach (var levelProperties in checkedExpression.LevelProperties)
         {
            properties.Add(DataType.String.DefaultProperties);
            columnNames.Add("Key" + i);
            columnOrigins.Add(ColumnOrigin.Temporary);
            properties.Add(levelProperties);
            columnNames.Add("Level" + i);
            columnOrigins.Add(checkedExpression.TypecheckedSyntaxTree.Levels[i].ColumnOrigin);
            // The name for this integer column is added after its properties and origin. All three
            // lists still grow by three per level, so their entries stay aligned by position.
            properties.Add(DataType.Integer.DefaultProperties);
            columnOrigins.Add(ColumnOrigin.Temporary);
            if (i < checkedExpression.LevelCount - 1)
            {
               columnNames.Add("Index" + i);
            }
            else
            {
               columnNames.Add("Index");
            }
            i++;
         }

         var result = CxxCreateViewResult.CreateEmptyTable(session, columnNames.Build(), properties.Build(), columnOrigins.Build());
         return new ViewHandle(result, session, registry);
      }

      /// <summary>
      /// Creates an empty table that starts with an integer __RowId__ column of row-index origin,
      /// followed by a copy of every hierarchy table column prefixed with the data column's name.
      /// For a column named Geo with two levels this gives __RowId__, Geo_Key0, Geo_Level0,
      /// Geo_Index0, Geo_Key1, Geo_Level1, Geo_Index.
      /// </summary>
      private static ViewHandle ComputeMainTable(DocumentNode node)
      {
         var source = (SourcePartialHierarchyImpl)node;
         var session = source.Context.GetService<CxxSession>();

         var registry = source.Context.GetService<GlobalMethodRegistry>();
         var dataColumn = source.Context.GetAncestor<DataColumn>();
         var baseName = dataColumn.Name;
         // Reading HierarchyTable here is why MainTableTrigger watches that property.
         var hierarchyTable = source.HierarchyTable;
         ImmutableListBuilder<ImmutableDataColumnProperties> properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
         ImmutableListBuilder<ColumnOrigin> columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
         ImmutableListBuilder<string> columnNames = new ImmutableListBuilder<string>();
         columnNames.Add("__RowId__");
         properties.Add(DataType.Integer.DefaultProperties);
         columnOrigins.Add(ColumnOrigin.RowIndex);

         for (int i = 0; i < hierarchyTable.ViewResult.ColumnNames.Count; i++)
         {
            properties.Add(hierarchyTable.ViewResult.Properties[i]);
            columnNames.Add(baseName + "_" + hierarchyTable.ViewResult.ColumnNames[i]);
            columnOrigins.Add(hierarchyTable.ViewResult.ColumnOrigins[i]);
         }

         var result = CxxCreateViewResult.CreateEmptyTable(session, columnNames.Build(), properties.Build(), columnOrigins.Build());
         return new ViewHandle(result, session, registry);
      }

      /// <summary>
      /// On the application thread, the forests are folded in list order into a local copy, each
      /// insert building on the previous result. Forests whose insert fails are skipped, and the
      /// property is assigned once, only if at least one insert succeeded.
      /// </summary>
      private static ApplicationInvocation CreateAddPartialHierarchyForestsInvocation(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedForests, DocumentNodeHandle<SourcePartialHierarchyImpl> handle)
      {
         return new ApplicationInvocation(() =>
         {
            var source = handle.LiveNode;
            if (source != null)
            {
               bool didChange = false;
               var hierarchy = source.PartialHierarchy;
               foreach (var forest in fetchedForests)
               {
                  PartialHierarchy result;
                  if (hierarchy.TryInsert(forest.First, forest.Second, out result))
                  {
                     didChange = true;
                     hierarchy = result;
                  }
               }
               if (didChange)
               {
                  source.PartialHierarchy = hierarchy;
               }
            }
         });
      }

      /// <summary>
      /// Defers SpawnJobsIfNeeded to the application thread. It does nothing if no live node
      /// remains for the handle.
      /// </summary>
      private static ApplicationInvocation CreateJobEnqueueInvocation(ApplicationThread applicationThread, IList<HierarchyNodeId> nodeIds, DocumentNodeHandle<SourcePartialHierarchyImpl> handle)
      {
         return new ApplicationInvocation(() =>
         {
            var source = handle.LiveNode;
            if (source != null)
            {
               source.SpawnJobsIfNeeded(applicationThread, nodeIds);
            }
         });
      }

      /// <summary>
      /// Starts from the default overrides and fixes ColumnType to Hierarchy with a trigger that
      /// never fires, so that property is never recomputed from other data.
      /// </summary>
      private static DataPropertyContainerOverrides CreateOverridesStatic()
      {
         var propertyOverrides = GetDefaultPropertyOverridesStatic();
         propertyOverrides["ColumnType"] = new DataPropertyOverride<DataColumnType>(new StatelessPropertyComputer<DataColumnType>(node => { return DataColumnType.Hierarchy; }), Trigger.StatelessNeverTrigger);
         return new DataPropertyContainerOverrides(GetValuePropertyOverridesStatic(), propertyOverrides, containerOverrides);
      }

      /// <summary>
      /// Same deferral pattern as CreateJobEnqueueInvocation, but for a single node that was just
      /// marked as retrying.
      /// </summary>
      private static ApplicationInvocation CreateRetryInvocation(ApplicationThread applicationThread, HierarchyNodeId hierarchyNodeId, DocumentNodeHandle<SourcePartialHierarchyImpl> handle)
      {
         return new ApplicationInvocation(() =>
         {
            var source = handle.LiveNode;
            if (source != null)
            {
               source.SpawnRetryJobIfNeeded(applicationThread, hierarchyNodeId);
            }
         });
      }

      /// <summary>
      /// The hierarchy table depends only on the expression, which is read-only, so no property
      /// change is listed as a dependency.
      /// </summary>
      private static Trigger GetHierarchyTableTrigger(DocumentNode node)
      {
         return Trigger.NeverTrigger;
      }

      private static Trigger GetMainTableTrigger(DocumentNode node)
      {
         return Trigger.CreatePropertyTrigger(node, new[] { PropertyNames.HierarchyTable });
      }

      /// <summary>
      /// Both constructors share this setup. The hierarchy starts from a forest made by
      /// PartialHierarchyForest.CreateMissing, and both tables are computed lazily through their
      /// computers and triggers.
      /// </summary>
      private void InitRuntimeProperties(out AssignableRuntimeProperty<PartialHierarchy> partialHierarchy, out RuntimeProperty<ViewHandle> hierarchyTable, out RuntimeProperty<ViewHandle> mainTable)
      {
         CreateAssignableRuntimeProperty(PropertyNames.PartialHierarchy, out partialHierarchy, new PartialHierarchy(PartialHierarchyForest.CreateMissing()));
         CreateRuntimeProperty(PropertyNames.HierarchyTable, out hierarchyTable, HierarchyTableTrigger, HierarchyTableComputer);
         CreateRuntimeProperty(PropertyNames.MainTable, out mainTable, MainTableTrigger, MainTableComputer);
      }

      /// <summary>
      /// A job is started only when a path can be built to a still missing subtree. Ids whose
      /// subtree was filled in the meantime are skipped, so repeated requests for the same node
      /// start no extra job.
      /// </summary>
      private void SpawnJobIfNeeded(ApplicationThread applicationThread, HierarchyJobManager jobManager, HierarchyNodeId nodeId)
      {
         var pId = (PartialHierarchyNodeId)nodeId;
         var path = new List<object>();
         if (PartialHierarchy.TryBuildPathToMissingSubHierarchy(pId, path))
         {
            jobManager.ExecuteJob(applicationThread, this, pId, path);
         }
      }

      /// <summary>
      /// Every id is checked on its own, in list order, against the same job manager.
      /// </summary>
      private void SpawnJobsIfNeeded(ApplicationThread applicationThread, IList<HierarchyNodeId> nodeIds)
      {
         var jobManager = Context.GetService<HierarchyJobManager>();
         for (int i = 0; i < nodeIds.Count; i++)
         {
            SpawnJobIfNeeded(applicationThread, jobManager, nodeIds[i]);
         }
      }

      /// <summary>
      /// Runs after the node's error has been marked as retrying. It goes through the same
      /// missing-subtree check as ordinary fetches.
      /// </summary>
      private void SpawnRetryJobIfNeeded(ApplicationThread applicationThread, HierarchyNodeId hierarchyNodeId)
      {
         var jobManager = Context.GetService<HierarchyJobManager>();
         SpawnJobIfNeeded(applicationThread, jobManager, hierarchyNodeId);
      }

      /// <summary>
      /// Exposes the document nodes property names used by the <see cref="SourcePartialHierarchyImpl"/> class.
      /// </summary>
      public new abstract class PropertyNames : DataColumnImpl.PropertyNames
      {
         /// <summary>
         /// Initializes a new instance of the <see cref="PropertyNames"/> class.
         /// </summary>
         protected PropertyNames()
         {
         }
         
         /// <summary>
         /// Gets the name of the HierarchyTable property.
         /// </summary>
         public static readonly PropertyName HierarchyTable = CreatePropertyName("HierarchyTable");
         /// <summary>
         /// Gets the name of the MainTable property.
         /// </summary>
         public static readonly PropertyName MainTable = CreatePropertyName("MainTable");
         /// <summary>
         /// Gets the name of the PartialHierarchy property.
         /// </summary>
         public static readonly PropertyName PartialHierarchy = CreatePropertyName("PartialHierarchy");
      }
      /// <summary>
      /// Names of the two persisted read-only properties, kept apart from the public runtime
      /// property names.
      /// </summary>
      private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
      {
         protected PrivatePropertyNames() { }

         public static readonly PropertyName Expression = CreatePropertyName("Expression");
         public static readonly PropertyName Name = CreatePropertyName("Name");
      }
   }
}
