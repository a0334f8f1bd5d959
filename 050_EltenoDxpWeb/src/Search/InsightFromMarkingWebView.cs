/*
 * Drives a web dialog that analyzes the marked data of the active visualization and shows
 * recommended visuals to the page in pages of six. A "Start" call from the page builds an
 * InsightsFromMarkingModel for the matching visualization. Its insights callback passes them to a
 * RecommendationManager, whose callbacks send preview images, updated results and pages of
 * recommendations back to the page as script updates run on the application thread. A generation
 * counter, bumped on every generate request, lets results from superseded requests be dropped and
 * disposed. The model is guarded by modelLock because callbacks read it from other threads; Close,
 * a removed analyzed column or disposal tears it down and clears this view's cached
 * recommendations.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Insights.DataCorrelation;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Recommendations;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Search
{
	[DoNotUseOutsideAssembly]
	internal sealed class InsightFromMarkingWebView : NestingWebView<Document>
	{
		/// <summary>
		/// Preview image size handed to the recommendation manager once, in the constructor.
		/// </summary>
		private readonly Size previewSize = new Size(384, 352);
		/// <summary>
		/// Number of recommendations requested per page; every Generate call asks for this many
		/// starting at startIndex.
		/// </summary>
		private const int PageSize = 6;

		private readonly RecommendationsCache recommendationCache;
		/// <summary>
		/// Latest insights snapshot; null until InsightsAvailable runs and again after
		/// DisposeModel, which makes "More" a no-op.
		/// </summary>
		private MarkedDataInsight[] insights;
		private InsightsFromMarkingModel insightsFormMarkedModel;
		/// <summary>
		/// True only while a model started successfully; the image and result callbacks check it so
		/// work arriving after close is discarded.
		/// </summary>
		private bool isActive;
		/// <summary>
		/// Incremented before each Generate call; ReturnRecommendations drops results tagged with a
		/// lower value, and the page must echo the current value back in "More".
		/// </summary>
		private int recommendationGeneration;
		private RecommendationManager recommendationManager;
		private readonly object modelLock = new object();
		private int startIndex;

		public InsightFromMarkingWebView(Document model)
		 : base(model)
		{
			recommendationCache = model.RequireService<RecommendationsCache>();
			// The manager reports finished work through these three callbacks, which may run off
			// the application thread.
			recommendationManager = new RecommendationManager(
				model,
				AddResultImage,
				UpdateRecommendationResult,
				ReturnRecommendations,
				ExportRenderer.GetInstanceCount());
			recommendationManager.SetPreviewSize(previewSize);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				using (DocumentView.BeginUse(DocumentView))
					recommendationCache.Clear(Id);

				recommendationManager?.Dispose();
				recommendationManager = null;
				lock (modelLock)
				{
					insightsFormMarkedModel?.Dispose();
					insightsFormMarkedModel = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
		{
			scriptBuilder.AppendFormat("Elteno.Application.InsightFromMarking.initialize('{0}');", Id);
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			var actionBundle = JsonBundle.Deserialize(args);
			switch (method)
			{
				case "Start":
					// Reset first so that a failed context match or a failed TryStart below ends
					// in closing the dialog.
					isActive = false;
					// Starts only when the page's context id equals the document node id of the
					// currently active visualization.
					if (actionBundle.TryGetGuid("context", out Guid visualId) &&
						Model.ActiveVisualReference is { } visual &&
						visual.InternalContent is Visualization v &&
						visualId.Equals(v.DocumentNodeId))
					{
						lock (modelLock)
						{
							// Any earlier model is disposed before being replaced, under the lock
							// the callbacks also take.
							insightsFormMarkedModel?.Dispose();
							insightsFormMarkedModel = new InsightsFromMarkingModel(v, InsightsAvailable);
							insightsFormMarkedModel.AnalyzedColumnRemoved += CloseDialog;
							isActive = insightsFormMarkedModel.TryStart();
						}
					}

					if (!isActive)
					{
						// This method should not try to modify the Document object since a change
						// might occur under processing of the Document event.
						Update("Elteno.Application.InsightFromMarking.close();");
					}

					break;
				case "Close":
					DisposeModel();
					break;

				case "Add":
					// Returns without reaching the base call, as "More" does; "Start" and "Close"
					// fall through to it.
					recommendationManager.CreateVisualFromRecommendationId(actionBundle.GetString("id"), "Analyze marked data");
					return;

				case "More":
					// Example: startIndex 6 and generation 3 while recommendationGeneration is 3
					// requests items 6 to 11 under generation 4; a stale generation or startIndex
					// 0 is ignored.
					startIndex = actionBundle.GetInt("startIndex", 0);
					var generation = actionBundle.GetInt("generation", 0);
					if (insights != null && startIndex != 0 && generation == recommendationGeneration)
						recommendationManager.Generate(insights, DrillDown.CreateEmpty(startIndex, PageSize), ++recommendationGeneration);
					return;
			}

			base.InvokeModifyImpl(method, args);
		}

		private void CloseDialog(object sender, EventArgs e)
		{
			// Acts only while active, so a column removal after the dialog has closed does
			// nothing.
			if (isActive)
			{
				Update("Elteno.Application.InsightFromMarking.close();");
				DisposeModel();
			}
		}

		private void DisposeModel()
		{
			using (DocumentView.BeginUse(DocumentView))
				recommendationCache.Clear(Id);
			insights = null;
			isActive = false;
			recommendationManager.Cancel();
			lock (modelLock)
			{
				if (insightsFormMarkedModel != null)
				{
					insightsFormMarkedModel.AnalyzedColumnRemoved -= CloseDialog;
					insightsFormMarkedModel?.Dispose();
					insightsFormMarkedModel = null;
				}
			}
		}
		protected override void OnUpdateRequired(bool isStreaming)
		{
			// No page to update on.
		}

		private void AddResultImage(string key, byte[] imagebytes)
		{
			// Empty images and images arriving after close are dropped.
			if (imagebytes == null || !isActive)
			{
				return;
			}

			// Encoding happens on the calling thread; only the page update is run on the
			// application thread.
			var base64Image = Convert.ToBase64String(imagebytes);
			ApplicationThread.Invoke(() =>
			{
				using (DocumentView.BeginUse(DocumentView))
				{
					var bundle = new JsonBundle()
						.Add("Id", key)
						.Add("Image", base64Image);
					Update("Elteno.Controls.Recommendation.updateImage({0});", bundle.ToJson());
				}
			});
		}

		// Callback for insights in the marked data
		private void InsightsAvailable(IEnumerable<MarkedDataInsight> insights)
		{
			// Materialized so that later "More" requests page through the same fixed list.
			this.insights = insights.ToArray();
			startIndex = 0;
			using (DocumentView.BeginUse(DocumentView))
				recommendationManager.Generate(this.insights, DrillDown.CreateEmpty(startIndex, PageSize), ++recommendationGeneration);
		}

		private void ReturnRecommendations
		(IRecommendationResult[] results,
			int generation,
			bool hasMore,
			RecommendationErrorStatus recommendationErrorStatus)
		{
			// Results from an older generation or after close are disposed here, since nothing
			// else will take them.
			if (generation < recommendationGeneration || !isActive)
			{
				foreach (var result in results)
					result.Dispose();
				return;
			}

			ApplicationThread.Invoke(() =>
			{
				bool smallMarking;
				lock (modelLock)
				{
					// The model may be disposed between the check above and this invoke, so it is
					// checked again under the lock.
					if (insightsFormMarkedModel == null)
					{
						foreach (var r in results)
						{
							r.Dispose();
						}
						return;
					}
					smallMarking = insightsFormMarkedModel.SmallMarking;
				}

				using (DocumentView.BeginUse(DocumentView))
				{
					var bundle = new JsonBundle();
					var items = new List<JsonBundle>();
					bundle.Add("recommendations", items);
					foreach (var rResult in results)
					{
						// Each recommendation is cached under its result id and this view's Id so
						// that "Add" can later find it; the result itself is disposed once its
						// bundle is built.
						recommendationCache.Add(rResult.Id, Id, rResult.Recommendation);
						items.Add(rResult.CreateJsonBundle(false));
						rResult.Dispose();
					}

					// The current counter goes to the page, which must return it with the next
					// "More" request.
					bundle.Add("generation", recommendationGeneration);
					bundle.Add("canGoBack", false);
					bundle.Add("startIndex", startIndex);
					bundle.Add("analyzingInput", false);
					bundle.Add("smallMarking", smallMarking);
					Update("Elteno.Application.InsightFromMarking.showInsights({0});", JsonSerializer.Serialize(bundle));
				}
			});
		}

		private void UpdateRecommendationResult(IRecommendationResult updatedResult)
		{
			ApplicationThread.Invoke(() =>
			{
				// The result is serialized before it is disposed, both on the application thread.
				this.Update("Elteno.Controls.Recommendation.updateResult({0});", updatedResult.CreateJsonBundle(false).ToJson());
				updatedResult.Dispose();
			});
		}
	}
}
