/*
 * Generates plot recommendations for the document's data on background worker threads and hands
 * preview results to the three callbacks given at construction. Each Generate call queues a
 * generator and schedules a worker. That worker cancels any running request, snapshots the
 * document together with the current generation on the application thread, then builds
 * recommendations, creates preview visuals on a hidden page inside a transient transaction and
 * snapshots them. Finished results go to returnRecommendations as clones and also into a queue.
 * DequeueRecommendationResults drains that queue on a bounded number of workers to render images
 * or prepare deferred recommendations. A generation counter, bumped by data table and column
 * changes, makes work started against stale data be dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal class RecommendationManager : IDisposable
    {
        /// <summary>
        /// Upper bound on workers draining recommendationItemQueue at once; RequestWorkerThread
        /// refuses a slot when currentWorkerThreadCount reaches it.
        /// </summary>
        private readonly int maxCurrentWorkerThreadCount;
        /// <summary>
        /// Progress of each result item being rendered or prepared, keyed by a per-item guid, so
        /// CancelCurrentRecommendationItems can cancel work already taken off the queue.
        /// </summary>
        private readonly ConcurrentDictionary<System.Guid, MonitorableProgress> currentProgresses = new ConcurrentDictionary<System.Guid, MonitorableProgress>();
        /// <summary>
        /// Recommendations by result id, filled in GenerateRecommendationsCore and looked up by
        /// CreateVisualFromRecommendationId; a repeated id overwrites the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Recommendation> createdRecommendations = new ConcurrentDictionary<string, Recommendation>();
        private readonly Document document;
        private readonly AddRecommendationImage addResultImage;
        private readonly UpdateRecommendationResult updateRecommendationResult;
        private readonly ReturnRecommendations returnRecommendations;
        private readonly ExternalEventManager eventManager;
        /// <summary>
        /// Pending generator and request id pairs; each ExecuteGenerator call adds one, and each
        /// worker it schedules removes one under lock(this).
        /// </summary>
        private readonly ConcurrentQueue<Tuple<Action<Snapshot<Document>, int>, int>> generateRecommendationsAndRequestIdQueue = new ConcurrentQueue<Tuple<Action<Snapshot<Document>, int>, int>>();

        /// <summary>
        /// Progress of the running generator; swapped and cleared under lock(this) in
        /// ExecuteGenerator and cancelled by Cancel, which makes the running generator stop at its
        /// next CheckCancel.
        /// </summary>
        private MonitorableProgress currentProgress;
        /// <summary>
        /// Workers currently draining recommendationItemQueue; changed only under lock(this) by
        /// RequestWorkerThread and ReleaseWorkerThread.
        /// </summary>
        private int currentWorkerThreadCount;
        /// <summary>
        /// Results waiting to be rendered or prepared; CancelCurrentRecommendationItems empties it
        /// and then replaces it with a new queue.
        /// </summary>
        private ConcurrentQueue<IRecommendationResult> recommendationItemQueue = new ConcurrentQueue<IRecommendationResult>();

        /// <summary>
        /// Bumped by the data trigger in the constructor; work that captured an older value is
        /// skipped when it comes back to the application thread.
        /// </summary>
        private int generation = 1;
        private readonly ApplicationThread applicationThread;
        private readonly RecommendationExportRenderContext exportRenderContext;
        private DisposeTracker disposeTracker;
        /// <summary>
        /// Size used for previews when a result is given no explicit size; SetPreviewSize changes
        /// it for later requests.
        /// </summary>
        private Size previewSize = new Size(100, 100);

		internal RecommendationManager(Document document, AddRecommendationImage addResultImage, UpdateRecommendationResult updateRecommendationResult, ReturnRecommendations returnRecommendations, int maxCurrentWorkerThreadCount = 6)
        {
            this.disposeTracker = DisposeTrackerLog<RecommendationManager>.CreateDisposeTracker(DisposeTrackerLogOverhead.Low);
            this.document = document;
            this.applicationThread = document.Context.GetService<ApplicationThread>();
            this.addResultImage = addResultImage;
            this.updateRecommendationResult = updateRecommendationResult;
            this.returnRecommendations = returnRecommendations;
            this.exportRenderContext = new RecommendationExportRenderContext(this.applicationThread, this.document.Context.GetService<ProgressService>());
            this.maxCurrentWorkerThreadCount = maxCurrentWorkerThreadCount;
            
            eventManager = new ExternalEventManager();
            // Three triggers are combined: items of the table collection, the column collection of
            // any table, and name or properties of any column. Any of them firing increments
            // generation.
            var dataTablesTrigger = Trigger.CreatePropertyTrigger(this.document.Data.Tables, new[] { DataTableCollection.PropertyNames.Items });
            var columnsTrigger = Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataColumnCollection), new[] { DataColumnCollection.PropertyNames.Items });
            var columnTrigger = Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataColumn), new[] { DataColumn.PropertyNames.Name, DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.Name });
            eventManager.AddEventHandler(() => generation++, Trigger.CreateCompositeTrigger(dataTablesTrigger, columnsTrigger, columnTrigger));
        }

        public void Dispose()
        {
            // Cancellation follows the tracker disposal, and the event manager goes last, so
            // generation can change while pending work is being cancelled.
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);
            this.Cancel();
            this.eventManager.Dispose();
		}

        /// <summary>
        /// The generation argument is used as the request id passed back through
        /// returnRecommendations, not as the data generation that is compared against
        /// this.generation.
        /// </summary>
        internal void Generate(IEnumerable<IRecommendationInput> input, DrillDown drillDown, int generation)
        {
            ExecuteGenerator((snapshot, currentGeneration) =>
                {
                    // The validity filter runs inside the worker, so inputs are checked at the
                    // time the queued request actually executes.
                    var recommendations = (from i in input where i.IsValid() select i).ToList();
                    GenerateRecommendationsCore(snapshot, currentGeneration, recommendations, drillDown, generation);
                }, generation);
        }

        internal void SetPreviewSize(Size size)
        {
            previewSize = size;
        }

        /// <summary>
        /// Returns null when the id was never produced or its recommendation is no longer valid.
        /// Otherwise it builds the visual in one transaction, preparing the recommendation first
        /// and using the active page or a new auto-configured one.
        /// </summary>
        internal Visual CreateVisualFromRecommendationId(string recommendationId, string origin)
        {
            Recommendation recommendation;
            if (createdRecommendations.TryGetValue(recommendationId, out recommendation) == false || recommendation.IsValid == false)
            {
                return null;
            }
            Visual newVisual = null;

            document.Transactions.ExecuteTransaction(() =>
                {
                    var page = document.ActivePageReference;
                    if (page == null)
                    {
                        page = document.Pages.AddNew();
                        page.AutoConfigure();
                    }

                    recommendation.PrepareCreateVisual(document);

                    newVisual = recommendation.CreateVisual(page);
                    if (newVisual != null)
                    {
                        var visualization = newVisual.As<Visualization>();
                        if (visualization != null)
                        {
                            // Real visuals get the document's default marking, unlike previews,
                            // which are only configured by ConfigureVisualForPreview.
                            visualization.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
                        }
                        AnalysisApplication.LogAction(AnalysisAction.CreateVisualizationRecommendations, true, newVisual.TypeId.Name, recommendation.Input.GetNameForLogging(), origin + " - click");
                    }
                });

            return newVisual;
        }

        internal void Cancel()
        {
            // Stops the running generator and then drops queued and in-flight result items.
            currentProgress?.Cancel();
            CancelCurrentRecommendationItems();
        }

        /// <summary>
        /// Each loop pass reserves a slot and schedules a worker that drains the queue until it is
        /// empty, releasing the slot in finally. The loop ends when the queue is already empty or
        /// no slot is free. Example: with maxCurrentWorkerThreadCount 6 and items still queued, up
        /// to six workers start; a late one finds the queue empty and just releases its slot.
        /// </summary>
        [DoNotUseOutsideAssembly]
		internal void DequeueRecommendationResults()
        {
            while (RequestWorkerThread())
            {
                applicationThread.ExecuteOnWorkerThread(nameof(RecommendationManager), () =>
                {
                    try
                    {
                        while (recommendationItemQueue.TryDequeue(out IRecommendationResult result))
                        {
                            // Each item gets its own progress, registered by guid and made
                            // current, so cancelling it interrupts only this item's render or
                            // preparation; the previous current progress is restored in finally.
                            var guid = System.Guid.NewGuid();
                            var oldCurrentProgress = ProgressService.CurrentProgress;
                            var progress = new MonitorableProgress("Recommendation", "Prepare recommendation or rendering recommendation image");
                            ProgressService.CurrentProgress = progress;
							currentProgresses.TryAdd(guid, progress);
							try
                            {
								// A plain result is rendered and sent to addResultImage. A
								// preparable one is turned into a full result that is queued
								// again, so a later pass renders its image, and a clone is sent to
								// updateRecommendationResult.
								if (result is RecommendationResult recommendationResult)
								{
									addResultImage(recommendationResult.Id, recommendationResult.RenderPreview(exportRenderContext));
								}
								else if (result is PreparableRecommendationResult preparableResult)
								{
									var createdRecommendationResult = CreateRecommendationResult(preparableResult);
									// Null when the generation changed or the document was
									// detached while preparing, in which case nothing is reported.
									if (createdRecommendationResult != null)
									{
										AddRecommendationItem(createdRecommendationResult);
										updateRecommendationResult(createdRecommendationResult.Clone());
									}
								}
							}
                            catch (ProgressCanceledException)
                            {
                            }
                            finally
                            {
								// The dequeued item is disposed whether it succeeded, was
								// cancelled or failed; the newly created result is a separate
								// object now owned by the queue.
								result.Dispose();
								currentProgresses.TryRemove(guid, out progress);
								ProgressService.CurrentProgress = oldCurrentProgress;
							}
                        }
                    }
                    finally
                    {
                        ReleaseWorkerThread();
                    }
                });
                if (recommendationItemQueue.IsEmpty)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the recommendation's visual on the given page and applies preview settings only
        /// when a visual was produced.
        /// </summary>
        private static Visual CreateVisualForPreviewAndAddToPage(Recommendation recommendation, Page page)
        {
            var visual = recommendation.CreateVisual(page);
            if (visual != null)
            {
                ConfigureVisualForPreview(visual, recommendation);
            }
            return visual;
        }

        /// <summary>
        /// Recommendations that need preparation become PreparableRecommendationResult objects
        /// stamped with currentGeneration, deferring their visual to a worker. The others wrap
        /// their visual snapshot, which is null only if no visual was created.
        /// </summary>
        [DoNotUseOutsideAssembly]
		private List<IRecommendationResult> CreateRecommendationResults(IEnumerable<Tuple<Recommendation, Snapshot<Visual>>> recommendationToSnapshotsList, int currentGeneration)
        {
            List<IRecommendationResult> recommendationResults = new List<IRecommendationResult>();
            foreach (var tuple in recommendationToSnapshotsList)
            {
                var recommendation = tuple.Item1;
                if (recommendation.NeedPrepare)
                {
                    recommendationResults.Add(new PreparableRecommendationResult(recommendation, recommendation.PreparationTitle, this.previewSize, currentGeneration));
                    continue;
                }
				recommendationResults.Add(CreateRecommendationResult(tuple.Item2, recommendation, previewSize));
            }
            return recommendationResults;
        }

        /// <summary>
        /// With no snapshot, the result carries no visual, columns or title. Otherwise the snapshot
        /// is cloned for reading, and the result gets a further clone of that, so the caller still
        /// disposes the one it passed in.
        /// </summary>
        private RecommendationResult CreateRecommendationResult(Snapshot<Visual> visualSnapshot, Recommendation recommendation, Size? size = null, string id = null)
        {
            if (visualSnapshot == null)
            {
                return new RecommendationResult(recommendation, null, size ?? previewSize, null, null, false, id);
            }

            RecommendationResult recommendationResult = null;
            using (var snapshot = visualSnapshot.Clone())
            {
                snapshot.Read(visual =>
                {
                    var legendAxisColumns = GetLegendAxisColumns(visual.As<Visualization>());
                    recommendationResult = new RecommendationResult(recommendation, snapshot.Clone(), size ?? this.previewSize, legendAxisColumns,
											visual.Title, visual.As<Visualization>().Legend.Visible, id);
				});
            }
            return recommendationResult;
        }

        /// <summary>
        /// Checks run in order and the first match wins: any invalid column or no columns, external
        /// cube, external table or external label table, any binary column. On any of these the out
        /// array stays empty. The table comes from the first column, and geocoding is allowed only
        /// when the library manager service exists and reports online.
        /// </summary>
        private static RecommendationErrorStatus TryCreateRecommendations(IRecommendationInput input, DrillDown drillDown, out Recommendation[] recommendations)
        {
            recommendations = Array.Empty<Recommendation>();
			bool hasInvalidInput = false;
			// The filter records invalid columns as a side effect; ToArray runs it fully before
			// hasInvalidInput is read.
			var columns = input.GetColumns().Select(h => h.Node).Where(c =>
			{
				if (!c.IsValid)
				{
					hasInvalidInput = true;
				}
				return c.IsValid;
			}).ToArray();
			if (hasInvalidInput || columns.Length == 0)
            {
                return RecommendationErrorStatus.NoValidInput;
            }
            var dataTable = columns[0].Context.GetAncestor<DataTable>();
            if (dataTable.IsExternalCube)
            {
                return RecommendationErrorStatus.CubeData;
            }
            if (dataTable.IsExternal || columns.Any(dc => dc.DisplayValueSettings.LabelTableIsExternal))
            {
                return RecommendationErrorStatus.ExternalData;
            }
            if (input.GetColumns().Any(c => c.Node.DataType == DataType.Binary))
            {
                return RecommendationErrorStatus.BinaryData;
            }
            var allowGeocoding = dataTable.Context.GetService<InternalLibraryManager>()?.IsOnline() ?? false;
            recommendations = CreateRecommendations(dataTable, input, drillDown, allowGeocoding);
            return RecommendationErrorStatus.NoError;
        }

        /// <summary>
        /// Exactly one input goes to the single-input heuristics; any other count, including zero,
        /// is handed to SubsetHeuristics.
        /// </summary>
        private static RecommendationErrorStatus TryCreateRecommendations(List<IRecommendationInput> input, DrillDown drillDown, out Recommendation[] recommendations)
        {
            if (input.Count == 1)
            {
                return TryCreateRecommendations(input[0], drillDown, out recommendations);
            }
            var result = new List<Recommendation>();
            var recommendationErrorStatus = SubsetHeuristics.CreateRecommendationsForSubset(input, drillDown, result);
            recommendations = result.ToArray();
            return recommendationErrorStatus;
        }

        private static Recommendation[] CreateRecommendations(DataTable dataTable, IRecommendationInput input, DrillDown drillDown, bool allowGeocoding)
        {
            return PlotHeuristics.CreateRecommendations(dataTable, input, drillDown, allowGeocoding).ToArray();
        }

        /// <summary>
        /// Strips previews down: scales, title, description, legend and map scale are hidden.
        /// Categorical bar and waterfall x axes not binned by date or time are limited to three
        /// ticks. Large main tables are sampled.
        /// </summary>
        private static void ConfigureVisualForPreview(Visual visual, Recommendation recommendation)
        {
            visual.ShowTitle = false;

            visual.ForEachNodeInSubTree(node =>
            {
                var scaleBase = node as ScaleBase;

                if (scaleBase != null)
                {
                    scaleBase.ShowGridlines = false;
                    scaleBase.ShowLabels = false;
                    scaleBase.Visible = false;
                    return;
                }
                
                var visualData = node as VisualizationData;
                if (visualData != null && recommendation.Heuristics != null && visualData.DataTableReference != null && visualData.DataTableReference == recommendation.MainDataTable && recommendation.Heuristics.TryGetPreviewRowCountLimit(out var previewRowCountLimit) && visualData.DataTableReference.RowCount > previewRowCountLimit)
                {
					// Keeps every n-th base row, where n is Count() divided by the limit and
					// rounded up. Example: limit 1000 and 4500 rows gives Ceiling(4.5) = 5, so
					// rows with BaseRowId mod 5 = 0 remain, about 900.
					visualData.WhereClauseExpression = $"Mod(BaseRowId(), Ceiling(Count() / {previewRowCountLimit})) = 0";
				}
			});

            var visualization = visual.As<Visualization>();
            if (visualization != null)
            {
                var pieChart = visualization as PieChart;
                if (pieChart != null)
                {
                    pieChart.VisualAttributes.LabelPercentage = false;
                }
                var barChart = visualization as BarChart;
                if (barChart != null && barChart.XAxis.AxisMode == AxisMode.Categorical)
                {
                    if (!barChart.XAxis.PlotExpression.AxisExpressions.Any(exp => exp.IsBinByDateTime))
                    {
                        barChart.XAxis.Scale.LabelLayout = ScaleLabelLayout.MaximumNumberOfTicks;
                        barChart.XAxis.Scale.MaximumNumberOfTicks = 3;
                    }
                }
                var waterfallChart = visualization as WaterfallChart;
                if (waterfallChart != null && waterfallChart.XAxis.AxisMode == AxisMode.Categorical)
                {
                    if (!waterfallChart.XAxis.PlotExpression.AxisExpressions.Any(exp => exp.IsBinByDateTime))
                    {
                        waterfallChart.XAxis.Scale.LabelLayout = ScaleLabelLayout.MaximumNumberOfTicks;
                        waterfallChart.XAxis.Scale.MaximumNumberOfTicks = 3;
                    }
                }
                var mapChart = visualization as MapChart;
                if (mapChart != null)
                {
                    mapChart.ShowScale = false;
                }
                visualization.ShowDescription = false;
                visualization.Legend.Visible = false;
            }
        }

        /// <summary>
        /// Maps each axis name to the unqualified names of the columns in its expressions, reading
        /// the interactive visualization when there is one. Dictionary.Add throws if two axes share
        /// a name.
        /// </summary>
        private static Dictionary<string, List<string>> GetLegendAxisColumns(Visualization visualization)
        {
            var legendAxisColumns = new Dictionary<string, List<string>>();
            visualization = visualization.GetInteractiveVisualization() ?? visualization;
            foreach (var legendAxis in visualization.GetAxes())
            {
                var columns = new List<string>();
                legendAxisColumns.Add(legendAxis.Name, columns);
                columns.AddRange(legendAxis.PlotExpressionParsed.AxisExpressions.SelectMany(axisExpressionParsed => axisExpressionParsed.ColumnNamesQualified,
                    (axisExpressionParsed, columnQualifiedName) => columnQualifiedName.Name));
            }
            return legendAxisColumns;
        }

		/// <summary>
		/// Preparation runs on a document snapshot on the worker. The visual is then built on the
		/// application thread, on a fresh hidden page inside a transient transaction, but only if
		/// the generation stamped on the result is still current and the document is attached;
		/// otherwise the method returns null.
		/// </summary>
		private RecommendationResult CreateRecommendationResult(PreparableRecommendationResult preparableResult)
        {
			var recommendation = preparableResult.Recommendation;
			string id = preparableResult.Id;
            Size size = preparableResult.PreviewSize;

            using (Snapshot<Document> documentSnapshot = Snapshot<Document>.Create(this.document))
            {
                // Preparation reads from a snapshot, so it does not block the application thread.
                documentSnapshot.Read(recommendation.PrepareCreateVisual);
            }

            RecommendationResult recommendationResult = null;
            this.applicationThread.Invoke(() =>
            {
                if (this.generation == preparableResult.Generation && this.document.IsAttached)
                {
                    Snapshot<Visual> visualSnapshot = null;
                    this.document.TransientTransaction(() =>
                    {
                        visualSnapshot = Snapshot<Visual>.Create(CreateVisualForPreviewAndAddToPage(recommendation, CreateRecommendationsPage()));
                    });

                    // The wrapping call clones the snapshot, so this one can be disposed here.
                    using (visualSnapshot)
                    {
                        recommendationResult = CreateRecommendationResult(visualSnapshot, recommendation, size, id);
                    }
                }
            });
            return recommendationResult;
        }

        /// <summary>
        /// Hidden page named by a new guid that shares the document's active filtering selection,
        /// so previews show the same filtered rows as the document.
        /// </summary>
        private Page CreateRecommendationsPage()
        {
            Page page = new Page(System.Guid.NewGuid().ToString(), false) { ActiveFilteringSelectionReference = document.ActiveFilteringSelectionReference };
            document.HiddenPages.InternalAdd(page);
            page.AutoConfigure();
            return page;
        }

        /// <summary>
        /// All previews of one request share a single hidden page in one transient transaction.
        /// Recommendations needing preparation get a null visual and a null snapshot. A
        /// cancellation inside the loop makes the method return null, which
        /// GenerateRecommendationsCore treats as nothing to report.
        /// </summary>
        private List<Tuple<Recommendation, Snapshot<Visual>>> GetRecommendationToSnapshotList(IEnumerable<Recommendation> recommendations)
        {
            List<Tuple<Recommendation, Snapshot<Visual>>> recommendationToSnapshotList = null;
            var recommendationToVisualList = new List<Tuple<Recommendation, Visual>>();

			document.TransientTransaction(() =>
            {
				try
				{
					Page page = CreateRecommendationsPage();

					foreach (var recommendation in recommendations)
					{
						// Checked before each visual, so a newer request or Cancel stops the batch
						// between visuals.
						ProgressService.CurrentProgress.CheckCancel();

						Visual visual = null;
						if (recommendation.NeedPrepare == false)
						{
							visual = CreateVisualForPreviewAndAddToPage(recommendation, page);
						}
						recommendationToVisualList.Add(new Tuple<Recommendation, Visual>(recommendation, visual));
					}

					recommendationToSnapshotList = recommendationToVisualList.ConvertAll(tuple => new Tuple<Recommendation, Snapshot<Visual>>(tuple.Item1, tuple.Item2 != null ? Snapshot<Visual>.Create(tuple.Item2) : null));
				}
				catch (ProgressCanceledException)
				{
					if (recommendationToSnapshotList != null)
					{
						foreach (var tuple in recommendationToSnapshotList)
						{
							tuple.Item2.Dispose();
						}
					}

					recommendationToSnapshotList = null;
				}
			});
			return recommendationToSnapshotList;
        }

        /// <summary>
        /// Callers' requests are serialized through the queue. A worker runs whichever entry it
        /// dequeues, which need not be the one its call enqueued, so the parameters are overwritten
        /// with the dequeued values.
        /// </summary>
        private void ExecuteGenerator(Action<Snapshot<Document>, int> recommendationsGenerator, int requestid)
        {
            generateRecommendationsAndRequestIdQueue.Enqueue(new Tuple<Action<Snapshot<Document>, int>, int>(recommendationsGenerator, requestid));

            Snapshot<Document> snapshot = null;
            this.applicationThread.ExecuteOnWorkerThread(nameof(RecommendationManager), () =>
            {
                int currentGeneration = 0;
                Progress oldCurrentProgress;
                lock (this)
                {
                    // If another worker already took every entry, this one has nothing to run and
                    // ends.
                    if (generateRecommendationsAndRequestIdQueue.TryDequeue(out var recommendationsGeneratorAndRequestId) == false) return;
                    recommendationsGenerator = recommendationsGeneratorAndRequestId.Item1;
                    requestid = recommendationsGeneratorAndRequestId.Item2;
                    // Cancelling the previous progress makes an older request still running throw
                    // ProgressCanceledException at its next check, so only the newest request
                    // normally completes.
                    if (this.currentProgress != null)
                    {
                        this.currentProgress.Cancel();
                        this.currentProgress = null;
                    }
                    this.currentProgress = new MonitorableProgress(nameof(RecommendationManager), "ExecuteGenerator");
                    oldCurrentProgress = ProgressService.CurrentProgress;
                    ProgressService.CurrentProgress = this.currentProgress;
                }
                try
                {
                    ProgressService.CurrentProgress.CheckCancel();

                    // Snapshot and generation are captured together on the application thread, so
                    // the generation describes exactly the data in the snapshot.
                    this.applicationThread.Invoke(() =>
                    {
                        snapshot = Snapshot<Document>.Create(this.document);
                        currentGeneration = this.generation;
                    });

                    ProgressService.CurrentProgress.CheckCancel();

                    recommendationsGenerator(snapshot, currentGeneration);
                }
                catch (ProgressCanceledException)
                {
                }
                finally
                {
                    snapshot?.Dispose();
                    lock (this)
                    {
                        // The field is cleared only if it still holds this worker's progress; a
                        // newer worker may already have replaced it.
                        if (ReferenceEquals(ProgressService.CurrentProgress, this.currentProgress))
                        {
                            this.currentProgress = null;
                        }
                    }
                    ProgressService.CurrentProgress = oldCurrentProgress;
                }
            });
        }

        private void GenerateRecommendationsCore(Snapshot<Document> snapshot, int currentGeneration, List<IRecommendationInput> input, DrillDown drillDown, int requestId)
        {
            // One extra plot is requested to learn whether a further page exists. Example:
            // NoOfPlots 10 asks for 11; if 11 come back, hasMoreRecommendations is true and only
            // 10 are kept. The incremented value stays on the DrillDown passed in.
            var originalNoOfPlots = drillDown.NoOfPlots;
            if (drillDown.NoOfPlots != Int32.MaxValue)
                drillDown.NoOfPlots++; //if maxNoOfPlots is not set to MaxValue, increment by one to check if there are more recommendations on next page

            ProgressService.CurrentProgress.CheckCancel();

            // Only a first page discards pending items from earlier requests; later pages keep
            // them so earlier previews still finish.
            if (drillDown.StartIndex == 0)
            {
                CancelCurrentRecommendationItems();
            }
            RecommendationErrorStatus recommendationErrorStatus = RecommendationErrorStatus.NoError;
            List<Recommendation> recommendations = null;
            bool hasMoreRecommendations = false;
            snapshot.Read(doc =>
            {
                recommendationErrorStatus = TryCreateRecommendations(input, drillDown, out var recommendationsArray);
                hasMoreRecommendations = recommendationsArray.Length > originalNoOfPlots;
                recommendations = recommendationsArray.Take(originalNoOfPlots).ToList();
            });

            List<Tuple<Recommendation, Snapshot<Visual>>> recommendationToSnapshotsList = null;

            ProgressService.CurrentProgress.CheckCancel();

            List<IRecommendationResult> recommendationResults = null;
            try
            {
                this.applicationThread.Invoke(() =>
                {
                    // Skipped when data changed since the snapshot or the document was detached,
                    // leaving the list null so the method returns without calling back.
                    if (currentGeneration == this.generation && document.IsAttached)
                    {
                        recommendationToSnapshotsList = GetRecommendationToSnapshotList(recommendations);
                    }
                });
                if (recommendationToSnapshotsList == null)
                {
                    return;
                }

                recommendationResults = CreateRecommendationResults(recommendationToSnapshotsList, currentGeneration);

                ProgressService.CurrentProgress.CheckCancel();

                var AddedRecommendationResults = new List<IRecommendationResult>();
                // Each result's recommendation is stamped, registered by id and queued; setting
                // the slot to null hands ownership to the queue, so the finally block does not
                // dispose it.
                for (int i = 0; i < recommendationResults.Count; i++)
                {
                    ProgressService.CurrentProgress.CheckCancel();

                    var recommendationResult = recommendationResults[i];
                    recommendationResult.Recommendation.Generation = currentGeneration;
                    createdRecommendations[recommendationResult.Id] = recommendationResult.Recommendation;

                    AddRecommendationItem(recommendationResult);
                    AddedRecommendationResults.Add(recommendationResult);

                    recommendationResults[i] = null;
                }


                ProgressService.CurrentProgress.CheckCancel();
                // The callback gets clones, while the originals stay queued for image rendering
                // and preparation.
                returnRecommendations(AddedRecommendationResults.Select(res => res.Clone()).ToArray(), requestId, hasMoreRecommendations, recommendationErrorStatus);

                //start worker thread to send recommendation ImageAdded result
                DequeueRecommendationResults();
            }
            finally
            {
                // The visual snapshots are always disposed here, since each result holds its own
                // clone, and any results not yet handed to the queue are disposed too.
                if (recommendationToSnapshotsList != null)
                {
                    foreach (var tuple in recommendationToSnapshotsList.Where(t => t.Item2 != null))
                    {
                        tuple.Item2.Dispose();
                    }
                }
                if (recommendationResults != null)
                {
                    foreach (var result in recommendationResults.Where(res => res != null))
                    {
                        result.Dispose();
                    }
                }
            }
        }

        private void AddRecommendationItem(IRecommendationResult item)
        {
            recommendationItemQueue.Enqueue(item);
        }

        /// <summary>
        /// Disposes queued items, swaps in a fresh queue and cancels every item progress still
        /// registered. TryRemove avoids a double cancel when a worker removes its own entry at the
        /// same time.
        /// </summary>
        private void CancelCurrentRecommendationItems()
        {
            while (recommendationItemQueue.TryDequeue(out var item))
            {
                item.Dispose();
            }
            recommendationItemQueue = new ConcurrentQueue<IRecommendationResult>();
            
            var progresses = currentProgresses.Keys.ToArray();
			foreach (var p in progresses)
			{
				if (currentProgresses.TryRemove(p, out var progress))
				{
					progress.Cancel();
				}
			}
		}

		/// <summary>
		/// Reserves a worker slot under the lock, returning false once the count reaches the
		/// maximum; every true result must be matched by ReleaseWorkerThread.
		/// </summary>
		private bool RequestWorkerThread()
        {
            lock (this)
            {
                if (currentWorkerThreadCount >= maxCurrentWorkerThreadCount)
                {
                    return false;
                }
                currentWorkerThreadCount++;
                return true;
            }
        }

        private void ReleaseWorkerThread()
        {
            lock (this)
            {
                currentWorkerThreadCount--;
            }
        }
    }
}
