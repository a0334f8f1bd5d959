/*
 * Web view for a KPI chart whose tiles are produced off-screen and fetched by browser script
 * through polling reads. DoUpdate runs on the application thread: it advances a token, starts the
 * KpiTileGenerator on a cloned snapshot and tells the script to fetch tiles. Results arrive in
 * OnNewResult, which keeps each one in a buffer for later marking and tooltip lookups by token,
 * and publishes the latest data under tileResultLock to wake a waiting "GetKpiTiles" read. The
 * "Mark" and "RightClick" commands map back to a KPI visualization by node id and leaf index, then
 * mark inside transactions or raise RightClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	internal class KpiChartWebView :
		VisualContentWebView<Visuals.KpiChart>,
		IOffscreenRenderableWebView
	{
		public KpiChartWebView(Visuals.KpiChart model) : base(model)
		{
			var dispatcher = ApplicationThread.GetImpl();
			resultBuffer = new RenderResultBuffer<KpiTileResult>(
				dispatcher);

			// Static views get no render trigger, and the update callback ignores calls while the
			// view is static.
			Trigger? renderTrigger = IsStatic ? null : Model.GetRenderTrigger();
			Action<bool> updateAction = isStreamingUpdate =>
			{
				if (!IsStatic)
					DoUpdate(isStreamingUpdate);
			};

			tileGenerator = new KpiTileGenerator(
				dispatcher,
				renderTrigger,
				updateAction,
				OnNewResult);
		}

		public event EventHandler<KpiChartRightClickEventArgs>? RightClick;

		protected override IReadResult? InvokeReadImpl(string method, string args, Visuals.KpiChart snapshotNode, ReadContext readContext)
		{
			if (method.EqualsOrdinal("Start"))
			{
				// The first Start only sets the flag; a later Start, once tiles were already
				// requested, queues a fresh update on the application thread.
				if (started)
				{
					ApplicationThread.InvokeAsynchronously(() => DoUpdate(false));
				}
				started = true;
				return true.AsReadResult();
			}
			if (method.EqualsOrdinal("GetKpiTiles"))
			{
				// Long poll: each pass takes the pending data and clears it, so every result is
				// returned once. Monitor.Wait releases the lock for up to one second while waiting
				// for a pulse from OnNewResult; a pulse loops back to recheck, and a timeout
				// returns empty data so the request does not hang.
				while (true)
				{
					lock (tileResultLock)
					{
						var result = tileResult;
						tileResult = null;
						if(result != null)
							return GetKpiResult(snapshotNode, result).AsReadResult();
						else
						{
							if (!Monitor.Wait(tileResultLock, TimeSpan.FromSeconds(1)))
								return KpiTileResult.KpiResultData.Empty.ToJson().AsReadResult();
						}
					}
				}
			}
			if (method.EqualsOrdinal("GetSparklinePointTooltip"))
			{
				var bundle = JsonBundle.Deserialize(args);
				return GetSparklineTooltip(bundle).AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		protected override void OnResize()
		{
			base.OnResize();
			UpdateWithoutExchangingSnapshot(Localization.FormatInvariant("Elteno.Visuals.KpiChart.resize('{0}');", Id));
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Visuals.KpiChart snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			var podLocation = new JsonBundle()
				.Add("id", Id)
				.Add("token", currentToken)
				.Add("isStatic", IsStatic);
			// The scrollbar is on when there is no container box or when rendering for display.
			podLocation["scrollbarEnabled"] = ContainerBox == null ||
				ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Display;
			scriptBuilder.AppendFormat("Elteno.Visuals.KpiChart.initialize({0});", podLocation.ToJson());
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			if ("Mark".Equals(method, StringComparison.Ordinal))
			{
				var bundle = JsonBundle.Deserialize(args);
				OnMarkTile(bundle);
			}
			else if ("RightClick".Equals(method, StringComparison.Ordinal))
			{
				var bundle = JsonBundle.Deserialize(args);
				OnRightClick(bundle);
			}
			else if (HandleKeyDown(method, args))
			{
				return;
			}
			else
			{
				base.InvokeModifyImpl(method, args);
			}
		}

		/// <summary>
		/// Takes the first interactive selection configuration that selects any of the given rows.
		/// It builds a symbolic selection from only its first selected row, excluding the X axis
		/// column, and adds that configuration's filtering. Returns true after adding the result to
		/// markInfo. Returns false when there is no view or no interactive selection matches, and
		/// the loop stops at the first selection that cannot be built.
		/// </summary>
		private static bool TryCreateSymbolicMarkingIgnoringXAxis(KpiVisualization kpi, IndexSet indexSet, Plot2dMarkInfo markInfo)
		{
			var config = kpi.DataConfiguration;

			// Get all the data rows in the plot
			var plotDataModel = kpi.PlotDataModel;
			var rows = plotDataModel.View;
			// If no data rows, return false.
			if (rows is null)
				return false;
			var allMarked = rows.IsAllMarked(indexSet);
			foreach (var selection in config.SelectionConfigurations)
			{
				if (selection.Interactive)
				{
					var selected = selection.GetSelectionRows(rows, indexSet);
					if (!selected.IsEmpty)
					{
						// Same capacity as the selection but holding only its first row.
						var smallestRow = new IndexSet(selected.Capacity, new[] { selected.First });
						string? reason;
						var tmpSelection = kpi.CreateSymbolicSelection(rows, smallestRow, config, out reason, new HashSet<string>(new[] { kpi.XAxis.Name }));
						if (tmpSelection != null)
							tmpSelection = kpi.AddFiltering(tmpSelection, selection, out reason);

						if (tmpSelection == null)
							break;

						markInfo.AddToBaseTableSelection(tmpSelection, allMarked, indexSet);
						return true;
					}
				}
			}
			return false;
		}

		private JsonBundle GetKpiResult(Visuals.KpiChart snapshotNode, KpiTileResult.KpiResultData result)
		{
			// Each flag is OR-ed across all KPIs, so it is true if any KPI needs that part of the
			// tile.
			bool tile = false;
			bool change = false;
			bool compAndY = false;
			bool sparkline = false;

			// Titles are sent only when every KPI gets its own row and titles are enabled, one per
			// KPI in collection order.
			bool showTitle = snapshotNode.NewRowPerKpi && snapshotNode.ShowTitlesForKpis;
			List<string> titles = new List<string>();

			foreach (var content in snapshotNode.KpiCollection)
			{
				var kpiVisualization = content.Visualization;
				if (showTitle)
				{
					titles.Add(content.Title);
				}
				tile |= !kpiVisualization.TileAxis.PlotExpression.IsEmpty;
				change |= !kpiVisualization.XAxis.PlotExpression.IsEmpty && kpiVisualization.ShowXLabelInTile;
				compAndY |= !kpiVisualization.YAxis.PlotExpression.IsEmpty &&
					!kpiVisualization.ComparativeAxis.PlotExpression.IsEmpty;
				sparkline |= !kpiVisualization.XAxis.PlotExpression.IsEmpty &&
					!kpiVisualization.YAxis.PlotExpression.IsEmpty &&
					kpiVisualization.ShowSparkline;
			}

			var activeKpi = snapshotNode.ActiveKpi;
			var markedColorEffect = snapshotNode.GetMarkedOutlineColorEffect(ContainerBox);
			
			var bundle = new JsonBundle
			{
				["fontCss"] = snapshotNode.BaseFontInfo?.ToCssString()
			}
				.Add("tile", tile)
				.Add("x", change)
				.Add("compAndY", compAndY)
				.Add("sparkline", sparkline)
				.Add("markedOutlineColor", markedColorEffect == null ? ColorInfo.Black : markedColorEffect.ApplyEffect((ColorInfo.White)))
				.Add("activeKpi", activeKpi != null && FeatureToggles.KpiChartShowActiveKpi ? activeKpi.DocumentNodeId.ToString() : string.Empty)

				.Add("preferedWidth", snapshotNode.PreferredRelativeTileWidth)
				.Add("perRow", snapshotNode.MinTilesPerRow)
				.Add("minTiles", snapshotNode.MinVisibleTiles)
				.Add("newRowPerKpi", snapshotNode.NewRowPerKpi)
				.Add("titles", titles)
				.Add("showTitle", showTitle)
				.Add("groupSpacing", snapshotNode.AdditionalSpacingBetweenKpis);
			// Merges the layout settings with the tile data into one response.
			return JsonBundle.Combine(new[] { bundle, result.ToJson() });
		}


		private void OnMarkTile(JsonBundle bundle)
		{
			// Without a kpiNodeId the click hit no tile, and the else branch clears marking on
			// every KPI that has both a marking and a table.
			if (bundle.TryGetGuid("kpiNodeId", out var kpiNodeId))
			{

				var kpiContent = Model.KpiCollection.FirstOrDefault(mv => mv.Visualization.DocumentNodeId.Equals(kpiNodeId));
				if (kpiContent is null)
				{
					return;
				}
				bundle.TryGet("leafNodeIndex", out int leafNodeIndex);
				// mode must name a DataSelectionOperation member, or Enum.Parse throws.
				var dataSelectionOperation = (DataSelectionOperation)Enum.Parse(typeof(DataSelectionOperation), bundle.GetString("mode", null));
				Visuals.KpiVisualization liveKpi = kpiContent.Visualization;
				Plot2dMarkInfo? markInfo = null;
				Snapshot<Visuals.KpiVisualization>? kpiSnapshot = null;
				object[] values = Array.Empty<object>();
				KpiVisualization.KpiTile? kpiTile = null;
				var token = bundle.GetLong("token", 0);
				// Looks up the buffered result that matches the token the script rendered; an
				// unknown or evicted token ignores the click. The handle is disposed after this
				// block, so everything needed is copied out inside it.
				using (var result = GetResult(token))
				{
					if (result == null)
					{
						return;
					}
					KpiTileResult kpiTileResult = result.Value;
					// Reads the snapshot the tiles were rendered from, so the leaf index matches
					// what the user saw rather than the live model.
					kpiTileResult.Snapshot.Read(kpiChart =>
					{
						var kpiVis = kpiChart.KpiCollection.FirstOrDefault(mv => mv.Visualization.DocumentNodeId.Equals(kpiNodeId));
						if (kpiVis is not null)
						{
							var kpi = kpiVis.Visualization;
							var tiles = kpiTileResult.Data.Tiles;
							var wasMarked = tiles[kpi.DocumentNodeId][new HierarchyNodeIndex(leafNodeIndex)].IsMarked;
							// Toggle resolves to Subtract when the tile was already marked and to
							// Add otherwise.
							if (dataSelectionOperation == DataSelectionOperation.Toggle)
							{
								dataSelectionOperation = wasMarked ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
							}
							if (kpi.Data.MarkingReference != null &&
								kpi.Data.DataTableReference != null &&
								kpi.PlotDataModel.View != null)
							{
								var rows = kpi.PlotDataModel.View;

								IndexSet selection;
								// A category mapper gives the leaf's rows; any other mapper marks
								// every row of the view.
								if (kpi.TileAxis.RowMapper is CategoryMapper mapper)
									selection = mapper.MapLeafToRows(leafNodeIndex);
								else
									selection = new IndexSet(rows.GetRowCount(), true);
								markInfo = new Plot2dMarkInfo(rows, new List<PointF>(), false, false);
								// Falls back to marking the raw rows when no symbolic marking
								// could be built.
								if (!TryCreateSymbolicMarkingIgnoringXAxis(kpi, selection, markInfo))
									markInfo.Union(selection);
							}
							var hierarchy = ((CategoryMapper)(CategoricalRowMapper)kpi.TileAxis.RowMapper).Hierarchy;
							var leafInd = new HierarchyNodeIndex(leafNodeIndex);
							values = hierarchy != null ? (object[]) hierarchy.GetNodePathValues(leafNodeIndex) : Array.Empty<object>();
							kpiTile = tiles[liveKpi.DocumentNodeId][leafInd];

							// Created inside Read so it outlives the result handle; the using
							// below disposes it, and a null snapshot is allowed there.
							kpiSnapshot = Snapshot<Visuals.KpiVisualization>.CreateFromSnapshotNode(kpi);
						}
					});
				}
				using (kpiSnapshot)
				{
					void mark()
					{
						Model.ActiveKpi = liveKpi;
						liveKpi.MarkObject(markInfo, dataSelectionOperation, kpiSnapshot);
					}
					void performAction()
					{
						liveKpi.PerformAction(values, kpiTile!.YValue, kpiTile.ComparativeValue);
					}
					var script = liveKpi.Actions.SingleClickAction.ScriptApplication;
					if (liveKpi.Actions.SingleClickAction.Enabled && script is not null && !script.ManagedScriptReference.ScriptDefinition.WrapInTransaction)
					{
						liveKpi.Transactions.ExecuteTransaction(() => mark());
						// perf action outside of transaction, so that it will wrap its own transaction.
						performAction();
					}
					else
					{
						// With no separate single-click script, marking and the action run as one
						// transaction.
						liveKpi.Transactions.ExecuteTransaction(() =>
						{
							mark();
							performAction();
						});
					}
					
				}
			}
			else
			{
				Model.Transactions.ExecuteTransaction(() =>
				{
					foreach (var mv in Model.KpiCollection)
					{
						var kpi = mv.Visualization;
						var marking = kpi.Data.MarkingReference;
						var table = kpi.Data.DataTableReference;

						if (marking != null && table != null)
						{
							marking.ClearMarking(table);
						}
					}
				});
			}
		}

		/// <summary>
		/// Returns a handle to the buffered result whose data token matches, or null; the caller
		/// disposes it.
		/// </summary>
		private DisposeHandle<KpiTileResult>? GetResult(long token)
		{
			return  resultBuffer.TryGetResult(res => res.Data.Token == token);
		}

		/// <summary>
		/// Returns an empty bundle when the token is not buffered or no nearest point is found.
		/// Otherwise it returns the point, a two-line "X: x" and "Y: y" tooltip, the token and the
		/// formatted tile value.
		/// </summary>
		JsonBundle GetSparklineTooltip(JsonBundle bundle)
		{
			bundle.TryGetGuid("kpiNodeId", out var kpiNodeId);
			bundle.TryGet("leafNodeIndex", out int leafNodeIndex);
			double svgX = bundle.GetDouble("svgX", 0);
			double svgY = bundle.GetDouble("svgY", 0);
			long token = bundle.GetLong("token", 0);

			KpiVisualization.KpiTile? tile = null;
			using(var result = GetResult(token))
			{
				if(result!=null)
					tile = result.Value.Data.Tiles[kpiNodeId][new HierarchyNodeIndex(leafNodeIndex)];
			}

			if(tile!=null)
			{
				var coordinatesTooltip = tile.FormattedValuesForNearestPoint(svgX, svgY);
				if (coordinatesTooltip is not null)
				{
					var point = coordinatesTooltip.First;
					var xy = coordinatesTooltip.Second;
					var res = new JsonBundle
					{
						["point"] = new JsonBundle().Add("x", point.X).Add("y", point.Y),
						["tooltip"] = Localization.Format("{0}: {1}\n{2}: {3}", tile.XDisplayName, xy.First, tile.YDisplayName, xy.Second),
						["token"] = token,
						["formattedTileValue"] = tile.FormattedTileValue,
					};
					return res;
				}
			}
			return new JsonBundle();
		}

		private void OnNewResult(DisposeHandle<KpiTileResult> resultHandle)
		{
			// Handles without a value are dropped.
			if (resultHandle.Value == null)
				return;
			resultBuffer.Add(resultHandle);
			var result = resultHandle.Value;
			lock (tileResultLock)
			{
				// Only the newest data is kept, and unread older data is replaced. PulseAll wakes
				// every waiting read, but only the first takes the data because it clears the
				// field.
				tileResult = result.Data;
				Monitor.PulseAll(tileResultLock);
			}
		}

		private void OnRightClick(JsonBundle bundle)
		{
			// Copied to a local before the null check; with no handler, nothing happens and the
			// active KPI stays unchanged.
			var h = RightClick;
			if (h != null)
			{
				var e = new KpiChartRightClickEventArgs(bundle);
				if (bundle.TryGetGuid("kpiNodeId", out var kpiId))
				{
					var kpiVis = Model.KpiCollection.FirstOrDefault(c => c.Visualization.DocumentNodeId == kpiId);
					if (kpiVis is not null)
					{
						// Makes the right-clicked KPI active in an invisible transaction before
						// handlers run.
						Model.Transactions.ExecuteInvisibleTransaction(() => Model.ActiveKpi = kpiVis.Visualization);
					}
				}
				h(null, e);
			}
		}

		private void DoUpdate(bool isStreamingUpdate = false)
		{
			if (!IsStatic)
				ApplicationThread.ValidateOnApplicationThread();

			if (tileGenerator == null)
			{
				return;
			}

			// While a generation runs, the new request only invalidates the generator instead of
			// starting an overlapping run.
			if (tileGenerator.Busy)
			{
				tileGenerator.Invalidate(isStreamingUpdate);
				return;
			}

			using (Timing.BeginBlock("KpiChartWebView.DoUpdate update renderer"))
			{
				if (!IsStatic)
					ExchangeSnapshot();

				var size = Size;

				// A zero-sized view or an unlocked box ends the update silently; a missing box
				// throws.
				if (size.Width < 1 || size.Height < 1)
				{
					return;
				}

				var box = ContainerBox;
				if (box == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to DoUpdate without a box assigned.");
				}
				if (!box.IsLocked)
				{
					return;
				}

				if (!TryCloneSnapshot(out var snapshot))
					return;

				// The token advances only when generation actually starts, for example from 4 to
				// 5. The generator and the script both get 5, and the script sends that token back
				// in GetKpiTiles, Mark and tooltip requests.
				currentToken++;

				tileGenerator.Update(snapshot, box, currentToken);

				var updateBundle = new JsonBundle();
				updateBundle["id"] = Id;
				updateBundle["token"] = currentToken;
				updateBundle["streamingUpdate"] = isStreamingUpdate;
				UpdateWithoutExchangingSnapshot(Localization.FormatInvariant("Elteno.Visuals.KpiChart.updateTiles({0});", updateBundle.ToJson()));
			}
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			DoUpdate(isStreaming);
		}

		protected override void OnContainerBoxLocked()
		{
			base.OnContainerBoxLocked();
			DoUpdate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Nulled so that a later DoUpdate returns early.
				if (tileGenerator != null)
				{
					tileGenerator.Dispose();
					tileGenerator = null;
				}
				resultBuffer.Dispose();
			}
			base.Dispose(disposing);
		}

		KpiTileGenerator? tileGenerator;
		long currentToken;
		private readonly RenderResultBuffer<KpiTileResult> resultBuffer;

		/// <summary>
		/// Written from script reads and read when later Start calls arrive.
		/// </summary>
		private volatile bool started;

		/// <summary>
		/// Latest unread tile data, guarded by tileResultLock.
		/// </summary>
		KpiTileResult.KpiResultData? tileResult;
		object tileResultLock = new object();

		/// <summary>
		/// Hands RightClick handlers the raw argument bundle sent by the script.
		/// </summary>
		internal class KpiChartRightClickEventArgs : EventArgs
		{
			private readonly JsonBundle bundle;
			public KpiChartRightClickEventArgs(JsonBundle bundle)
			{
				this.bundle = bundle;
			}

			public JsonBundle Bundle
			{
				get
				{
					return bundle;
				}
			}
		}
	}
}
