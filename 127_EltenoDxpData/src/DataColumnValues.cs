/*
 * Keeps per-column value information for a data column, such as distinct keys, min and max,
 * invalid rows, formatting and cube metadata, and a factory picks one of four concrete kinds from
 * the table's hierarchy, streaming and external flags. The node owns an undoable child
 * LabelColumnProvider that turns the column's display-value expression into an Id/Labels view: the
 * snapshot kind computes it as a runtime property, the streaming kind through a streaming query.
 * SyncLabelColumnProvider keeps that child's kind in step with the LabelTableIsContinuousStreaming
 * setting, and runs on configure, in a compatibility callback and as an invariant keeper on the
 * TableSource and Expression settings. JoinWithKeyValueView joins a key/value query source with
 * the label view, and cube-related properties are read from column properties with a fallback to
 * connector schema attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Cryptography;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.Visitors;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;

using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using Elteno.Dxp.Data.Formatters;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Hierarchy;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
    /// <summary>
    /// GetObjectData uses version 36.0: when persisting for an earlier version, the serialized type
    /// is set to this abstract base rather than the concrete subclass.
    /// </summary>
    [Serializable]
    [PersistenceVersion(36, 0)]
    internal abstract class DataColumnValues : DocumentNode
    {
        /// <summary>
        /// Keys for the document-node property system; LabelColumnProvider names the undoable child
        /// property below and is also the property watched by invariant and subscription triggers.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames {
            protected PropertyNames() { }

            public static readonly PropertyName MinAndMax2 = CreatePropertyName("MinAndMax2");
            public static readonly PropertyName HasInvalidRows = CreatePropertyName("HasInvalidRows");
            public static readonly PropertyName DistinctKeys2 = CreatePropertyName("DistinctKeys2");
            public static readonly PropertyName DistinctKeys2Impl = CreatePropertyName("DistinctKeys2Impl");
            public static readonly PropertyName LabelColumnProvider = CreatePropertyName("LabelColumnProvider");
        }

        /// <summary>
        /// Child node that produces the label view, a two-column query of Id and Labels over the
        /// table named in the column's display expression; the subclasses differ only in how and
        /// when that view is computed.
        /// </summary>
        [Serializable]
        [NotPersisted]
        protected abstract class LabelColumnProvider : DocumentNode
        {
            public abstract class PropertyNames : DocumentNode.PropertyNames
            {
                protected PropertyNames() { }

                public static readonly PropertyName LabelColumnView = CreatePropertyName("LabelColumnView");
            }


            protected LabelColumnProvider()
            {

            }

            protected LabelColumnProvider(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }


            /// <summary>
            /// Null when the display expression is blank, its table or relation cannot be found, or
            /// type-checking or execution fails.
            /// </summary>
            public abstract ViewHandle LabelColumnView { get; }

            public abstract StreamingSubscriptionHandle SubscribeToStreamingData();

            /// <summary>
            /// The provider must sit below a DataColumn; settings are always read from the nearest
            /// DataColumn ancestor.
            /// </summary>
            protected DisplayValueSettings Settings => Context.GetAncestor<DataColumn>().DisplayValueSettings;


            /// <summary>
            /// Static trigger factory shared by both subclasses, so the label view is recomputed
            /// when the owning column's label-values trigger fires.
            /// </summary>
            protected static Trigger GetLabelColumnViewTrigger(DocumentNode node)
            {
                return ((LabelColumnProvider)node).Context.GetAncestor<DataColumn>().DisplayValueSettings.GetLabelValuesTrigger();
            }


            /// <summary>
            /// Looks up how the owning column relates to the first table named in the display
            /// expression, returning the first element of the first matching path or null when
            /// there is no table, no such table in the DataManager, or no match.
            /// </summary>
            public MatchedColumnRelation GetColumnRelation()
            {
                DataManager dataManager = Context.GetService<DataManager>();
                DataColumn column = Context.GetAncestor<DataColumn>();
                ColumnExpressionParsed expressionParsed = ColumnExpressionParsed.Create(Settings.Expression, column);
                if (expressionParsed.TableNames.Count == 0 || !dataManager.Tables.TryGetValue(expressionParsed.TableNames.First(), out DataTable displayColumnTable))
                {
                    return null;
                }

                // GetMatches may yield null; the null-conditional plus FirstOrDefault turn both
                // "no result" and "empty result" into a null path.
                var relPath = dataManager.ColumnRelations.GetMatches(column.Context.GetAncestor<DataTable>(), ColumnExpressionParsed.Column(column.QualifiedName), displayColumnTable, Enumerable.Empty<ColumnRelationNode>())
                    ?.FirstOrDefault();
                return relPath?.First;
            }

            /// <summary>
            /// Builds the label query and returns it with the table it reads from; every failure
            /// path returns (null, null), and callers test only the table for null.
            /// </summary>
            protected ValueTuple<CreateViewExpressionParsed, DataTable> GetQueryAndTable()
            {
                DataManager dataManager = Context.GetService<DataManager>();
                DataColumn column = Context.GetAncestor<DataColumn>();
                DataTable currentTable = column.Context.GetAncestor<DataTable>();
                DisplayValueSettings settings = column.DisplayValueSettings;

                if (string.IsNullOrWhiteSpace(settings.Expression))
                    return (null, null);

                ColumnExpressionParsed columnBinding = ColumnExpressionParsed.Create(settings.Expression, column);
                // Unqualified names are qualified with the owning table's name before the table
                // lookup below.
                columnBinding = columnBinding.QualifyNames(currentTable.Name);

                // Try to find table for display column.
                if (!dataManager.Tables.TryGetValue(columnBinding.TableNames.First(), out DataTable keyValueTable))
                {
                    return (null, null);
                }

                ColumnExpressionParsed idColumnBinding;
                // Same table: the id side is the column itself, so each row labels its own value.
                if (keyValueTable == currentTable)
                {
                    // The display column table is the same table as the one owning the column.

                    var columnObject = ParsedSelectItem.Column(column.QualifiedName);
                    ParsedSelectItem idColumnObject;
                    // When the table supports the key method, Id is the key of the column rather
                    // than its raw value; otherwise the column values serve directly as Id.
                    if (keyValueTable.Capabilites.SupportsKeyMethod)
                    {
                        idColumnObject = ParsedSelectItem.KeyOf(columnObject);
                    }
                    else
                    {
                        idColumnObject = columnObject;
                    }

                    idColumnBinding = new ColumnExpressionParsed(idColumnObject);
                }
                else
                {
                    // Different table: the id side is the relation's matched expression on the
                    // label table, and without a relation no label view can be built.
                    var columnRelation = GetColumnRelation();
                    if (columnRelation is null)
                    {
                        return (null, null);
                    }

                    idColumnBinding = columnRelation.MatchedExpression;
                }

                // Resulting shape: SELECT idExpr AS Id, labelExpr AS Labels FROM keyValueTable.
                var query = ParsedSelectStatement.Select(
                    idColumnBinding.WithAlias(IdColumnName).SyntaxTree,
                    columnBinding.WithAlias(LabelColumnName).SyntaxTree
                ).From(keyValueTable.Name);

                // A fresh Guid view name is generated on each call.
                return (new CreateViewExpressionParsed(new ParsedCreateViewExpression(Guid.NewGuid().ToString(), query)), keyValueTable);
            }

            /// <summary>
            /// Joins a key/value query source with the label view so every source row can carry a
            /// Labels column; returns null when the joined view fails to type-check or to execute.
            /// </summary>
            public ViewHandle JoinWithKeyValueView(QuerySource keyValueSource)
            {
                var columnRelations = GetColumnRelation();
                var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
                var cxxSession = Context.GetService<CxxSession>();
                var dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();

                //Yeah...ugly, but we need to produce a query source pointing to a view...
                var querySourceOfViewResult = new QuerySourceFromViewHandle(LabelColumnView.ViewResult, globalMethodRegistry, dataPropertyRegistry, cxxSession);

                QualifiedName keyColumnName = new QualifiedName(KeyColumnName, keyValueSource.TableName);
                QualifiedName valueColumnName = new QualifiedName(ValueColumnName, keyValueSource.TableName);
                // The source's Key column is the join side when it exists; otherwise its Values
                // column is used.
                QualifiedName leftColumnName = keyValueSource.QualifiedTypeCheckContext.ContainsColumn(keyColumnName) ? keyColumnName : valueColumnName;

                string condition;
                // With a relation, the Values placeholder in each transform is renamed, the source
                // side to the chosen left column and the matched side to the view's Id, so the
                // condition compares the two transformed expressions; without one it is a plain
                // left = view.Id equality.
                if (columnRelations != null)
                {
                    ColumnExpressionParsed left = columnRelations.SourceTransform.RenameColumn(new QualifiedName(ColumnRelation.ValueColumnName), leftColumnName);
                    // The renamed right column will always be Values
                    ColumnExpressionParsed right = columnRelations.MatchedTransform.RenameColumn(
                        new QualifiedName(ColumnRelation.ValueColumnName),
                        new QualifiedName(IdColumnName, querySourceOfViewResult.TableName)
                    );
                    condition = $"{left.Expression} = {right.Expression}";
                }
                else
                {
                    condition = Localization.FormatInvariant("{0} = {1}",
                        ExpressionUtilities.EscapeQualifiedName(leftColumnName),
                        ExpressionUtilities.EscapeQualifiedName(IdColumnName, querySourceOfViewResult.TableName));
                }

                // keyValueSource is the left side of the LeftSingleMatchJoin and the label view
                // the right.
                var querySourceJoin = new QuerySourceFromJoin(keyValueSource, querySourceOfViewResult, InternalJoinType.LeftSingleMatchJoin, condition);
                var querySourceOfJoin = QueryBuilder.CreateNonAggregated(Guid.NewGuid().ToString(), querySourceJoin);
                // The view's Id column is left out of the output, so the joined rows carry the
                // source columns plus Labels.
                querySourceOfJoin.PropagateAllSourceColumnsExcept(new QualifiedName(IdColumnName, querySourceOfViewResult.TableName));

                // DisplayValues sorts by label text; every other mode sorts by the underlying
                // value.
                if (Settings.SortMode is DisplayValueSortMode.DisplayValues)
                {
                    querySourceOfJoin.AddOrderBySpecification(LabelColumnName, SortOrder.Ascending);
                }
                else
                {
                    querySourceOfJoin.AddOrderBySpecification(ValueColumnName, SortOrder.Ascending);
                }

                // The built query is parsed back into an expression and wrapped in a new uniquely
                // named view.
                var viewQry = QueryExpressionParsed.Create(querySourceOfJoin.Build().GetQuery());

                CreateViewExpressionParsed expr = new CreateViewExpressionParsed(new ParsedCreateViewExpression(Guid.NewGuid().ToString(), viewQry.SyntaxTree));

                // Type-checking needs contexts filled from the join source tree first; only then
                // is the view created in the Cxx session.
                try
                {
                    var queryContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, cxxSession);
                    var querySourceMetadata = new MetadataBuilder(dataPropertyRegistry);
                    querySourceJoin.PopulateContexts(queryContext, querySourceMetadata);
                    var typeCheckedExpression = expr.CreateTypecheckedExpression(queryContext, keyValueSource.TableName);
                    var viewId = CxxCreateViewResult.Create(typeCheckedExpression, querySourceMetadata.Build(), queryContext.Session);
                    return new ViewHandle(viewId, queryContext.Session, queryContext.GlobalMethodRegistry);
                }
                catch (ExpressionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return null;
                }
                catch (QueryExecutionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return null;
                }
            }
        }


        /// <summary>
        /// Provider for non-streaming label tables: the view is a runtime property computed on
        /// demand and recomputed when the label-values trigger fires.
        /// </summary>
        [Serializable]
        [NotPersisted]
        private sealed class SnapshotLabelColumnProvider : LabelColumnProvider
        {
            /// <summary>
            /// Not serialized; both constructors recreate it through InitRuntimeProperties.
            /// </summary>
            [NonSerialized]
            private readonly RuntimeProperty<ViewHandle> labelColumnView;

            public SnapshotLabelColumnProvider()
            {
                InitRuntimeProperties(out labelColumnView);
            }

            private SnapshotLabelColumnProvider(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                InitRuntimeProperties(out labelColumnView);
            }

            public override ViewHandle LabelColumnView => labelColumnView.Value;

            /// <summary>
            /// Snapshot views never stream, so subscribing yields an inert handle.
            /// </summary>
            public override StreamingSubscriptionHandle SubscribeToStreamingData()
            {
                return new DummyStreamingSubscriptionHandle();
            }

            private void InitRuntimeProperties(out RuntimeProperty<ViewHandle> labelColumnView)
            {
                CreateRuntimeProperty(
                    PropertyNames.LabelColumnView,
                    out labelColumnView,
                    GetLabelColumnViewTrigger,
                    ComputeLabelColumnView
                );
            }

            /// <summary>
            /// Computes the label view once: external tables run the query through the external
            /// execution utilities with a log context, while others create the view in the
            /// in-process Cxx session from table metadata; returns null when the query cannot be
            /// built or fails.
            /// </summary>
            private static ViewHandle ComputeLabelColumnView(DocumentNode node)
            {
                var sp = (SnapshotLabelColumnProvider)node;
                DataColumn column = sp.Context.GetAncestor<DataColumn>();
                DataManager dm = sp.Context.GetService<DataManager>();
                var (expressionParsed, table) = sp.GetQueryAndTable();
                if (table == null)
                {
                    return null;
                }

                try
                {
                    // Type-check context is built from the label table, which may differ from the
                    // column's own table.
                    var queryContext = new QualifiedTypeCheckContext(table, null);
                    var expressionTypeChecked = expressionParsed.CreateTypecheckedExpression(queryContext, table.Name);
                    if (table.IsExternal)
                    {
                        var logContext = LogHelper.CreateQueryLogContextFromDocument($"Computing labels for {column.Name}",
                            DataManager.GetDocumentPath(dm));
                        var queryResult = ExternalQueryExecutionUtilities.ExecuteQuery(dm, expressionTypeChecked, logContext);
                        return queryResult;
                    }
                    else
                    {
                        var metadataBuilder = MetadataBuilder.Create(table, true);
                        var queryResult = CxxCreateViewResult.Create(expressionTypeChecked, metadataBuilder.Build(), queryContext.Session);
                        return new ViewHandle(queryResult, queryContext.Session, queryContext.GlobalMethodRegistry);
                    }
                }
                catch (ExpressionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return null;
                }
                catch (QueryExecutionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return null;
                }
            }
        }


        /// <summary>
        /// Provider used when the label table is continuously streaming; its value arrives through
        /// a streaming sink instead of a one-time computation.
        /// </summary>
        [Serializable]
        [NotPersisted]
        private sealed class StreamingLabelColumnProvider : LabelColumnProvider
        {
            /// <summary>
            /// Not serialized; recreated in both constructors so deserialized instances get a
            /// working streaming property.
            /// </summary>
            [NonSerialized]
            private readonly StreamingProperty<ViewHandle, StreamingLabelColumnProvider> labelColumnView;

            public StreamingLabelColumnProvider()
            {
                InitRuntimeProperties(out labelColumnView);
            }

            private StreamingLabelColumnProvider(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                InitRuntimeProperties(out labelColumnView);
            }

            public override ViewHandle LabelColumnView => labelColumnView.Value;

            public override StreamingSubscriptionHandle SubscribeToStreamingData()
            {
                // Subscribing keeps the streaming query alive and feeding new label views into the
                // property.
                return labelColumnView.Subscribe();
            }

            private void InitRuntimeProperties(out StreamingProperty<ViewHandle, StreamingLabelColumnProvider> labelColumnView)
            {
                // Registers the streamer factory and the shared label-values trigger for the
                // LabelColumnView property.
                CreateStreamingProperty(
                    PropertyNames.LabelColumnView,
                    out labelColumnView,
                    null,
                    CreateLabelColumnViewStreamer,
                    GetLabelColumnViewTrigger
                );
            }

            /// <summary>
            /// Always runs as an external streaming query regardless of table.IsExternal, pushing
            /// each new view into the sink's OnNewValue; returns NotApplicable when the query
            /// cannot be built or fails.
            /// </summary>
            private static StreamingQueryInitializationResult<ViewHandle> CreateLabelColumnViewStreamer(
                StreamingLabelColumnProvider node,
                bool triggeredByUser,
                StreamingPropertySink<ViewHandle> streamingPropertySink
            )
            {
                DataManager dm = node.Context.GetService<DataManager>();
                DataColumn column = node.Context.GetAncestor<DataColumn>();
                var (expressionParsed, table) = node.GetQueryAndTable();
                if (table == null)
                {
                    return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
                }

                try
                {
                    var queryContext = new QualifiedTypeCheckContext(table, null);
                    var expressionTypeChecked = expressionParsed.CreateTypecheckedExpression(queryContext, table.Name);
                    var logContext = LogHelper.CreateQueryLogContextFromDocument($"Computing labels for {column.Name}",
                        DataManager.GetDocumentPath(dm));
                    return ExternalQueryExecutionUtilities.ExecuteStreamingQuery(dm, expressionTypeChecked, triggeredByUser, streamingPropertySink.OnNewValue, logContext);
                }
                catch (ExpressionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
                }
                catch (QueryExecutionException _)
                {
                    // Expression error and no calculation, treat it as not computable.
                    return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
                }
            }
        }

        /// <summary>
        /// Key and Values are the column names looked for on the key/value sources passed to
        /// JoinWithKeyValueView; Id and Labels are the aliases of the label view's columns.
        /// </summary>
        protected const string KeyColumnName = "Key";
        protected const string ValueColumnName = "Values";
        protected const string IdColumnName = "Id";
        protected const string LabelColumnName = "Labels";

        /// <summary>
        /// Undoable child, null at creation; SyncLabelColumnProvider creates or replaces it.
        /// </summary>
        private readonly UndoableProperty<LabelColumnProvider> labelColumnProvider;

        protected DataColumnValues()
        {
            CreateProperty(
                PropertyNames.LabelColumnProvider,
                out labelColumnProvider,
                null
            );
        }

        /// <summary>
        /// Only non-persistence, non-clone, non-fragment serialization carries the provider,
        /// matching GetObjectData; otherwise it starts null and is rebuilt by
        /// SyncLabelColumnProvider on configure.
        /// </summary>
        protected DataColumnValues(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (!context.IsPersistenceOrCloneOrFragmentSerialization())
            {
                DeserializeProperty(info, context, PropertyNames.LabelColumnProvider, out labelColumnProvider);
            }
            else
            {
                CreateProperty(
                    PropertyNames.LabelColumnProvider,
                    out labelColumnProvider,
                    null
                );
            }
        }


        /// <summary>
        /// Sync runs after base configuration so the provider matches the settings once the node is
        /// in place.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            SyncLabelColumnProvider();
        }

        /// <summary>
        /// Registers a configure callback so the provider is synced during compatibility
        /// configuration as well.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback, true);
        }

        private static void CompatibilityCallback(CompatibilityItemCollection compatibilityItems, DocumentNode node)
        {
            ((DataColumnValues)node).SyncLabelColumnProvider();
        }

        /// <summary>
        /// Invariant keeper: changing TableSource or Expression on the column's
        /// DisplayValueSettings re-runs SyncLabelColumnProvider, and LabelProvider enforces it
        /// before each read.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            DataColumn column = Context.GetAncestor<DataColumn>();
            base.DeclareInternalEventHandlers(eventManager);
            eventManager.AddInvariantKeeper(
                SyncLabelColumnProvider,
                PropertyNames.LabelColumnProvider,
                Trigger.CreatePropertyTrigger(column.DisplayValueSettings, DisplayValueSettings.PropertyNames.TableSource, DisplayValueSettings.PropertyNames.Expression)
            );
        }

        /// <summary>
        /// Creates a provider when there is none and an expression exists, or swaps its kind when
        /// the streaming flag disagrees; an existing provider is kept even after the expression is
        /// cleared.
        /// </summary>
        private void SyncLabelColumnProvider()
        {
            if (labelColumnProvider.Value == null && string.IsNullOrEmpty(DataColumn.DisplayValueSettings.Expression))
                return;

            // Equality means a mismatch: flag true with a snapshot provider gives true == true,
            // replace with streaming; flag false with a streaming provider gives false == false,
            // replace with snapshot; flag false with a snapshot provider gives false == true,
            // keep.
            if (labelColumnProvider.Value == null
                ||
                (DataColumn.DisplayValueSettings.LabelTableIsContinuousStreaming == labelColumnProvider.Value is SnapshotLabelColumnProvider))
            {
                labelColumnProvider.Value = CreateLabelColumnProvider(DataColumn);
            }
        }

        private static LabelColumnProvider CreateLabelColumnProvider(DataColumn column)
        {
            if (column.DisplayValueSettings.LabelTableIsContinuousStreaming)
            {
                return new StreamingLabelColumnProvider();
            }
            else
            {
                return new SnapshotLabelColumnProvider();
            }
        }

        /// <summary>
        /// These three simply forward to the owning column and its properties.
        /// </summary>
        public IComparer Comparer => DataColumn.Properties.Comparer;
        public DataType DataType => DataColumn.DataType;
        public IDataFormatter Formatter => DataColumn.Properties.Formatter;

        /// <summary>
        /// Cube entity kind is a string supplied by subclasses through GetCubeEntityType and
        /// compared to fixed names.
        /// </summary>
        public bool IsCubeHierarchy => GetCubeEntityType() == "Hierarchy";

        public bool IsCubeHierarchyLevel => GetCubeEntityType() == "Level";

        public bool IsCubeMeasure => GetCubeEntityType() == "Measure";

        public bool IsNamedSet => GetCubeEntityType() == "NamedSet";

        /// <summary>
        /// For a named set the evaluation-context property is required and a missing one throws;
        /// only the exact value "Dynamic" counts.
        /// </summary>
        public bool IsDynamicNamedSet
        {
            get
            {
                if (!IsNamedSet) return false;
                if (!TryGetProperty("NamedSetEvaluationContext", out string result))
                    throw ExceptionHelper.InvalidOperation("NamedSetEvaluationContext property not set for named set.");
                return result == "Dynamic";
            }
        }

        /// <summary>
        /// Parses a comma-separated list, trimming entries and dropping blanks: "Sales, ,Costs "
        /// gives "Sales" and "Costs"; the result is evaluated lazily on each enumeration.
        /// </summary>
        public IEnumerable<string> MeasureGroupNames
        {
            get
            {
                if (!TryGetProperty("MeasureGroupName", out string resultString)) return Array.Empty<string>();
                if (String.IsNullOrEmpty(resultString)) return Array.Empty<string>();
                return resultString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length != 0);
            } 
        }

        /// <summary>
        /// Yields a name only when there is exactly one: "A" gives "A", while "A,B" returns null on
        /// the second entry, and an empty list gives null.
        /// </summary>
        public string? MeasureGroupName
        {
            get
            {
                string? mg = null;
                foreach (var t in MeasureGroupNames)
                {
                    if (mg != null) return null;
                    mg = t;
                }

                return mg;
            }
        }


        /// <summary>
        /// Without a dedicated min/max method, min and max are derived from distinct values; either
        /// source counts as support.
        /// </summary>
        public bool IsMinAndMaxBasedOnDistinctValues => !SupportsMinMaxMethod;
        public bool SupportsMinAndMax => SupportsMinMaxMethod || SupportsDistinctValues;

        protected DataColumn DataColumn => Context.GetAncestor<DataColumn>();
        protected DataTable DataTable => Context.GetAncestor<DataTable>();

        public abstract DistinctKeys DistinctKeysSnapshot { get; }
        public abstract DistinctKeys DistinctKeys2 { get; }
        public abstract bool HasInvalidRows { get; }
        public virtual bool GetHasInvalidRows(bool useMinAndMax) { return HasInvalidRows; }
        public abstract bool HasValidRows { get; }
        public abstract bool IsDistinctKeysMaterialized { get; }
        public abstract bool IsExternal { get; }
        public abstract MinAndMax MinAndMax2 { get; }
        public abstract bool SupportsDistinctValues { get; }
        public abstract bool UseSortOrderDefinedByExternalSystem { get; }
        protected abstract bool SupportsMinMaxMethod { get; }

        /// <summary>
        /// Priority is hierarchy, then streaming, then external, then in-memory: isExternal and
        /// isStreaming both true gives StreamingInDbDataColumnValues.
        /// </summary>
        public static DataColumnValues Create(bool isExternal, bool isHierarchy, bool isStreaming)
        {
            if (isHierarchy)
            {
                return new HierarchyDataColumnValues();
            }
            else if (isStreaming)
            {
                return new StreamingInDbDataColumnValues();
            }
            else if (isExternal)
            {
                return new SnapshotInDbDataColumnValues();
            }

            return new InMemoryDataColumnValues();
        }

        /// <summary>
        /// Keeps this instance when its concrete type already fits the flags (the external case
        /// also requires non-streaming, the in-memory case all three flags false); otherwise
        /// returns a new instance from Create, which carries no state over.
        /// </summary>
        public DataColumnValues UpdateForNewTable(bool isExternal, bool isHierarchy, bool isStreaming)
        {
            if (isHierarchy && this is HierarchyDataColumnValues)
            {
                return this;
            }
            else if (isStreaming && this is StreamingInDbDataColumnValues)
            {
                return this;
            }
            else if (isExternal && !isStreaming && this is SnapshotInDbDataColumnValues)
            {
                return this;
            }
            else if (!isHierarchy && !isStreaming && !isExternal && this is InMemoryDataColumnValues)
            {
                return this;
            }

            return Create(isExternal, isHierarchy, isStreaming);
        }

        /// <summary>
        /// This method is designed to be overridden by subclasses who can "supply" the distinct keys it in another way than
        /// by first reading all keys and inserting into the <see cref="DistinctKeys2"/>.
        /// </summary>
        /// <returns>null, if this instance of <see cref="DataColumnValues"/> does not have any special way of creating the keys</returns>
        public virtual Func<DataColumnValues, int> GetDistinctKeysMaterializer()
        {
            return null;
        }

        /// <summary>
        /// This method is designed to be overridden by subclasses who can "supply" the min max in another way than by first getting the distinct data
        /// and manually iterate over it to figure out the min max.
        /// </summary>
        /// <returns>null, if this instance of <see cref="DataColumnValues"/> does not have any special way of getting the min max</returns>
        public virtual Func<DataColumnValues, MinAndMax> GetMinMaxMaterializer()
        {
            return null;
        }

        /// <summary>
        /// Combines a subscription to the label provider's streaming data with the subclass's own
        /// distinct-key subscription; the dynamic handle watches the LabelColumnProvider property
        /// so the provider it subscribes to can follow replacements, and a null provider gets an
        /// inert handle.
        /// </summary>
        public StreamingSubscriptionHandle SubscribeToDistinctKeys()
        {
            DynamicStreamingSubscriptionHandle<DataColumnValues, LabelColumnProvider> labelHandle = new DynamicStreamingSubscriptionHandle<DataColumnValues, LabelColumnProvider>(
                    this,
                    dcv => new LabelColumnProvider[] { dcv.LabelProvider },
                    provider => provider?.SubscribeToStreamingData() ?? new DummyStreamingSubscriptionHandle(),
                    Trigger.CreatePropertyTrigger(this, PropertyNames.LabelColumnProvider)
            );
            return new AggregatedStreamingSubscriptionHandle(new StreamingSubscriptionHandle[]
            {
                labelHandle,
                SubscribeToDistinctKeysCore()
            });
        }

        /// <summary>
        /// Default for kinds that have nothing to stream for distinct keys.
        /// </summary>
        protected virtual StreamingSubscriptionHandle SubscribeToDistinctKeysCore()
        {
            return new DummyStreamingSubscriptionHandle();
        }

        public virtual StreamingSubscriptionHandle SubscribeToMinAndMax()
        {
            return new DummyStreamingSubscriptionHandle();
        }

        /// <summary>
        /// Typed wrapper over the private lookup: a found value is cast to T, which throws if the
        /// stored object has another type (schema attributes are strings), and a miss yields
        /// default(T) and false.
        /// </summary>
        public bool TryGetProperty<T>(string propertyName, out T value)
        {
            if (this.TryGetProperty(propertyName, out object val))
            {
                value = (T)val;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Enforces the LabelColumnProvider invariant before reading, so the value reflects current
        /// display settings; it can still be null when no expression is set.
        /// </summary>
        protected LabelColumnProvider LabelProvider
        {
            get
            {
                this.EnsureInvariantHolds(PropertyNames.LabelColumnProvider);
                return labelColumnProvider.Value;
            }
        }

        /// <summary>
        /// Writes the provider only outside persistence, clone and fragment serialization, the same
        /// condition the deserializing constructor checks.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if (context.GetPersistingVersion().IsLessThan(36, 0)) {
                info.SetType(typeof(DataColumnValues));
            }

            if (!context.IsPersistenceOrCloneOrFragmentSerialization())
            {
                SerializeProperty(info, context, labelColumnProvider);
            }
        }

        /// <summary>
        /// Lookup order: the column's own properties first, then attributes of the matching
        /// hierarchy or column in the connector producer's schema, found by ExternalId; false when
        /// there is no connector producer, no ExternalId, no schema entry or no such attribute.
        /// </summary>
        private bool TryGetProperty(string propertyName, out object value)
        {
            if (this.DataColumn.Properties.TryGetProperty(propertyName, out value)) return true;

            if (!(this.DataTable.Producer is IConnectorInDbColumnProducer producer))
            {
                // We don't have any producer to fall back on.
                value = null;
                return false;
            }


            IDictionary<string, string> attributes = null;
            if (this.DataColumn.ExternalId != null)
            {
                if (this.DataColumn.IsHierarchyColumn)
                {
                    if (producer.TableSchema.Hierarchies.TryGet(this.DataColumn.ExternalId, out DataHierarchySchema hierarchyInfo))
                        attributes = hierarchyInfo.Attributes;
                }
                else
                {
                    if (producer.TableSchema.Columns.TryGet(this.DataColumn.ExternalId, out DataColumnSchema columnInfo))
                        attributes = columnInfo.Attributes;
                }
            }

            if (attributes != null && attributes.TryGetValue(propertyName, out string val))
            {
                value = val;
                return true;
            }

            value = null;
            return false;
        }

        protected abstract string GetCubeEntityType();

        public abstract object GetValueForKey(object key);
        public abstract string GetFormattedValueForKey(object key);

        public abstract Range FindNumericRange();
        /// <summary>
        /// Returns the column of keys and reports through the out flag whether those keys are
        /// already distinct and sorted.
        /// </summary>
        public abstract CxxDataColumn GetKeysColumn(out bool isDistinctAndSorted);
    }
}
