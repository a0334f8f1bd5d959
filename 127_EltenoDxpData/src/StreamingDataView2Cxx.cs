/*
 * Serves a data view whose results arrive as streaming query values instead of being computed in
 * one pass. Up to three streaming queries feed it: fallback columns with marking computed inside
 * the main query, columns with marking removed, and a separate marking query. The view's marking
 * mode decides which of them apply. The two column streams are unsorted, so each feeds a runtime
 * property that re-applies the definition's ORDER BY in process over the delivered view. Both
 * constructors must call InitRuntimeProperties before any property is read, and
 * SubscribeToStreamingData ties the base subscription together with the three streaming
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Marked not persisted and serializable at once: the deserialization constructor rebuilds
    /// every runtime and streaming property, because none of them are restored from serialized
    /// data.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class StreamingDataView2Cxx : DataView2Cxx
    {
        /// <summary>
        /// Names for the unsorted streaming values, kept private because only the sorting triggers
        /// in this class read them; the public sorted results use the base PropertyNames instead.
        /// </summary>
        private abstract class PrivatePropertyNames : PropertyNames
        {
            public static readonly PropertyName ColumnsFallbackBeforeSorting = CreatePropertyName("ColumnsFallbackBeforeSorting");

            public static readonly PropertyName ColumnsWithoutMarkingBeforeSorting = CreatePropertyName("ColumnsWithoutMarkingBeforeSorting");
        }

        /// <summary>
        /// Held in static readonly fields so one delegate instance per declarer or computer is
        /// shared by all views; each one receives the view as a DocumentNode and casts it back.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ColumnsFallbackAfterSortingTrigger =
            ColumnsFallbackAfterSortingTrigger_;

        private static readonly StatelessPropertyComputer<ViewHandle> 
            ColumnsFallbackAfterSortingCompute = ColumnsFallbackAfterSortingCompute_;

        private static readonly StatelessDependencyDeclarer ColumnsWithoutMarkingAfterSortingTrigger =
            ColumnsWithoutMarkingAfterSortingTrigger_;

        private static readonly StatelessPropertyComputer<ViewHandle>
            ColumnsWithoutMarkingAfterSortingCompute = ColumnsWithoutMarkingAfterSortingCompute_;

        /// <summary>
        /// Raw streamed column result with marking computed inside the query, before sorting; it is
        /// only filled in BeforeAggregation marking mode.
        /// </summary>
        private readonly StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingColumnsFallback;
        /// <summary>
        /// Sorted form of streamingColumnsFallback, exposed as ColumnsWithMarkingFallback and also
        /// used to judge live validity.
        /// </summary>
        private readonly RuntimeProperty<ViewHandle> columnsFallbackAfterSorting;

        /// <summary>
        /// Raw streamed column result built from the definition with marking removed; it is filled
        /// in every mode except BeforeAggregation.
        /// </summary>
        private readonly StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingColumnsWithoutMarking;
        private readonly RuntimeProperty<ViewHandle> columnsWithoutMarkingAfterSorting;

        /// <summary>
        /// Marking result for SeparateQuery mode; it has no sorting stage and is exposed directly
        /// as Marking.
        /// </summary>
        private readonly StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingMarking;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public StreamingDataView2Cxx(DataTable mainTable, string name, Data.Expressions.QueryExpressionParsed expression,
            DataViewAggregationBehavior aggregationBehavior, IEnumerable<DataTable> sourceTables, IEnumerable<DataView2> sourceViews,
            IDictionary<Visuals.AxisInformation, DataView2> hierarchyTables, IDictionary<Visuals.AxisInformation, DataView2> hierarchyTablesInOverExpressions,
            IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections,
            DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset)
            : base(mainTable, name, expression, aggregationBehavior, sourceTables, sourceViews, hierarchyTables, hierarchyTablesInOverExpressions,
                columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset)
        {
            // The properties are passed as out arguments because readonly fields can only be
            // assigned in a constructor, and a readonly field may be passed as out only from
            // there.
            InitRuntimeProperties(out streamingColumnsFallback, out columnsFallbackAfterSorting,
                out streamingColumnsWithoutMarking, out columnsWithoutMarkingAfterSorting, out streamingMarking);
        }

        /// <summary>
        /// Runtime properties are not part of the serialized state, so they are created again
        /// exactly as in the public constructor.
        /// </summary>
        private StreamingDataView2Cxx(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This constructor is used when we deserialize an object of this type.
            InitRuntimeProperties(out streamingColumnsFallback, out columnsFallbackAfterSorting,
                out streamingColumnsWithoutMarking, out columnsWithoutMarkingAfterSorting, out streamingMarking);
        }

        /// <inheritdoc/>
        protected override ViewHandle ColumnsWithMarkingFallback => columnsFallbackAfterSorting.Value;

        /// <inheritdoc/>
        protected override ViewHandle ColumnsWithoutMarking => columnsWithoutMarkingAfterSorting.Value;

        /// <inheritdoc/>
        protected override ViewHandle Marking => streamingMarking.Value;

        /// <inheritdoc/>
        public override StreamingSubscriptionHandle SubscribeToStreamingData()
        {
            // All four handles are bundled, the base one first, so one subscription keeps every
            // stream alive, including streams whose query returns not-applicable for the current
            // marking mode.
            return new AggregatedStreamingSubscriptionHandle(new List<StreamingSubscriptionHandle>
            {
                base.SubscribeToStreamingData(),
                streamingColumnsFallback.Subscribe(),
                streamingColumnsWithoutMarking.Subscribe(),
                streamingMarking.Subscribe()
            });
        }
        
        /// <inheritdoc/>
        public override void ForceComputation()
        {
            // Forces only the source views; this view's own results come from streams and are not
            // computed here.
            foreach (var sourceDataView in SourceDataViews)
            {
                sourceDataView.ForceComputation();
            }
        }

        /// <inheritdoc/>
        public override ViewHandle TryGetCxxViewHandleWithoutMarking()
        {
            // We don't want a view handle in case of streaming data
            return null;
        }

        /// <summary>
        /// Only the fallback column property is checked, so in modes where the without-marking or
        /// marking queries carry the data, their state plays no part in this answer.
        /// </summary>
        protected override bool IsEvaluatedAndValidInLiveCore()
        {
            return columnsFallbackAfterSorting.IsEvaluatedAndValidInLive;
        }

        /// <summary>
        /// Query function for streamingColumnsFallback, called with the view, whether a user
        /// triggered the run, and the sink that receives streamed values.
        /// </summary>
        private static StreamingQueryInitializationResult<ViewHandle> ExecuteFallbackStreamingQuery(
            StreamingDataView2Cxx dataView,
            bool triggeredByUser,
            StreamingPropertySink<ViewHandle> streamingPropertySink)
        {
            var viewDefinition = dataView.ViewDefinition;

            // The fallback query only runs when marking is computed before aggregation, inside it. In the other modes the
            // without-marking and marking properties take over, so exactly one of fallback or
            // without-marking is applicable for a given marking mode.
            if (viewDefinition.MarkingMode != DataViewMarkingComputation.BeforeAggregation)
            {
                return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
            }

            return ExecuteStreamingQuery(dataView, triggeredByUser, streamingPropertySink, viewDefinition);
        }

        private static StreamingQueryInitializationResult<ViewHandle> ExecuteWithoutMarkingStreamingQuery(
            StreamingDataView2Cxx dataView,
            bool triggeredByUser,
            StreamingPropertySink<ViewHandle> streamingPropertySink)
        {
            // This is the mirror of the fallback check. It runs only when marking is computed outside
            // the main query, and it uses the definition with marking removed.
            if (dataView.ViewDefinition.MarkingMode == DataViewMarkingComputation.BeforeAggregation)
            {
                return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
            }

            return ExecuteStreamingQuery(dataView, triggeredByUser, streamingPropertySink,
                dataView.ViewDefinitionWithoutMarking);
        }

        /// <summary>
        /// Shared runner for both column streams; viewDefinition picks which query is sent. The
        /// checks run in a fixed order and the first one that matches decides the result.
        /// </summary>
        private static StreamingQueryInitializationResult<ViewHandle> ExecuteStreamingQuery(StreamingDataView2Cxx dataView,
            bool triggeredByUser, StreamingPropertySink<ViewHandle> streamingPropertySink, DataViewDefinition2 viewDefinition)
        {            
            // A definition still waiting for data gives an awaiting result, not an empty table, so
            // no query is started.
            if (viewDefinition.WaitingForData)
            {
                return new AwaitingStreamingDataStreamingQueryInitializationResult<ViewHandle>();
            }

            var createViewExpressionTypeChecked = viewDefinition.ExpressionHandle;

            // A filter that could not be translated yields a static empty table with the
            // definition's column shape and a filter translation error attached.
            if (viewDefinition.HasFilteringTranslationIssue)
            {
                return
                    new StaticStreamingQueryInitializationResult<ViewHandle>(
                        dataView.BuildEmptyTable(createViewExpressionTypeChecked,
                            new Access.Adapters.DataAdapterFilterTranslationError()));
            }

            // Sources are checked one at a time, each for both conditions. For example, if source
            // A has evaluation errors and a later source B is awaiting data, the result is a
            // static empty table from A, and B is never examined.
            foreach (var sourceDataView in dataView.SourceDataViews)
            {
                if (sourceDataView.IsAwaitingStreamingData())
                {
                    return new AwaitingStreamingDataStreamingQueryInitializationResult<ViewHandle>();
                }

                var viewEvaluationErrors = new List<ViewHandleError>();
                sourceDataView.GetViewEvaluationErrors(viewEvaluationErrors);
                if (viewEvaluationErrors.Count > 0)
                {
                    // This empty table carries no error of its own; the errors stay on the source
                    // view.
                    return
                        new StaticStreamingQueryInitializationResult<ViewHandle>(
                            dataView.BuildEmptyTable(createViewExpressionTypeChecked));
                }
            }

            DataManager dataManager = dataView.Context.GetService<DataManager>();
            string owningVisualizationName = dataView.GetOwningVisualizationName();
            string documentPath = DataManager.GetDocumentPath(dataView);
            // The log context tags the query as a columns computation along with the document path
            // and owning visualization, matching "MarkingCompute" in the marking query.
            IDictionary<string, string> logContext = Access.LogHelper.CreateQueryLogContextFromVisualization("ColumnsCompute",
                documentPath, owningVisualizationName);

            // The DBAPI query queueing system doesn't handle db-api queries with no order 
            // by clause. But it supports order by queries over derived queries. Until that restriction is lifted and the queueing system uses  
            // the order by expression from the initial expression handle we're forced to remove the order by from the "aggregating" one.
            
            var select = createViewExpressionTypeChecked.TypecheckedSyntaxTree.Query;
            // ORDER BY is dropped only when the query also groups and the root table cannot run
            // ordered aggregated queries; SortColumns later re-applies the ORDER BY from the
            // definition's own expression, so the final order is restored.
            if(select.GroupBy != null && select.OrderBy != null && !dataView.GetRootTable().Capabilites.SupportsOrderedAggregatedQueries)
            {
                select = select.WithoutOrderBy();
                // The rebuilt expression keeps the original view name and used preprocessor
                // variables; only the select statement changes.
                var checkedExpression = Expressions.SyntaxTree.Typechecked.TypeCheckedCreateViewExpression.CreateFromSelectStatement(createViewExpressionTypeChecked.ViewName, select);
                createViewExpressionTypeChecked = new Expressions.CreateViewExpressionTypeChecked(checkedExpression, checkedExpression.ToString, createViewExpressionTypeChecked.UsedPreprocessorVariables);
            }

            // The sink's OnNewValue is passed as the callback, so each value the query streams is
            // pushed into the streaming property and in turn fires its sorting trigger.
            return Access.QueryExecution.ExternalQueryExecutionUtilities.ExecuteStreamingQuery(dataManager,
                createViewExpressionTypeChecked, triggeredByUser, streamingPropertySink.OnNewValue, logContext);
        }

        /// <summary>
        /// Query function for streamingMarking; it runs only in SeparateQuery mode and otherwise
        /// reports not-applicable.
        /// </summary>
        private static StreamingQueryInitializationResult<ViewHandle> ExecuteMarkingStreamingQuery(StreamingDataView2Cxx dataView,
            bool triggeredByUser, StreamingPropertySink<ViewHandle> streamingPropertySink)
        {
            var viewDefinition = dataView.ViewDefinition;

            if (viewDefinition.MarkingMode != DataViewMarkingComputation.SeparateQuery)
            {
                return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
            }

            // With no marking expressions there is nothing to query, and the result is reported as
            // awaiting data rather than an empty table.
            if (viewDefinition.MarkingExpressions.Count == 0)
            {
                return new AwaitingStreamingDataStreamingQueryInitializationResult<ViewHandle>();
            }

            var createViewExpressionTypeChecked = dataView.GetMarkingViewExpression();

            DataManager dataManager = dataView.Context.GetService<DataManager>();
            string owningVisualizationName = dataView.GetOwningVisualizationName();
            string documentPath = DataManager.GetDocumentPath(dataView);
            IDictionary<string, string> logContext = Access.LogHelper.CreateQueryLogContextFromVisualization("MarkingCompute", 
                documentPath, owningVisualizationName);

            return Access.QueryExecution.ExternalQueryExecutionUtilities.ExecuteStreamingQuery(dataManager,
                createViewExpressionTypeChecked, triggeredByUser, streamingPropertySink.OnNewValue, logContext);
        }

        /// <summary>
        /// Used by the fallback and marking streams, so they re-run on changes to selections both
        /// inside and outside the where clauses.
        /// </summary>
        private static Trigger CreateMarkingAndFilteringTrigger(DocumentNode node)
        {
            var triggerFilter = CreateFilteringTrigger(node);

            var triggerMarking = CreateMarkingTrigger(node);

            return Trigger.CreateCompositeTrigger(triggerFilter, triggerMarking);
        }

        /// <summary>
        /// Watches the selections mapper for references outside the where clauses; changes there
        /// affect marking but not filtering.
        /// </summary>
        private static Trigger CreateMarkingTrigger(DocumentNode node)
        {
            var dataView = (StreamingDataView2Cxx)node;

            return Trigger.CreateSubTreeTrigger(dataView.SelectionsOutsideWhereClausesNameMapper,
                typeof(Data.NameMappers.SelectionMapperReference), Data.Columns.MapperReference.PropertyNames.Values);
        }

        /// <summary>
        /// Used alone by the without-marking stream, so marking changes do not re-run that query.
        /// It joins the base triggers with changes to selection references inside the where
        /// clauses.
        /// </summary>
        private static Trigger CreateFilteringTrigger(DocumentNode node)
        {
            var dataView = (StreamingDataView2Cxx)node;

            var triggerSelections = Trigger.CreateSubTreeTrigger(dataView.SelectionsInsideWhereClausesNameMapper,
                typeof(Data.NameMappers.SelectionMapperReference), Data.Columns.MapperReference.PropertyNames.Values);

            return Trigger.CreateCompositeTrigger(dataView.GetBaseTriggers(), triggerSelections);
        }

        /// <summary>
        /// The sorted fallback is recomputed whenever the unsorted streamed value changes.
        /// </summary>
        private static Trigger ColumnsFallbackAfterSortingTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ColumnsFallbackBeforeSorting);
        }

        private static ViewHandle ColumnsFallbackAfterSortingCompute_(DocumentNode node)
        {
            var dataView = (StreamingDataView2Cxx)node;

            // A streamed value that is still null yields a table with the definition's columns and
            // a NoResultYet error; as soon as a value arrives it is sorted.
            var columnsBeforeSorting = dataView.streamingColumnsFallback.Value;
            // We check for null to be able to aggregate with the partial data
            if (columnsBeforeSorting != null)
            {
                return dataView.SortColumns(columnsBeforeSorting);
            }

            return dataView.BuildEmptyTable(dataView.ViewDefinition.ExpressionHandle, new NoResultYetViewHandleError());
        }

        private static Trigger ColumnsWithoutMarkingAfterSortingTrigger_(DocumentNode node)
        {
            // Counterpart of the fallback trigger, tied to the unsorted without-marking value.
            return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ColumnsWithoutMarkingBeforeSorting);
        }

        private static ViewHandle ColumnsWithoutMarkingAfterSortingCompute_(DocumentNode node)
        {
            var dataView = (StreamingDataView2Cxx)node;

            var columnsBeforeSorting = dataView.streamingColumnsWithoutMarking.Value;
            // We check for null to be able to aggregate with the partial data
            if (columnsBeforeSorting != null)
            {
                return dataView.SortColumns(columnsBeforeSorting);
            }

            // The placeholder table takes its shape from the without-marking definition, matching
            // the query that fills this property.
            return dataView.BuildEmptyTable(dataView.ViewDefinitionWithoutMarking.ExpressionHandle, new NoResultYetViewHandleError());
        }

        /// <summary>
        /// Applies the definition's ORDER BY to an already computed view by wrapping it in a new
        /// create-view query that selects every column from it. An errored or unordered input is
        /// returned via Clone without any query.
        /// </summary>
        private ViewHandle SortColumns(ViewHandle columns)
        {
            // The view result must be present even when the handle carries an error.
            Robustness.ValidateNotNull(columns.ViewResult);

            if (columns.Error != null)
            {
                return (ViewHandle)columns.Clone();
            }

            var dataViewDefinition = ViewDefinition;

            // Ordering comes from the parsed query of ViewDefinition, the definition with marking,
            // which also holds any ORDER BY that was stripped before sending.
            var parsedOrderByClause =
                dataViewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Query.Parsed.OrderByClause;

            if (parsedOrderByClause == null)
            {
                // There is nothing to sort
                return (ViewHandle)columns.Clone();
            }

            // The streamed view's own name serves as the new view name, the FROM source and its
            // alias alike.
            var viewName = columns.ViewResult.ViewName;

            // A CreateView query is:
            // CreateView("viewName")
            // SELECT *
            // FROM viewName AS viewName
            // ORDER BY <...>

            var select = new Expressions.SyntaxTree.Parsed.ParsedSelectClause(
                new Framework.ImmutableCollections.ImmutableList<Expressions.SyntaxTree.Parsed.ParsedSelectItem>(from n in
                                                                                                        dataViewDefinition.ExpressionHandle.ViewColumnNames
                                                                                                    select
                                                                                                        Expressions.SyntaxTree.Parsed.ParsedSelectItem.Column(
                                                                                                            new Expressions.QualifiedName(n, viewName), n)),
                                                                                                            false, true, false, null);

            // For example, with view name V and columns A and B, the query selects each column
            // name qualified by V, from V aliased as V, ordered by the original clause.
            var from = new Expressions.SyntaxTree.Parsed.ParsedFromClause(
                new Expressions.SyntaxTree.Parsed.ParsedViewObject(viewName,
                    new Expressions.SyntaxTree.Parsed.ParsedAlias(viewName)));

            var parsedSelect = new Expressions.SyntaxTree.Parsed.ParsedSelectStatement(select, from, null, null, parsedOrderByClause);

            var sortedCreateViewExpression = new Expressions.CreateViewExpressionParsed(
               new Expressions.SyntaxTree.Parsed.ParsedCreateViewExpression(viewName, parsedSelect));

            var columnPropertyRegistry = Context.GetService<DataProperties.IDataPropertyRegistry>();
            var methodRegistry = Context.GetService<GlobalMethodRegistry>();
            var cxxSession = Context.GetService<Cxx.CxxSession>();

            // Type checking runs against the streamed result, so the qualified names resolve to
            // the columns already delivered.
            var typeCheckContext = new Expressions.QualifiedTypeCheckContext(columns.ViewResult,
                columnPropertyRegistry, methodRegistry, cxxSession);

            var sortedCreateViewExpressionTypeChecked = sortedCreateViewExpression.CreateTypecheckedExpression(typeCheckContext, viewName);

            // Metadata is built from the streamed result only; the null argument is passed as it
            // stands.
            var metaDataBuilder = new MetadataBuilder(columnPropertyRegistry);
            metaDataBuilder.Add(cxxSession, methodRegistry, columns.ViewResult, null);
            var metadata = metaDataBuilder.Build();

            try
            {
                // The sorted view is created in process on the same session and method registry as
                // the input handle.
                return new ViewHandle(Cxx.CxxCreateViewResult.Create(sortedCreateViewExpressionTypeChecked, metadata, cxxSession), cxxSession, methodRegistry);
            }
            catch (Cxx.QueryExecutionException ex)
            {
                // A failed sort does not propagate: it is logged, and an empty table with an
                // internal plot error is returned, shaped by the sorting expression.
                Log.Error(@"Failed to execute query.", ex);

                // We set an internal error on the case that there are 
                // bugs in our code.
                ViewHandleError error = new InternalViewHandleError(
                Properties.Resources.DataView2Cxx_InternalPlotError, String.Empty);
                                
                return this.BuildEmptyTable(sortedCreateViewExpressionTypeChecked, error);
            }
        }

        /// <summary>
        /// Registers each column stream under a private name, paired with a runtime property under
        /// the public name that sorts it. Each stream gets its query function and trigger factory,
        /// and the marking stream is registered directly under the public Marking name.
        /// </summary>
        private void InitRuntimeProperties(out StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingColumnsFallback,
            out RuntimeProperty<ViewHandle> columnsFallbackAfterSorting,
            out StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingColumnsWithoutMarking,
            out RuntimeProperty<ViewHandle> columnsWithoutMarkingAfterSorting,
            out StreamingProperty<ViewHandle, StreamingDataView2Cxx> streamingMarking)
        {
            CreateStreamingProperty(PrivatePropertyNames.ColumnsFallbackBeforeSorting, out streamingColumnsFallback, null,
                ExecuteFallbackStreamingQuery, CreateMarkingAndFilteringTrigger);

            CreateRuntimeProperty(PropertyNames.ColumnsFallback, out columnsFallbackAfterSorting,
                ColumnsFallbackAfterSortingTrigger, ColumnsFallbackAfterSortingCompute);

            CreateStreamingProperty(PrivatePropertyNames.ColumnsWithoutMarkingBeforeSorting, out streamingColumnsWithoutMarking, null,
                ExecuteWithoutMarkingStreamingQuery, CreateFilteringTrigger);

            CreateRuntimeProperty(PropertyNames.ColumnsWithoutMarking, out columnsWithoutMarkingAfterSorting,
                ColumnsWithoutMarkingAfterSortingTrigger, ColumnsWithoutMarkingAfterSortingCompute);

            CreateStreamingProperty(PropertyNames.Marking, out streamingMarking, null,
                ExecuteMarkingStreamingQuery, CreateMarkingAndFilteringTrigger);
        }
    }    
}
