/*
 * Runs the recommendations panel of a web view for a document. It keeps track of the selected data
 * columns and asks a RecommendationManager for pages of visual recommendations. It merges those
 * pages with data-action insights from an optional InsightService and sends the result as JSON to
 * script functions in the page. Column changes are staged by ResetColumns and applied by UpdateUI,
 * which waits until this view and the data panel are both visible and no insight apply is pending.
 * Each request gets a new request id, and results carrying an older id are dropped. Page actions
 * arrive through InvokeModifyImpl and share the drill-down path, the page index and the selection
 * generation.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Insights.DataCorrelation;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Recommendations;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WebControlResources = Elteno.Dxp.Web.WebControlResources;

namespace Elteno.Dxp.Web.Forms.Data
{
	[DoNotUseOutsideAssembly]
	internal class RecommendationWebView : NestingWebView<Document>
	{
		private const int PageSize = 4;

		private RecommendationManager? recommendationManager;

		/// <summary>
		/// Passed to the recommendation manager once, in the constructor, as the size of the
		/// rendered previews.
		/// </summary>
		private readonly Size previewSize = new Size(384, 352);

		/// <summary>
		/// The columns whose recommendations are shown now; only UpdateUI replaces them, taking the
		/// value from pendingColumns.
		/// </summary>
		private List<DocumentNodeHandle<DataColumn>>? currentColumns;

		private List<IRecommendationInput>? currentRecommendationInputs;

		/// <summary>
		/// A stack of drill-down steps whose last entry decides which level each new page comes
		/// from; UpdateUI replaces it with a new empty list on every regeneration.
		/// </summary>
		private List<DrillDownInfo>? drillDownPath;

		/// <summary>
		/// True while the panel lists the extra data-action insights behind the first insight card
		/// instead of visual recommendations; while it is set, drillDownPath is expected to be
		/// empty.
		/// </summary>
		private bool dataActionInsightDrilldown;

		/// <summary>
		/// Sent to the page as "analyzingInput"; set from InsightService.Prioritize and kept true
		/// by OnInputProcessed only while processing reports new insights.
		/// </summary>
		private bool analyzingInput;

		/// <summary>
		/// Incremented before every Generate call; ReturnRecommendations disposes any batch tagged
		/// with a smaller value without showing it.
		/// </summary>
		private int currentRecommendationRequestId;

		/// <summary>
		/// Incremented on each regeneration and echoed back by the page in Back and More, so clicks
		/// made against an older selection are ignored.
		/// </summary>
		private int currentSelectionGeneration;

		/// <summary>
		/// Copied from currentSelectionGeneration whenever a batch returns; OnInputProcessed uses
		/// it to tell whether the current selection has been answered yet.
		/// </summary>
		private int lastReturnedSelectionGeneration;

		/// <summary>
		/// Start index of the page being shown; insight cards are only added when it is 0.
		/// </summary>
		private int currentIndex;

		private readonly InsightService? insightService;

		/// <summary>
		/// Maps the Guid given to each shown insight card to its insight, so Add and Drill clicks
		/// from the page can find it again.
		/// </summary>
		private readonly Dictionary<Guid, Insight> insights = new Dictionary<Guid, Insight>();

		private readonly RecommendationsCache recommendationsCache;

		/// <summary>
		/// Set just before a data action runs, so that UpdateUI holds back while the action changes
		/// the document; SetColumns, the "Update" action and cancellation clear it.
		/// </summary>
		private bool delayAfterInsightApply;

		private bool isVisible;

		private readonly bool showVisualRecommendations;

		private bool dataPanelIsVisible;

		/// <summary>
		/// Remembers a forced update asked for while the panel was hidden or delayed, so the next
		/// visible UpdateUI still regenerates.
		/// </summary>
		private bool forceUpdateNextTimeWeAreVisible;

		/// <summary>
		/// Columns staged by ResetColumns and not yet applied; UpdateUI clears it once the columns
		/// are applied or found unchanged.
		/// </summary>
		private List<DocumentNodeHandle<DataColumn>>? pendingColumns;

		private readonly ExternalEventManager eventManager;

		/// <summary>
		/// Hands the manager three callbacks (image ready, single result updated, batch returned)
		/// and watches column collections, column properties and relations for changes.
		/// </summary>
		public RecommendationWebView(Document model, bool showRecommendationsDefault, bool showVisualRecommendations)
			: base(model)
		{
			isVisible = showRecommendationsDefault;
			this.showVisualRecommendations = showVisualRecommendations;
			recommendationManager = new RecommendationManager(model, AddResultImage, UpdateRecommendationResult, ReturnRecommendations, ExportRenderer.GetInstanceCount());
			recommendationManager.SetPreviewSize(previewSize);
			recommendationsCache = this.RequireService<RecommendationsCache>();
			insightService = this.GetService<InsightService>();
			if (insightService != null)
			{
				insightService.InputProcessed += OnInputProcessed;
				insightService.WorkerStarted += RemoveInvalidRecommendations;
			}
			Trigger columnItemsTrigger = Trigger.CreateSubTreeTrigger(model.Data.Tables, typeof(DataColumnCollection), new PropertyName[1] { DataColumnCollection.PropertyNames.Items });
			Trigger columnPropertiesTrigger = Trigger.CreateSubTreeTrigger(model.Data.Tables, typeof(DataColumn), new PropertyName[5]
			{
				DataColumn.PropertyNames.Name,
				DataColumn.PropertyNames.Properties,
				DataColumn.PropertyNames.DataType,
				DataColumn.PropertyNames.Category,
				DataColumn.PropertyNames.RowValues
			});
			Trigger relationsTrigger = Trigger.CreateSubTreeTrigger(model.Data.Relations, typeof(DataRelationCollection), new PropertyName[1] { DataRelationCollection.PropertyNames.Items });
			Trigger trigger = Trigger.CreateCompositeTrigger(columnItemsTrigger, columnPropertiesTrigger, relationsTrigger);
			eventManager = new ExternalEventManager();
			// Any watched change regenerates for the same column list, forcing the update because
			// the list itself is unchanged; nothing happens before the first columns have been
			// applied.
			eventManager.AddEventHandler(delegate
			{
				if (currentColumns != null)
				{
					ResetColumns(currentColumns, forceUiUpdate: true, clearDelayFlag: false);
				}
			}, trigger);
		}

		internal bool Visible
		{
			get
			{
				return isVisible;
			}
			// Showing the view runs UpdateUI, which applies any columns staged while it was
			// hidden.
			set
			{
				isVisible = value;
				UpdateUI();
			}
		}

		/// <summary>
		/// Reacts only when the processed input matches the current columns.
		/// </summary>
		private void OnInputProcessed(object sender, InsightService.InputProcessedEventArgs eventArgs)
		{
			if (eventArgs.Input.Equals(new InsightInput(currentColumns)))
			{
				analyzingInput = analyzingInput && eventArgs.ContainsNewInsights;
				// If a batch is still outstanding for this selection (for example generation 5
				// against last returned 4) and new insights were found, regenerate so that they
				// are included; otherwise, unless a data action is being applied, just tell the
				// page whether anything new exists.
				if (currentSelectionGeneration > lastReturnedSelectionGeneration && eventArgs.ContainsNewInsights)
				{
					UseDocumentView(delegate
					{
						ResetColumns(currentColumns, forceUiUpdate: true, clearDelayFlag: false);
					});
				}
				else if (!delayAfterInsightApply)
				{
					bool containsNewInsights = eventArgs.ContainsNewInsights;
					// With visual recommendations off, only data-action insights are shown, so new
					// insights of other kinds are reported as nothing new.
					if (!showVisualRecommendations && eventArgs.Insights != null && !eventArgs.Insights.OfType<DataActionInsight>().Any())
					{
						containsNewInsights = false;
					}
					base.ApplicationThread.Invoke(delegate
					{
						Update("Elteno.DataPanel.Recommendations.currentInputProcessed({0});", JsonSerializer.Serialize(containsNewInsights));
					});
				}
			}
		}

		/// <summary>
		/// Runs when the insight worker starts. It gathers the ids of stored insights that are no
		/// longer valid and the ids the cache marks invalid for this view, and asks the page to
		/// remove those cards.
		/// </summary>
		private void RemoveInvalidRecommendations(object sender, EventArgs eventArgs)
		{
			base.ApplicationThread.Invoke(delegate
			{
				using (DocumentView.BeginUse(base.DocumentView))
				{
					List<string> list = (from kvp in insights
						where !kvp.Value.IsValidInLive()
						select kvp.Key.ToString()).ToList();
					list.AddRange(recommendationsCache.GetInvalidIds(base.Id));
					if (list.Any())
					{
						Update("Elteno.DataPanel.Recommendations.removeInvalidEntries({0});", JsonSerializer.Serialize(list));
					}
				}
			});
		}

		private List<IRecommendationInput> GetRecommendationInputs(List<DocumentNodeHandle<DataColumn>>? columns)
		{
			// The column-based input is always first, even for null columns; any correlation
			// insights for the columns follow it.
			List<IRecommendationInput> list = new List<IRecommendationInput> { new RecommendationInput(columns) };
			if (columns != null && insightService != null)
			{
				InsightInput input = new InsightInput(columns.ToArray());
				list.AddRange(insightService.GetInsights<DataCorrelationInsight>(input));
			}
			return list;
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// Empty arguments give an empty bundle, so the handlers below read defaults instead of
			// failing to parse.
			JsonBundle json = (string.IsNullOrEmpty(args) ? new JsonBundle() : JsonBundle.Deserialize(args));
			switch (method)
			{
			case "Add":
				switch (json.GetString("type"))
				{
				case "Visualization":
					recommendationManager.CreateVisualFromRecommendationId(json.GetString("id"), "Data flyout");
					break;
				case "DataAction":
					ApplyDataActionInsight(json);
					break;
				}
				break;
			// Ignored if the page sent a stale generation. Leaving the insight drill-down pops
			// nothing because the path is empty then. Otherwise the last step is popped; for a
			// path [A, B], the first page of level A is requested.
			case "Back":
				if (json.GetInt("generation") == currentSelectionGeneration)
				{
					if (dataActionInsightDrilldown)
					{
						dataActionInsightDrilldown = false;
						Robustness.Validate(drillDownPath.Count == 0, "Inconsistent drilldown state.");
					}
					if (drillDownPath.Count > 0)
					{
						drillDownPath.RemoveAt(drillDownPath.Count - 1);
					}
					this.GetService<RecommendationsCache>()?.Clear(base.Id);
					currentIndex = 0;
					recommendationManager.Generate(currentRecommendationInputs, drillDownPath.LastOrDefault()?.CreateDrillDown(0, 4) ?? DrillDown.CreateEmpty(0, 4), ++currentRecommendationRequestId);
				}
				break;
			// The id is either a cached recommendation, whose drill info is pushed as a new level,
			// or the Guid of a stored insight, which switches to the insight drill-down at root
			// level.
			case "Drill":
			{
				Recommendation? recommendation = recommendationsCache.Get(json.GetString("recommendationId"));
				if (recommendation != null)
				{
					drillDownPath.Add(recommendation.DrillDownInfo);
					currentIndex = 0;
					recommendationsCache.Clear(base.Id);
					recommendationManager.Generate(currentRecommendationInputs, drillDownPath.Last().CreateDrillDown(0, 4), ++currentRecommendationRequestId);
				}
				if (json.TryGetGuid("recommendationId", out var guid) && insights.TryGetValue(guid, out var value))
				{
					dataActionInsightDrilldown = true;
					recommendationsCache.Clear(base.Id);
					Robustness.Validate(drillDownPath.Count == 0, "Inconsistent drilldown state.");
					currentIndex = 0;
					recommendationManager.Generate(currentRecommendationInputs, DrillDown.CreateEmpty(currentIndex, 4), ++currentRecommendationRequestId);
				}
				break;
			}
			case "More":
				// Ignored during the insight drill-down, for startIndex 0 (the first page is
				// already shown) and for a stale generation; otherwise the page is fetched from
				// the current drill level, or from the root when the path is empty.
				if (!dataActionInsightDrilldown)
				{
					int startIndex = json.GetInt("startIndex");
					int generation = json.GetInt("generation");
					if (startIndex != 0 && generation == currentSelectionGeneration)
					{
						DrillDownInfo? drillDownInfo = drillDownPath.LastOrDefault();
						currentIndex = startIndex;
						DrillDown drillDown = drillDownInfo?.CreateDrillDown(currentIndex, 4);
						if (drillDown == null)
						{
							drillDown = DrillDown.CreateEmpty(currentIndex, 4);
						}
						recommendationManager.Generate(currentRecommendationInputs, drillDown, ++currentRecommendationRequestId);
					}
				}
				break;
			case "Update":
				// Sent by the page after refreshAfterDelay; it clears the delay flag and forces a
				// regeneration for the current columns.
				ResetColumns(currentColumns, forceUiUpdate: true, clearDelayFlag: true);
				break;
			default:
				base.InvokeModifyImpl(method, args);
				break;
			}
		}

		private void ApplyDataActionInsight(JsonBundle json)
		{
			Guid id;
			Insight value;
			DataActionInsight dataActionInsight;
			// Returns silently if the id is missing or unknown, if it is not a data-action
			// insight, or if the insight is no longer valid.
			if (!json.TryGetGuid("id", out id) || !insights.TryGetValue(id, out value) || !((dataActionInsight = value as DataActionInsight) != null) || !value.IsValidInLive())
			{
				return;
			}
			ProgressService progressService = this.GetService<ProgressService>();
			bool success = false;
			progressService.ExecuteWithProgress(Elteno.Dxp.Web.WebControlResources.Recommendations_ProgressTitleWhenApplyingAction, Elteno.Dxp.Web.WebControlResources.Recommendations_ProgressDescriptionWhenApplyingDataAction, delegate
			{
				try
				{
					string updateResult = null;
					((DocumentNode)base.Model).Transactions.ExecuteTransaction(delegate
					{
						JsonBundle jsonBundle = new JsonBundle
						{
							{ "Id", id },
							{ "Type", "DataAction" },
							{ "Collapse", true }
						};
						// Set before the action runs so that the column triggers fired by its
						// document changes only record a forced update in UpdateUI instead of
						// regenerating mid-apply.
						delayAfterInsightApply = true;
						dataActionInsight.ExecuteDataAction(jsonBundle);
						insights.Remove(id);
						updateResult = jsonBundle.ToJson();
					});
					Update("Elteno.Controls.Recommendation.updateResult({0});", updateResult);
					// The page calls back with "Update" after its delay, which clears the flag set
					// above.
					Update("Elteno.DataPanel.Recommendations.refreshAfterDelay();");
					success = true;
				}
				catch (CanceledException)
				{
					// A cancelled action clears the delay flag so that normal updates resume; the
					// finally block logs the attempt in every case, with success false unless both
					// updates were sent.
					delayAfterInsightApply = false;
				}
				finally
				{
					AnalysisApplication.LogAction(AnalysisAction.ApplyDataActionInsight, success, dataActionInsight.GetType().Name, string.Join(", ", dataActionInsight.GetColumns().Select((DocumentNodeHandle<DataColumn> h) => h.Node?.Name ?? "detached column")), "Data flyout - click");
				}
			});
		}

		private void ReturnRecommendations(IRecommendationResult?[]? results, int generation, bool hasMore, RecommendationErrorStatus recommendationErrorStatus)
		{
			// Recorded before the staleness check, so any returned batch marks the current
			// selection as answered.
			lastReturnedSelectionGeneration = currentSelectionGeneration;
			// Results from an older request are disposed unseen.
			if (generation < currentRecommendationRequestId)
			{
				foreach (IRecommendationResult result in results)
				{
					result.Dispose();
				}
			}
			else
			{
				JsonBundle recommendationsStatus = new JsonBundle();
				switch (recommendationErrorStatus)
				{
				case RecommendationErrorStatus.BinaryData:
					recommendationsStatus.Add("message", Elteno.Dxp.Web.WebControlResources.RecommendationsStatus_Binary);
					recommendationsStatus.Add("path", "Images/EmptyState/Empty_recommendations.svg");
					break;
				case RecommendationErrorStatus.CubeData:
					recommendationsStatus.Add("message", Elteno.Dxp.Web.WebControlResources.DataOverviewWebView_DisabledForCubes);
					recommendationsStatus.Add("path", "Images/EmptyState/Empty_cube.svg");
					break;
				case RecommendationErrorStatus.NoError:
					recommendationsStatus.Add("message", string.Empty);
					recommendationsStatus.Add("path", string.Empty);
					break;
				case RecommendationErrorStatus.NoValidInput:
					recommendationsStatus.Add("message", Elteno.Dxp.Web.WebControlResources.Recommendations_InvalidInput);
					recommendationsStatus.Add("path", "Images/EmptyState/Empty_recommendations.svg");
					break;
				case RecommendationErrorStatus.ExternalData:
					recommendationsStatus.Add("message", Elteno.Dxp.Web.WebControlResources.Recommendations_ExternalData);
					recommendationsStatus.Add("path", "Images/EmptyState/Empty_recommendations.svg");
					break;
				default:
					recommendationsStatus.Add("message", Elteno.Dxp.Web.WebControlResources.Recommendations_InvalidInput);
					recommendationsStatus.Add("path", "Images/EmptyState/Empty_recommendations.svg");
					break;
				}
				base.ApplicationThread.Invoke(delegate
				{
					List<JsonBundle> cards = new List<JsonBundle>();
					// Insights are shown only on the first page at root level and only when an
					// insight service exists; the dictionary is rebuilt only in that case.
					bool canShowInsights = drillDownPath.Count == 0 && currentIndex == 0 && insightService != null;
					bool hasHighPriority = false;
					List<DataActionInsight> dataActionInsights = new List<DataActionInsight>();
					if (canShowInsights)
					{
						insights.Clear();
						dataActionInsights = insightService.GetInsights<DataActionInsight>(new InsightInput(currentColumns)).Where((DataActionInsight i) => i.IsValidInLive()).ToList();
						hasHighPriority = dataActionInsights.Any((DataActionInsight insight) => insight.IsHighPriority);
						// With one insight or none there is nothing behind the first card, so the
						// insight drill-down is dropped.
						if (dataActionInsightDrilldown && dataActionInsights.Count <= 1)
						{
							dataActionInsightDrilldown = false;
						}
					}
					// High-priority insights go before the visual cards, and others go after them.
					if (hasHighPriority && dataActionInsights.Count >= 1)
					{
						AddDataActionInsights(dataActionInsightDrilldown, dataActionInsights, cards, insights);
					}
					foreach (IRecommendationResult recommendationResult in results)
					{
						// Every result is cached, even when no card is made for it, so that a
						// later Drill can find it by id; each result is disposed once it is
						// handled.
						recommendationsCache.Add(recommendationResult.Id, base.Id, recommendationResult.Recommendation);
						if (showVisualRecommendations && !dataActionInsightDrilldown)
						{
							cards.Add(recommendationResult.CreateJsonBundle());
						}
						recommendationResult.Dispose();
					}
					if (!hasHighPriority && dataActionInsights.Count >= 1)
					{
						AddDataActionInsights(dataActionInsightDrilldown, dataActionInsights, cards, insights);
					}
					// With visuals off and no insight cards, the status is changed to the
					// no-data-recommendations message.
					if (cards.Count == 0 && !showVisualRecommendations)
					{
						recommendationsStatus["message"] = Elteno.Dxp.Web.WebControlResources.Recommendations_NoDataRecommendations;
						recommendationsStatus["path"] = "Images/EmptyState/Empty_recommendations.svg";
					}
					JsonBundle jsonBundle = new JsonBundle();
					jsonBundle.Add("recommendations", cards);
					jsonBundle.Add("generation", currentSelectionGeneration);
					jsonBundle.Add("canGoBack", drillDownPath.Count > 0 || dataActionInsightDrilldown);
					jsonBundle.Add("startIndex", currentIndex);
					jsonBundle.Add("analyzingInput", analyzingInput);
					jsonBundle.Add("status", recommendationsStatus);
					Update("Elteno.DataPanel.Recommendations.show({0});", JsonSerializer.Serialize(jsonBundle));
				});
			}
		}

		private void AddDataActionInsights(bool drillDown, IList<DataActionInsight> dataActionInsights, List<JsonBundle> cards, Dictionary<Guid, Insight> insights)
		{
			// With visuals on, the first insight gets a card that can drill when more than one
			// exists, and drilling in lists the rest; for 3 insights that is 1 card, then 2 cards.
			// With visuals off, every insight gets a card.
			if (showVisualRecommendations)
			{
				if (!drillDown)
				{
					DataActionInsight dataActionInsight = dataActionInsights.First();
					// A new Guid for each card is the key the page sends back in Add and Drill.
					Guid insightId = Guid.NewGuid();
					insights.Add(insightId, dataActionInsight);
					JsonBundle jsonBundle = dataActionInsight.CreateJsonBundle(insightId);
					jsonBundle["CanDrill"] = dataActionInsights.Count > 1;
					jsonBundle["DrillDownText"] = Elteno.Dxp.Web.WebControlResources.Drilldown_MoreDataActionInsights;
					jsonBundle["DrillDownTooltip"] = Elteno.Dxp.Web.WebControlResources.Drilldown_MoreDataActionInsightsTooltip;
					cards.Add(jsonBundle);
					return;
				}
				foreach (DataActionInsight item in dataActionInsights.Skip(1))
				{
					Guid insightId = Guid.NewGuid();
					insights.Add(insightId, item);
					cards.Add(item.CreateJsonBundle(insightId));
				}
				return;
			}
			foreach (DataActionInsight dataActionInsight in dataActionInsights)
			{
				Guid insightId = Guid.NewGuid();
				insights.Add(insightId, dataActionInsight);
				cards.Add(dataActionInsight.CreateJsonBundle(insightId));
			}
		}

		private void UpdateRecommendationResult(IRecommendationResult updatedResult)
		{
			base.ApplicationThread.Invoke(delegate
			{
				// The result is disposed on the application thread right after its card is sent.
				Update("Elteno.Controls.Recommendation.updateResult({0});", updatedResult.CreateJsonBundle().ToJson());
				updatedResult.Dispose();
			});
		}

		private void AddResultImage(string key, byte[]? imageBytes)
		{
			// Null images are skipped; the bytes are base64-encoded before the switch to the
			// application thread.
			if (imageBytes != null)
			{
				string base64Image = Convert.ToBase64String(imageBytes);
				base.ApplicationThread.Invoke(delegate
				{
					JsonBundle jsonBundle = new JsonBundle().Add("Id", key).Add("Image", base64Image);
					Update("Elteno.Controls.Recommendation.updateImage({0});", jsonBundle.ToJson());
				});
			}
		}

		/// <summary>
		/// Detaches from the event sources before disposing the manager, so no callback reaches a
		/// disposed view.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				eventManager.Dispose();
				if (insightService != null)
				{
					insightService.InputProcessed -= OnInputProcessed;
					insightService.WorkerStarted -= RemoveInvalidRecommendations;
				}
				if (recommendationManager != null)
				{
					recommendationManager.Dispose();
					recommendationManager = null;
				}
			}
			base.Dispose(disposing);
		}

		internal void SetColumns(List<DocumentNodeHandle<DataColumn>>? dataColumns)
		{
			// A new outside selection leaves the insight drill-down and clears the delay flag; the
			// update is not forced, so the same column set changes nothing.
			dataActionInsightDrilldown = false;
			ResetColumns(dataColumns, forceUiUpdate: false, clearDelayFlag: true);
		}

		internal void OnDataPanelShown()
		{
			dataPanelIsVisible = true;
			UpdateUI();
		}

		internal void OnDataPanelHidden()
		{
			dataPanelIsVisible = false;
		}

		/// <summary>
		/// Only stages the columns; UpdateUI decides whether and when they are applied.
		/// </summary>
		private void ResetColumns(List<DocumentNodeHandle<DataColumn>>? dataColumns, bool forceUiUpdate, bool clearDelayFlag)
		{
			pendingColumns = dataColumns;
			if (clearDelayFlag)
			{
				delayAfterInsightApply = false;
			}
			UpdateUI(forceUiUpdate);
		}

		internal void UpdateUI(bool force = false)
		{
			// Order-insensitive compare by node: counts must match and each node in list1 must
			// appear in list2. Two null lists give false.
			bool IsColumnListSame(List<DocumentNodeHandle<DataColumn>>? list1, List<DocumentNodeHandle<DataColumn>>? list2)
			{
				if (list1?.Count != list2?.Count)
				{
					return false;
				}
				return list1?.TrueForAll((DocumentNodeHandle<DataColumn> h1) => list2.Any((DocumentNodeHandle<DataColumn> h2) => h1.Node == h2.Node)) ?? false;
			}
			// While hidden or delayed, nothing is applied; a forced request is remembered for the
			// next visible call.
			if (!dataPanelIsVisible || !isVisible || delayAfterInsightApply)
			{
				forceUpdateNextTimeWeAreVisible |= force;
				return;
			}
			force |= forceUpdateNextTimeWeAreVisible;
			forceUpdateNextTimeWeAreVisible = false;
			if (!force)
			{
				if (pendingColumns == null)
				{
					return;
				}
				// Unforced and unchanged: the staged list is dropped so the current results stay.
				if (IsColumnListSame(pendingColumns, currentColumns))
				{
					pendingColumns = null;
					return;
				}
			}
			// Regenerating resets paging and the drill-down path and bumps the selection
			// generation, so stale page clicks are ignored.
			currentColumns = pendingColumns;
			pendingColumns = null;
			currentRecommendationInputs = GetRecommendationInputs(currentColumns);
			currentIndex = 0;
			currentSelectionGeneration++;
			drillDownPath = new List<DrillDownInfo>();
			analyzingInput = insightService?.Prioritize(new InsightInput(currentColumns)) ?? false;
			// With no columns, any running generation is cancelled and the page is cleared
			// instead.
			if (currentColumns?.Count > 0)
			{
				recommendationsCache.Clear(base.Id);
				recommendationManager.Generate(currentRecommendationInputs, DrillDown.CreateEmpty(0, 4), ++currentRecommendationRequestId);
			}
			else
			{
				recommendationManager.Cancel();
				base.ApplicationThread.Invoke(delegate
				{
					Update("Elteno.DataPanel.Recommendations.clear();");
				});
			}
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
		}
	}
}
