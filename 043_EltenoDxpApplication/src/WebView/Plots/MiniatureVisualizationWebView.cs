/*
 * Serves a miniature visualization to the browser and turns clicks on its cells back into model
 * actions. A "GetCells" read evaluates the plot data and builds the cells. It returns their JSON
 * together with a fresh token, and stores the cells' values in a buffer under that token. A later
 * "PerformAction" modify call brings back that token and a sub-column index. The view uses them to
 * find the stored value and passes it to the model's PerformAction. Model changes push an update
 * script to the browser, and views that are not static also hold a streaming subscription.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	// View for the MiniatureVisualization
	internal class MiniatureVisualizationWebView : WebView<MiniatureVisualization>
	{
		/// <summary>
		/// Shared empty array passed as the first argument to Model.PerformAction, so no new array
		/// is allocated per click.
		/// </summary>
		static readonly object[] EmptyHierarchyPathValues = Array.Empty<object>();

		[DoNotUseOutsideAssembly]
		internal sealed class CellDataValues : IDisposable
		{
			/// <summary>
			/// Holds the values of one GetCells result, in the same order as the returned cells,
			/// keyed by the token sent to the browser.
			/// </summary>
			public CellDataValues(long token, object[] values)
			{
				Token = token;
				Values = values;
			}

			public long Token { get; }
			public object[] Values { get; }

			/// <summary>
			/// Empty, since the class holds no resources.
			/// </summary>
			void IDisposable.Dispose()
			{
			}
		}
		
		/// <summary>
		/// Incremented on each GetCells call, so results are told apart by their token.
		/// </summary>
		long currentToken = 0;
		VisibilityAwareStreamingSubscriptionHandle subscription;
		readonly RenderResultBuffer<CellDataValues> renderResultBuffer;

		public MiniatureVisualizationWebView(MiniatureVisualization model) : base(model)
		{
			this.renderResultBuffer = new RenderResultBuffer<CellDataValues>((ApplicationThread.GetImpl ()), 5, 5000, null);
			// Static views get no streaming subscription and keep null here, which Dispose checks
			// before disposing.
			this.subscription = (!IsStatic) ? new VisibilityAwareStreamingSubscriptionHandle(SubscribeToStreamingData, DocumentView) : default;
			this.AddEventHandler(
				new ExternalStreamingEventHandler(isStreaming => this.ScheduleUpdate(isStreaming)),
				new Trigger[] { model.RealRenderTrigger }
			);
		}

		protected override IReadResult InvokeReadImpl(string method, string args, MiniatureVisualization snapshotNode, ReadContext readContext)
		{
			if (method != "GetCells")
			{
				return base.InvokeReadImpl(method, args, snapshotNode, readContext);
			}
			using var scope = Timing.BeginBlock("MiniatureVisualizationWebView.GetCells");
			var bundle = new JsonBundle();
			// Post-increment: the first call hands out 0, the next 1, and so on.
			long token = currentToken++;
			snapshotNode.PlotDataModel.EvaluateViews();

			bundle["token"] = token;
			bundle["isAwaitingStreamingData"] = snapshotNode.IsAwaitingStreamingData();
			bundle["isStatic"] = IsStatic;

			Box containerBox = ContainerBox;
			// Without a container box, one is built from the snapshot's visual content path
			// instead.
			if (containerBox == null)
			{
				Box badBox = null;
				ReadSnapshot(plot => badBox = Box.CreatePath(ContainmentModel.VisualContent, plot));
				containerBox = badBox;
			}
			var renderingContext = new MiniatureVisualizationRenderingContext(snapshotNode.Context.GetAncestor<MiniatureVisualizationControl>().Size, new Visuals.Components.Margins(0));
			MiniatureVisualization.CellValuePair[] result = snapshotNode.CreateSimpleCells(renderingContext, containerBox).ToArray();
			// Values are stored only if at least one cell has a value; otherwise a later
			// PerformAction with this token finds nothing and passes null.
			if (result.Any(cell => cell.Value != null))
			{
				object[] values = result.Select(cell => cell.Value).ToArray();
				renderResultBuffer.Add(new CellDataValues(token, values));
			}
			// Cells are serialized in the same order as the stored values, so the browser's
			// sub-column index points at the matching value.
			bundle["cells"] = result.Select(cell => cell.Cell.ToJsonBundle()).ToArray();
			return bundle.AsReadResult();
		}

		protected override void CreateCssCore(IDictionary<string, string> css, MiniatureVisualization snapshotNode)
		{
			css["position"] = "relative";
			css["margin"] = "0px";
			css["padding"] = "0px";
			css["border"] = "0px";
			css["overflow"] = "hidden";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (subscription != null)
				{
					subscription.Dispose();
					subscription = null;
				}
				renderResultBuffer.Dispose();
			}

			base.Dispose(disposing);
		}

		protected override string GetContentCore(MiniatureVisualization snapshotNode)
		{
			return Localization.FormatInvariant("<span id=\"{0}\" viewId=\"{0}\"></span>", Id);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, MiniatureVisualization snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

			JsonBundle updateSettings = CreateUpdateSettings(false);
			scriptBuilder.AppendFormat("Elteno.Visuals.Miniatures.MiniatureVisualization.create('{0}', {1});", Id, JsonSerializer.Serialize(updateSettings));
		}

		
		protected override void InvokeModifyImpl(string method, string args)
		{
			if (method == "PerformAction")
			{
				JsonBundle jsonBundle = JsonBundle.Deserialize(args);
				int subColumnIndex = jsonBundle.GetInt("subColumnIndex", 0);
				long token = jsonBundle.GetLong("token", 0L);
				object hierarchyPathValues = null;
				// If the token was never stored or is no longer in the buffer, hierarchyPathValues
				// stays null and the action still runs.
				using (var bundle = renderResultBuffer.TryGetResult(cv => cv.Token == token, false))
				{
					if (bundle != null)
					{
						hierarchyPathValues = bundle.Value.Values[subColumnIndex];
					}
				}
				Model.PerformAction(EmptyHierarchyPathValues, hierarchyPathValues);
			}
			else
			{
				base.InvokeModifyImpl(method, args);
			}
		}

		// Called when the underlying model has changed and we need to update the view.
		protected override void OnUpdateRequired(bool isStreaming)
		{
			// Non-static views ignore updates while their model is detached.
			if (!IsStatic && !Model.IsAttached)
				return;

			// A full update cancels pending reads; a streaming update leaves them running.
			if (!isStreaming)
			{
				CancelAllReadOperations();
			}

			JsonBundle updateSettings = CreateUpdateSettings(isStreaming);

			string updateScript = Localization.Format(
				"Elteno.Visuals.Miniatures.MiniatureVisualization.update('{0}', {1});",
				Id, JsonSerializer.Serialize(updateSettings));
			Update(updateScript);
		}

		static JsonBundle CreateUpdateSettings(bool isStreamingUpdate)
		{
			return new JsonBundle
			{
				["isStreamingUpdate"] = isStreamingUpdate
			};
		}

		StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// A detached model yields no subscription.
			if (!Model.IsAttached)
				return null;
			return Model.SubscribeToStreamingData();
		}
	}
}
