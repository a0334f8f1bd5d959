namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal.Diagnostics;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.QueryExecution;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Hub;
	using Elteno.Dxp.Data.NameMappers;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A common type for all data views that work on a snapshot copy of data.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
    internal sealed class SnapshotDataView2Cxx : DataView2Cxx
	{
        /// <summary>
        /// The calculation result with the selection marked with fall-back.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ViewHandle> calculationResultFallback;

        /// <summary>
        /// The calculation result without marking.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ViewHandle> calculationResultWithoutMarking;

        /// <summary>
        /// The calculation result with the selection marked.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ViewHandle> markingView;

        /// <summary>
        /// Initializes a new instance of the SnapshotDataView2Cxx class.
        /// </summary>
        /// <param name="mainTable">The main table.</param>
        /// <param name="name">The name.</param>
        /// <param name="expression">The create-view expression.</param>
        /// <param name="aggregationBehavior">The aggregation behavior.</param>
        /// <param name="sourceTables">The base tables.</param>
        /// <param name="sourceViews">The base views, i.e., references to other views.</param>
        /// <param name="hierarchyTables">The hierarchy tables, one per axis expression in the aggregation expression. Keys are axis names, <see cref="Elteno.Dxp.Data.Visuals.AxisInformation.AxisName"/>.</param>
        /// <param name="hierarchyTablesInOverExpressions">The hierarchy tables for the hierarchies in over-expressions. Keys are axis names, <see cref="Elteno.Dxp.Data.Visuals.AxisInformation.AxisName"/>.</param>
        /// <param name="columnMarkerNameToTable">The column marker tables.</param>
        /// <param name="additionalSelections">Additional sets of rows.</param>
        /// <param name="dataViewType">The view type to use.</param>
        /// <param name="gapFillingEnabled">Enables gap filling for queries with sums.</param>
        /// <param name="onlyOneNonInteractiveSubset">
        /// Whether there is only one non-interactive subset, used in optimization of the Cxx query.
        /// </param>
        public SnapshotDataView2Cxx(
            DataTable mainTable,
            string name,
            QueryExpressionParsed expression,
            DataViewAggregationBehavior aggregationBehavior,
            IEnumerable<DataTable> sourceTables,
            IEnumerable<DataView2> sourceViews,
            IDictionary<AxisInformation, DataView2> hierarchyTables,
            IDictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions,
            IDictionary<string, DataTable> columnMarkerNameToTable,
            IList<DataSelection> additionalSelections,
            DataViewType dataViewType,
            bool gapFillingEnabled,
            bool onlyOneNonInteractiveSubset)
            : base(mainTable, name, expression, aggregationBehavior, sourceTables, sourceViews, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset)
        {
            // The runtime properties are created in both constructors because they are
            // non-serialized. A deserialized instance would otherwise have no computed properties.
            this.InitRuntimeProperties(out this.calculationResultFallback, out this.calculationResultWithoutMarking, out this.markingView);
        }

        /// <summary>
        /// Initializes a new instance of the SnapshotDataView2Cxx class.
        /// </summary>
        /// <param name="info">The serialization info to deserialize from.</param>
        /// <param name="context">The serialization context.</param>
        private SnapshotDataView2Cxx(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.InitRuntimeProperties(out this.calculationResultFallback, out this.calculationResultWithoutMarking, out this.markingView);
        }

        /// <summary>
        /// Gets the calculation result with the selection marked with fall-back.
        /// </summary>
        protected override ViewHandle ColumnsWithMarkingFallback
        {
            get
            {
                return this.calculationResultFallback.Value;
            }
        }

        /// <summary>
        /// Gets the columns without marking.
        /// </summary>
        protected override ViewHandle ColumnsWithoutMarking
        {
            get
            {
                return this.calculationResultWithoutMarking.Value;
            }
        }
        
        /// <summary>
        /// Gets the calculation result with the selection marked.
        /// </summary>
        protected override ViewHandle Marking
        {
            get
            {
                return this.markingView.Value;
            }
        }

        /// <summary>
        /// Gets the already computed columns without marking, or null if it is not computed.
        /// </summary>
        public override ViewHandle TryGetCxxViewHandleWithoutMarking()
        {
            // This only reads the cached value and never starts a computation. It returns null
            // until the unmarked result has been evaluated.
            if (this.calculationResultWithoutMarking.IsEvaluated)
            {
                return this.calculationResultWithoutMarking.Value;
            }
            return null;
        }

        /// <summary>
        /// Computes the columns without marking properties.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The computed values.</returns>
        private static ViewHandle ColumnsWithoutMarkingCompute_(DocumentNode node)
        {
            SnapshotDataView2Cxx v = (SnapshotDataView2Cxx)node;
            return v.ComputeView(v.ViewDefinitionWithoutMarking);
        }

        /// <summary>
        /// Computes the columns and its possible needed fall backs properties.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The computed values.</returns>
        private static ViewHandle ColumnsCompute_(DocumentNode node)
        {
            SnapshotDataView2Cxx v = (SnapshotDataView2Cxx)node;
            return v.ComputeView(v.ViewDefinition);
        }

        /// <summary>
        /// Computes the marking view properties.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The computed values.</returns>
        private static ViewHandle MarkingCompute_(DocumentNode node)
        {
            SnapshotDataView2Cxx v = (SnapshotDataView2Cxx)node;
            // With no marking expressions there is nothing to highlight, so the marking view is
            // null rather than an empty table. Callers must handle a null Marking.
            if (v.ViewDefinition.MarkingExpressions.Count == 0)
            {
                return null;
            }

            CreateViewExpressionTypeChecked viewExpr = v.GetMarkingViewExpression();
            string owningVisualizationName = v.GetOwningVisualizationName();
            string documentPath = DataManager.GetDocumentPath(v);
            IDictionary<string, string> logMap = LogHelper.CreateQueryLogContextFromVisualization("MarkingCompute", documentPath, owningVisualizationName); 
            // The marking view always runs through the external query path, whatever ViewType is,
            // and it uses the separate marking view expression rather than ViewDefinition.
            return ExternalQueryExecutionUtilities.ExecuteQuery(v.Context.GetService<DataManager>(), viewExpr, logMap);
        }
        private static readonly StatelessPropertyComputer<ViewHandle> ColumnsCompute = ColumnsCompute_;
        private static readonly StatelessPropertyComputer<ViewHandle> ColumnsWithoutMarkingCompute = ColumnsWithoutMarkingCompute_;
        private static readonly StatelessPropertyComputer<ViewHandle> MarkingCompute = MarkingCompute_;

        /// <summary>
        /// Computes the view.
        /// </summary>
        /// <param name="viewDefinition">The view definition to compute the view for.</param>
        /// <returns>The cxx create-view result.</returns>
        private ViewHandle ComputeView(DataViewDefinition2 viewDefinition)
        {
            CxxSession cxxSession = Context.GetService<CxxSession>();
            GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

            string timingName = "DataView2Cxx.ColumnsCompute_";

			try
			{
				Timing.BeginBlock(timingName);

				TraceLogger.Trace(Log, "Calculating data view result.");

				ViewHandle result = null;
                DataManager manager = Context.GetService<DataManager>();
                IDataPropertyRegistry dpRegistry = Context.GetService<IDataPropertyRegistry>();

				// The parse tree is turned into a string only when trace logging is on, which
				// avoids the formatting cost otherwise.
				if (TraceLogger.IsTraceEnabled(Log))
				{
					string parseTree = viewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Parsed.ToString();
					string message = string.Format(CultureInfo.InvariantCulture, "ViewDefinition ({0}): {1}", ViewType, parseTree);
					TraceLogger.Trace(Log, message);
				}

                // A filter that could not be translated for the data adapter stops the computation
                // before any source view or query is touched. The empty table carries the
                // translation error.
                if (viewDefinition.HasFilteringTranslationIssue)
                {
                    return BuildEmptyTable(viewDefinition.ExpressionHandle, new DataAdapterFilterTranslationError());
                }

                // not allowed for original or when there is nothing to derive property on (for instance cached views)
                const bool initializeDeriveProperties = false;

                // A source view that is still waiting for non-marking streaming data gives an
                // empty table with a "no result yet" error, which can be replaced once data
                // arrives. Any other evaluation error in a source view gives an empty table with
                // no error attached, because the fault belongs to that source.
                foreach (DataView2 view in SourceDataViews)
                {
                    if (view.IsAwaitingNonMarkingStreamingData())
                    {
                        var v = new NoResultYetViewHandleError();
                        return BuildEmptyTable(viewDefinition.ExpressionHandle, v);
                    }

                    var errors = new List<ViewHandleError>();
                    view.GetViewEvaluationErrors(errors);
                    // "No result yet" errors are ignored here because the check just above already
                    // covers waiting sources. This filter only catches errors from views that have
                    // actually failed.
                    if (errors.Any(v => !(v is NoResultYetViewHandleError)))
                    {
                        return BuildEmptyTable(viewDefinition.ExpressionHandle);
                    }
				}

                try
                {
                    if (IsExternalQuery(ViewType))
                    {
                        string owningVisualizationName = GetOwningVisualizationName();
                        string documentPath = DataManager.GetDocumentPath(this);
                        IDictionary<string, string> logMap = LogHelper.CreateQueryLogContextFromVisualization("ColumnsCompute", documentPath, owningVisualizationName);
                        result = ExternalQueryExecutionUtilities.ExecuteQuery(manager, viewDefinition.ExpressionHandle, logMap, initializeDeriveProperties);
                    }
                    else
                    {
                        DataViewDefinition2 viewDefinition2 = viewDefinition;
                        CreateViewExpressionTypeChecked expr = viewDefinition.ExpressionHandle;
                        MetadataBuilder mdBuilder = new MetadataBuilder(dpRegistry);
                        foreach (DataView2 otherView in this.SourceDataViews)
                        {
                            mdBuilder.Add(otherView);
                        }

                        // Each source table is added together with its table group, and hierarchy
                        // references are added only when they are set. Anything the expression
                        // refers to that is not added here is missing from the metadata.
                        foreach (DataTable t in this.SourceTables)
                        {
                            mdBuilder.Add(t, true);
                            mdBuilder.Add(t.TableGroup);
                        }

                        foreach (KeyValuePair<string, DataView2Reference> pair in this.BaseReferences.HierarchyTables)
                        {
                            if (pair.Value.HasReference)
                            {
                                mdBuilder.Add(pair.Value.Reference);
                            }
                        }

                        foreach (
                            KeyValuePair<AxisInformation, DataView2Reference> pair in
                                this.BaseReferences.HierarchyTablesInOverExpressions)
                        {
                            if (pair.Value.HasReference)
                            {
                                mdBuilder.Add(pair.Value.Reference);
                            }
                        }

                        // Columns named in TableNameToColumnsToAdd are passed in before Build, so
                        // they are part of the metadata the in-memory query is created against.
                        mdBuilder.HorribleHackForFreeColumnsDoNotUse(viewDefinition2.TableNameToColumnsToAdd);

                        var md = mdBuilder.Build();
                        CxxCreateViewResult cxxResult = CxxCreateViewResult.Create(expr, md, cxxSession, initializeDeriveProperties);
                        // A hierarchy query that reports too many cross nodes yields no usable
                        // table. Its view id is removed from the session's column manager before
                        // returning, so the half-built table is not left behind to interfere when
                        // the hierarchy table is created again.
                        if (cxxResult.InfoCodes.HasFlag(CxxQueryExecutionInfoCodes.TooManyCrossNodes) && ViewType == DataViewType.HierarchyTable)
                        {
                            // This is the errors-empty-groupby case for hierarchies. We need to dispose the table to not get artifacts in next creation.
                            cxxSession.ColumnManager.Tables.Remove(cxxResult.ViewId);
                            var v = new InternalViewHandleError(Properties.Resources.DataView2Cxx_TooManyCrossNodes, string.Empty);
                            return BuildEmptyTable(viewDefinition.ExpressionHandle, v);
                        }

                        result = new ViewHandle(cxxResult, cxxSession, globalMethodRegistry);
                    }
                    TraceLogger.Trace(Log, "Finished calculating data view result.");

                    // On success the timing block ends here. On any failure path it is not ended.
                    Timing.EndBlock(timingName);

                    if (ViewType == DataViewType.Inner || DataViewType.ExternalInnerView == ViewType)
                    {
                        PlotDataConfiguration plotConfig = this.GetPlotDataConfiguration();
                        if (plotConfig != null)
                        {
                            if (plotConfig.AggregateOuter)
                            {
                                //// Check for invalid rows.
                                foreach (PlotDataAxisConfiguration axisConfig in plotConfig.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
                                {
                                    string columnName = PlotDataModelNames.GetAxisIndexColumnName(axisConfig.Name);
                                    CxxDataColumn indexColumn;
                                    // Only Inner and Deterministic views with outer aggregation
                                    // are checked. If any categorical axis index column has
                                    // invalid rows, the whole result is discarded rather than
                                    // drawn with bad categories.
                                    if (result.TryGetColumn(columnName, out indexColumn) && indexColumn.InternalRowValues.HasInvalidRows)
                                    {
                                        Log.ErrorFormat("Table {0} Has Invalid Rows for {1}", plotConfig.DataTable.Name, columnName);
                                        
                                        // The result is disposed and cleared here, not in the
                                        // catch below, because this path returns normally. Setting
                                        // it to null keeps a later failure from disposing it a
                                        // second time.
                                        result.Dispose();
                                        result = null;
                                        // External tables report a result-mismatch adapter error,
                                        // since invalid rows there come from the source's answer.
                                        // In-memory tables report an internal plot error instead.
                                        if (plotConfig.DataTable.IsExternal)
                                        {
                                            return BuildEmptyTable(viewDefinition.ExpressionHandle, new DataAdapterResultDoesNotMatchError(string.Empty));
                                        }
                                        return BuildEmptyTable(
                                            viewDefinition.ExpressionHandle,
                                            new InternalViewHandleError(Properties.Resources.DataView2Cxx_InternalPlotError, string.Empty));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure after the handle exists disposes it before rethrowing, so a
                    // partly built result never leaks out of this method. QueryExecutionException
                    // is then turned into an empty table by the outer catch, and every other
                    // exception keeps propagating.
                    result?.Dispose();
                    throw;
                }

                return result;
			}
            catch (QueryExecutionException ex)
            {
			    // Query failures do not propagate to the caller. They are logged and turned into
			    // an empty table carrying an internal plot error, so the view still has a result
			    // with the same shape as the expression.
			    Log.Error("Failed to execute query.", ex);
                var v = new InternalViewHandleError(Properties.Resources.DataView2Cxx_InternalPlotError, string.Empty);
                return BuildEmptyTable(viewDefinition.ExpressionHandle, v);
            }
		}
		
        private void InitRuntimeProperties(out RuntimeProperty<ViewHandle> calculationResultFallback, out RuntimeProperty<ViewHandle> calculationResultWithoutMarking, out RuntimeProperty<ViewHandle> markingView)
        {
            // The fallback result and the marking view share ColumnsTrigger, so they become
            // invalid together. The unmarked result has its own trigger.
            this.CreateRuntimeProperty(PropertyNames.ColumnsFallback, out calculationResultFallback, ColumnsTrigger, ColumnsCompute);
            this.CreateRuntimeProperty(DataView2.PropertyNames.ColumnsWithoutMarking, out calculationResultWithoutMarking, ColumnsWithoutMarkingTrigger, ColumnsWithoutMarkingCompute);
            this.CreateRuntimeProperty<ViewHandle>(PropertyNames.Marking, out markingView, ColumnsTrigger, MarkingCompute);
        }
    }
}
