using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
    /// <summary>
    /// A WebView that is a preview table for Data Handling.
    /// </summary>
    internal sealed class ReaderPreviewGridView : NonDocumentWebView
    {
        private readonly object lockObject;
        private readonly bool headerAlignmentAlwaysNear;
        private readonly bool useCurrentTheme;
        private Model model;
        private int clientLayoutGeneration;
        private bool isDisposed;
        private bool initialized;
        private int scrollbarWidth;
        private SfFont headerFont;

        /// <summary>
        /// Constructs a <see cref="ReaderPreviewGridView"/> instance for the specified <paramref name="cellMap"/>.
        /// </summary>
        /// <param name="cellMap">The cell map.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="defaultColumnWidth">The default column width in pixels.</param>
        /// <param name="headerAlignmentAlwaysNear">Whether header text is always aligned to the near side.</param>
        /// <param name="useCurrentTheme">Whether the current theme is used instead of the dialog styling.</param>
        public ReaderPreviewGridView(ReaderPreviewTableCellMap cellMap, IServiceProvider serviceProvider, int defaultColumnWidth = 100, bool headerAlignmentAlwaysNear = false, bool useCurrentTheme = false)
            : this(new ReaderPreviewTableCellMapModel(cellMap, null), serviceProvider, defaultColumnWidth, headerAlignmentAlwaysNear, useCurrentTheme)
        {
        }

        /// <summary>
        /// Constructs a <see cref="ReaderPreviewGridView"/> instance for the specified <paramref name="initialResult"/>.
        /// </summary>
        /// <param name="initialResult">The initial cell map. <see cref="CxxViewResultTableCellMap.View"/> must contain a Cxx view.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="defaultColumnWidth">The default column width in pixels.</param>
        /// <param name="headerAlignmentAlwaysNear">Whether header text is always aligned to the near side.</param>
        /// <param name="useCurrentTheme">Whether the current theme is used instead of the dialog styling.</param>
        public ReaderPreviewGridView(CxxViewResultTableCellMap initialResult, IServiceProvider serviceProvider, int defaultColumnWidth = 100, bool headerAlignmentAlwaysNear = false, bool useCurrentTheme = false)
            : this(new CxxViewResultModel(initialResult, null, null), serviceProvider, defaultColumnWidth, headerAlignmentAlwaysNear, useCurrentTheme)
        {
        }

        /// <summary>
        /// Constructs a <see cref="ReaderPreviewGridView"/> instance with an empty table.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="defaultColumnWidth">The default column width in pixels.</param>
        /// <param name="headerAlignmentAlwaysNear">Whether header text is always aligned to the near side.</param>
        /// <param name="useCurrentTheme">Whether the current theme is used instead of the dialog styling.</param>
        /// <returns>A new grid view instance.</returns>
        public static ReaderPreviewGridView CreateInitiallyEmpty(IServiceProvider serviceProvider, int defaultColumnWidth = 100, bool headerAlignmentAlwaysNear = false, bool useCurrentTheme = false)
        {
            return new ReaderPreviewGridView(ReaderPreviewTableCellMap.CreateEmpty(), serviceProvider, defaultColumnWidth, headerAlignmentAlwaysNear, useCurrentTheme);
        }

        /// <summary>
        /// Constructs a <see cref="ReaderPreviewGridView"/> instance for the specified <paramref name="model"/>.
        /// </summary>
        /// <param name="model">The model holding the cell map.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="defaultColumnWidth">The default column width in pixels.</param>
        /// <param name="headerAlignmentAlwaysNear">Whether header text is always aligned to the near side.</param>
        /// <param name="useCurrentTheme">Whether the current theme is used instead of the dialog styling.</param>
        private ReaderPreviewGridView(Model model, IServiceProvider serviceProvider, int defaultColumnWidth, bool headerAlignmentAlwaysNear, bool useCurrentTheme)
            : base(serviceProvider)
        {
            lockObject = new object();
            scrollbarWidth = 14;
            headerFont = FontGlobals.DefaultFont.WithStyle(style: SfFontStyle.Bold);
            this.model = model;
            ColumnWidth = defaultColumnWidth;
            this.headerAlignmentAlwaysNear = headerAlignmentAlwaysNear;
            this.useCurrentTheme = useCurrentTheme;
        }

        /// <summary>
        /// Gets or sets the width of a column in pixels.
        /// </summary>
        public int ColumnWidth { get; set; }

        /// <summary>
        /// Gets the number of columns in the table.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                // The lock keeps the count consistent with the model while UpdateData or Dispose
                // may be replacing it on another thread.
                lock (lockObject)
                {
                    return model.CellMap.ColumnCount;
                }
            }
        }

        /// <summary>
        /// Gets the number of rows in the table.
        /// </summary>
        public int RowCount
        {
            get
            {
                lock (lockObject)
                {
                    return model.CellMap.RowCount;
                }
            }
        }

        /// <summary>
        /// Scroll the specific columns into the view.
        /// </summary>
        /// <param name="firstColumnIndex">Specified first column to scroll into view.</param>
        /// <param name="lastColumnIndex">Specified last column to scroll into view.</param>
        public void ScrollToColumns(int firstColumnIndex, int lastColumnIndex)
        {
            lock (lockObject)
            {
                if (isDisposed)
                {
                    return;
                }
                // The requested columns are scrolled into view using row 0 only, so this call
                // changes only the horizontal position.
                if (CreateTableLayout().TryGetScrollIntoView(model.ScrollPosition, out PixelPoint pixelPosition, Size, scrollbarWidth, new CellRange(0, firstColumnIndex, 0, lastColumnIndex), true, false, false, false, true, false))
                {
                    model.ScrollPosition = pixelPosition;
                    Update();
                }
            }
        }

        /// <summary>
        /// Updates the cell map for this instance.
        /// </summary>
        /// <param name="cellMap">The new cell map.</param>
        public void UpdateData(ReaderPreviewTableCellMap cellMap)
        {
            UpdateData(oldModel => new ReaderPreviewTableCellMapModel(cellMap, oldModel));
        }

        /// <summary>
        /// Updates the cell map for this instance.
        /// </summary>
        /// <param name="cellMap">The new cell map. <see cref="CxxViewResultTableCellMap.View"/> must contain a Cxx view.</param>
        /// <param name="error">The error message</param>
        public void UpdateData(CxxViewResultTableCellMap cellMap, PlotMessage error)
        {
            UpdateData(oldModel => new CxxViewResultModel(cellMap, oldModel, error));
        }

        /// <summary>
        /// Enqueue <paramref name="model"/> to be computed when needed, which makes it more efficient than calling <see cref="UpdateData(CxxViewResultTableCellMap,PlotMessage)"/>.
        /// The data is not computed until the client requests it and visible rows need to be fetched,
        /// and it might even be replaced by another computation if the client changes rendering parameters in the meantime.
        /// Should only be called from the application thread.
        /// <para>
        /// Note that the table is not actually updated on the client until <see cref="Update()"/> is called.
        /// </para>
        /// </summary>
        /// <typeparam name="T">The type of the document node used for computation.</typeparam>
        /// <param name="model">The model for computation.</param>
        /// <param name="computeData">The function to compute a <see cref="CxxViewResultTableCellMap"/> from a <paramref name="model"/>.</param>
        public void UpdateData<T>(T model, Func<T, DisposableCollection, CxxViewResultTableCellMap> computeData) where T : DocumentNode
        {
            UpdateData(oldModel => new DelayedCxxViewResultModel<T>(oldModel, model, computeData));
        }

        private void ScrollToFirstStyledCell(ITableCellMap cellMap, ReaderPreviewTableLayout tableLayout, bool scrollVertically, bool scrollHorizontally)
        {
            CellRange firstStyleCell = cellMap.Styling.GetRelevantCellRange(cellMap.RowCount);
            if (firstStyleCell.IsEmpty)
            {
                return;
            }
            PixelPoint pixelPosition = model.ScrollPosition;
            if (scrollVertically)
            {
                // A vertical position of -1 makes the scroll-into-view calculation start from
                // outside the table, so the target row is scrolled to even when the current
                // position already looks valid.
                pixelPosition.Y = -1;
            }
            // The target range starts one row and one column before the first styled cell, clamped
            // at 0, so one row and one column of context stay visible above and to the left of it.
            // For example, a first styled cell at row 5 and column 3 gives the range from row 4,
            // column 2 to row 5, column 3.
            if (tableLayout.TryGetScrollIntoView(pixelPosition, out PixelPoint newLocation, Size, scrollbarWidth, new CellRange(firstStyleCell.FirstRowIndex > 0 ? firstStyleCell.FirstRowIndex - 1 : 0, firstStyleCell.FirstColumnIndex > 0 ? firstStyleCell.FirstColumnIndex - 1 : 0, firstStyleCell.FirstRowIndex, firstStyleCell.FirstColumnIndex), scrollHorizontally, scrollVertically, false, true, false, true))
            {
                model.ScrollPosition = newLocation;
            }
        }

        /// <summary>
        /// Updates this instance with an empty cell map.
        /// </summary>
        public void UpdateWithEmptyData()
        {
            UpdateData(ReaderPreviewTableCellMap.CreateEmpty());
        }

        /// <summary>
        /// The new model is built before the old one is disposed, so it can still copy the old
        /// scroll position and column widths. Incrementing the generation makes the client discard
        /// any request that is still in flight for the previous model.
        /// </summary>
        private void UpdateData(Func<Model, Model> modelCreator)
        {
            int generation;
            string js;
            lock (lockObject)
            {
                if (isDisposed)
                {
                    return;
                }
                // A pending UpdateData does not reach the client until it has initialized. Later
                // UpdateData calls dispose the model they replace, so only the latest one
                // survives.
                Model newModel = modelCreator(model);
                model.Dispose();
                model = newModel;

                if (!initialized)
                {
                    return;
                }
                clientLayoutGeneration++;
                generation = clientLayoutGeneration;
            }
            // The script is built and sent outside the lock, so pushing it to the web view never
            // runs while the lock is held.
            js = TabularWebView<TableBase>.GetUpdateScript(Id, generation, false, Size);
            Update(js);
        }

        /// <summary>
        /// Sends a message to the client requesting a new visible portion of the table to be rendered.
        /// </summary>
        /// <remarks>
        /// This should be called exactly once after construction and after every call to any of the
        /// <c>UpdateData</c> overloads.
        /// </remarks>
        public void Update()
        {
            int generation;
            lock (lockObject)
            {
                if (isDisposed || !initialized)
                {
                    return;
                }
                clientLayoutGeneration++;
                generation = clientLayoutGeneration;
            }
            string js = TabularWebView<TableBase>.GetUpdateScript(Id, generation, false, Size);
            Update(js);
        }

        /// <summary>
        /// Returns true only when the position actually changes. Unknown keys, and moves that are
        /// already at an edge, report false so the caller skips an Update.
        /// </summary>
        internal static bool HandleKeyScroll(TableLayoutInternal layout, Size viewportSize, int keyCode, bool ctrlKey, PixelPoint currentScrollPosition, out PixelPoint newScrollPosition)
        {
            PixelPoint pixelPosition = currentScrollPosition;
            KeyboardKeys keyCodeEnum = (KeyboardKeys)keyCode;
            PixelSize pixelSize = new PixelSize(layout.Width, layout.Height);
            // Despite their names, these are the distances that can still be scrolled toward the
            // start (the current offset) and toward the end (table size minus offset minus
            // viewport, never below 0). Each step is capped by them so the position stays within
            // the table. For example, with a table height of 1000, a viewport of 300 and Y = 650,
            // Page Down can move only 50.
            long maxScrollVertically = pixelPosition.Y;
            long maxScrollVerticallyPage = Math.Max(0, pixelSize.Height - pixelPosition.Y - viewportSize.Height);
            long maxScrollHorizontally = pixelPosition.X;
            long maxScrollHorizontallyPage = Math.Max(0, pixelSize.Width - pixelPosition.X - viewportSize.Width);

            switch (keyCodeEnum)
            {
                case KeyboardKeys.PageUp:
                    long deltaY = Math.Min(maxScrollVertically, (long)viewportSize.Height);
                    pixelPosition.Offset(0, -deltaY);
                    break;
                case KeyboardKeys.PageDown:
                    long deltaPY = Math.Min(maxScrollVerticallyPage, (long)viewportSize.Height);
                    pixelPosition.Offset(0, deltaPY);
                    break;
                case KeyboardKeys.Home:
                    // With Ctrl, Home and End move vertically to the first or last row. Without
                    // Ctrl, they move horizontally to the first or last column.
                    pixelPosition = ctrlKey ? new PixelPoint(pixelPosition.X, 0) : new PixelPoint(0, pixelPosition.Y);
                    break;
                case KeyboardKeys.End:
                    if (ctrlKey)
                    {
                        long maxY = Math.Max(0, pixelSize.Height - viewportSize.Height);
                        pixelPosition = new PixelPoint(pixelPosition.X, maxY);
                    }
                    else
                    {
                        long maxX = Math.Max(0, pixelSize.Width - viewportSize.Width);
                        pixelPosition = new PixelPoint(maxX, pixelPosition.Y);
                    }
                    break;
                case KeyboardKeys.Left:
                    // Arrow keys scroll by a fixed 20 pixels. Page keys scroll by one viewport
                    // height.
                    long deltaX = Math.Min(maxScrollHorizontally, (long)20);
                    pixelPosition.Offset(-deltaX, 0);
                    break;
                case KeyboardKeys.Right:
                    long deltaPX = Math.Min(maxScrollHorizontallyPage, (long)20);
                    pixelPosition.Offset(deltaPX, 0);
                    break;
                case KeyboardKeys.Up:
                    long deltaUY = Math.Min(maxScrollVertically, (long)20);
                    pixelPosition.Offset(0, -deltaUY);
                    break;
                case KeyboardKeys.Down:
                    long deltaDY = Math.Min(maxScrollVerticallyPage, (long)20);
                    pixelPosition.Offset(0, deltaDY);
                    break;
                default:
                    newScrollPosition = PixelPoint.Empty;
                    return false;
            }
            if (currentScrollPosition != pixelPosition)
            {
                newScrollPosition = pixelPosition;
                return true;
            }
            newScrollPosition = PixelPoint.Empty;
            return false;
        }

        internal static void GetViewLayoutScript(Guid id, StringBuilder scriptBuilder, bool useCurrentTheme)
        {
            if (useCurrentTheme)
            {
                // With the current theme, only the preview class is added. Otherwise, dialog
                // classes and inline CSS are applied to the element marked with this view id.
                scriptBuilder.AppendFormat("$(\"[viewId='{0}']\").addClass('sf-element-preview-visual');", id);
            }
            else
            {
                scriptBuilder.AppendFormat("$(\"[viewId='{0}']\").addClass('sf-element-dialog sfc-reader-preview-grid').css(", id);
                scriptBuilder.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, string> kvp in CreateCss())
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        scriptBuilder.Append(',');
                    }
                    scriptBuilder.AppendFormat("'{0}':'{1}'", kvp.Key, kvp.Value);
                }
                scriptBuilder.Append("});");
            }
        }

        internal static object HandleTooltip(TableLayoutInternal tableLayout, JsonBundle args)
        {
            PixelPoint cellPoint = new PixelPoint(args.GetLong("x", 0), args.GetLong("y", 0));
            CellRange range = tableLayout.GetCellRange(cellPoint);
            TableCell cell = tableLayout.GetCells(range, TableCell.DefaultImageSizeProvider, false).FirstOrDefault();
            string tooltipText = null;
            if (cell != null)
            {
                // A cell's own tooltip is preferred, and its text is used otherwise. When no cell
                // is at the point, null is returned so no tooltip is shown.
                tooltipText = cell.Tooltip ?? cell.Text;
            }
            return (tooltipText != null) ? TabularWebView<TableBase>.GetTooltipBundle(tooltipText, cell.PixelBounds, null) : (object)tooltipText;
        }

        #region Overrides

        /// <summary>
        /// Appends javascript that should be executed at initialization to the specified string builder.
        /// </summary>
        /// <param name="scriptBuilder">A string builder.</param>
        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            int generation;
            // Initialization starts a new generation, so any message from an earlier client layout
            // is rejected.
            lock (lockObject)
            {
                clientLayoutGeneration++;
                generation = clientLayoutGeneration;
            }
            GetViewLayoutScript(Id, scriptBuilder, useCurrentTheme);
            scriptBuilder.Append(TabularWebView<TableBase>.GetInitializationScript(Id, generation, GetType()));
        }

        /// <summary>
        /// Invokes a modification of the specified WebView.
        /// May only be called from the application thread.
        /// </summary>
        /// <param name="method">A method name.</param>
        /// <param name="args">Optional parameters to the invokation.</param>
        protected override void InvokeModifyCore(string method, string args)
        {
            // Only these three messages modify the view. Any other method name is ignored before
            // its arguments are parsed.
            if (method != "Scroll" && method != "KeyDown" && method != "ResizeColumnWidth")
            {
                return;
            }
            JsonBundle bundle = JsonBundle.Deserialize(args);
            lock (lockObject)
            {
                // Messages tagged with an older generation come from a layout the client has since
                // replaced, so their coordinates may not match the current model and are ignored.
                if (bundle.GetInt("generation", 0) != clientLayoutGeneration || isDisposed)
                {
                    return;
                }
                ReaderPreviewTableLayout layout;
                // Only ResizeColumnWidth carries the client's current scroll position. It is
                // applied first so the resize hit test and the later Update use the position the
                // user actually sees.
                if (method != "Scroll" && method != "KeyDown")
                {
                    JsonBundle scrollPositionBundle = bundle.GetBundle("scrollPosition");
                    PixelPoint scrollPointForModel = new PixelPoint(scrollPositionBundle.GetLong("x", 0), scrollPositionBundle.GetLong("y", 0));
                    model.ScrollPosition = scrollPointForModel;
                }
                switch (method)
                {
                    case "Scroll":
                        {
                            PixelPoint pixelPoint = new PixelPoint(bundle.GetLong("x", 0), bundle.GetLong("y", 0));
                            model.ScrollPosition = pixelPoint;
                            break;
                        }
                    case "KeyDown":
                        {
                            layout = CreateTableLayout();
                            if (HandleKeyScroll(layout, Size, bundle.GetInt("keyCode", 0), bundle.GetBool("ctrlKey", false), model.ScrollPosition, out PixelPoint pixelPoint))
                            {
                                model.ScrollPosition = pixelPoint;
                                Update();
                            }
                            break;
                        }
                    case "ResizeColumnWidth":
                        {
                            layout = CreateTableLayout();
                            SetColumnWidth(bundle.GetLong("x", 0), bundle.GetLong("y", 0), bundle.GetInt("deltaWidth", 0), bundle.GetBool("allColumns", false), layout);
                            // The layout now holds the changed widths. Copying them into the model
                            // keeps them for the next layout and for any model created by
                            // UpdateData.
                            model.ColumnWidths = layout.ModelColumnWidths;
                            Update();
                            break;
                        }
                }
            }
        }

        internal bool SetColumnWidths(int[] columnWidths)
        {
            if (columnWidths == null)
            {
                return false;
            }
            // Widths are accepted only when their count matches the current columns. Otherwise the
            // call returns false and nothing changes.
            if (columnWidths.Length != model.ColumnWidths.Length)
            {
                return false;
            }
            model.ColumnWidths = columnWidths;
            return true;
        }

        internal static void SetColumnWidth(long x, long y, int deltaWidth, bool allColumns, ReaderPreviewTableLayout layout)
        {
            // A point that does not hit a cell leaves every width unchanged.
            if (!layout.TryGetCellIndices(new PixelPoint(x, y), out int columnIndex, out int rowIndex))
            {
                return;
            }
            layout.SetColumnWidth(columnIndex, rowIndex, deltaWidth, allColumns);
        }

        /// <summary>
        /// Handles the disposal of this instance.
        /// </summary>
        /// <param name="disposing">If true, release resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag is set under the lock, so every method that checks it afterwards returns
            // without touching the released model.
            lock (lockObject)
            {
                isDisposed = true;
                if (model != null)
                {
                    model.Dispose();
                    model = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Invokes a read on the specified WebView. May be invoked from any thread.
        /// </summary>
        /// <param name="method">A method name.</param>
        /// <param name="args">Optional parameters to the invokation.</param>
        /// <returns>A read result.</returns>
        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            JsonBundle bundle = JsonBundle.Deserialize(args);
            object deserializedResponse = null;
            int bundleGeneration = bundle.GetInt("generation", 0);

            // We take a reference to the model instead of holding the lock while it initializes, as that can perform long reads
            Model copiedModel;
            // The generation is checked before the model is taken, so a request from a client
            // layout that has since been replaced never starts a possibly long computation.
            lock (lockObject)
            {
                if (bundleGeneration != clientLayoutGeneration || isDisposed)
                {
                    return null;
                }
                copiedModel = model;
                // The first background read from the client marks the view as initialized. Until
                // then, UpdateData only swaps the model and Update sends no script, because the
                // client has no layout to refresh yet.
                initialized = true;
            }

            // This call may take a while but does not modify the model
            if (!copiedModel.Initialize())
            {
                return null;
            }

            // The generation and disposal are checked again because UpdateData, Update or Dispose
            // may have run while the model was initializing. An answer built from a stale model is
            // dropped rather than sent to the client.
            lock (lockObject)
            {
                if (bundleGeneration != clientLayoutGeneration || isDisposed)
                {
                    return null;
                }

                ReaderPreviewTableLayout layout = CreateTableLayout();

                // The scroll to the first styled cell happens at most once per model, and before
                // the layout is answered, so the first layout sent already carries the adjusted
                // position.
                if (model.ShouldScrollToFirstStyledCell(out bool scrollVertically, out bool scrollHorizontally))
                {
                    ScrollToFirstStyledCell(model.CellMap, layout, scrollVertically, scrollHorizontally);
                }

                switch (method)
                {
                    case "GetLayout":
                        // The client reports its real scrollbar width with each layout request.
                        // The stored value replaces the initial 14 and is used by later
                        // scroll-into-view calculations.
                        scrollbarWidth = bundle.GetInt("scrollbarWidth", 0);
                        // An error takes precedence over the table: the client receives only the
                        // message, its font and the viewport size, tagged with the request
                        // generation.
                        if (model.TryGetError(out PlotMessage error))
                        {
                            JsonBundle errorBundle = new JsonBundle();
                            errorBundle["isError"] = true;
                            errorBundle["messages"] = new string[] { error.Text };
                            errorBundle["font"] = new JsonFont[] { new JsonFont(error.Font) };
                            errorBundle["viewportSize"] = new JsonSize(Size.Width, Size.Height);
                            errorBundle["generation"] = bundleGeneration;
                            return errorBundle.AsReadResult();
                        }
                        TableScrollLayout scrollLayout = new TableScrollLayout(layout, Size, scrollbarWidth);
                        deserializedResponse = new JsonTableLayout(layout, Size, 10, 500, bundleGeneration, true, ColorInfo.White, model.ScrollPosition,
                            false, false, false, scrollLayout.ScrollSize, scrollLayout.ScrollMax, false, null);
                        break;
                    case "GetCells":
                        return GetCells(layout, null, args);
                    case "GetTooltip":
                        deserializedResponse = HandleTooltip(layout, bundle);
                        break;
                }
                return deserializedResponse?.AsReadResult();
            }
        }

        /// <summary>
        /// Handles resizing of the underlying control.
        /// </summary>
        protected override void OnResize()
        {
            base.OnResize();
            // A new size changes the visible rows and columns, so the client is asked for a new
            // layout.
            Update();
        }

        #endregion

        #region Private helpers

        private static IEnumerable<KeyValuePair<string, string>> CreateCss()
        {
            return new Dictionary<string, string>
            {
                ["position"] = "relative",
                ["background-color"] = "#ffffff",
                ["margin"] = "0px",
                ["padding"] = "0px",
                ["border"] = "0px",
                ["overflow"] = "auto",
                ["font-family"] = "Arial, serif",
                ["font-size"] = "9pt",
                ["overflow"] = "hidden",
            };
        }

        /// Create a table layout, with the font of header and normal rows set to use the Preview Visual's fonts.
        private ReaderPreviewTableLayout CreateTableLayout()
        {
            var layout = new ReaderPreviewTableLayout(FontGlobals.DefaultFont, headerFont, model.CellMap, ColumnWidth, headerAlignmentAlwaysNear);
            // The widths are copied into the new layout so that user resizing survives layout
            // rebuilds. The layout is assumed to have one entry per column of the same cell map.
            for (int i = 0; i < model.ColumnWidths.Length; i++)
            {
                layout.ModelColumnWidths[i] = model.ColumnWidths[i];
            }
            return layout;
        }

        internal static JsonGetCellsResponse GetCells(TableLayoutInternal tableLayout, TableUrlGenerator tableUrlGenerator, string args)
        {
            JsonGetCellsRequest req = JsonSerializer.Deserialize<JsonGetCellsRequest>(args);
            return new JsonGetCellsResponse(tableLayout, req.generation, req.valueCells, req.frozenRows, req.frozenColumns, req.topLeftCorner, req.scrollPosition, req.renderAction, tableUrlGenerator);
        }

        #endregion

        private abstract class Model : IDisposable
        {
            private Lazy<int[]> columnWidths;
            private bool hasMadeInitialScroll;

            protected Model(Model oldModel, PlotMessage error)
            {
                Error = error;
                if (oldModel != null)
                {
                    ScrollPosition = oldModel.ScrollPosition;
                }
                // Column widths are computed lazily because a delayed model has no cell map until
                // it has been computed. Columns default to 100 pixels, and widths from the
                // previous model are kept for the columns both share. For example, previous widths
                // of 80 and 150 applied to 3 new columns give 80, 150 and 100.
                columnWidths = new Lazy<int[]>(() =>
                {
                    ITableCellMap cellMap = CellMap;
                    if (cellMap == null)
                    {
                        // A cell map that is not yet available yields no widths. CreateTableLayout
                        // then copies nothing and the layout keeps its defaults.
                        return Array.Empty<int>();
                    }
                    int[] columnWidths = new int[cellMap.ColumnCount];
                    for (int i = 0; i < cellMap.ColumnCount; i++)
                    {
                        columnWidths[i] = 100;
                    }
                    if (oldModel != null)
                    {
                        int[] oldColumnWidths = oldModel.ColumnWidths;
                        for (int i = 0, n = Math.Min(cellMap.ColumnCount, oldColumnWidths.Length); i < n; i++)
                        {
                            columnWidths[i] = oldColumnWidths[i];
                        }
                    }
                    return columnWidths;
                });
            }

            private PlotMessage Error { get; }

            internal PixelPoint ScrollPosition { get; set; }

            internal bool TryGetError(out PlotMessage error)
            {
                error = Error;
                return error != null;
            }

            internal virtual bool Initialize()
            {
                return true;
            }

            /// <summary>
            /// Reports the styling's scroll request only on the first call for this model. Every
            /// later call returns false, so the user's own scrolling is not overridden.
            /// </summary>
            internal bool ShouldScrollToFirstStyledCell(out bool scrollVertically, out bool scrollHorizontally)
            {
                if (hasMadeInitialScroll)
                {
                    scrollVertically = false;
                    scrollHorizontally = false;
                    return false;
                }
                hasMadeInitialScroll = true;
                TableCellMapStyling styling = CellMap.Styling;
                scrollVertically = styling.ScrollVertically;
                scrollHorizontally = styling.ScrollHorizontally;
                return scrollVertically || scrollHorizontally;
            }

            internal int[] ColumnWidths
            {
                get
                {
                    return columnWidths.Value;
                }
                set
                {
                    // A set width array is wrapped as an already known value. This drops the
                    // pending default computation and the reference it holds to the old model.
                    columnWidths = new Lazy<int[]>(() => value);
                }
            }

            internal abstract ITableCellMap CellMap { get; }

            public abstract void Dispose();
        }

        private class CxxViewResultModel : Model
        {
            private readonly CxxViewResult viewResult;

            public CxxViewResultModel(CxxViewResultTableCellMap view, Model oldModel, PlotMessage error)
                : base(oldModel, error)
            {
                CellMap = view;
                viewResult = view.View;
                // The underlying view is cloned so that this model owns a copy that it disposes in
                // Dispose.
                viewResult.CloneUnderlyingView();
            }

            public override void Dispose()
            {
                viewResult.Dispose();
            }

            internal override ITableCellMap CellMap { get; }
        }

        private class DelayedCxxViewResultModel<T> : Model where T : DocumentNode
        {
            private readonly object lockObject = new object();

            private readonly Func<T, DisposableCollection, CxxViewResultTableCellMap> cellMapGetter;
            private CxxViewResult viewResult;
            private MonitorableProgress progress;
            private Snapshot<T> snapshot;
            private bool isDisposed;
            private ITableCellMap cellMap;
            private readonly Lazy<bool> isComputed;

            /// <summary>
            /// Must be called on the application thread, because the document node is snapshotted
            /// here while it cannot change underneath.
            /// </summary>
            internal DelayedCxxViewResultModel(Model oldModel, T model, Func<T, DisposableCollection, CxxViewResultTableCellMap> cellMapGetter) : base(oldModel, null)
            {
                Elteno.Dxp.Framework.ApplicationModel.ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                // Take a snapshot of the model to prevent modifications to it disturbing the worker thread
                this.snapshot = Snapshot<T>.Create(model);
                this.cellMapGetter = cellMapGetter;
                // Lazy makes sure the computation runs at most once, even when several background
                // reads initialize the model at the same time. Its result, including false after
                // cancellation or disposal, is kept.
                this.isComputed = new Lazy<bool>(this.Compute);
            }

            internal override ITableCellMap CellMap
            {
                get
                {
                    lock (lockObject)
                    {
                        return cellMap;
                    }
                }
            }

            internal override bool Initialize()
            {
                return isComputed.Value;
            }

            /// <summary>
            /// Runs on a background read thread. Each shared field is accessed only under this
            /// model's lock, and the slow work happens on a clone of the snapshot outside the lock.
            /// </summary>
            private bool Compute()
            {
                Snapshot<T> taken;
                lock (lockObject)
                {
                    if (isDisposed)
                    {
                        return false;
                    }
                    taken = snapshot.Clone();
                    // The current progress is kept so Dispose can cancel a computation that is
                    // still running.
                    progress = ProgressService.CurrentProgress as MonitorableProgress;
                }

                CxxViewResultTableCellMap result = null;
                using (taken)
                {
                    try
                    {
                        // Objects registered in disposeOnExit are released when the callback ends.
                        // The view is cloned first so the result outlives them.
                        taken.Read(model =>
                        {
                            using (DisposableCollection disposeOnExit = new DisposableCollection())
                            {
                                result = cellMapGetter(model, disposeOnExit);
                                result.View.CloneUnderlyingView();
                            }
                        });
                    }
                    catch (CanceledException)
                    {
                        lock (lockObject)
                        {
                            // After disposal, Dispose has already released the snapshot and
                            // progress, so there is nothing more to release here.
                            if (isDisposed)
                            {
                                return false;
                            }
                            DisposeIntermediate();
                            return false;
                        }
                    }
                }

                lock (lockObject)
                {
                    // If the model was disposed while computing, nobody will take ownership of the
                    // new view, so it is disposed here instead of being stored.
                    if (isDisposed)
                    {
                        result.View.Dispose();
                        return false;
                    }
                    // After a successful computation the snapshot is no longer needed, and the
                    // progress no longer needs to be cancelled.
                    DisposeIntermediate();
                    // Hand over the reference to the returned CxxViewResult from cellMapGetter to this
                    this.cellMap = result;
                    this.viewResult = result.View;
                }
                return true;
            }

            private void DisposeIntermediate()
            {
                snapshot.Dispose();
                snapshot = null;
                progress = null;
            }

            /// <summary>
            /// Can be called more than once and from any thread. Cancelling the progress ends a
            /// computation that is still running, and Compute then sees the disposed state and
            /// returns false.
            /// </summary>
            public override void Dispose()
            {
                lock (lockObject)
                {
                    if (isDisposed)
                    {
                        return;
                    }
                    isDisposed = true;
                    cellMap = null;
                    if (progress != null)
                    {
                        progress.Cancel();
                        progress = null;
                    }
                    if (viewResult != null)
                    {
                        viewResult.Dispose();
                        viewResult = null;
                    }
                    if (snapshot != null)
                    {
                        snapshot.Dispose();
                        snapshot = null;
                    }
                }
            }
        }

        private class ReaderPreviewTableCellMapModel : Model
        {
            public ReaderPreviewTableCellMapModel(ReaderPreviewTableCellMap cellMap, Model oldModel) : base(oldModel, null)
            {
                CellMap = cellMap;
            }

            internal override ITableCellMap CellMap { get; }

            /// <summary>
            /// The cell map is not owned by this model, so there is nothing to release.
            /// </summary>
            public override void Dispose()
            {
            }
        }
    }
}
