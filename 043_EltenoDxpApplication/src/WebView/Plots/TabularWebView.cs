/*
 * Connects a table model to a table drawn in the browser. The client sends named read and modify
 * requests, and most of them carry a layout generation. The view answers each one from a buffered
 * render-result snapshot that was stored under that generation, or drops it when no result with
 * that generation is buffered. Update bumps a locked client-layout generation and sends an update
 * script. The client then asks GetLayout for that generation, which clones the live snapshot,
 * buffers it and returns the layout JSON that later cell, tooltip, highlight and interaction
 * requests resolve against. Highlight changes are computed through a job sink and numbered by a
 * highlight manager. Anchors for marking, navigation, context menus and highlight are kept as cell
 * ids so they can be re-resolved against each new layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Export;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	/// <summary>
	/// Subclasses supply the layout, the modify object and the cell-map check. This base class owns
	/// message dispatch, generation bookkeeping and anchor state for all of them.
	/// </summary>
	internal abstract class TabularWebView<TModel> : VisualContentWebView<TModel>, ITabularExportView where TModel : TableBase
	{
		/// <summary>
		/// Guards browserUpdating and browserUpdateRequired, so that setting and clearing the
		/// in-flight flag and the follow-up flag happen as one step.
		/// </summary>
		private readonly object browserUpdatingLock = new object();
		/// <summary>
		/// Guards the client layout generation together with the swap of masterProgress, so a
		/// reader sees a generation and its matching progress as a pair.
		/// </summary>
		private readonly object clientLayoutGenerationLock = new object();
		/// <summary>
		/// Created only for non-static views with highlight enabled, and null otherwise.
		/// UpdateHighlight is registered only in that same case, so it never runs with a null sink.
		/// </summary>
		private readonly IJobSink<object> highlightSink;
		private readonly Disposables disposables = new Disposables();
		/// <summary>
		/// Maps highlight generation numbers to highlight objects. The number sent to the client in
		/// updateHighlight is looked up again when the client sends GetHighlight.
		/// </summary>
		private readonly HighlightManager<object> highlightManager = new HighlightManager<object>();
		/// <summary>
		/// Set from the client's GetLayout arguments. Every TableScrollLayout built here uses it to
		/// size the scrollable area.
		/// </summary>
		private int scrollbarWidth;

		/// <summary>
		/// Starts at -1, and the constructor's IncrementGeneration makes it 0 before any script is
		/// sent. Read it only through ClientLayoutGeneration or under clientLayoutGenerationLock.
		/// </summary>
		private int clientLayoutGenerationDoNotUseWithoutLock = -1;
		/// <summary>
		/// Command-history generation recorded when the last update script was sent.
		/// SetBrowserUpdating compares it with the current one to decide whether a follow-up update
		/// is needed.
		/// </summary>
		private int documentGenerationAtLastUpdate = -1;
		/// <summary>
		/// Fixed end of a shift-extended marking range. Mark, HandleKeyDown and MarkHighlightedRows
		/// move it, and Mark clears it when no rows are marked.
		/// </summary>
		private CellId<TModel> markingAnchor = null;
		/// <summary>
		/// Cell that arrow-key marking navigation starts from. It follows markingAnchor, except
		/// that shift-arrow moves only this one.
		/// </summary>
		private CellId<TModel> navigateAnchor = null;
		/// <summary>
		/// Cell used for context menus and column resizing. It is set by left mouse down, right
		/// click and GetContextMenu, and cleared when those find no cell.
		/// </summary>
		private CellId<TModel> clickedCellId = null;
		/// <summary>
		/// Cell of the last highlight set through the modify object. GetCells uses it to rebuild
		/// the highlight rectangles for a new layout.
		/// </summary>
		private CellId<TModel> highLightCellId = null;
		/// <summary>
		/// Set by SetBrowserUpdating when the document changed while an update was in flight.
		/// OnBrowserUpdated then schedules another update.
		/// </summary>
		private bool browserUpdateRequired;
		/// <summary>
		/// True from sending an update script until the matching GetLayout is served. While it is
		/// true, further Update calls send nothing.
		/// </summary>
		private bool browserUpdating;
		/// <summary>
		/// Replaced on every generation bump. Reads register their own progress against it, so
		/// cancelling it cancels every read started under the old generation.
		/// </summary>
		private MonitorableProgress masterProgress;
		/// <summary>
		/// Number of highlight requests that are outstanding. It is used with Interlocked to fold
		/// bursts of highlight changes into a single queued job.
		/// </summary>
		private long highlightRequests;
		/// <summary>
		/// Holds render results keyed by token, and the token is the layout generation given to
		/// GetLayout.
		/// </summary>
		private readonly RenderResultBuffer<TableRenderResult<TModel>> renderResults;

		protected TabularWebView(TModel model, bool enableHighlight)
            : base(model)
		{
			renderResults = new RenderResultBuffer<TableRenderResult<TModel>>(ApplicationThread.GetImpl());

			// Static views wire no triggers, so they never react to model, context-menu or
			// highlight changes.
			if (!IsStatic)
			{
				// Event handlers must be attached on the application thread; the validation call
				// checks this.
				ApplicationThread.ValidateOnApplicationThread();

				// Changes to the render trigger, the document's auto-hide-scrollbars property or a
				// subclass trigger all lead through InvalidateLayoutAndUpdate to ForceUpdate.
				AddEventHandler(InvalidateLayoutAndUpdate, GetUpdateTrigger());

				// Asks the client to refresh its context menu. The client answers with a
				// RefreshContextMenu read that uses clickedCellId.
				AddEventHandler(() => Update("Elteno.Visuals.Table.Plot.refreshContextMenu('{0}');", Id), Model.GetContextMenuTriggerCore());

				if (enableHighlight)
				{
					// On each render-trigger change the sink computes a highlight object from the
					// model through CreateHighlightObject. HandleHighlightResult consumes that
					// object.
					highlightSink = JobSinkFactory.CreateDataSink<TModel, object>(Model, Model.GetRenderTrigger(), CreateHighlightObject, () => { });
					EventManager.AddEventHandler(UpdateHighlight, GetHighlightTrigger());
				}
			}

			MouseWheelScrollLines = 10;
			DoubleClickTime = 500;

			// Brings the generation to 0 and creates the first masterProgress. Both request entry
			// points dereference masterProgress, so it must exist before any request arrives.
			IncrementGeneration(false);
		}

		public event EventHandler<TableMouseClickEventArgs> RightClick;

		public int MouseWheelScrollLines { get; set; }

		public int DoubleClickTime { get; set; }

		public bool IsInAuthorMode { get; set; }

		/// <summary>
		/// Resolves clickedCellId against the latest buffered result rather than a specific
		/// generation. It returns false when no cell was clicked, no layout has been buffered yet,
		/// or the cell id no longer maps to a position.
		/// </summary>
		internal bool TryGetClickedCell(out TableCell tableCell)
		{
			tableCell = null;

			if (clickedCellId == null)
			{
				return false;
			}

			// The field is copied so that the lambda works with one value even if another request
			// reassigns clickedCellId meanwhile.
			var tabId = clickedCellId;
			TableCell cell = null;

			ExecuteOnLatestRenderResult(plot =>
			{
				var tableLayout = CreateLayout(plot);
				CellPosition pos;

				if (tabId.TryGetCellPosition(tableLayout, out pos))
				{
					cell = tableLayout.GetCells(new CellRange(pos.RowIndex, pos.ColIndex)).First();
				}
			});

			tableCell = cell;
			return tableCell != null;
		}

		/// <summary>
		/// Does nothing when no layout has been buffered yet. The handle is disposed as soon as the
		/// action returns.
		/// </summary>
		internal void ExecuteOnLatestRenderResult(Action<TModel> action)
		{
			using (var result = renderResults.TryGetLatestDoNotUse())
			{
				if (result == null)
				{
					return;
				}

				result.Value.Snapshot.Read(action);
			}
		}

		/// <summary>
		/// CSS identifiers cannot start with a digit, so a leading digit is written as a hex escape
		/// followed by a space. For example, an id starting "4a1f" gives "#\34 a1f...", and an id
		/// starting "a1f" gives "#a1f...".
		/// </summary>
		protected string IdSelector
		{
			get
			{
				var stringId = Id.ToString();
				return Char.IsNumber(stringId[0]) ? "#\\3" + stringId[0].ToString(CultureInfo.InvariantCulture) + " " + stringId.Substring(1) : "#" + stringId;
			}
		}

		protected int ScrollbarWidth
		{
			get { return scrollbarWidth; }
		}

		/// <summary>
		/// Passed to the client in the updateHighlight script. Subclasses override it to ask for
		/// the highlight to be scrolled into view.
		/// </summary>
		protected virtual bool EnsureVisibleHighlight
		{
			get { return false; }
		}

		/// <summary>
		/// Monitor locks are reentrant, so the GetPendingValue case can read this property while it
		/// already holds clientLayoutGenerationLock.
		/// </summary>
		private int ClientLayoutGeneration
		{
			get
			{
				lock (clientLayoutGenerationLock)
				{
					return clientLayoutGenerationDoNotUseWithoutLock;
				}
			}
		}

        /// <summary>
        /// When set, its viewport size and scroll position replace the live Size and model scroll
        /// position in GetLayout.
        /// </summary>
        public TabularWebViewExportSettings ExportSettings { get; set; }

		/// <summary>
		/// Called inside snapshot Read callbacks to build a fresh layout for that snapshot node.
		/// Nothing here caches the layout between requests.
		/// </summary>
		public abstract TableLayoutInternalFromVisualization<TModel> CreateLayout(TModel model);

		/// <summary>
		/// Every write to the model goes through a modify object built on a buffered snapshot, and
		/// each one is disposed right after use.
		/// </summary>
		public abstract TableModify<TModel> CreateModify(TModel model, Snapshot<TModel> snapshot);

		/// <summary>
		/// When this returns false, GetCellAtPoint with an explicit layout returns null.
		/// </summary>
		protected abstract bool IsCellMapEvaluatedAndValidInLive();

		// Used for test purposes to avoid having to wrap things in ProgressService
		public object InvokeReadTest(string method, string args, TModel snapshotNode)
		{
			return InvokeReadImpl(method, args, snapshotNode, new ReadContext());
		}

		/// <summary>
		/// Handles client reads. It remaps the generation for double-click replace requests and
		/// drops stale highlight requests and cancelled generations. It serves GetLayout directly
		/// and resolves every other method against the buffered result for the requested
		/// generation. A null return means the request is ignored.
		/// </summary>
		protected sealed override IReadResult InvokeReadImpl(string method, string args, TModel snapshotNode, ReadContext readContext)
		{			
			// The current progress is swapped during the read and restored in the finally block,
			// even after a cancellation.
			var progress = ProgressService.CurrentProgress;
			try
			{
				JsonBundle objArgs = null;
				IReadResult response = null;
				// Stays -1 when no arguments were sent. The consistency check then flags any
				// method other than GetLayout and RefreshContextMenu.
				int requestedGeneration = -1;

				// Defaults to true only when there are no arguments. When arguments exist but lack
				// the flag, it is false.
				var isDoubleClick = true;

				if (!string.IsNullOrEmpty(args))
				{
					objArgs = JsonBundle.Deserialize(args);
					requestedGeneration = objArgs.GetInt("generation");
					isDoubleClick = objArgs.GetBool("doubleClick", false); 
				}

				MonitorableProgress cancelProgress;
				int currentGeneration;
				// The progress and the generation are read under one lock, so they belong to the
				// same generation.
				lock (clientLayoutGenerationLock)
				{
					cancelProgress = masterProgress;
					currentGeneration = clientLayoutGenerationDoNotUseWithoutLock;
				}
				
				// For these two methods coming from a double click, a generation exactly one
				// behind is treated as current. For example, with current 7, a request for 6
				// becomes 7, while a request for 5 stays 5 and is served only if a result with
				// token 5 is still buffered.
				if ((method == "GetReplaceValuesBundle" || method == "ValidateValueFormat") && isDoubleClick
					&& requestedGeneration == currentGeneration - 1)
				{
					requestedGeneration = currentGeneration;
				}

				// Reads the live snapshot through ReadSnapshot instead of a buffered result, and
				// runs before the generation and cancellation checks.
				if(method == "RefreshContextMenu")
				{
					ReadSnapshot(plot =>
					{
						var tableLayout = CreateLayout(plot);
						response = RefreshContextMenu(tableLayout).AsReadResult();
					});

					return response;
				}

				if (method == "GetHighlight" && requestedGeneration != currentGeneration)
				{
					// the message is sent from JS without checking client layout generation
					// the highlight is for the view most recently rendered on the client
					// it's ok to return the highlight even when updates are ignored "ONLY IF" the update is the most recently rendered view
					// this fixes the case where you have a table viewport taking up the entire browser screen
					// in this case we never end up updating the client layout when recalculating the highlight which triggers a "updateIgnoredMessage"
					// if we send the highlight but don't update the client then we have no updatedlient layout to go along with the new highlight
					// so don't return the highlight in this case so the client keeps the highlight from the last layout update
					// it could also be that someone left dragged the html and the client layout generation is out of sync or ahead of the backend generation
					// the highlight cannot be safely transmitted for this case scenario either because we don't know if the view has updated to track the highlight yet so don't return it
					return null;
				}

				// A cancelled masterProgress means a non-streaming generation bump happened after
				// this request was issued, so the answer would describe a stale layout.
				if (cancelProgress.IsCanceled())
				{
					return null;
				}

				// Register a cancel callback so that we can cancel any progress initiated from within the read.
				var newProgress = new MonitorableProgress(string.Empty, string.Empty);
				using (cancelProgress.RegisterCancelCallback(newProgress.Cancel))
				{
					// Code running under the read sees newProgress, which is cancelled through the
					// registration above if masterProgress is cancelled while the read runs.
					ProgressService.CurrentProgress = newProgress;

					if (method == "GetLayout")
					{
						// Each call to GetLayout generates a brand new layout and thereby a brand new generation.
						// It is easily possible to get into a scenario where the client starts requesting data
						// from a view that has yet to be rendered in the client.  To avoid this we do a check
						// to see if the requestedGeneration matches the generation we are returning in the layout.
						// If it does not match, then the the layout is no longer valid and needs to be updated so
						// we simply dont process the request for GetLayout, which allows the browser to continue
						// to react to messages.  If GetLayout returns null then the WebViewRenderServiceBase simply 
						// ignores the request and neither cancels it or times it out, it dismisses the attempt to 
						// do anything until its told differently for a new request.

						PerformanceLogger?.Log(@"TabularVisualizationGetLayoutStart", snapshotNode);
						if (requestedGeneration == currentGeneration)
						{
							
							objArgs = JsonBundle.Deserialize(args);
							// Buffers a new render result under requestedGeneration.
							// OnBrowserUpdated then clears the in-flight flag and schedules a
							// follow-up update if the document changed meanwhile.
							response = GetLayout(objArgs, requestedGeneration);
							OnBrowserUpdated();
						}
						PerformanceLogger?.Log(@"TabularVisualizationGetLayoutEnd", snapshotNode);
						return response;
					}

					// Every method past this point needs a generation to find its buffered result.
					ConsistencyChecker.Validate(requestedGeneration != -1, "TabularWebView<,>.InvokeRead with strange generation");
					// Null when no buffered result has a token equal to requestedGeneration, for
					// example after the client fell behind several layouts.
					using (var result = TryGetResult(requestedGeneration))
					{
						if (result == null)
						{
							return null;
						}

						// Read before entering the snapshot so GetCells can report it in the
						// performance bundle.
						var snapshotGeneration = result.Value.Snapshot.Generation;

						result.Value.Snapshot.Read(plot =>
						{
							switch (method)
							{
									case "GetCells":
										PerformanceLogger?.Log(@"TabularVisualizationGetCellsStart", plot);
										response = GetCells(plot, GenerateImageUrl, args, snapshotGeneration);
										PerformanceLogger?.Log(@"TabularVisualizationGetCellsEnd", plot);
									break;
								case "GetPendingValue":
									// Served only if the client generation has not moved. The lock
									// is held while the cell is computed, so a concurrent
									// generation bump must wait for it to finish.
									lock (clientLayoutGenerationLock)
									{
										if (requestedGeneration == ClientLayoutGeneration)
										{
											response = HandlePendingCell(plot, objArgs).AsReadResult();
										}
									}
									break;
								case "GetTooltip":
									var tableLayout = CreateLayout(plot);
									response = HandleTooltip(tableLayout, objArgs).AsReadResult();
									break;
								case "GetHighlight":
									// The client names the highlight generation it is showing. The
									// stored object for that number is measured against the given
									// pixel bounds, and a null object produces an empty bounds
									// list.
									var highlightGeneration = objArgs.GetInt("highlightGeneration");
									highlightManager.TryGetHighlight(highlightGeneration, out var highlightObject);
									var bounds = new PixelRectangle(objArgs.GetLong("x"), objArgs.GetLong("y"), objArgs.GetLong("width"), objArgs.GetLong("height"));
									response = GetHighlightedCellRectangles(CreateLayout(plot), highlightObject, highlightGeneration, bounds).AsReadResult();
									break;
								case "GetContextMenu":
									var layout = CreateLayout(plot);
									response = GetContextMenu(layout, objArgs).AsReadResult();
									break;

								case "ValidateValueFormat":
									var validationMessages = GetReplaceValuesValidateBundle(plot, CreateLayout(plot), objArgs);
									response = validationMessages == null ? null : validationMessages.AsReadResult();
									break;

								// Sent as a read, but it only records clickedCellId, so the
								// response stays null.
								case "LeftMouseDown":
									OnLeftMouseDown(objArgs, requestedGeneration);
									break;
							}
						});
					}

					return response;
				}
			}
			catch (ProgressCanceledException)
			{
				return null;
			}
			finally
			{
				ProgressService.CurrentProgress = progress;
			}
		}

		/// <summary>
		/// Sends the given script to the client unchanged.
		/// </summary>
		public void InvokeUpdate(string scriptCode)
		{
			Update(scriptCode);
		}

		/// <summary>
		/// The scroll position is read on the application thread before the snapshot callback, then
		/// clamped against the latest buffered layout.
		/// </summary>
		public TableCell GetCellAtPoint(Point point)
		{
			ApplicationThread.ValidateOnApplicationThread();

			var scrollPosition = Model.InternalScrollPosition;
			TableCell cell = null;

			ExecuteOnLatestRenderResult(plot =>
			{
				var tableLayout = CreateLayout(plot);
				cell = GetCellAtPoint(tableLayout, point, scrollPosition);
			});

			return cell;
		}

		/// <summary>
		/// Builds the cell response for one getCells request. It rebuilds the highlight when the
		/// request asks for one, adds a tooltip during streaming updates, and adds performance data
		/// when logging is on.
		/// </summary>
		private JsonGetCellsResponse GetCells(TModel snapshotNode, TableUrlGenerator tableUrlGenerator, string args, int snapshotGeneration)
		{
			var tableLayout = CreateLayout(snapshotNode);
			var request = JsonSerializer.Deserialize<JsonGetCellsRequest>(args);

			string tooltipText = null;
			string tupleId = string.Empty;

			PixelRectangle? cellBounds = null;

			// Up to date bounded values is what allows scaling to show "up to date" highlight when scaling without streaming data.
			// To avoid the "flicker" there is a second highlight wrapper that is sent with the getCells.
			// The toolbar can sometimes inform the table that the highlight changed when the layout also changed.
			// However the new layout enters the queue at a different point than the new highlight.
			// If the client layout generation is 2 for a new layout, but the still queued new highlight object message
			// has not been rendered client-side yet, and is tagged with client layout generation 1. 
			// In this case, the code would clear the highlight as it detects the "new" one is out of date before it blindly puts out the new getCells which includes the now outdated highlight. 
			// The only time it is actually allowed to clear it is when the document generation has not changed, which indicates that there is no updated highlight.
			// To restore the correct highlight, we need to recalculate it here using the serverside highlight.
			// Since we need to recalculate bounds on the PixelRectangles here we are injecting those.
			// Its also been seen that the new layout sometimes acquires the wrong bounds on the cells, resulting in wrong sized highlighted cells. 
			// This is also fixed by using the serverside highlight.

			JsonBundle highlightJsonBundle = null;
			if (request.highlight != null)
			{
				// With a valid mouse position, the stored highlight cell is re-resolved in this
				// layout. Without one, the highlight is recomputed from the current highlight
				// object over the visible viewport.
				if (request.mousePosition != null && request.mousePosition.x >= 0 && request.mousePosition.y >= 0)
				{
					var highLightCellsId = highLightCellId; // the tableModify sets this to a new id when a highlight is set
					if (highLightCellsId != null)
					{
						var cellHighlightGeneration = request.highlight.GetInt("highlightGeneration");
						CellPosition newHighlightCellPosition;
						// Id == -1 if the cell ids highlight was detected to be tampered with serverside, indicating that the web view had not refreshed
						// since the highligth had been calculated and the highlight needed to be cleared.
						// The cells needs to be refreshed to pan the cell again even when no highlight code needs to run.
						// You cannot simply not return a new getCells in the case of bad ids, as the message this is sent in also updates the toolbar
						// and updating the toolbar needs to be done during a getCells.
						if (cellHighlightGeneration != -1 && highLightCellsId.TryGetCellPosition(tableLayout, out newHighlightCellPosition))
						{
							// this is used to create the initial highlight
							var cells = tableLayout.GetHighlightedCells(newHighlightCellPosition);
							var tupleId2 = highLightCellsId.GetTupleId();
							// The highlight is sent only if one of the cells resolved from the
							// stored id still carries the same tuple id. A cell id that now
							// resolves to different data gets no highlight.
							if (!string.IsNullOrEmpty(tupleId2) && HasTupleId(cells, tupleId2, tableLayout))
							{
								highlightJsonBundle = GetJsonForHighlight(tableLayout.GetHighlightedCellRectangles(cells), cellHighlightGeneration);
							}
						}
					}
				}
				else
				{
					var highlightGeneration = request.highlight.GetInt("highlightGeneration");
					var highlightObject = CreateHighlightObject(snapshotNode);
					// The visible bounds start at the client's scroll position and have the view's
					// size.
					var visibleBounds = new PixelRectangle(request.scrollPosition, new PixelSize(Size));
					highlightJsonBundle = GetHighlightedCellRectangles(tableLayout, highlightObject, highlightGeneration, visibleBounds);
				}
			}

			// A tooltip is computed only during a streaming update with the mouse inside the view.
			// Its text, bounds and tuple id go into the response.
			if (request.isStreaming && request.mousePosition != null && request.mousePosition.x >= 0)
			{
				PixelRectangle bounds;
				tooltipText = tableLayout.GetToolTip(request.mousePosition, out bounds, out tupleId);

				cellBounds = bounds;
			}

			JsonBundle performanceBundle = null;
			// Built only when performance logging is on. It casts the snapshot node to
			// DocumentNode to report its id.
			if (PerformanceLogger != null)
			{
				performanceBundle = new JsonBundle()
				.Add("documentGeneration", snapshotGeneration)
				.Add("nodeId", ((DocumentNode)snapshotNode).DocumentNodeId.ToString())
				.Add("extraData", snapshotNode.GetType().Name);
			}
						
			return new JsonGetCellsResponse(tableLayout, request.generation, request.valueCells, request.frozenRows, request.frozenColumns, request.topLeftCorner, request.scrollPosition, request.renderAction, tableUrlGenerator, cellBounds, tooltipText, tupleId, highlightJsonBundle, performanceBundle);
		}

		/// <summary>
		/// Scans the cells linearly. It returns false for a null sequence or when no cell's tuple
		/// id matches exactly.
		/// </summary>
		static bool HasTupleId(IEnumerable<CellPosition> cells, string tupleId, TableLayoutInternal layout)
		{
			if (cells != null)
			{
				foreach (var cell in cells)
				{
					if (layout.GetTupleId(cell.RowIndex, cell.ColIndex) == tupleId)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Script that starts the client table with its id, current generation and view type name.
		/// It uses invariant formatting so the numbers do not depend on the culture.
		/// </summary>
		internal static string GetInitializationScript(Guid id, int layoutGeneration, Type tableType)
		{
			return Localization.FormatInvariant("Elteno.Visuals.Table.Plot.initialize('{0}', {1}, '{2}');", id, layoutGeneration, tableType.Name);
		}

		/// <summary>
		/// Tells the client to request a layout for the given generation. isStreaming is written as
		/// a JSON boolean and the size as JSON.
		/// </summary>
		internal static string GetUpdateScript(Guid id, int layoutGeneration, bool isStreaming, Size size)
		{
			return Localization.FormatInvariant("Elteno.Visuals.Table.Plot.update('{0}', {1}, {2}, {3});", id, layoutGeneration, JsonSerializer.Serialize(isStreaming), JsonSize.ToJson(size));
		}

		/// <summary>
		/// Uses the last clicked cell as the column to resize. It does nothing when no cell was
		/// clicked, the generation has no buffered result, or the cell id no longer resolves in
		/// that layout.
		/// </summary>
		private void SetColumnWidthStreaming(int deltaWidth, bool allColumns, int requestGeneration)
		{
			CellId<TModel> tabId = clickedCellId;
			if (tabId == null)
			{
				return;
			}

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				var validCell = false;
				var cellPos = CellPosition.Empty;

				result.Value.Snapshot.Read(plot =>
				{
					var tableLayout = CreateLayout(plot);

					if (tabId.TryGetCellPosition(tableLayout, out cellPos))
					{
						validCell = true;
					}
				});

				// The cell is resolved inside Read, and the modify object is created only
				// afterwards and only if the cell was found.
				if (validCell)
				{
					using (var modify = CreateModify(Model, result.Value.Snapshot))
					{
						modify.SetColumnWidth(cellPos, deltaWidth, allColumns);
					}
				}
			}
		}

		/// <summary>
		/// Maps each column's pixel x to a column index, skipping entries with x of 0 or less. The
		/// two lists stay parallel, so the index and delta at the same position belong together.
		/// </summary>
		private void SetColumnWidths(IEnumerable<JsonBundle> columns, int requestGeneration)
		{
			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				List<int> indeces = new List<int>();
				List<int> deltaWidths = new List<int>();

				result.Value.Snapshot.Read(plot =>
				{
					var tableLayout = CreateLayout(plot);
					foreach (var column in columns)
					{
						int x = column.GetInt("x");
						int deltaWidth = column.GetInt("deltaWidth");

						if (x > 0)
						{
							long offset;
							int index = tableLayout.MapPixelToColumn(x, out offset);

							indeces.Add(index);
							deltaWidths.Add(deltaWidth);
						}
					}
				});

				using (var modify = CreateModify(Model, result.Value.Snapshot))
				{
					modify.SetColumnWidths(indeces.ToArray(), deltaWidths.ToArray());
				}
			}
		}

		/// <summary>
		/// Uses the latest buffered result instead of a generation, and applies the option to the
		/// clicked cell inside a model transaction.
		/// </summary>
		private void SetContextMenuOption(JsonBundle args)
		{
			using (var result = renderResults.TryGetLatestDoNotUse())
			{
				if (result == null)
				{
					return;
				}

				var cellId = clickedCellId;
				if (cellId != null)
				{
					Model.Transactions.ExecuteTransaction(() =>
					{
						using (var modify = CreateModify(Model, result.Value.Snapshot))
						{
							modify.SetContextMenuOption(cellId, args);
						}
					});
				}
			}
		}

		/// <summary>
		/// Clears both flags so that the next Update is not suppressed by an update that is still
		/// in flight. The update is then either scheduled or run on the application thread.
		/// </summary>
		internal void ForceUpdate(bool invokeUpdateAsynchronously, bool isStreaming)
		{
			lock(browserUpdatingLock)
			{
				browserUpdating = false;
				browserUpdateRequired = false;
			}

			if(invokeUpdateAsynchronously)
			{
				ScheduleUpdate();
				return;
			}

			ApplicationThread.Invoke(() => OnUpdateRequired(isStreaming));
		}

		internal void InvokeReplaceValuesPopoutForRightClickedCell(Point rightClick, TModel snapshotNode, TableLayoutInternal tableLayout, int row, int column)
		{
			var script = GenerateReplaceValuesScriptForViewportPoint(rightClick, snapshotNode, tableLayout, row, column);
			Update(script);
		}

		/// <summary>
		/// The "viewport" label tells the client the point is in viewport coordinates.
		/// StartReplaceValue uses the "table" variant.
		/// </summary>
		internal string GenerateReplaceValuesScriptForViewportPoint(Point rightClick, TModel model, TableLayoutInternal tableLayout, int row, int column)
		{
			return GenerateReplaceValuesScript(rightClick, "viewport", model, tableLayout, row, column);
		}

		private string GenerateReplaceValuesScriptForTablePoint(Point rightClick, TModel model, TableLayoutInternal tableLayout, int row, int column)
		{
			return GenerateReplaceValuesScript(rightClick, "table", model, tableLayout, row, column);
		}

		/// <summary>
		/// The default null means no highlight. GetHighlightedCellRectangles then returns an empty
		/// bounds list.
		/// </summary>
		protected virtual object CreateHighlightObject(TModel snapshotNode)
		{
			return null;
		}

		protected override void CreateCssCore(IDictionary<string, string> css, TModel snapshotNode)
		{
			base.CreateCssCore(css, snapshotNode);
			css["overflow"] = "hidden";
		}

		/// <summary>
		/// The default null is passed on to ImageUrlGenerator for every cell image URL.
		/// </summary>
		protected virtual string CreateImageArguments(TableLayoutInternal tableLayoutInternal, TableCell tableCell, int requestGeneration)
		{
			return null;
		}

		/// <summary>
		/// Cancelling masterProgress also cancels any read still registered against it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				renderResults.Dispose();
				disposables.Dispose();
				masterProgress?.Cancel();
				highlightSink?.Dispose();
			}
		}

		protected virtual Trigger GetAnyAddtionalInitializationTrigger()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Default source of highlight changes, which UpdateHighlight listens to when highlight is
		/// enabled.
		/// </summary>
		protected virtual Trigger GetHighlightTriggerCore()
		{
			return Model.Data.HighlightTrigger;
		}

		/// <summary>
		/// Tags the client's first layout with the current generation, so its first GetLayout
		/// request matches.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TModel snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

			var updateGeneration = ClientLayoutGeneration;
			var type = GetType();
			scriptBuilder.Append(GetInitializationScript(Id, updateGeneration, type));
		}

		/// <summary>
		/// The default is an empty cell that is not pending, returned for any key.
		/// </summary>
		protected virtual PendingCell GetPendingCell(TModel snapshotNode, string key)
		{
			return new PendingCell(); // show empty, non-pending cell
		}

		protected virtual string GetTableCss(TModel snapshotNode)
		{
			return null;
		}

		/// <summary>
		/// Scoped with IdSelector so the font only applies inside this view's table. A null font
		/// gives an empty string.
		/// </summary>
		protected string GetTableColumnHeaderFontCss(FontInfo headerFont)
		{
			return headerFont.IsNull
					   ? string.Empty
					   : Localization.FormatInvariant("{0} .sf-element-table-cell.sfc-column-header {{ {1} }}",
					                                  IdSelector, headerFont.ToCssString());
		}

		/// <summary>
		/// Returns an empty string when the font is null or has neither underline nor strikeout set
		/// to true.
		/// </summary>
		protected string GetTextDecorationOverrideCss(string selector, FontInfo font)
		{
			if (font.IsNull)
			{
				return string.Empty;
			}

			var cssDecoration = GetTextDecorationCss(font);
			if (string.IsNullOrEmpty(cssDecoration))
			{
				return string.Empty;
			}

			return Localization.FormatInvariant("{0} {1} {{ text-decoration: {2};}}", IdSelector, selector, cssDecoration);
		}

		/// <summary>
		/// With underline and strikeout both true it returns "underline line-through", with only
		/// strikeout true "line-through", and with both null or false an empty string.
		/// </summary>
		private static string GetTextDecorationCss(FontInfo font)
		{
			string textDecoration = string.Empty;
			if (font.Underline.HasValue)
			{
				if (font.Underline.Value)
				{
					textDecoration = "underline";
				}
			}

			if (font.Strikeout.HasValue)
			{
				if (font.Strikeout.Value)
				{
					if (string.IsNullOrEmpty(textDecoration))
						textDecoration = "line-through";
					else
						textDecoration += " line-through";
				}
			}

			return textDecoration;
		}

		/// <summary>
		/// Same pattern as the column-header rule, but it targets row-header cells.
		/// </summary>
		protected string GetTableRowHeaderFontCss(FontInfo headerFont)
		{
			return headerFont.IsNull
					   ? string.Empty
					   : Localization.FormatInvariant("{0} .sf-element-table-cell.sfc-row-header {{ {1} }}",
					                                  IdSelector, headerFont.ToCssString());
		}

		/// <summary>
		/// Same pattern again for value cells. A null font produces no rule.
		/// </summary>
		protected string GetTableCellFontCss(FontInfo cellFont)
		{
			return cellFont.IsNull
					   ? string.Empty
					   : Localization.FormatInvariant("{0} .sf-element-table-cell.sfc-value-cell {{ {1} }}",
					                                  IdSelector, cellFont.ToCssString());
		}

		/// <summary>
		/// Handles client writes. It drops messages for a detached model or a cancelled generation,
		/// applies the client's scroll position for most messages, and then dispatches on the
		/// method name.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			base.InvokeModifyImpl(method, args);

			if(!Model.IsAttached)
			{
				return;
			}

			// Apart from these three, messages are ignored once masterProgress is cancelled, which
			// happens on every non-streaming generation bump.
			if (method != "RightClick" && method != "ReplaceValueStart" && method != "Scroll" && masterProgress.IsCanceled())
			{
				// If it's any type of its not the right generation, so any write command should be ignored.
				return;
			}

			// Stays 0 when there are no arguments. TryGetResult then only finds a result buffered
			// under token 0.
			int requestGeneration = 0;
			JsonBundle objArgs = null;
			if (!string.IsNullOrEmpty(args))
			{
				objArgs = JsonBundle.Deserialize(args);
				requestGeneration = objArgs.GetInt("generation");

				// Every other method with arguments must carry a scrollPosition bundle, and it is
				// applied before the message is handled.
				if (method != "Scroll" && method != "KeyDown" && method != "RightClick" && method != "Highlight" && method != "ClearHighlight" )
				{
					// These messages must not set the scroll position:
					//  - Scroll: it's stale and will mess with the new scroll position.
					//  - RightClick: it's not from the event when the position was at the time of the click.

					JsonBundle scrollPosition = objArgs.GetBundle("scrollPosition");
					PixelPoint viewPosition = new PixelPoint(scrollPosition.GetLong("x"), scrollPosition.GetLong("y"));
					UpdateScrollPosition(viewPosition, objArgs);
				}
			}

			switch (method)
			{
				case "UpdateIgnored":
					// Acts only if the ignored generation is still the current one. An older
					// ignored generation has already been replaced.
					var ignoredGeneration = objArgs.GetInt("ignoredGeneration");
					int currentGeneration;
					lock (clientLayoutGenerationLock)
					{
						currentGeneration = clientLayoutGenerationDoNotUseWithoutLock;
					}

					if(ignoredGeneration != currentGeneration)
					{
						break;
					}

                    // We get this message if the renderService currently has an outstanding request for this view.
					// Rather than putting this request tied to a timer that may not process, check our layout generation.
					// If the generation is out of date, then what was requested and what is displayed are clearly wrong so simply 
					// request a new update.  The animation is lost, but speed is more important than lost animation.
					// We can send this before we get to the InvokeRead, as the writes are in sync and the read wont proceed until this is done.
					// This also is the only way to "kick" it in the pants if someone marks/zooms/modifies during a course of an animation.
					ForceUpdate(false, true);
					break;
				
				case "Scroll":
					{
						// Scroll carries its position at the top level rather than in a
						// scrollPosition bundle.
						PixelPoint viewPosition = new PixelPoint(objArgs.GetLong("x"), objArgs.GetLong("y"));
						UpdateScrollPosition(viewPosition, objArgs);
						break;
					}

				case "Mark":
					Mark(objArgs, requestGeneration);
					break;

				case "KeyDown":
					{
						JsonBundle k = objArgs;
						// The raw key code is cast to KeyboardKeys, so only values matching the
						// cases in HandleKeyDown lead to marking, navigation or scrolling.
						HandleKeyDown((KeyboardKeys)k.GetInt("keyCode"), k.GetBool("shiftKey"), k.GetBool("ctrlKey"), requestGeneration);
						break;
					}

				case "CellClicked":
					CellClicked(objArgs, requestGeneration);
					break;

				case "ResizeColumnWidth":
					SetColumnWidthStreaming(objArgs.GetInt("deltaWidth"), objArgs.GetBool("allColumns"), requestGeneration);
					break;

				case "ResizeColumnWidths":
					SetColumnWidths(objArgs.GetBundles("columns"), requestGeneration);
					break;

				case "ContextMenu":
					SetContextMenuOption(objArgs);
					break;

				case "ResizeRowHeight":
					// The row is looked up 5 pixels above the reported y. For example, y 105
					// becomes 100.
					SetRowHeight(objArgs.GetLong("y") - 5L, objArgs.GetInt("deltaHeight"), requestGeneration);
					break;

				case "MoveColumn":
					MoveColumn(objArgs, requestGeneration);
					break;
					
				case "Highlight":
					SetHighlightedCell(objArgs, requestGeneration);
					break;

				case "ClearHighlight":
					ClearHighlight(requestGeneration);
					break;

				case "RightClick":
					OnRightClick(objArgs, requestGeneration);
					break;

				case "ReplaceValue":
					// Both replace-value messages build the layout from the live model rather than
					// a buffered snapshot, and ignore the generation.
					var tableLayout = CreateLayout(Model);
					ReplaceValue(objArgs, tableLayout);
					break;

				case "ReplaceValueStart":
					StartReplaceValue(objArgs, CreateLayout(Model));
					break;
			}
		}

        /// <summary>
        /// When the client reports it is scrolled to a maximum, that axis is stored as
        /// long.MaxValue. GetLayout later reports those axes as scrolled to the maximum.
        /// </summary>
        void UpdateScrollPosition(PixelPoint pos, JsonBundle bundle)
        {
            bool scrolledToHorizontalMax = bundle.GetBool("scrolledToHorizontalMax", false);
            bool scrolledToVerticalMax = bundle.GetBool("scrolledToVerticalMax", false);

            long x = scrolledToHorizontalMax ? long.MaxValue : pos.X;
            long y = scrolledToVerticalMax ? long.MaxValue : pos.Y;

            // Runs in an invisible transaction, so scrolling changes the model without a visible
            // step.
            Model.Transactions.ExecuteInvisibleTransaction(() =>
            {
                AsyncRenderingHelper?.ResetTransientErrorsTimeout();
                Model.InternalScrollPosition = new PixelPoint(x, y);
            });
        }

		/// <summary>
		/// Locking the container box triggers a non-streaming update.
		/// </summary>
		protected override void OnContainerBoxLocked()
		{
			base.OnContainerBoxLocked();
			Update(false);
		}

		/// <summary>
		/// A resize also triggers a non-streaming update, which bumps the generation.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
			Update(false);
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			Update(isStreaming);
		}

		/// <summary>
		/// Tables that support replacing values override this. The default throws.
		/// </summary>
		protected virtual void ReplaceValueCore(JsonBundle objArgs, TableLayoutInternal tableLayout, int row, int col)
		{
			throw new InvalidOperationException("The replace operation has not been implemented for this table!");
		}

		protected virtual JsonBundle GetReplaceValuesBundleCore(TModel snapshotNode, TableLayoutInternal tableLayout,
																JsonBundle objArgs, int row, int col)
		{
			throw new InvalidOperationException("This specific table does not support replace value. You need to implement more!");
		}

		protected virtual JsonBundle GetReplaceValuesValidateBundleCore(TModel snapshotNode, TableLayoutInternal tableLayout,
																JsonBundle objArgs, int row, int col)
		{
			throw new InvalidOperationException("This specific table does not support replace value. You need to implement more!");
		}

		/// <summary>
		/// A right click makes this visual the active one on its page, if it has a page.
		/// </summary>
		protected virtual void RightClickPrerequisites()
		{
			var page = Model.Context.GetAncestor<Page>();
			if (page != null)
			{
				page.ActiveVisualReference = Model.Visual;
			}
		}

		/// <summary>
		/// Finds the buffered result whose token equals the generation. It returns null when there
		/// is none, and the caller must dispose the handle.
		/// </summary>
		protected DisposeHandle<TableRenderResult<TModel>> TryGetResult(long generation)
		{
			return renderResults.TryGetResult(result => result.Token == generation);
		}

		protected virtual AsyncRenderingHelper AsyncRenderingHelper
		{
			get { return null; }
		}

		/// <summary>
		/// The token stored here is the layout generation that TryGetResult matches against.
		/// </summary>
		protected virtual TableRenderResult<TModel> CreateRenderResult(Snapshot<TModel> clonedSnapshot, long token)
		{
			return new TableRenderResult<TModel>(clonedSnapshot, token);
		}

		/// <summary>
		/// Only the four arrow keys are mapped. Any other key throws an argument exception.
		/// </summary>
		private static NavigateDirection MapKeyToDirection(KeyboardKeys key)
		{
			switch (key)
			{
				case KeyboardKeys.Left:
					return NavigateDirection.Left;

				case KeyboardKeys.Right:
					return NavigateDirection.Right;

				case KeyboardKeys.Up:
					return NavigateDirection.Up;

				case KeyboardKeys.Down:
					return NavigateDirection.Down;

				default:
					throw ExceptionHelper.Argument("Invalid arrow key {0}", key);
			}
		}

		/// <summary>
		/// Clones the live snapshot and buffers it under the requested generation. It then reads
		/// that result back to build either an error bundle or the full layout JSON. When the
		/// snapshot turns out invalid, it schedules another update.
		/// </summary>
		private IReadResult GetLayout(JsonBundle objArgs, int requestGeneration)
		{
			// Stored first, so that every scroll layout built from here on uses the client's
			// scrollbar width.
			scrollbarWidth = objArgs.GetInt("scrollbarWidth");
			// Returns null when the snapshot cannot be cloned. The client then keeps waiting for a
			// later update.
			if (!TryCloneSnapshot(out var clonedSnapshot))
			{
				return null;
			}
			using (clonedSnapshot)
			{
				using (var renderResult = DisposeHandle.Create(CreateRenderResult(clonedSnapshot, requestGeneration)))
				{
					renderResults.Add(renderResult);
				}
			}

			IReadResult response = null;
			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return null;
				}

				var invalid = false;
				var isStreaming = false;

				result.Value.Snapshot.Read(snapshotNode =>
				{
					var isAwaitingStreamingData = snapshotNode.PlotDataModel.IsAwaitingStreamingData();
					var tableLayout = CreateLayout(snapshotNode);

					JsonBundle error;
					// A layout that reports an error is sent as an error bundle, extended with
					// viewport size, generation, streaming state and static flag.
					if (tableLayout.TryGetError(out error))
					{
						error["viewportSize"] = new JsonSize(Size.Width, Size.Height);
						error["generation"] = requestGeneration;
						error["isAwaitingStreamingData"] = isAwaitingStreamingData;
						error["isStatic"] = IsStatic;
						response = error.AsReadResult();
					}
					else
					{
						var document = snapshotNode.Context.GetService<Document>();
						var autoHideTableScrollbars = (document != null && document.AutoHideTableScrollbars);
						// Scrollbars are hidden whenever there is no container box or it renders
						// for a purpose other than display. Otherwise the document setting
						// decides. For example, a null ContainerBox gives true.
						autoHideTableScrollbars = !(ContainerBox == null || ContainerBox.ViewSettings.RenderPurpose == RenderPurpose.Display) || autoHideTableScrollbars;

						var bgColor = ContainerBox != null ? ContainerBox.GetBackgroundColorInHierarchy() : ColorInfo.White;

						string tableCss = GetTableCss(snapshotNode);

						var size = ExportSettings?.ViewportSize ?? Size;

						var auxScrollLayout = new TableScrollLayout(tableLayout, size, ScrollbarWidth);

						var scrollPosition = ExportSettings?.ScrollPosition ?? snapshotNode.InternalScrollPosition;

						// The scroll position is sent as is. An axis stored as long.MaxValue is
						// also flagged so the client scrolls that axis to its end.
						response = (new JsonTableLayout(tableLayout, size, MouseWheelScrollLines, DoubleClickTime, requestGeneration,
							autoHideTableScrollbars, bgColor, scrollPosition, scrollPosition.X == long.MaxValue, scrollPosition.Y == long.MaxValue, isAwaitingStreamingData, auxScrollLayout.ScrollSize, auxScrollLayout.ScrollMax, IsStatic,
							tableCss)).AsReadResult();
					}
				},
				streaming =>
				{
					invalid = true;
					isStreaming = streaming;
				});

                if (invalid)
                {
                    ScheduleUpdate(isStreaming);
                }
			}

			return response;
		}

		/// <summary>
		/// A streaming bump replaces masterProgress without cancelling the old one, so reads
		/// already running under it can still finish.
		/// </summary>
		private void IncrementGeneration(bool isStreaming)
		{
			lock (clientLayoutGenerationLock)
			{
				++clientLayoutGenerationDoNotUseWithoutLock;

				if(masterProgress != null && !isStreaming)
				{
					masterProgress.Cancel();
				}

				masterProgress = new MonitorableProgress(string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// Every trigger-driven change becomes a forced synchronous update with the trigger's
		/// streaming flag.
		/// </summary>
		private void InvalidateLayoutAndUpdate(bool isStreaming)
		{
			PerformanceLogger?.Log(@"TabularVisualizationInvalidate", Model);
			ForceUpdate(false, isStreaming);
		}

		/// <summary>
		/// Marks from a client rectangle in document pixels. A click without shift on one cell is a
		/// cell click. Shift with a valid bottom-right cell marks a range from the anchor. Any
		/// other case without shift marks the rectangle, replacing or toggling with ctrl.
		/// </summary>
		private void Mark(JsonBundle marking, int requestGeneration)
		{
			var browserRectangle = PixelRectangle.FromLtrb(marking.GetLong("left"), marking.GetLong("top"), marking.GetLong("right"), marking.GetLong("bottom"));
			var shiftKey = marking.GetBool("shiftKey");
			var ctrlKey = marking.GetBool("ctrlKey");
			var altKey = marking.GetBool("altKey");

			var topLeftPoint = new PixelPoint(browserRectangle.Left, browserRectangle.Top);
			var bottomRightPoint = new PixelPoint(browserRectangle.Right, browserRectangle.Bottom);

			var isValidTopLeftCell = false;
			var topLeftRow = 0;
			var topLeftColumn = 0;
			var isValidBottomRightCell = false;
			var bottomRightRow = 0;
			var bottomRightColumn = 0;

			CellPosition? markingAnchorCell = null;

			var nextMarkingAnchor = (CellId<TModel>)null;
			var isSingleClick = false;

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				result.Value.Snapshot.Read(snapshotNode => {
					var tableLayout = CreateLayout(snapshotNode); // Don't care about the offset caused by recent scrolling, since the position is where we render, which is the actual positions of the cells.

					isValidTopLeftCell = TryGetCellIndices(tableLayout, topLeftPoint, out topLeftRow, out topLeftColumn);
					isValidBottomRightCell = TryGetCellIndices(tableLayout, bottomRightPoint, out bottomRightRow, out bottomRightColumn);

					// For example, a rectangle whose corners both fall in row 2, column 3, with no
					// shift, counts as a single click.
					isSingleClick = isValidTopLeftCell && isValidBottomRightCell && topLeftRow == bottomRightRow && topLeftColumn == bottomRightColumn && !shiftKey;

					if (!isSingleClick && shiftKey && isValidBottomRightCell && markingAnchor != null)
					{
						CellPosition pos;
						if (markingAnchor.TryGetCellPosition(tableLayout, out pos))
						{
							markingAnchorCell = pos;
						}
					}

					if (isValidTopLeftCell)
					{
						nextMarkingAnchor = tableLayout.CreateCellId(new CellPosition(topLeftRow, topLeftColumn));
					}
				});

				if (isSingleClick)
				{
					markingAnchor = nextMarkingAnchor; // Must be set before CellClicked.
					navigateAnchor = markingAnchor;

					// The snapshot's cell positions were resolved above, and the click itself goes
					// through a modify object.
					using (var modify = CreateModify(Model, result.Value.Snapshot))
					{
						modify.CellClicked(topLeftPoint, false, ctrlKey, altKey);
					}

					if(!Model.IsAttached) // CellClicked above my cause expression move causing the visualization to get removed
					{
						return;
					}
				}
				else if (shiftKey && isValidBottomRightCell)
				{
					// For example, anchor (2,1) and bottom-right cell (5,4) give a range from
					// (2,1) to (5,4). Without a resolvable anchor, only cell (5,4) is marked.
					var markingRange = markingAnchorCell != null
										   ? CellRange.CreateValidRange(markingAnchorCell.Value.RowIndex, markingAnchorCell.Value.ColIndex, bottomRightRow, bottomRightColumn)
										   : new CellRange(bottomRightRow, bottomRightColumn);

					using (var modify = CreateModify(Model, result.Value.Snapshot))
					{
						modify.MarkCellRange(markingRange, ctrlKey);
					}

					// After a shift-range, both anchors move to the rectangle's top-left cell, or
					// to null if that cell was not valid.
					markingAnchor = nextMarkingAnchor;
					navigateAnchor = markingAnchor;
				}
				else if (!shiftKey)
				{
					using (var modify = CreateModify(Model, result.Value.Snapshot))
					{
						// Ctrl toggles the cells under the rectangle, and no modifier replaces the
						// current marking.
						var operation = ctrlKey ? DataSelectionOperation.Toggle : DataSelectionOperation.Replace;
						modify.Mark(browserRectangle, operation);
					}

					markingAnchor = nextMarkingAnchor;
					navigateAnchor = markingAnchor;
				}

				if(!Model.Data.HasMarkedRows) // applying above markings can trigger a re-evaluation of cells which in turn can lead to markings being sent via the jscx functions.
				{
					markingAnchor = null;
				}
			}
		}

		/// <summary>
		/// Passed to GetCells as the TableUrlGenerator delegate. It turns subclass image arguments
		/// into a URL.
		/// </summary>
		private Uri GenerateImageUrl(TableLayoutInternal tableLayoutInternal, TableCell tableCell, int requestGeneration)
		{
			var args = CreateImageArguments(tableLayoutInternal, tableCell, requestGeneration);
			return ImageUrlGenerator(args);
		}

		/// <summary>
		/// Returns an empty bounds list when there is no highlight object, the layout has no
		/// content width or height, or the visible bounds have zero width or height.
		/// </summary>
		private static JsonBundle GetHighlightedCellRectangles(TableLayoutInternal tableLayout, Object highlightObject, int highlightGeneration, PixelRectangle visibleBounds)
		{
			IEnumerable<CellPosition> highlightedCells;
			IEnumerable<PixelRectangle> bounds = new List<PixelRectangle>();

			if (highlightObject != null && tableLayout.ContentCellsWidth > 0 && tableLayout.ContentCellsHeight > 0 && visibleBounds.Width > 0 && visibleBounds.Height > 0)
			{
				highlightedCells = tableLayout.GetHighlightedCells(visibleBounds, highlightObject);
				bounds = tableLayout.GetHighlightedCellRectangles(highlightedCells);
			}

			return GetJsonForHighlight(bounds, highlightGeneration);
		}

		/// <summary>
		/// Each rectangle is turned into its own bundle and sent with the generation number the
		/// client must echo back.
		/// </summary>
		private static JsonBundle GetJsonForHighlight(IEnumerable<PixelRectangle> bounds, int highlightGeneration)
		{
			var boundsBundles = bounds.Select(rect => rect.ToBundle()).ToArray();
			return new JsonBundle
			{
				["highlightGeneration"] = highlightGeneration,
				["highlightedCellBounds"] = boundsBundles
			};
		}

		private Trigger GetHighlightTrigger()
		{
			return GetHighlightTriggerCore();
		}

		/// <summary>
		/// Without a Document service the auto-hide trigger never fires. Render and subclass
		/// triggers still cause updates.
		/// </summary>
		private Trigger GetUpdateTrigger()
		{
			var autoHideDocumentTrigger = Model.Context.GetService<Document>() == null ? Trigger.NeverTrigger : Trigger.CreatePropertyTrigger(Model.Context.GetService<Document>(), Document.PropertyNames.AutoHideTableScrollbars);
			var visualContentTrigger = Model.GetRenderTrigger();
			return Trigger.CreateCompositeTrigger(autoHideDocumentTrigger, visualContentTrigger, GetAnyAddtionalInitializationTrigger());
		}

		/// <summary>
		/// Consumes one highlight job and folds bursts of requests. For example, if three changes
		/// arrive while a job runs, the count reaches 3. When the job ends, the decrement gives 2,
		/// so the count is reset to 1 and exactly one fresh job is queued.
		/// </summary>
		private void HandleHighlightResult(ResultContainer<object> container)
		{
			if (container.IsCanceled)
			{
				container.Dispose();

				// If we received another request handle that.
				if (Interlocked.Decrement(ref highlightRequests) > 0)
				{
					Interlocked.Exchange(ref highlightRequests, 1);
					highlightSink.CancelAll();
					highlightSink.Enqueue(HandleHighlightResult);
				}

				return;
			}

			// A completed result is applied on the application thread and registered with the
			// view's disposables.
			container.InvokeAsynchronouslyOnApplicationThread(disposables, () =>
			{
				try
				{
					using (container)
					{
						if (!container.IsCanceled)
						{
							var highlight = container.Result;
							// The highlight manager assigns the number the client later sends back
							// in GetHighlight.
							var highlightGeneration = highlightManager.SetHighlight(highlight);
							var script = Localization.FormatInvariant("Elteno.Visuals.Table.Plot.updateHighlight('{0}', {1}, {2});", Id, JsonSerializer.Serialize(EnsureVisibleHighlight), highlightGeneration);
							Update(script);
						}
					}
				}
				finally
				{
					// If we received another request handle that.
					if (Interlocked.Decrement(ref highlightRequests) > 0)
					{
						Interlocked.Exchange(ref highlightRequests, 1);
						highlightSink.CancelAll();
						highlightSink.Enqueue(HandleHighlightResult);
					}
				}
			});
		}

		/// <summary>
		/// Space marks the highlighted cell, arrows navigate the highlight or the marking, and
		/// page, home and end keys scroll on the client. A new anchor always moves navigateAnchor,
		/// but markingAnchor moves only without shift.
		/// </summary>
		private void HandleKeyDown(KeyboardKeys keyCode, bool shiftKey, bool ctrlKey, int requestGeneration)
		{
			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				CellId<TModel> newAnchorCell = null;

				switch (keyCode)
				{
					case KeyboardKeys.Space:
						newAnchorCell = MarkHighlightedRows(shiftKey, ctrlKey, result.Value);
						break;

					case KeyboardKeys.Left:
					case KeyboardKeys.Right:
					case KeyboardKeys.Up:
					case KeyboardKeys.Down:
						newAnchorCell = HandleArrowKeys(keyCode, shiftKey, ctrlKey, result.Value);
						break;

					case KeyboardKeys.PageUp:
					case KeyboardKeys.PageDown:
					case KeyboardKeys.Home:
					case KeyboardKeys.End:
						HandleKeyScroll(keyCode, ctrlKey);
						break;
				}

				if (newAnchorCell != null)
				{
					navigateAnchor = newAnchorCell;

					if (!shiftKey)
					{
						markingAnchor = newAnchorCell;
					}
				}

				// Called for every key, including keys not handled above.
				OnKeyDown(keyCode, shiftKey, ctrlKey);
			}
		}

		private void HandleKeyScroll(KeyboardKeys keyCode, bool ctrlKey)
		{
			var args = new JsonBundle
			{
				["keyCode"] = keyCode,
				["ctrlKey"] = ctrlKey
			};

			// Scrolling for these keys is done by the client script.
			var script = Localization.FormatInvariant("Elteno.Visuals.Table.Plot.handleKeyScroll('{0}', {1});", Id, JsonSerializer.Serialize(args));
			Update(script);
		}

		/// <summary>
		/// Works in one of three modes. Ctrl with highlight allowed moves the highlight. Marking
		/// allowed with a navigation anchor moves the marking. Otherwise the key scrolls on the
		/// client. The scroll position and any model changes are decided inside one snapshot read.
		/// </summary>
		private CellId<TModel> HandleArrowKeys(KeyboardKeys keyCode, bool shiftKey, bool ctrlKey, TableRenderResult<TModel> result)
		{
			// Behavior should be independent of call/callback roundtrip, so do the entire thing on the render thread.
			CellId<TModel> newAnchorCell = null;

			var newHighlightPoint = PixelPoint.Empty;
			var scrollToPosition = PixelPoint.Empty;
			var moveHighlight = false;
			var scrollIntoView = false;
			var navigateMarking = false;
			var markingRange = CellRange.Empty;

			// Clamped inside the read against this snapshot's scroll layout before any bounds are
			// computed from it.
			var scrollPosition = Model.InternalScrollPosition;
			TableScrollLayout scrollLayout = null;

			if (result.Snapshot.Read(plot =>
			{
				var tableLayout = CreateLayout(plot);
				scrollLayout = new TableScrollLayout(tableLayout, Size, ScrollbarWidth);
				scrollPosition = scrollLayout.ClampScrollPosition(scrollPosition);

				var rowBasedNavigation = tableLayout.Options.SelectionIndicationMode == TableLayoutInternal.TableSelectionIndicationMode.Row;
				// In row-selection mode only up and down navigate. In cell mode all four arrows
				// do.
				var navigationIsAllowed = rowBasedNavigation && (keyCode == KeyboardKeys.Up || keyCode == KeyboardKeys.Down) || !rowBasedNavigation;

				if (tableLayout.Options.AllowHighlight && ctrlKey && navigationIsAllowed)
				{
					var direction = MapKeyToDirection(keyCode);
					var viewportBoundsInDocument = new PixelRectangle(scrollPosition, new PixelSize(Size));
					var newHighlightCellPosition = CellPosition.Empty;

					if (shiftKey)
					{
						// Shift with ctrl jumps to the next marked cell in that direction. Ctrl
						// alone moves one step from the first highlighted cell in the viewport.
						moveHighlight = tableLayout.TryGetNextMarkedCell(CreateHighlightObject(plot), viewportBoundsInDocument, direction, out newHighlightCellPosition);
					}
					else
					{
						CellPosition firstHighlightedCell;
						if (TableLayoutInternal.TryGetFirstHighlightedCell(CreateHighlightObject(plot), viewportBoundsInDocument, tableLayout, out firstHighlightedCell))
						{
							moveHighlight = tableLayout.TryGetNavigateHighlight(firstHighlightedCell, direction, out newHighlightCellPosition);
						}
					}

					if (moveHighlight)
					{
						newHighlightPoint = tableLayout.GetCellLocation(newHighlightCellPosition.RowIndex, newHighlightCellPosition.ColIndex);
						// The highlight point is the new cell's location moved one pixel right and
						// one pixel down.
						newHighlightPoint.Offset(1, 1);

						var columHeader = !rowBasedNavigation;
						scrollIntoView = tableLayout.TryGetScrollIntoView(scrollPosition, out scrollToPosition, Size, ScrollbarWidth, new CellRange(newHighlightCellPosition.RowIndex, newHighlightCellPosition.ColIndex), columHeader, true, tableLayout.Options.SnapToRow, false);
					}
				}
				else if (tableLayout.Options.AllowMarking && navigationIsAllowed && navigateAnchor != null)
				{
					CellPosition cellPos;
					if (navigateAnchor.TryGetCellPosition(tableLayout, out cellPos))
					{
						CellPosition newFocusPos;
						navigateMarking = TryGetNavigateMarking(keyCode, tableLayout, cellPos, shiftKey, out markingRange, out newFocusPos);

						if (navigateMarking)
						{
							newAnchorCell = tableLayout.CreateCellId(newFocusPos);

							var columHeader = !rowBasedNavigation;
							scrollIntoView = tableLayout.TryGetScrollIntoView(scrollPosition, out scrollToPosition, Size, ScrollbarWidth, new CellRange(newFocusPos.RowIndex, newFocusPos.ColIndex), columHeader, true, true, false);
						}
					}
				}
				else
				{
					HandleKeyScroll(keyCode, ctrlKey);
				}
			}))
			{
				// Runs only when the snapshot read returned true. Otherwise the method returns
				// null and changes nothing.
				using (var modify = CreateModify(Model, result.Snapshot))
				{
					if (scrollIntoView && scrollLayout != null)
					{
						// The model stores the unclamped form of the position that was computed
						// from the clamped one.
						Model.InternalScrollPosition = scrollLayout.UnclampedScrollPosition(scrollToPosition);
					}

					if (moveHighlight)
					{
						highLightCellId = modify.TrySetHighlight(newHighlightPoint, out var id) ? id : null;

						// If we updated the scroll position we need to update it before running viz.Update. That is why we call it here rather than in the callers of this method.
						if (scrollIntoView)
						{
							ScheduleUpdate();
						}
					}
					else if (navigateMarking)
					{
						modify.MarkCellRange(markingRange, false);
					}
				}

				return newAnchorCell;
			}

			return null;
		}

		/// <summary>
		/// Marks the first highlighted cell in the viewport, or the range from markingAnchor to it
		/// with shift. It returns that cell's id, or null when nothing is highlighted or marking is
		/// not allowed.
		/// </summary>
		private CellId<TModel> MarkHighlightedRows(bool shiftKey, bool ctrlKey, TableRenderResult<TModel> result)
		{
			// Behavior should be independent of call/callback roundtrip, so do the entire thing on the render thread.

			CellPosition? anchorPos = null;
			var allowMarking = false;
			CellPosition highlightedCellPosition = CellPosition.Empty;
			CellId<TModel> highlightedCellId = null;

			var scrollPosition = Model.InternalScrollPosition;

			result.Snapshot.Read(plot =>
			{
				var tableLayout = CreateLayout(plot);
				var scrollLayout = new TableScrollLayout(tableLayout, Size, ScrollbarWidth);
				scrollPosition = scrollLayout.ClampScrollPosition(scrollPosition);

				var bounds = new PixelRectangle(scrollPosition, new PixelSize(Size));
				allowMarking = TableLayoutInternal.TryGetFirstHighlightedCell(CreateHighlightObject(plot), bounds, tableLayout, out highlightedCellPosition);

				if (allowMarking)
				{
					allowMarking = tableLayout.Options.AllowMarking;
					if (allowMarking)
					{
						CellPosition cellPos;
						if (shiftKey && markingAnchor != null && markingAnchor.TryGetCellPosition(tableLayout, out cellPos))
						{
							anchorPos = cellPos;
						}

						highlightedCellId = tableLayout.CreateCellId(highlightedCellPosition);
					}
				}
			});

			if (allowMarking)
			{
				using (var modify = CreateModify(Model, result.Snapshot))
				{
					if (shiftKey && anchorPos != null)
					{
						modify.MarkCellRange(CellRange.CreateValidRange(anchorPos.Value.RowIndex, anchorPos.Value.ColIndex, highlightedCellPosition.RowIndex, highlightedCellPosition.ColIndex), ctrlKey);
					}
					else
					{
						modify.MarkCellRange(new CellRange(highlightedCellPosition.RowIndex, highlightedCellPosition.ColIndex), ctrlKey);
					}
				}

				return highlightedCellId;
			}

			return null;
		}

		/// <summary>
		/// Negative x values are raised to 0. When both points map to the same column, nothing is
		/// moved.
		/// </summary>
		private void MoveColumn(JsonBundle moveColumnItem, int requestGeneration)
		{
			// Verify that the drag move is within pixel range.
			long fromX = moveColumnItem.GetLong("fromX");
			long toX = moveColumnItem.GetLong("toX");

			fromX = Math.Max(0L, fromX);
			toX = Math.Max(0L, toX);

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				int startColumn = 0;
				int endColumn = 0;

				result.Value.Snapshot.Read(plot =>
				{
					var tableLayout = CreateLayout(plot);

					long offset;
					startColumn = tableLayout.MapPixelToColumn(fromX, out offset);
					endColumn = tableLayout.MapPixelToColumn(toX, out offset);
				});

				if (startColumn != endColumn)
				{
					using (var modify = CreateModify(Model, result.Value.Snapshot))
					{
						modify.MoveColumn(startColumn, endColumn);
					}
				}
			}
		}

		/// <summary>
		/// Moves one cell from the current end in the key's direction. With shift and a resolvable
		/// markingAnchor the range spans from the anchor to the new cell, and otherwise it is just
		/// the new cell. It returns false with empty outputs when no move is possible.
		/// </summary>
		private bool TryGetNavigateMarking(KeyboardKeys key, TableLayoutInternalFromVisualization<TModel> tableLayout, CellPosition endMarkingRangeCell, bool shiftKey, out CellRange markingRange, out CellPosition endPosition)
		{
			var direction = MapKeyToDirection(key);
			if (tableLayout.TryGetNavigateMarking(endMarkingRangeCell, direction, out endPosition))
			{
				CellPosition? startMarkingRangeCell = null;
				CellPosition startPos;
				if (shiftKey && markingAnchor != null && markingAnchor.TryGetCellPosition(tableLayout, out startPos))
				{
					startMarkingRangeCell = startPos;
				}

				if (shiftKey && startMarkingRangeCell != null)
				{
					markingRange = CellRange.CreateValidRange(
						startMarkingRangeCell.Value.RowIndex, startMarkingRangeCell.Value.ColIndex,
						endPosition.RowIndex, endPosition.ColIndex);
				}
				else
				{
					markingRange = new CellRange(endPosition.RowIndex, endPosition.ColIndex);
				}

				return true;
			}

			markingRange = CellRange.Empty;
			endPosition = CellPosition.Empty;
			return false;
		}

		/// <summary>
		/// The y position and delta go to the modify object unchanged. A stale generation makes it
		/// a no-op.
		/// </summary>
		private void SetRowHeight(long y, int deltaHeight, int requestGeneration)
		{
			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				using (var modify = CreateModify(Model, result.Value.Snapshot))
				{
					modify.SetRowHeight(y, deltaHeight);
				}
			}
		}

		/// <summary>
		/// The stored highlight cell is cleared even when the generation has no buffered result.
		/// Only the model change is skipped in that case.
		/// </summary>
		private void ClearHighlight(int requestGeneration)
		{
			highLightCellId = null;

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				using (var modify = CreateModify(Model, result.Value.Snapshot))
				{
					modify.ClearHighlight();
				}
			}
		}

		/// <summary>
		/// The previous highlight cell is dropped first, so a failed or stale request leaves it
		/// null.
		/// </summary>
		private void SetHighlightedCell(JsonBundle args, int requestGeneration)
		{
			highLightCellId = null;
			var newHighlightPoint = new PixelPoint(args.GetLong("x"), args.GetLong("y"));

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				using (var modify = CreateModify(Model, result.Value.Snapshot))
				{
					highLightCellId = modify.TrySetHighlight(newHighlightPoint, out var id) ? id : null;
				}
			}
		}

		/// <summary>
		/// Only the grid-bounds check can fail, because the row and column mappings below always
		/// report success. For example, with a 400×300 layout, point (450,10) returns false and
		/// both indices stay -1.
		/// </summary>
		private static bool TryGetCellIndices(TableLayoutInternal tableLayout, PixelPoint point, out int rowIndex, out int columnIndex)
		{
			rowIndex = -1;
			columnIndex = -1;

			var gridBoundsPx = new PixelRectangle(0, 0, tableLayout.Width, tableLayout.Height);
			if (!gridBoundsPx.Contains(point))
			{
				return false;
			}

			if (!TryGetColumnIndex(tableLayout, point.X, out columnIndex))
			{
				return false;
			}

			if (!TryGetRowIndex(tableLayout, point.Y, out rowIndex))
			{
				return false;
			}

			return true;
		}

		private static bool TryGetColumnIndex(TableLayoutInternal tableLayout, long x, out int columnIndex)
		{
			long offset;
			columnIndex = tableLayout.MapPixelToColumn(x, out offset);

			return true;
		}

		private static bool TryGetRowIndex(TableLayoutInternal tableLayout, long y, out int rowIndex)
		{
			rowIndex = tableLayout.MapPixelToRow(y);
			return true;
		}

		/// <summary>
		/// Coordinates and modifier keys go straight to the modify object for the requested
		/// generation.
		/// </summary>
		private void CellClicked(JsonBundle cellClickItem, int requestGeneration)
		{
			var clickPoint = new PixelPoint((long)cellClickItem.GetLong("x"), (long)cellClickItem.GetLong("y"));

			using (var result = TryGetResult(requestGeneration))
			{
				if (result == null)
				{
					return;
				}

				using (var modify = CreateModify(Model, result.Value.Snapshot))
				{
					modify.CellClicked(clickPoint, cellClickItem.GetBool("shiftKey"), cellClickItem.GetBool("ctrlKey"), cellClickItem.GetBool("altKey"));
				}
			}
		}

		/// <summary>
		/// Data-view evaluation on the application thread is suppressed while the cell is resolved
		/// and the replace script is built.
		/// </summary>
		private void StartReplaceValue(JsonBundle objArgs, TableLayoutInternal tableLayout)
		{
			var point = new PixelPoint(objArgs.GetLong("x"), objArgs.GetLong("y"));

			using (new DataViewEvaluationOnApplicationThreadSuppression())
			{
				int row;
				int col;
				if (!TryGetCellIndices(tableLayout, point, out row, out col))
				{
					return;
				}

				// The document coordinates are narrowed to int for the script's point.
				var rightClick = new Point((int) point.X, (int) point.Y);

				var script = GenerateReplaceValuesScriptForTablePoint(rightClick, Model, tableLayout, row, col);
				Update(script);
			}
		}

		private JsonBundle GetReplaceValuesValidateBundle(TModel snapshotNode, TableLayoutInternal tableLayout, JsonBundle objArgs)
		{
			var point = new PixelPoint(objArgs.GetLong("x"), objArgs.GetLong("y"));

			int row;
			int col;
			if (!TryGetCellIndices(tableLayout, point, out row, out col))
			{
				return null;
			}

			return GetReplaceValuesValidateBundleCore(snapshotNode, tableLayout, objArgs, row, col); ;
		}

		/// <summary>
		/// Besides building the menu, this read records the cell under the point as clickedCellId,
		/// or clears it when the point misses the grid.
		/// </summary>
		private JsonBundle GetContextMenu(TableLayoutInternalFromVisualization<TModel> tableLayout, JsonBundle objArgs)
		{
			var point = new PixelPoint(objArgs.GetLong("x"), objArgs.GetLong("y"));

			int row;
			int col;
			if (!TryGetCellIndices(tableLayout, point, out row, out col))
			{
				clickedCellId = null;
				return new JsonBundle();
			}

			clickedCellId = tableLayout.CreateCellId(new CellPosition(row, col));
			return GetContextMenu(tableLayout, clickedCellId);
		}

		private JsonBundle RefreshContextMenu(TableLayoutInternalFromVisualization<TModel> tableLayout)
		{
			return GetContextMenu(tableLayout, clickedCellId);
		}

		/// <summary>
		/// Adds the model type name to the options. When the cell is missing or no longer resolves,
		/// it returns an empty bundle.
		/// </summary>
		private JsonBundle GetContextMenu(TableLayoutInternalFromVisualization<TModel> tableLayout, CellId<TModel> cellId)
		{
			CellPosition pos; 
			if (cellId != null && cellId.TryGetCellPosition(tableLayout, out pos))
			{
				var menuOptions = tableLayout.GetContextMenuOptions(pos.RowIndex, pos.ColIndex, IsInAuthorMode);
				menuOptions["TypeId"] = Model.TypeId.Name;
				return menuOptions;
			}

			return new JsonBundle();
		}

		/// <summary>
		/// Returns null until the subclass reports the cell map is evaluated and valid. Otherwise
		/// it uses the model's current scroll position.
		/// </summary>
		internal TableCell GetCellAtPoint(TableLayoutInternal tableLayout, Point point)
		{
			if (!IsCellMapEvaluatedAndValidInLive())
			{
				return null;
			}
			return GetCellAtPoint(tableLayout, point, Model.InternalScrollPosition);
		}

		private TableCell GetCellAtPoint(TableLayoutInternal tableLayout, Point point, PixelPoint scrollPosition)
		{
			var auxScrollLayout = new TableScrollLayout(tableLayout, Size, ScrollbarWidth);

			var clampedScrollPosition = auxScrollLayout.ClampScrollPosition(scrollPosition);

			var documentPos = ToDocumentPosition(point, tableLayout, clampedScrollPosition);

			int row;
			int col;
			if (!TryGetCellIndices(tableLayout, documentPos, out row, out col))
			{
				return null;
			}

			return tableLayout.GetCells(new CellRange(row, col), TableCell.DefaultImageSizeProvider, false).FirstOrDefault();
		}

		/// <summary>
		/// Adds scroll offsets only beyond the frozen area on each axis. For example, with frozen
		/// columns 100 pixels wide and scroll x 250, screen x 80 stays 80 and screen x 150 becomes
		/// 400.
		/// </summary>
		private static PixelPoint ToDocumentPosition(Point screenCoordinates, TableLayoutInternal tableLayout, PixelPoint scrollPosition)
		{
			var docPos = new PixelPoint(screenCoordinates);

			if (docPos.X > tableLayout.FrozenColumnsWidth)
			{
				docPos.Offset(scrollPosition.X, 0);
			}

			if (docPos.Y > tableLayout.FrozenRowsHeight)
			{
				docPos.Offset(0, scrollPosition.Y);
			}

			return docPos;
		}

		/// <summary>
		/// The subclass bundle is built from an empty argument set. The script carries the click
		/// point, coordinate system label and current generation.
		/// </summary>
		private string GenerateReplaceValuesScript(Point rightClick, string coordinateSystem, TModel model, TableLayoutInternal tableLayout, int row, int column)
		{
			var jsObject = GetReplaceValuesBundleCore(model, tableLayout, new JsonBundle(), row, column);
			var scriptArgs = JsonPoint.ToJson(rightClick);
			return Localization.FormatInvariant("Elteno.Visuals.Table.Plot.replaceValue('{0}', {1}, '{2}', {3}, {4});", Id, scriptArgs, coordinateSystem, ClientLayoutGeneration, JsonSerializer.Serialize(jsObject));
		}

		/// <summary>
		/// The key is echoed back so the client can match the answer to the cell it asked about. A
		/// missing key is passed on as null.
		/// </summary>
		private JsonBundle HandlePendingCell(TModel snapshotNode, JsonBundle args)
		{
			var key = args.GetString("key", null);

			var pendingCellArgs = GetPendingCell(snapshotNode, key).ToJsonBundle();
			pendingCellArgs["key"] = key;

			return pendingCellArgs;
		}

		private static JsonBundle HandleTooltip(TableLayoutInternal tableLayout, JsonBundle args)
		{
			var point = new PixelPoint(args.GetLong("x"), args.GetLong("y"));

			PixelRectangle cellBounds;
			string toolTipTupleId;
			var toolTipText = tableLayout.GetToolTip(point, out cellBounds, out toolTipTupleId);

			return GetTooltipBundle(toolTipText, cellBounds, toolTipTupleId);
		}

		/// <summary>
		/// Packs tooltip text, cell bounds and tuple id into the bundle shape the client expects.
		/// </summary>
		public static JsonBundle GetTooltipBundle(string tooltipText, PixelRectangle cellBounds, string tupleId = null)
		{
			return new JsonBundle
			{
				["text"] = tooltipText,
				["cellBounds"] = cellBounds.ToBundle(),
				["tupleId"] = tupleId
			};
		}

		/// <summary>
		/// Called when GetLayout has served the in-flight update. It ends the in-flight state and
		/// schedules another update if a document change arrived meanwhile.
		/// </summary>
		private void OnBrowserUpdated()
		{
			bool requestRequired;
			lock (browserUpdatingLock)
			{
				requestRequired = browserUpdateRequired;
				browserUpdateRequired = false;
				browserUpdating = false;
			}

			if (requestRequired)
			{
				ScheduleUpdate();
			}
		}

		/// <summary>
		/// clickedCellId is cleared when there is no buffered result for the generation or the
		/// point is outside the grid.
		/// </summary>
		private void OnLeftMouseDown(JsonBundle args, int requestGeneration)
		{
			var clickPoint = new PixelPoint((long)args.GetLong("x"), (long)args.GetLong("y"));
			var success = false;

			using (var result = TryGetResult(requestGeneration))
			{
				if (result != null)
				{
					result.Value.Snapshot.Read(snapshotNode =>
					{
						var tableLayout = CreateLayout(snapshotNode); // No added scrollPosition here, since we are living in screen coordinates.

						int row;
						int col;
						if (TryGetCellIndices(tableLayout, clickPoint, out row, out col))
						{
							clickedCellId = tableLayout.CreateCellId(new CellPosition(row, col));
							success = true;
						}
					});
				}
			}

			if(!success)
			{
				clickedCellId = null;
			}
		}

		/// <summary>
		/// clickedCellId is cleared first and resolved again only when a handler is subscribed.
		/// Without a subscriber no snapshot is read. The event is raised with a null sender.
		/// </summary>
		private void OnRightClick(JsonBundle args, int requestGeneration)
		{
			RightClickPrerequisites();

			var scrollPosition = Model.InternalScrollPosition;
			var clickPoint = new Point(args.GetInt("x"), args.GetInt("y"));

			var handler = RightClick;
			clickedCellId = null;
			if (handler != null)
			{
				TableCell tableCell = null;

				using (var result = TryGetResult(requestGeneration))
				{
					if (result != null)
					{
						result.Value.Snapshot.Read(snapshotNode =>
						{
							var tableLayout = CreateLayout(snapshotNode);

							// The click arrives in screen coordinates, so the clamped scroll
							// position is added beyond the frozen area before the cell lookup.
							var auxScrollLayout = new TableScrollLayout(tableLayout, Size, ScrollbarWidth);

							scrollPosition = auxScrollLayout.ClampScrollPosition(scrollPosition);

							var documentPos = ToDocumentPosition(clickPoint, tableLayout, scrollPosition);

							int row;
							int col;
							if (TryGetCellIndices(tableLayout, documentPos, out row, out col))
							{
								// null if out of range, which is allowed; the context menu options will be empty.
								tableCell = tableLayout.GetCells(new CellRange(row, col), TableCell.DefaultImageSizeProvider, false).FirstOrDefault();
								clickedCellId = tableLayout.CreateCellId(new CellPosition(row, col));
							}
						});
					}
				}

				handler(null, new TableMouseClickEventArgs(clickPoint, tableCell));
			}
		}

		/// <summary>
		/// Skipped when the point misses the grid or another progress operation is already running.
		/// Cancelling the replace is silently absorbed.
		/// </summary>
		private void ReplaceValue(JsonBundle args, TableLayoutInternal tableLayout)
		{
			var point = new PixelPoint(args.GetLong("x"), args.GetLong("y"));
			int row;
			int col;
			if (!TryGetCellIndices(tableLayout, point, out row, out col))
			{
				return;
			}

			var progressService = Model.Context.GetService<ProgressService>();
			if (progressService.InProgress)
			{
				return;
			}

			try
			{
				progressService.ExecuteWithProgress(Resources.TabularWebView_ReplaceValue_ProgressTitle, Resources.TabularWebView_ReplaceValue_ProgressDescription, () =>
				{
					ReplaceValueCore(args, tableLayout, row, col);
				});
			}
			catch (CanceledException)
			{
			}
		}

		/// <summary>
		/// Sets a flag indicating that the browser is being updated and returns the previous state (updating or not).
		/// </summary>
		/// <returns>True if the browser was being updated at the call; false otherwise</returns>
		private bool SetBrowserUpdating()
		{
			lock (browserUpdatingLock)
			{
				if (browserUpdating)
				{
					// A follow-up update is requested only if the document's command generation
					// moved since the last update script was sent.
					if(documentGenerationAtLastUpdate != CommandHistory.CurrentGeneration)
					{
						browserUpdateRequired = true;
					}

					return true;
				}

				browserUpdating = true;
				return false;
			}
		}

		/// <summary>
		/// Allows at most one update script at a time. Each script bumps the generation and records
		/// the document generation. Calls during an in-flight update send nothing and rely on
		/// browserUpdateRequired.
		/// </summary>
		private void Update(bool isStreaming)
		{
			if (!Model.IsAttached && !IsStatic)
			{
				return;
			}

			if (!SetBrowserUpdating())
			{
				IncrementGeneration(isStreaming);

				var script = GetUpdateScript(Id, ClientLayoutGeneration, isStreaming, Size);
				PerformanceLogger?.Log("VisualizationUpdate", Model);
				Update(script);

				documentGenerationAtLastUpdate = CommandHistory.CurrentGeneration;
			}
		}

		/// <summary>
		/// Cancels queued highlight jobs and enqueues a new one only on the 0-to-1 transition.
		/// Later increments are picked up when the running job finishes.
		/// </summary>
		private void UpdateHighlight()
		{
			highlightSink.CancelAll();

			if (Interlocked.Increment(ref highlightRequests) == 1)
			{
				highlightSink.Enqueue(HandleHighlightResult);
			}
		}

		/// <summary>
		/// Carries the client click point and the table cell under it, which is null when the click
		/// hit no cell.
		/// </summary>
		internal class TableMouseClickEventArgs : EventArgs
		{
			public TableMouseClickEventArgs(Point clickPoint, TableCell tableCell)
			{
				Point = clickPoint;
				Cell = tableCell;
			}

			public TableCell Cell { get; }

			public Point Point { get; }
		}

		public enum CellStyle
		{
			ColumnHeader,
			ValueCell
		}
	}
}
